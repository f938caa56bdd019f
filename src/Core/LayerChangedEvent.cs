/*
 * Carries an object with its previous and new layer; EntityTransform.SetLayer fires it only when
 * the layer differs, and -1 means unassigned.
 */
using ni.events;
using ni.game.based;

namespace Core
{
	 /**
	 * Event изменения слоя у ComponentObject
	 */
	public class LayerChangedEvent : AbstractEvent
	{
		public readonly int myOldLayer;
		public readonly int myNewLayer;
		public readonly BaseObject myObject;
		
		public LayerChangedEvent(BaseObject baseObject, int oldLayer, int newLayer)
		{
			myObject = baseObject;
			myOldLayer = oldLayer;
			myNewLayer = newLayer;
		}
	}
}
