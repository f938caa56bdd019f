/*
 * Gives a button its visuals on top of ButtonBaseControl's state machine. On creation it picks a
 * "back" animator, or the button itself, and chooses one of three display modes. With six
 * sequences, each state selects a sequence. With a four-frame sequence, each state selects a
 * frame. Otherwise the back and children are tinted with the state's HSBA. Every state change also
 * lowers or raises the children by YStep on entering or leaving down, and plays click and hover
 * sounds. An optional delegate sees every state change.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.controls
{
    public abstract class ButtonControlClass : ButtonControl
    {
        /// <summary>
        /// Creates the button from its animator JSON by name and runs onObjectCreated, which also
        /// sets the initial up state.
        /// </summary>
        public static ButtonControl build(Str animatorName)
        {
            ButtonControl control = AnimatorRegistry.createFromJson<ButtonControl>(animatorName);
            construct(control);
            return control;
        }

        public static void construct(ButtonControl control)
        {
            control.onObjectCreated();
        }
    }

    public class ButtonControl : ButtonBaseControl
    {
        public static readonly Str str_defaultDisabledKey = Str.create("%disabled%");

        public delegate void OnSetStateDelegate(NIButtonStates previousState,
            NIButtonStates currentState);

        private ButtonControl.OnSetStateDelegate myOnSetStateDelegate;

        private MeshAnimator myButtonBack;

        private bool isSequenceBased;
        private bool myWasDown;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            // The child named "back" carries the state visuals; without one the button itself is
            // used.
            myButtonBack = findChildByNameAndTypeDeep<MeshAnimator>("back");
            if (myButtonBack == null)
            {
                myButtonBack = this;
            }

            // Exactly six sequences selects sequence-per-state mode, and that choice then steers
            // visualizeState, moveButtonChild and the enable and disable alpha changes.
            isSequenceBased = myButtonBack.getAllSequences().GetCount() == 6;
            // Forces an initial redraw, since the base leaves the state at none after creation.
            setState(NIButtonStates.up);
        }

        protected override void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
            visualizeState(currentState);
            // myWasDown records whether children are currently lowered, so they move by -YStep
            // once on entering down and by +YStep once on leaving it; for example down to hover
            // moves them back up by 0.02.
            if (!myWasDown && currentState == NIButtonStates.down)
            {
                myWasDown = true;
                moveButtonChild(-YStep);
            }
            else if (myWasDown && currentState != NIButtonStates.down)
            {
                myWasDown = false;
                moveButtonChild(YStep);
            }

            if (myOnSetStateDelegate != null)
            {
                myOnSetStateDelegate(previousState, currentState);
            }
        }

        protected virtual void moveButtonChild(float deltaY)
        {
            forEachChildren<BaseObject>((child) =>
            {
                // In sequence-per-state mode the back is not moved, as its own sequence already
                // shows the pressed look.
                if (isSequenceBased && child == myButtonBack)
                {
                    return true;
                }

                var childPos = child.transform.localPosition;
                child.transform.localPosition = childPos.withY(childPos.y + deltaY);
                // Transform and TransformDataComponent are both updated so the stored position
                // matches the one shown.
                child.TransformDataComponent.SetY(childPos.y + deltaY);
                return true;
            }, true);
        }

        protected virtual void  visualizeState(NIButtonStates currentState)
        {
            // The state is cast to an int and used as a sequence or frame index, so the order of
            // NIButtonStates must match the art.
            Vector4 hsba = getButtonHSBA(currentState);
            if (isSequenceBased)
            {
                myButtonBack.setSequence((int) currentState, SequenceSwitchType.Force);
                setChildrenHSBA(hsba);
                return;
            }
            if (myButtonBack.getCurrentSequence().myFrames.Length == 4) // 4 states per sequence
            {
                myButtonBack.setFrame((int)currentState);
                setChildrenHSBA(hsba);
                return;
            }

            // Tint mode: the back takes the state's HSBA directly and needs updateShader for it to
            // show.
            myButtonBack.HSBA = hsba;
            myButtonBack.updateShader();
            setChildrenHSBA(hsba);
        }

        private void setChildrenHSBA(Vector4 hsba)
        {
            forEachChildren<BaseObject>((child) =>
            {
                if (child == myButtonBack)
                {
                    return true;
                }

                // Text children only take the alpha component; other children get the HSBA as a
                // parent tint and refresh their shader.
                if (child is TextObjectTMP textObject)
                {
                    textObject.setAlpha(hsba.w);
                }
                else
                {
                    child.setParentHSBA(hsba);
                    child.updateShader();
                }

                return true;
            }, true);
        }

        protected Vector4 getButtonHSBA(NIButtonStates currentState)
        {
            switch (currentState)
            {
                case NIButtonStates.hover:
                    return myHoverHSBA;
                case NIButtonStates.disabled:
                    return myDisabledHSBA;
                case NIButtonStates.down:
                    return myDownHSBA;
                // Up, none and any other state use the renderer's default HSBA, so they show no
                // tint.
                default:
                    return RendererHolder.DefaultHSBA;
            }
        }

        public void addOnSetStateDelegate(ButtonControl.OnSetStateDelegate onSetStateDelegate)
        {
            myOnSetStateDelegate += onSetStateDelegate;
        }

        protected override void onBeforeClick()
        {
            base.onBeforeClick();
            // The click sound plays on mouse press, from onBeforeClick, not when the click fires;
            // the default is used when no sound is configured.
            if (!Str.isNullOrEmpty(myClickSound))
            {
                GameContext.audioManager.QueueSound(myClickSound, false, 2, false);
            }
            else
            {
                GameContext.audioManager.QueueSound(ConfigConstants.DefaultButtonClickSound(), false, 2, false);
            }
        }

        public override void bubbleHoverEnterEvent(IEvent hoverEnterEvent)
        {
            base.bubbleHoverEnterEvent(hoverEnterEvent);
            // The base has already handled the disabled case, and no hover sound plays then.
            if (!myEnabled)
            {
                return;
            }
            if (!string.IsNullOrEmpty(myHoverSound))
            {
                // A custom hover sound is played by name, while the default is queued.
                GameContext.audioManager.PlaySoundByName(myHoverSound, false, 2, false);
            }
            else
            {
                GameContext.audioManager.QueueSound(ConfigConstants.DefaultButtonHoverSound(), false, 2, false);
            }
        }

        public void disableButton()
        {
            setButtonEnabled(false);
            // In sequence-per-state mode children are also faded to half alpha, as tinting alone
            // is not used there; enableButton restores alpha 1.
            if (isSequenceBased)
            {
                forEachChildren<BaseObject>((child) =>
                {
                    if (child == myButtonBack)
                    {
                        return true;
                    }

                    child.setAlpha(0.5F);
                    return true;
                });
            }
        }
        
        public void enableButton()
        {
            setButtonEnabled(true);
            if (isSequenceBased)
            {
                forEachChildren<BaseObject>((child) =>
                {
                    if (child == myButtonBack)
                    {
                        return true;
                    }

                    child.setAlpha(1F);
                    return true;
                });
            }
        }
    }
}
