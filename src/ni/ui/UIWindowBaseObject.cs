/*
 * Base for UI windows: it holds the window type, the size and the show and hide callbacks, and
 * registers itself with the global window manager. show and hide only schedule showNow and hideNow
 * through the job processor. The immediate versions change active state, add or remove the window
 * with the manager and run the callbacks in a fixed order. While loading, the name and the size
 * properties are read, and a nonzero size creates a box collider used for hover detection. On
 * screen size changes a child named createBlurScreen is stretched horizontally to the camera's
 * width.
 */
using App;
using App.Processing;
using Events;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.utils.colliders;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.ui
{
    public abstract class UIWindowBaseObjectClass : UIWindowBaseObject
    {
        public static UIWindowBaseObject build(string objectName)
        {
            var ret = startObjectCreation<UIWindowBaseObject>();
            construct(ret, objectName);
            return ret;
        }

        public static void construct(UIWindowBaseObject baseObject, string objectName)
        {
            baseObject.name = objectName;
            baseObject.onObjectCreated();
        }
    }

    public class UIWindowBaseObject : SceneBaseObject
    {
        private static readonly Str str_window_size_x = Str.create("window.size.x");
        private static readonly Str str_window_size_y = Str.create("window.size.y");

        private Vector2 myWindowSize = Vector2.zero;
        private WindowType myWindowType = WindowType.PopupModal;
        private ActionHandler myOnHideDelegate = null;
        private ActionHandler myOnBeforeHideDelegate;
        private BoxCollider myBoxCollider;
        private Str windowName;

        public void setWindowType(WindowType windowType = WindowType.PopupModal)
        {
            myWindowType = windowType;
        }

        public WindowType getWindowType()
        {
            return myWindowType;
        }

        /// <summary>
        /// Hook that runs after the window is activated and added to the manager.
        /// </summary>
        protected virtual void onShow()
        {
        }

        /// <summary>
        /// Overrides should call this base method, since it fires the delegates registered for
        /// hiding.
        /// </summary>
        protected virtual void onHide()
        {
            if (myOnHideDelegate != null)
            {
                myOnHideDelegate();
            }
        }

        public void addOnBeforeHideDelegate(ActionHandler onBeforeHideDelegate)
        {
            // Delegates are combined, so each added handler runs; this delegate has no remove
            // counterpart.
            myOnBeforeHideDelegate += onBeforeHideDelegate;
        }

        public void addOnHideDelegate(ActionHandler onHideDelegate)
        {
            myOnHideDelegate += onHideDelegate;
        }

        public void removeOnHideDelegate(ActionHandler onHideDelegate)
        {
            myOnHideDelegate -= onHideDelegate;
        }

        /// <summary>
        /// Deferred through the job processor with a 0 argument, so the window appears on a later
        /// job run and not during this call.
        /// </summary>
        public virtual void show()
        {
            GameContext.jobProcessor.Schedule(0, delegate { showNow(); }, "show window");
        }

        public virtual void showNow()
        {
            setActive(true);
            GameContext.windowManager.addWindow(this, myWindowType);
            onShow();
        }

        /// <summary>
        /// Order: the before-hide handlers run while the window is still active and registered,
        /// then it is deactivated and removed, and onHide runs last.
        /// </summary>
        public virtual void hideNow()
        {
            if (myOnBeforeHideDelegate != null)
            {
                myOnBeforeHideDelegate();
            }

            setActive(false);

            GameContext.windowManager.removeWindow(this);           

            onHide();
        }

        public virtual void hide()
        {
            GameContext.jobProcessor.Schedule(0, delegate { hideNow(); }, "hide window");
        }

        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            // The name is read before base loading so getWindowName already returns it during the
            // rest of the load.
            windowName = serializer.getStr("name");
            base._unSerializeImpl(serializer);

            float width = 0;
            // A missing property leaves the width at 0; the same goes for the height below.
            if(getPropertyValue(str_window_size_x) != null)
            {
                NIMathUtils.TryParse(getPropertyValue(str_window_size_x).ToString(), out width);
            }

            float height = 0;
            if (getPropertyValue(str_window_size_y) != null)
            {
                NIMathUtils.TryParse(getPropertyValue(str_window_size_y).ToString(), out height);
            }           
            
            // A size of 0 by 0 makes setWindowSize skip the collider.
            setWindowSize(new Vector2(width, height));
        }

        public override Str getWindowName()
        {
            return windowName;
        }

        public void setWindowSize(Vector2 size)
        {
            myWindowSize = size;
            // Only a nonzero size gets a collider: a box of the window's width and height, zero
            // depth, centered on the object.
            if (myWindowSize != Vector2.zero)
            {
                myBoxCollider = this.getComponentOrAdd<BoxCollider>();
                myBoxCollider.size = new Vector3(getWindowSize().x, getWindowSize().y, 0);
                myBoxCollider.center = Vector3.zero;
                // The wrapper collider is created once and reused on later size changes.
                if (myCollider == null)
                {
                    myCollider = new BaseCollider(this, myBoxCollider);
                }
                registerHoverCollider(myCollider);
            }
        }

        protected override void onChangeScreenSize(SerializerEventOne evt)
        {
            base.onChangeScreenSize(evt);
            BaseObject createBlurScreen = getChildByName("createBlurScreen");
            if (createBlurScreen != null)
            {
                // Takes vertex 2 of the blur mesh as the reference extent in x.
                Vector3 origVertex = createBlurScreen._sys_getViewObject().GetComponent<MeshFilter>().mesh.vertices[2];
                var maxX = CameraUtils.getMaxX();

                // Scales only upward: an x of 8 and a camera max X of 10 give 1.25, and when the
                // mesh is already wide enough the scale stays 1.
                var scaleX = maxX > origVertex.x ? maxX / origVertex.x : 1f;
                createBlurScreen.transform.localScale = new Vector3(scaleX, 1f, 1f);
                createBlurScreen.TransformDataComponent.SetScaleX(scaleX);
            }
        }

        public Vector2 getWindowSize()
        {
            return myWindowSize;
        }
    }
}
