/*
 * Generic factory for one BaseObject subtype: the constructor captures the type, createInstance
 * passes it to BaseObject.startObjectCreation, and destroyInstance calls the object's destroy. The
 * loadFromFile flag, true by default, is only stored and reported by needLoadFromFile.
 */
namespace ni.game.based {
    using System;
    public class BaseObjectFabric<TBaseObject> : IBaseObjectFabric where TBaseObject : BaseObject {
        private readonly Type myType;
        private readonly Boolean myLoadFromFile;
        public BaseObjectFabric(Boolean loadFromFile = true) {
            myType = typeof(TBaseObject);
            myLoadFromFile = loadFromFile;
        }

        public Boolean needLoadFromFile() {
            return myLoadFromFile;
        }

        public BaseObject createInstance() {
            return BaseObject.startObjectCreation<TBaseObject>(myType);
        }

        public Type getType() {
            return myType;
        }
        
        /// <summary>
        /// Virtual; the base version only calls destroy on the given object.
        /// </summary>
        public virtual void destroyInstance(BaseObject bo) {
            bo.destroy();
        }
    }
}
