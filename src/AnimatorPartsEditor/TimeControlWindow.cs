/*
 * Builds a vertical debug panel that controls game time. It has a pause toggle, six fixed speed
 * buttons and a numeric box bound to TimeManager's gameplay multiplier. The speed buttons go
 * through SetSpeed, which writes the multiplier and then echoes it into the box, so the box keeps
 * showing the value in use. Typing into the box writes the multiplier back directly. The local
 * button handlers capture buttonItem and myTime, so they depend on onObjectCreated having assigned
 * both before any press.
 */
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using ni.ui.controls;
using ni.utils.str;

namespace AnimatorPartsEditor
{
    public class TimeControlWindow : VerticalLayoutPanel
    {
        private EditBoxControl myTime;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            this.NeedRepack = false;

            // The "rbg3" animator is tinted to 0.5 on all four channels before updateShader is
            // called. It is then started on sequence 0 and added with addBack ahead of the panel's
            // rows.
            MeshAnimator meshAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"));
            meshAnimator.RGBT = new UnityEngine.Vector4(0.5f, 0.5f, 0.5f, 0.5f);
            meshAnimator.updateShader();
            meshAnimator.setSequence(0, SequenceSwitchType.Normal);
            this.addBack(meshAnimator);

            this.AddTextItem(strTitleFont, "Time Control", out _);

            ButtonItem buttonItem = null;

            // The label is picked from the current cheat pause state, so a panel opened while
            // paused starts with "Resume". TogglePause rewrites the label after each press.
            buttonItem = this.addButtonItem(strButtonFont, global::App.TimeManager.PauseByCheatManager ? "Resume" : "Pause", 2.2f, 0.28f, TogglePause, out _);

            this.addButtonItem(strButtonFont, "0.1", 2.2f, 0.28f, SetSpeedPointOne, out _);

            this.addButtonItem(strButtonFont, "0.5", 2.2f, 0.28f, SetSpeedHalf, out _);

            this.addButtonItem(strButtonFont, "1", 2.2f, 0.28f, SetSpeedOne, out _);

            this.addButtonItem(strButtonFont, "1.5", 2.2f, 0.28f, SetSpeedOneAndHalf, out _);

            this.addButtonItem(strButtonFont, "2", 2.2f, 0.28f, SetSpeedTwo, out _);

            this.addButtonItem(strButtonFont, "10", 2.2f, 0.28f, SetSpeedTen, out _);

            // The box has a minimum of zero and a 0.01 step, rounds to two places, and starts from
            // the multiplier that is current when the panel is built.
            this.myTime = EditBoxControlClass.build("myTime", 2.2f, 0.28f, false, true);
            this.myTime.HasInputField = true;
            this.myTime.IsWheelEnabled = true;
            this.myTime.setRoundValue(2);
            this.myTime.setStep(0.01f);
            this.myTime.setMinValue(0f, true);
            this.myTime.setValue(global::App.TimeManager.GetGameplayMultiplier(), true);
            // Edits in the box go straight to TimeManager and skip SetSpeed, because the box
            // already holds the new value.
            this.myTime.setOnValueChangeDelegate(delegate (float value)
            {
                global::App.TimeManager.SetGameplayMultiplier(value);
            });
            this.addContainerItem(this.myTime);

            // Layout runs once, after every row has been added.
            this.layout();

            void TogglePause(ButtonBaseControl h)
            {
                // The flag is flipped, then read back for the label, so the text matches whatever
                // state TimeManager ends up holding.
                global::App.TimeManager.SetPauseByCheatManager(!global::App.TimeManager.PauseByCheatManager);
                buttonItem.getTextObject().setText(global::App.TimeManager.PauseByCheatManager ? "Resume" : "Pause", "");
            }

            void SetSpeedPointOne(ButtonBaseControl h)
            {
                this.SetSpeed(0.1f);
            }

            void SetSpeedHalf(ButtonBaseControl h)
            {
                this.SetSpeed(0.5f);
            }

            void SetSpeedOne(ButtonBaseControl h)
            {
                this.SetSpeed(1.0f);
            }

            void SetSpeedOneAndHalf(ButtonBaseControl h)
            {
                this.SetSpeed(1.5f);
            }

            void SetSpeedTwo(ButtonBaseControl h)
            {
                this.SetSpeed(2f);
            }

            void SetSpeedTen(ButtonBaseControl h)
            {
                this.SetSpeed(10f);
            }
        }

        /// <summary>
        /// Shared by all six speed buttons. Pressing "1.5", for example, sets the multiplier to 1.5
        /// and moves the box to 1.5 as well.
        /// </summary>
        private void SetSpeed(float h)
        {
            global::App.TimeManager.SetGameplayMultiplier(h);
            this.myTime.setValue(h, true);
        }

        /// <summary>
        /// Wraps addTextItem with the fixed 2.2 by 0.28 row size that every row in this panel uses.
        /// </summary>
        public ni.ui.NIContainer AddTextItem(Str h, string j, out ni.game.based.text.TextObjectTMP m)
        {
            return this.addTextItem(h, j, 2.2f, 0.28f, out m);
        }

        /// <summary>
        /// Same fixed row size as the other items, but this overload returns the button control and
        /// has no out parameter.
        /// </summary>
        public ButtonControl AddButton(Str h, string j, ButtonBaseControl.onButtonPressed m)
        {
            return this.addButtonItem(h, j, 2.2f, 0.28f, m);
        }

        /// <summary>
        /// Sets the text exactly as given, then re-lays out the item without moving it.
        /// </summary>
        private void SetItemText(global::ni.game.based.text.TextObjectTMP h, ni.ui.controls.TextItem j, string m)
        {
            h.setTextAsIs(m);
            j.layoutPreservingPosition();
        }
    }
}
