/*
 * Defines Dot, a marker with a position, angle, id, owner and data string, plus two events that
 * each carry a Dot, one for selection and one for movement. Dot.clone builds a new Dot from every
 * field.
 */
namespace ni.game.spots
{
	using System;
    using ni.events;
    using ni.utils.str;
    using UnityEngine;

	public class DotSelectedEvent : AbstractEvent
    {
        public Dot dot;

        public DotSelectedEvent(Dot dot)
        {
            this.dot = dot;
        }
    }
    
    public class DotMovedEvent : AbstractEvent
    {
        public Dot dot;

        public DotMovedEvent(Dot dot)
        {
            this.dot = dot;
        }
    }
    
    public class Dot
    {
        public Vector3 myPosition;
        public Guid myId;
        public bool myIsLocalDot;
        /// <summary>
        /// Compares against the exact zero vector, so a dot deliberately placed at the origin also
        /// counts as being in its default position.
        /// </summary>
        public bool isDefaultPosition { get { return myPosition == Vector3.zero; } }
        public bool myIsLockMovingInEditor;

        /// <summary>
        /// Copies all eight fields of Dot into a new instance, including myId, so the copy compares
        /// by id to the original.
        /// </summary>
        public Dot clone()
        {
            return new Dot
                   {
                           myData = myData,
                           myId = myId,
                           myIsVisibleInEditor = myIsVisibleInEditor,
                           myOwner = myOwner,
                           myAngle = myAngle,
                           myPosition = myPosition,
                           myIsLocalDot = myIsLocalDot,
                           myIsLockMovingInEditor = myIsLockMovingInEditor
                   };
        }

        public int myAngle = 270;
        public Str myData = Str.Empty;
        public Str myOwner = Str.Empty;
        public bool myIsVisibleInEditor = true;
    }
}
