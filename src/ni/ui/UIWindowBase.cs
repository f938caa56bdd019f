/*
 * Window base that finds an optional Logo mesh and an optional BackButton when it is created and
 * wires them up. The logo is swapped for a variant resource depending on the edition setting. The
 * back button closes the window according to its action string. Subclasses place the logo and back
 * button through two virtual hooks, which run at creation and again on each screen size change.
 */
using App;
using Events;
using ni.animation;
using ni.animation.mesh;
using ni.ui.controls;
using ni.ui.std;
using ni.utils.str;

namespace ni.ui
{
    public abstract class UIWindowBaseClass : UIWindowBase
    {
        /// <summary>
        /// The name is set before onObjectCreated, so it is already in place when the creation
        /// hooks run.
        /// </summary>
        public static UIWindowBase build(string objectName)
        {
            var ret = UIWindowBaseObject.startObjectCreation<UIWindowBase>();
            construct(ret, objectName);
            return ret;
        }

        public static void construct(UIWindowBase baseObject, string objectName)
        {
            baseObject.name = objectName;
            baseObject.onObjectCreated();
        }
    }

    public class UIWindowBase : UIWindowBaseObject
    {
        protected MeshAnimator myLogo = null;
        protected ButtonControl myBackButtonMesh = null;

        public override void onObjectCreated()
        {          
            base.onObjectCreated();
            myLogo = findChildByNameAndTypeDeep<MeshAnimator>("Logo");
            if (myLogo != null)
            {
                // Only when a Logo child exists; a window without one skips the swap.
                trySetStandartEditionLogo();
            }
            myBackButtonMesh = findChildByNameAndTypeDeep<ButtonControl>("BackButton");
            if (myBackButtonMesh != null)
            {
                // The action string chooses how the window closes; other action strings do nothing
                // here.
                myBackButtonMesh.addListener((btn) =>
                {
                    if (btn.BUTTON_ACTION == "CLOSE_WINDOW")
                    {
                        destroy();
                    }
                    else if (btn.BUTTON_ACTION == "CLOSE_WINDOW_WITH_SHADING")
                    {
                        UIHelper.destroyWindowWithShadingTween(this);
                    }
                });
            }  

            setLogoPosition();
            setBackButtonPosition();
        }

        protected void trySetStandartEditionLogo()
        {
            if (!ConfigConstants.CollectorsEdition())
            {
                // Outside the collectors edition the logo is reloaded from its own resource name
                // with "2" appended.
                AnimatorRegistry.reloadFromResource(myLogo, Str.create(myLogo.getResName().String + "2"));
            }
        }

        public MeshAnimator getLogo()
        {
            return myLogo;
        }

        protected virtual void setBackButtonPosition()
        {
        }

        /// <summary>
        /// Repositions the logo and back button after the base class has handled the resize.
        /// </summary>
        protected override void onChangeScreenSize(SerializerEventOne evt)
        {
            base.onChangeScreenSize(evt);
            setLogoPosition();
            setBackButtonPosition();
        }

        protected virtual void setLogoPosition()
        {
        }
    }
}
