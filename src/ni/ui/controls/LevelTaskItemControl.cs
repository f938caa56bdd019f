/*
 * A task row read from a JSON description. After deserialization it looks up its named parts and
 * exposes the name, description and current/total value texts. The value texts come from the state
 * item, so they stay null when that part is missing. addIcon needs the icon background that
 * deserialization finds.
 */
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using ni.utils.ui;

namespace ni.ui.controls
{
    public class LevelTaskItemControl : MeshAnimator
    {
        protected static readonly Str str_taskName = Str.create("taskName");
        protected static readonly Str str_taskDescription = Str.create("taskDescription");
        protected static readonly Str str_iconBackName = Str.create("iconBack");

        protected static readonly Str str_taskStateItem = Str.create("taskStateItem");
        protected TextSeparatorTextItem myTaskStateItem;

        protected static readonly Str str_readyCheckBox = Str.create("checkBox");
        
        protected BaseObject myIconBack;
        protected TextObjectTMP myTaskName, myCurrentValue, myTotalValue, myTaskDescription;
        public TextObjectTMP TaskName => myTaskName;
        public TextObjectTMP CurrentValue => myCurrentValue;
        public TextObjectTMP TotalValue => myTotalValue;
        public TextObjectTMP TaskDescription => myTaskDescription;

        /// <summary>
        /// Parts are looked up only after the base class has read the description. A part found
        /// under one of these names but of another type makes its cast throw.
        /// </summary>
        public override void unSerializeExtra(JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);
            
            myIconBack = getPart(str_iconBackName);
            myTaskName = (TextObjectTMP) getPart(str_taskName);
            
            myTaskStateItem = (TextSeparatorTextItem) getPart(str_taskStateItem);
            if (myTaskStateItem != null)
            {
                myCurrentValue = myTaskStateItem.CurrentValue;
                myTotalValue = myTaskStateItem.TotalValue;
            }
            
            myTaskDescription = (TextObjectTMP) getPart(str_taskDescription);
        }

        public void addIcon(MeshAnimator icon)
        {
            UIUtils.addIcon(myIconBack, icon);
        }
    }
}
