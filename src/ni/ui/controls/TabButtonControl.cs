/*
 * A button that acts as a tab by switching its background between active and passive sequences and
 * showing or hiding a linked container. While active it ignores hover visuals, pre-click handling
 * and click callbacks. The click callback is replaced, not stacked, on each setTabButtonListener
 * call.
 */
using ni.game.based;
using ni.ui.alignment;
using ni.utils.str;
using ni.animation.mesh;
using ni.game.based.text;
using ni.game.logic;
using ni.events;
using ni.utils.math;
using ni.serialization;
using App.Processing;

namespace ni.ui.controls
{
    public class TabButtonControl : ButtonControl
    {
        private static readonly Str str_text = Str.create("text");
        private static readonly Str str_back = Str.create("back");

        private TextObjectTMP myText;
        private MeshAnimator myBack;

        private BaseObject myContainer;

        Str myActiveSequence = SystemStrings.str_work0;
        Str myPassiveSequence = SystemStrings.str_work1;

        ActionHandler myActionDelegate;

        bool myIsActive;

        ButtonBaseControl.onButtonPressed myCurrentButtonHandler;

        public TextObjectTMP Text { get { return myText; } }
        public MeshAnimator Back { get { return myBack; } }

        public Str ActiveSequence { get { return myActiveSequence; } set { myActiveSequence = value; } }
        public Str PassiveSequence { get { return myPassiveSequence; } set { myPassiveSequence = value; } }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            // Parts are looked up after base deserialization. Sequence names default to work0 and
            // work1 unless JSON overrides them.
            myText = (TextObjectTMP)getPart(str_text);
            myBack = (MeshAnimator)getPart(str_back);

            myActiveSequence = serializer.getStr("activeSequence", myActiveSequence);
            myPassiveSequence = serializer.getStr("passiveSequence", myPassiveSequence);
        }

        public void setTabButtonListener(ActionHandler voidDelegate)
        {
            // The old handler is removed first, so only one tab handler stays registered.
            if (myCurrentButtonHandler != null)
                removeListener(myCurrentButtonHandler);

            myActionDelegate = voidDelegate;

            // A click on an inactive tab only calls the delegate; switching the tab's state is
            // left to enableTab or selectTab.
            myCurrentButtonHandler = (ButtonBaseControl click) =>
            {
                if (!myIsActive)
                    myActionDelegate();
            };
            addListener(myCurrentButtonHandler);
        }

        public void setContainer(BaseObject container)
        {
            myContainer = container;
        }

        public BaseObject getContainer()
        {
            return myContainer;
        }

        public void disableTab()
        {
            // The flag is cleared before visualizeState, which returns early while the tab is
            // active.
            myIsActive = false;
            visualizeState(NIButtonStates.none);
            setBackSequence(myPassiveSequence);
            if (myContainer != null)
                myContainer.setActive(false);
        }

        public void enableTab()
        {
            // Visuals are reset before the flag is set, for the same early-return reason.
            visualizeState(NIButtonStates.none);
            setBackSequence(myActiveSequence);
            if (myContainer != null)
                myContainer.setActive(true);
            myIsActive = true;
        }

        /// <summary>
        /// Unlike a click, this calls the delegate even when the tab is already active.
        /// </summary>
        public void selectTab()
        {
            if (!myIsActive)
                enableTab();

            if (myActionDelegate != null)
                myActionDelegate();
        }

        /// <summary>
        /// Without a "back" part, the button's own sequence is switched instead.
        /// </summary>
        public void setBackSequence(Str sequenceName)
        {
            if (myBack != null)
            {
                myBack.setSequence(sequenceName, SequenceSwitchType.Force);
            }
            else
            {
                setSequence(sequenceName, SequenceSwitchType.Force);
            }
        }

        protected override void visualizeState(NIButtonStates currentState)
        {
            if (myIsActive)
                return;
            base.visualizeState(currentState);
        }

        /// <summary>
        /// Empty, so pressing a tab does not move its child.
        /// </summary>
        protected override void moveButtonChild(float deltaY) { }

        protected override void onBeforeClick()
        {
            if (myIsActive)
                return;
            base.onBeforeClick();
        }
    }
}
