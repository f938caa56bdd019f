using UnityEngine;

namespace ni.ui.std {
  /// <summary>
  /// A control built from a standard Unity UI component (the *Std classes). Controls are put into
  /// each other through their game objects.
  /// </summary>
  public interface IControlStd {
    RectTransform getRectTransform();

    GameObject getGameObject();
  }
}
