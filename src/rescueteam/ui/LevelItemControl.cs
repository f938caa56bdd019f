/*
 * Row for the level archive: after creation it finds its child parts by name and exposes the title
 * text and both buttons, while the stars and the completion percent are set through its methods.
 */
using ni.ui.controls;
using ni.animation.mesh;
using ni.game.based.text;
using ni.utils.str;

namespace rescueteam.ui
{
    public class LevelItemControl : MultilineItemControl
    {
        protected override Str ItemName { get; } = Str.create("level.item");

        private MeshAnimator Back { get; set; }
        private MeshAnimator Stars { get; set; }
        private TextObjectTMP CompletingPercentText { get; set; }
        public TextObjectTMP LevelName { get; private set; }
        public ButtonControl InfoButton { get; private set; }
        public ButtonControl ReplayButton { get; private set; }

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            Back = findChildByNameAndTypeDeep<MeshAnimator>("back");
            Stars = findChildByNameAndTypeDeep<MeshAnimator>("stars");
            CompletingPercentText = findChildByNameAndTypeDeep<TextObjectTMP>("completingPercent");
            LevelName = findChildByNameAndTypeDeep<TextObjectTMP>("levelName");
            InfoButton = findChildByNameAndTypeDeep<ButtonControl>("infoButton");
            ReplayButton = findChildByNameAndTypeDeep<ButtonControl>("replayButton");
        }

        public void setPercent(float percent)
        {
            CompletingPercentText.setText(StringUtils.floatToPercentString(percent));
        }

        /// <summary>
        /// The star count is used directly as the stars sequence index. The background uses
        /// sequence 0 for 4 or more stars, 1 for exactly 3 and 2 for fewer: 5 stars gives 0 and 2
        /// stars gives 2.
        /// </summary>
        public void setStarsCount(int count)
        {
            Stars.setSequence(count, SequenceSwitchType.Force);
            if (count >= 4)
                Back.setSequence(0, SequenceSwitchType.Force);
            else if (count >= 3)
                Back.setSequence(1, SequenceSwitchType.Force);
            else
                Back.setSequence(2, SequenceSwitchType.Force);
        }
    }
}
