/*
 * A task row that also finds its checkbox part after deserialization; complete switches that part
 * to the work1 sequence and does nothing when the part is missing.
 */
using ni.animation.mesh;
using ni.game.logic;
using ni.serialization;

namespace ni.ui.controls
{
    public class SubTaskItemControl : LevelTaskItemControl
    {
        private MeshAnimator checkBoxMA;
        public override void unSerializeExtra(JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);
            checkBoxMA = (MeshAnimator) getPart(str_readyCheckBox);
        }

        public void complete()
        {
            if (checkBoxMA != null)
            {
                checkBoxMA.setSequence(SystemStrings.str_work1, SequenceSwitchType.Normal);
            }
        }
    }
}
