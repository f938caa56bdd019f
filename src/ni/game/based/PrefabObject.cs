/*
 * Holds one instantiated Unity prefab as a child of this object's transform, chosen by resource
 * path. setFromResource destroys any current instance, loads the path, instantiates the asset
 * under transform and places it at (myObjectX, myObjectY). Serialization stores the path, the
 * deferred flag and the instance's local x and y. When a deferred object is read back, the prefab
 * is not instantiated until createPrefab is called.
 */
using Animation2;
using App;
using ni.ui;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based {
    public abstract class PrefabObjectClass : PrefabObject {
        /// <summary>
        /// With a null path the object is created and initialised but holds no prefab instance.
        /// </summary>
        public static PrefabObject build(Str resourcePath = null) {
            PrefabObject prefabObject = startObjectCreation<PrefabObject>();

            construct(prefabObject, resourcePath);

            return prefabObject;
        }

        /// <summary>
        /// The resource is loaded before onObjectCreated runs, so onObjectCreated already sees the
        /// instance.
        /// </summary>
        public static void construct(PrefabObject prefabObject, Str resourcePath = null) {
            if (resourcePath != null) {
                prefabObject.setFromResource(resourcePath);
            }

            prefabObject.onObjectCreated();
        }
    }

    public class PrefabObject : BaseObject {
        public ActivatorComponent PrefabActivator;
        /// <summary>
        /// Default resource path used when nothing else is set.
        /// </summary>
        public Str myResPath = Str.create("Prefabs/smoke");
        private GameObject myPrefabInstance;
        /// <summary>
        /// When true, unSerialize skips instantiation; createPrefab performs it later from
        /// myResPath.
        /// </summary>
        public bool myIsDeffered;

        public float myObjectX;
        public float myObjectY;

        protected PrefabObject()
        { }

        public override void serialize(JsonSerializer serializer) {
            serializer.add("class", GetType().ToString());
            serializer.add("resPath", myResPath);
            serializer.add("deffered", myIsDeffered);

            // The live instance's local position overwrites the stored fields, so moves made on
            // the instance are saved. A coordinate of exactly 0 is left out of the JSON.
            if (myPrefabInstance != null) {
                var localPosition = myPrefabInstance.transform.localPosition;
                myObjectX = localPosition.x;
                myObjectY = localPosition.y;
            }
            if (myObjectX != 0) {
                serializer.add("objX", myObjectX);
            }
            if (myObjectY != 0) {
                serializer.add("objY", myObjectY);
            }

            serializeTransformData(serializer);
        }

        public override void unSerialize(JsonSerializer serializer) {
            myResPath = serializer.getStr("resPath");
            myIsDeffered = serializer.getBool("deffered");
            // The offsets are read before setFromResource, which places the new instance at them.
            myObjectX = serializer.getFloat("objX");
            myObjectY = serializer.getFloat("objY");

            if (!myIsDeffered) {
                setFromResource(myResPath);
            }

            unSerializeTransformData(serializer);

            name = serializer.getString("name", "");

            if (name == "BaseObject") {
                name = "PrefabObject";
            }
        }

        public void createPrefab() {
            setFromResource(myResPath);
        }

        public GameObject getPrefabInstance() {
            return myPrefabInstance;
        }

        public void destroyPrefabInstance() {
            // Destroys through staticDestroy and clears the field so later calls see no instance.
            staticDestroy(myPrefabInstance);
            myPrefabInstance = null;
        }

        public TPrefabInstance getPrefabInstance<TPrefabInstance>() {
            // Needs a live instance: once the field is null, calling GetComponent on it throws.
            return myPrefabInstance.GetComponent<TPrefabInstance>();
        }

        public void setFromResource(Str resPath) {
            // The old instance is removed before loading. If the load below throws, the object is
            // left with no instance and myResPath already holds the new path.
            if (myPrefabInstance != null) {
                staticDestroy(myPrefabInstance);
                myPrefabInstance = null;
            }

            myResPath = resPath;
            var res = GameContext.resourceManager.Load<GameObject>(resPath);

            if (res == null)
                throw new GameLoadException("Cannot find resource: " + resPath);

            var go = res.Asset();
            ni.utils.debug.Guard.NullLocalVariable(go, "go");

            // Instantiating with transform as parent makes the prefab a child of this object.
            myPrefabInstance = GameObject.Instantiate(go, transform);
            
            // Z is forced to 0 and scale is reset to one, whatever the prefab asset carries.
            myPrefabInstance.transform.localPosition = new Vector3(myObjectX, myObjectY, 0);
            myPrefabInstance.transform.localScale = Vector3.one;
        }
    }
}
