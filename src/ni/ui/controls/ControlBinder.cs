/*
 * Lazily resolves a control from a parent object through a setter delegate and, once one is found,
 * hands it to a bind callback so setup runs a single time.
 */
using ni.game.based;

namespace ni.ui.controls
{
    public class ControlBinder
    {
        private BaseObject myControl;
        private readonly BaseObject myParent;
        private readonly onBindControlDelegate myBindDelegate;
        private readonly ControlSetterDelegate myControlSetterDelegate;

        public ControlBinder(BaseObject parent, ControlSetterDelegate controlSetterDelegate,
            onBindControlDelegate bindDelegate)
        {
            myParent = parent;
            myBindDelegate = bindDelegate;
            myControlSetterDelegate = controlSetterDelegate;
        }

        public bool isBinded()
        {
            return myControl != null;
        }

        public BaseObject getControl()
        {
            return myControl;
        }

        public delegate BaseObject ControlSetterDelegate(BaseObject parent);

        public delegate void onBindControlDelegate(BaseObject ctrl);

        /// <summary>
        /// Can be called repeatedly. After a control is bound it returns at once. If the setter
        /// yields null, nothing is stored and the next call tries again.
        /// </summary>
        public void bindControls()
        {
            if (myControl != null)
                return;


            if (myControlSetterDelegate != null)
            {
                myControl = myControlSetterDelegate(myParent);
                if (myControl != null)
                {
                    myBindDelegate(myControl);
                }
            }
        }
    }
}
