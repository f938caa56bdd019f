/*
 * Shows a toggle as a ButtonBaseControl whose frame encodes both the button state and the checked
 * flag. A click flips the flag in onClick before listeners run. Each state change or setChecked
 * redraws the frame. Press and hover play checkbox sounds.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using TMPro;
using UnityEngine;

namespace ni.ui.controls
{
    public abstract class CheckboxControlClass : CheckboxControl
    {
        public static CheckboxControl build(Str animatorName, bool gameplayTime)
        {
            CheckboxControl control = AnimatorRegistry.createFromJson<CheckboxControl>(animatorName, gameplayTime);
            construct(control);
            return control;
        }

        public static void construct(CheckboxControl control)
        {
            control.onObjectCreated();
        }
    }

    public class CheckboxControl : ButtonBaseControl
    {
        private bool myChecked;
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            registerHoverCollider(getCollider());
        }
        
        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);
            // Reads the block-repeated-click flag again in this subclass's own unserialize step.
            myBlockRepeatedClick = serializer.getBool("myBlockRepeatedClick", false);
        }

        protected int _getCurrentState()
        {
            // Negative states such as none show the up frame. Checked states use the second set of
            // four frames, so a state with value 1 while checked shows frame 5.
            int enumValue = (int) getCurrentState();
            if (enumValue < 0)
            {
                enumValue = 0;// none - for checkbox is up 
            }
            if (myChecked)
            {
                enumValue += 4;
            }
            return enumValue;
        }
        
        protected override void onBeforeClick()
        {
            // Plays on mouse press; unlike ButtonControl it does not call the base hook.
            if (!Str.isNullOrEmpty(myClickSound))
            {
                GameContext.audioManager.QueueSound(myClickSound, false, 0, false);
            }
            else
            {
                GameContext.audioManager.QueueSound(ConfigConstants.DefaultCheckboxClickSound(), false, 0, false);
            }
        }

        protected override void onClick()
        {
            // Toggling here runs before the action delegates, so listeners read the new value
            // through isChecked.
            setChecked(!myChecked);
        }

        protected override void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
            updateSprite();
        }

        private void updateSprite()
        {
            setFrame(_getCurrentState());
        }

        public void setChecked(bool isChecked)
        {
            myChecked = isChecked;
            updateSprite();
        }

        public bool isChecked()
        {
            return myChecked;
        }

        public override void bubbleHoverEnterEvent(IEvent hoverEnterEvent)
        {
            // Returns before calling the base, so a disabled checkbox never runs the
            // disabled-hover delegate.
            if (!myEnabled)
            {
                return;
            }
            base.bubbleHoverEnterEvent(hoverEnterEvent);
            
            if (!string.IsNullOrEmpty(myHoverSound))
            {
                GameContext.audioManager.PlaySoundByName(myHoverSound, false, 0, false);
            }
            else
            {
                GameContext.audioManager.QueueSound(ConfigConstants.DefaultCheckboxHoverSound(), false, 0, false);
            }
        }
    }
}
