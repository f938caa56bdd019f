using UnityEngine;

namespace ni.game.based
{
    /// <summary>
    /// Called while an object is dragged: modifyValueOn is the move since the object's current
    /// position, controlledBo the dragged object.
    /// </summary>
    public delegate void DragDelegate(Vector3 modifyValueOn, BaseObject controlledBo);
}
