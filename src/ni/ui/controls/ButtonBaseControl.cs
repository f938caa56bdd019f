/*
 * Runs a clickable mesh-animated control through its input states and turns each click into
 * callbacks and events. Mouse hover and press events from the event system move the button through
 * setState, and subclasses react in onSetState. A left click, or an optional keyboard shortcut
 * registered in onObjectCreated, runs createClickJob. That call runs the onClick hook, then the
 * action delegates, and, when BUTTON_ACTION is set, an ActionEvent. The enabled flag gates almost
 * every path, and block-repeated-click disables the button on each click. Disabled-hover popups
 * read their title and description keys from the entity's BlackboardComponent at hover time.
 */
using System;
using App;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.serialization;
using ni.ui.alignment;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace ni.ui.controls
{
    public class ButtonBaseControl : MeshAnimator
    {
        /// <summary>
        /// Signature shared by the click, hover-enter, hover-leave and disabled-hover callbacks;
        /// each receives the button that raised it.
        /// </summary>
        public delegate void onButtonPressed(ButtonBaseControl self);
        /// <summary>
        /// Default tint offsets per state. ButtonControl applies them for hover, disabled and down,
        /// and serialize skips any value still equal to its default.
        /// </summary>
        public static readonly Vector4 defaultHoverHSBA = new Vector4(0, 0, 0.3f,1);
        public static readonly Vector4 defaultDisabledHSBA = new Vector4(0,-0.80f,-0.60f,1);
        public static readonly Vector4 defaultDownHSBA = new Vector4(0, 0, 0.20f, 1f);
        /// <summary>
        /// Distance ButtonControl moves its children down when the button goes down, and back up
        /// when it leaves the down state.
        /// </summary>
        public const float YStep = 0.02f;
        /// <summary>
        /// When non-empty, every click also fires an ActionEvent carrying this string through the
        /// event router; it is saved under "buttonAction".
        /// </summary>
        public string BUTTON_ACTION = string.Empty;
        /// <summary>
        /// When true, each click disables the button, so further clicks and shortcuts are ignored
        /// until setButtonEnabled(true) is called.
        /// </summary>
        public bool myBlockRepeatedClick = false;
        protected string myHoverSound;
        protected Str myClickSound;
        private onButtonPressed myActionDelegate;
        private onButtonPressed myHoverDelegate;
        protected onButtonPressed myDisabledHoverDelegate;
        protected onButtonPressed myHoverLeaveDelegate;
        /// <summary>
        /// Changed only through setState, so onSetState hooks run only on a real change of state.
        /// </summary>
        private NIButtonStates myCurrentState = NIButtonStates.none;
        protected bool myEnabled = true;
        protected Vector4 myHoverHSBA = defaultHoverHSBA;
        protected Vector4 myDisabledHSBA = defaultDisabledHSBA;
        protected Vector4 myDownHSBA = defaultDownHSBA;
        private static readonly Str str_descriptionIfDisabled = Str.create("disabledKey");
        private static readonly Str str_titleKey = Str.create("titleKey");
        /// <summary>
        /// Built in onObjectCreated and kept so the destroy handler unregisters the same action
        /// name it registered.
        /// </summary>
        private Str myShortcutActionName;

        public KeyCode myKeyCode = KeyCode.None;

        /// <summary>
        /// Registers a copy-shortcut handler that writes the text of every TextObjectTMP among
        /// getChildren() to the Unity log at error level.
        /// </summary>
        public ButtonBaseControl()
        {
            addShortcutDelegate(Clipboard.CLIPBOARD_COPY, () =>
            {
                var children = getChildren();
                for (int index = 0; index < children.GetCount(); index++)
                {
                    BaseObject child = children.GetItem(index);
                    if (child is TextObjectTMP textObject)
                    {
                        Debug.LogError("COPY ButtonBaseControl: " + textObject.myText);
                    }
                }
            });
        }

        public NIButtonStates getCurrentState()
        {
            return myCurrentState;
        }

        public void setBlockRepeatedClick(bool blockRepeatedClick)
        {
            myBlockRepeatedClick = blockRepeatedClick;
        }

        public void addListener(onButtonPressed handler)
        {
            // Combines with existing handlers, whereas setListener replaces them all and
            // removeAllListeners drops them.
            myActionDelegate += handler;
        }

        public void setListener(onButtonPressed handler)
        {
            myActionDelegate = handler;
        }

        public void setHoverEnterListener(onButtonPressed handler)
        {
            myHoverDelegate = handler;
        }

        public void setHoverLeaveListener(onButtonPressed handler)
        {
            myHoverLeaveDelegate = handler;
        }

        public void removeListener(onButtonPressed handler)
        {
            myActionDelegate -= handler;
        }

        public void removeAllListeners()
        {
            myActionDelegate = null;
        }

        /// <summary>
        /// Shows the first frame of "idle0", registers the collider for hover events, and pauses
        /// the delta-time updater and turns off its updates. onObjectCreated calls this; ButtonItem
        /// and CheckboxItem also call it on controls they build.
        /// </summary>
        public void initialize()
        {
            setSequence(Str.create("idle0"));
            setFrame(0);
            registerHoverCollider(getCollider());
            setCalcVars(this);
            DeltaTimeUpdaterComponent.SetPaused(true);
            DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
        }

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            // With a key code set, an object named "ok" with KeyCode.Return gets the action name
            // "okReturn", bound to that key combination.
            if (myKeyCode != KeyCode.None)
            {
                myShortcutActionName = Str.create(name + myKeyCode.ToString());
                GameContext.shortcutManager.registerShortcutCombination(myKeyCode, myShortcutActionName);
                // The shortcut takes the same click path as a mouse click but skips the down state
                // and onBeforeClick, and it does nothing while disabled. The last lambda keeps it
                // available only while the object still exists and is active and enabled.
                GameContext.shortcutManager.registerShortcutAction(myShortcutActionName, () =>
                {
                    if (!myEnabled)
                    {
                        return;
                    }
                    if (myBlockRepeatedClick)
                    {
                        setButtonEnabled(false);
                    }
                    createClickJob();
                }, () => this != null && isActiveAndEnabled, false);
            }

            // Only the shortcut action is unregistered on destroy; the key combination
            // registration is left to the shortcut manager.
            addDestroyHandler(new HookHandler(() =>
            {
                if (myKeyCode != KeyCode.None)
                {
                    GameContext.shortcutManager.unRegisterShortcutAction(myShortcutActionName);
                }
            }));
            initialize();
            setButtonEnabled(true);
        }

        public override void serialize(JsonSerializer serializer)
        {
            // Writes only non-default values, so a button with default settings adds nothing
            // beyond the base fields. Vectors are stored as JsonUtility strings.
            base.serialize(serializer);
            if (!String.IsNullOrEmpty(myHoverSound))
            {
                serializer.add("hoverSound", myHoverSound);
            }

            if (!String.IsNullOrEmpty(BUTTON_ACTION))
            {
                serializer.add("buttonAction", BUTTON_ACTION);
            }

            if (!Str.isNullOrEmpty(myClickSound))
            {
                serializer.add("clickSound", myClickSound);
            }
            if (myHoverHSBA != defaultHoverHSBA)
            {
                serializer.add("hoverHSBA", JsonUtility.ToJson(myHoverHSBA));
            }
            if (myDisabledHSBA != defaultDisabledHSBA)
            {
                serializer.add("disabledHSBA", JsonUtility.ToJson(myDisabledHSBA));
            }
            if (myDownHSBA != defaultDownHSBA)
            {
                serializer.add("downHSBA", JsonUtility.ToJson(myDownHSBA));
            }

            if (myBlockRepeatedClick)
            {
                serializer.add("myBlockRepeatedClick", myBlockRepeatedClick);
            }

            if (myKeyCode != KeyCode.None)
            {
                serializer.add("myKeyCode", myKeyCode.stringFromKeyCode());
            }
        }

        public override void unSerialize(JsonSerializer serializer)
        {
            base.unSerialize(serializer);
            // Reads the keys written by serialize. Missing HSBA keys keep the current values,
            // missing strings become empty, and a missing key code passes an empty string to
            // keyCodeFromString.
            myHoverHSBA = serializer.getVector4("hoverHSBA", myHoverHSBA);
            myDisabledHSBA = serializer.getVector4("disabledHSBA", myDisabledHSBA);
            myDownHSBA = serializer.getVector4("downHSBA", myDownHSBA);
            BUTTON_ACTION = serializer.getString("buttonAction", "");
            myHoverSound = serializer.getString("hoverSound", "");
            myClickSound = serializer.getStr("clickSound");
            myBlockRepeatedClick = serializer.getBool("myBlockRepeatedClick", false);
            myKeyCode = serializer.getString("myKeyCode", string.Empty).keyCodeFromString();
        }

        public override void unSerializeExtra(JsonSerializer serializer)
        {
            // Performs the same reads as unSerialize after the base extra step, so both load paths
            // end with the same button settings.
            base.unSerializeExtra(serializer);
            myHoverHSBA = serializer.getVector4("hoverHSBA", myHoverHSBA);
            myDisabledHSBA = serializer.getVector4("disabledHSBA", myDisabledHSBA);
            myDownHSBA = serializer.getVector4("downHSBA", myDownHSBA);
            BUTTON_ACTION = serializer.getString("buttonAction", "");
            myHoverSound = serializer.getString("hoverSound", "");
            myClickSound = serializer.getStr("clickSound");
            myBlockRepeatedClick = serializer.getBool("myBlockRepeatedClick", false);
            myKeyCode = serializer.getString("myKeyCode", string.Empty).keyCodeFromString();
        }

        public bool isButtonEnabled()
        {
            return myEnabled;
        }

        public bool isHovered()
        {
            return myCurrentState == NIButtonStates.hover;
        }

        public bool isPressed()
        {
            return myCurrentState == NIButtonStates.down;
        }

        /// <summary>
        /// Hook called after every real state change with the old and new state; ButtonControl and
        /// CheckboxControl redraw here.
        /// </summary>
        protected virtual void onSetState(NIButtonStates previousState, NIButtonStates currentState)
        {
        }
        
        /// <summary>
        /// Hook run on a left mouse press while enabled, just after the state goes to down and
        /// before any click is fired.
        /// </summary>
        protected virtual void onBeforeClick()
        {
        }

        public void setState(NIButtonStates state)
        {
            if (myCurrentState != state)
            {
                NIButtonStates previousState = myCurrentState;
                myCurrentState = state;
                onSetState(previousState, myCurrentState);
            }
        }

        public override void bubbleLeftClickEvent(IEvent leftClickEvent)
        {
            if (myEnabled)
            {
                // The click may disable the button, through block-repeated-click or a listener, so
                // the flag is checked again. Setting hover then would overwrite the disabled
                // state.
                createClickJob();
                if (myEnabled)
                {
                    setState(NIButtonStates.hover);
                }
            }
        }

        public override void bubbleMousePressEvent(bool isLeftMouse, bool isPressed, IEvent evt)
        {
            // Only the press is handled here; the click itself arrives later through
            // bubbleLeftClickEvent.
            if (isLeftMouse && isPressed && myEnabled)
            {
                setState(NIButtonStates.down);
                onBeforeClick();
            }
        }

        /// <summary>
        /// Hook run first in createClickJob, before any listener, so a change made here, such as
        /// the checkbox toggle, is already visible to listeners.
        /// </summary>
        protected virtual void onClick()
        {
            
        }
        
        public void createClickJob()
        {
            // Logs the action name and concrete type through the player logger, if one is
            // available.
            GameContext.GetLogger(LogLevel.player)?.Log("blue","button action name: " + BUTTON_ACTION + " type: " + GetType());

            if (myBlockRepeatedClick)
            {
                setButtonEnabled(false);
            }
            onClick();
            
            // ButtonClickedEvent is fired only when at least one action delegate is attached; the
            // ActionEvent below does not depend on delegates.
            if (myActionDelegate != null)
            {
                myActionDelegate(this);
                ButtonClickedEvent.fire(this);
            }

            if (!String.IsNullOrEmpty(BUTTON_ACTION))
            {
                GameContext.eventRouter.fireEvent(new ActionEvent(BUTTON_ACTION, this));
            }
        }

        /// <summary>
        /// With changeState false only the flag changes, and the visual state is left for the
        /// caller to manage.
        /// </summary>
        public void setButtonEnabled(bool isEnabled, bool changeState = true)
        {
            if (myEnabled != isEnabled)
            {
                myEnabled = isEnabled;
                if (changeState)
                {
                    setState(isEnabled ? NIButtonStates.up : NIButtonStates.disabled);
                }
            }
            // Covers a button that was already disabled but whose state drifted, for example
            // disabled with changeState false while hovered; disabling it again forces the
            // disabled state.
            if (!myEnabled)
            {
                if (getCurrentState() != NIButtonStates.disabled)
                {
                    if (changeState)
                    {
                        setState(NIButtonStates.disabled);
                    }
                }
            }
        }

        public override void bubbleHoverEnterEvent(IEvent hoverEnterEvent)
        {
            // Disabled buttons keep their state and only run the disabled-hover delegate, which
            // setDisabledInfoOnHover uses to show a popup.
            if (!myEnabled)
            {
                myDisabledHoverDelegate?.Invoke(this);
                return;
            }

            myHoverDelegate?.Invoke(this);
            setState(NIButtonStates.hover);
        }

        public override void bubbleHoverLeaveEvent(IEvent hoverLeaveEvent)
        {
            // Runs even when disabled, so a popup opened by the disabled-hover delegate is still
            // hidden on leave.
            myHoverLeaveDelegate?.Invoke(this);
            if (!myEnabled)
            {
                return;
            }

            setState(NIButtonStates.up);
        }

        public void setDisabledHSBA(Vector4 newHSBA)
        {
            myDisabledHSBA = newHSBA;
        }

        public void setHoverHSBA(Vector4 newHSBA)
        {
            myHoverHSBA = newHSBA;
        }

        public void setDownHSBA(Vector4 newHSBA)
        {
            myDownHSBA = newHSBA;
        }

        /// <summary>
        /// The popup, entity and blackboard are captured once here; the keys are read from the
        /// blackboard on each hover, so later setTitle or setDisabledDescription calls take effect.
        /// </summary>
        public void setDisabledInfoOnHover(Str titleKey,  Str descriptionKey)
        {
            LevelInfoPopup popup = GameContext.GetBootManager().getLevelInfoPopup();
            var entity = getEntity();
            var blackboard = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            setDisabledDescriptionOnHover(titleKey, descriptionKey);
            myDisabledHoverDelegate = (self) =>
            {
                var disabledDescriptionKey = blackboard.GetStr(str_descriptionIfDisabled);
                // No popup appears unless a description key is stored on the blackboard.
                if (disabledDescriptionKey != null)
                {
                    var disabledTitleKey = blackboard.GetStr(str_titleKey);
                    var popupPosition  = transform.position;
                    // Shifts the popup right by half the button width, from the button's world
                    // position.
                    popupPosition.x += getWindowWidth()/2;
                    popup.showPopupWithTitleAndDescription(entity, disabledTitleKey, disabledDescriptionKey, popupPosition, true);
                }
            };

            // Replaces any handler set with setHoverLeaveListener.
            myHoverLeaveDelegate = (self) => { popup.hidePopup(true); };
        }

        public void setTitle(Str title)
        {
            getEntity().getComponent<BlackboardComponent>(BlackboardComponent.index).SetStr(str_titleKey, title);
        }
        
        public void setDisabledDescription(Str descriptionKey)
        {
            getEntity().getComponent<BlackboardComponent>(BlackboardComponent.index).SetStr(str_descriptionIfDisabled, descriptionKey);
        }

        public void setDisabledDescriptionOnHover(Str title, Str description)
        {
            var blackboard = getEntity().getComponent<BlackboardComponent>(BlackboardComponent.index);
            blackboard.SetStr(str_descriptionIfDisabled, description);
            blackboard.SetStr(str_titleKey, title);
        }
        /// <summary>
        /// Only the disabled-hover delegate is cleared; the hover-leave delegate set alongside it
        /// still hides the popup on leave.
        /// </summary>
        public void removeDisabledDescriptionOnHover()
        {
            myDisabledHoverDelegate = null;
        }
    }
}
