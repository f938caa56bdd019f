/*
 * Pairs a Unity Collider with the BaseObject that owns it and a listener object, and keeps a
 * static registry from each physics collider to its wrapper so code holding only a Collider can
 * find the owner. The constructor registers the wrapper, and destroy removes it from the registry
 * and unregisters the collider from the window manager. enabledCollidersCount walks that same
 * registry.
 */
using Collections;
using ni.game.based;
using UnityEngine;

namespace ni.utils.colliders
{
    public class BaseCollider
    {
        /// <summary>
        /// Filled by the constructor and emptied one entry at a time by destroy, so a wrapper stays
        /// here until destroy is called.
        /// </summary>
        static readonly HashMap<Collider, BaseCollider> myAllColliders = new HashMap<Collider, BaseCollider>(true, "BaseCollider.myAllColliders");
        
        private readonly BaseObject myBaseObject;
        private BaseObject myBaseObjectListener;
        private readonly Collider myCollider;
        
        public BaseCollider(BaseObject baseObject, Collider collider, BaseObject baseObjectListener = null)
        {
            myBaseObject = baseObject;

            // With no listener given, the owning object also acts as the listener.
            if (baseObjectListener != null)
            {
                myBaseObjectListener = baseObjectListener;
            }
            else
            {
                myBaseObjectListener = baseObject;
            }

            myCollider = collider;

            // Registering here is what lets getBaseCollider map a raw Collider back to this
            // wrapper.
            myAllColliders.Put(collider, this);
        }
        
        public BaseObject getObject()
        {
            return myBaseObject;
        }
        
        public BaseObject getListener()
        {
            return myBaseObjectListener;
        }
        
		public void setListener(BaseObject baseObjectListener)
		{
			myBaseObjectListener = baseObjectListener;
		}
		
		public Collider getPhysicCollider()
        {
            return myCollider;
        }

		public Bounds Bounds
		{
			get
			{
				return myCollider.bounds;
			}
		}
		
		public bool Enabled
		{
			set
			{
				myCollider.enabled = value;
			}
			
			get
			{
				return myCollider.enabled;
			}
		}

		public void destroy()
        {
            // Both steps key on the same Collider, so the registry and the window manager drop it
            // together.
            myAllColliders.Remove(myCollider);

            App.GameContext.windowManager.unRegisterCollider( getPhysicCollider() );
        }

        public static BaseCollider getBaseCollider( Collider collider )
        {
            return myAllColliders[collider];
        }
        
        /// <summary>
        /// Returns the live static map itself, so callers see later registrations and any change
        /// they make affects every lookup.
        /// </summary>
        public static HashMap<Collider, BaseCollider> getBaseColliders()
        {
            return myAllColliders;
        }

        public static int enabledCollidersCount()
        {
            int count = 0;
            
            foreach (HashMap<Collider, BaseCollider>.Entry value in BaseCollider.getBaseColliders())
            {
                // A collider is counted only when its owner reports isActiveDeeply and the
                // collider itself is enabled.
                if (value.Value.myBaseObject.isActiveDeeply() && value.Value.Enabled )
                {
                    count++;
                }
            }

            return count;
        }
    }
}
