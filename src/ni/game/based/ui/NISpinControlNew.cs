/*
 * A numeric spin control whose value changes through its up/down buttons, the mouse wheel,
 * clipboard copy/paste shortcuts, or a text field shown on click. Limits, step, rounding, cycling
 * and the label come from unSerializeExtra, and onObjectCreated then finds the named children and
 * wires listeners. Every change that goes through updateValue gets the same handling: an optional
 * update delegate replaces limit handling, otherwise the value wraps or is clamped. It then shows
 * the value rounded and notifies the change delegate. myValueText is found in onObjectCreated, so
 * value setters need that call to have run first.
 */
using App;
using ni.animation.mesh;
using ni.events;
using ni.game.based.text;
using ni.serialization;
using ni.ui;
using ni.ui.controls;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based.ui
{
    public class NISpinControlNew : MeshAnimator
    {
        /// <summary>
        /// Notified with the final value after each updateValue.
        /// </summary>
        public delegate void OnValueChangeDelegate(float value);

        /// <summary>
        /// When set, its return value replaces the value, and no clamping or wrapping is done.
        /// </summary>
        public delegate float OnValueUpdateDelegate(float value);
        private TextObjectTMP myValueText;

        private MeshAnimator mySpinBack;

        private Str myLabel;
        private float myValue;
        private float myStep;
        private float myMaxValue;
        private float myMinValue;
        /// <summary>
        /// Digits passed to roundXdigits for display only. It defaults to 1 when loaded.
        /// </summary>
        private int myRoundValue;

        /// <summary>
        /// Scroll input changes the value only while this is true. It is loaded as true unless the
        /// data says otherwise.
        /// </summary>
        public bool IsWheelEnabled;

        /// <summary>
        /// While true, the text field is visible and the wheel is ignored.
        /// </summary>
        private bool myIsInputMode  = false;
        /// <summary>
        /// When set, going past one limit jumps to the other instead of stopping.
        /// </summary>
        private bool myIsCycle;

        private OnValueChangeDelegate myValueChangeDelegate;
        private OnValueUpdateDelegate myValueUpdateDelegate;

        private ButtonControl myDropdownButtonUp;
        private ButtonControl myDropdownButtonDown;

        private InputFieldObject mySpinInputField;

        /// <summary>
        /// Kept so setReadOnly can remove the click handler and later add it back.
        /// </summary>
        private IListenerHolder myClickEventListener;

        /// <summary>
        /// Paste goes through updateValue, so a pasted value is clamped or wrapped and the change
        /// delegate fires.
        /// </summary>
        private void enableCoppyShortcuts()
        {
            addShortcutDelegate(Clipboard.CLIPBOARD_COPY, () =>
            {
                Clipboard.Float = myValue;
            });
            addShortcutDelegate(Clipboard.CLIPBOARD_INSERT, () =>
            {
                myValue = Clipboard.Float;
                updateValue();
            });
        }

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            enableCoppyShortcuts();

            if (!Str.isNullOrEmpty(myLabel))
            {
                findChildByNameAndTypeDeep<TextObjectTMP>("Label").setText(myLabel.String);
            }

            // The "Text" child is required, since every value update writes to it.
            myValueText = findChildByNameAndTypeDeep<TextObjectTMP>("Text");

            myDropdownButtonDown = findChildByNameAndTypeDeep<ButtonControl>("SpinButtonDown");
            if(myDropdownButtonDown != null)
            {
                myDropdownButtonDown.addListener((btn) =>
                {
                    decValue();
                });
            }
        
            myDropdownButtonUp = findChildByNameAndTypeDeep<ButtonControl>("SpinButtonUp");
            if(myDropdownButtonUp != null)
            {
                myDropdownButtonUp.addListener((btn) =>
                {
                    incValue();
                });
            }
        
            mySpinBack = findChildByNameAndTypeDeep<MeshAnimator>("SpinBack");
            // Any left click turns input mode on only if the pointer is over this control and over
            // neither spin button. Otherwise input mode turns off, which commits the typed text.
            myClickEventListener = listenEvents<MouseClickEvent>(evt =>
            {
                if (evt.isLeftButtonClick)
                {
                    setInputMode(GameContext.windowManager.isHovered(this) && !GameContext.windowManager.isHovered(myDropdownButtonDown) && !GameContext.windowManager.isHovered(myDropdownButtonUp));
                }
            });

            // Enter or Return ends input mode and commits the typed value.
            listenEvents<KeyDownEvent>(evt =>
            {
                if (evt.myKeyCode == KeyCode.KeypadEnter || evt.myKeyCode == KeyCode.Return)
                {
                    setInputMode(false);
                }
            });

            // The field stays hidden until input mode starts. Without it, setInputMode does
            // nothing.
            mySpinInputField = findChildByNameAndTypeDeep<InputFieldObject>("SpinInputField");
            if(mySpinInputField != null)
            {
                mySpinInputField.setActive(false);
            }

            // The "SpinBack" child is used without a null check, so it must exist.
            registerHoverCollider(mySpinBack.getCollider());
            
            // Needed for onUpdateEvent to run each frame.
            registerForUpdates();
        }

        /// <summary>
        /// Example: value 9, step 2, max 10 gives 11, which is clamped to 10, or wraps to the
        /// minimum when cycling.
        /// </summary>
        public void incValue()
        {
            myValue += myStep;
            updateValue();
        }

        public void decValue()
        {
            myValue -= myStep;
            updateValue();
        }

        /// <summary>
        /// Also checks the key held down each frame, along with the KeyDownEvent handler.
        /// </summary>
        protected override void onUpdateEvent()
        {
            if (myIsInputMode)
            {
                if (Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.Return))
                {
                    setInputMode(false);
                }
            }

            base.onUpdateEvent();
        }

        /// <summary>
        /// Read-only removes the click handler, so input mode can't start by clicking, and hides
        /// both buttons. Both buttons must have been found.
        /// </summary>
        public void setReadOnly(bool value = true)
        {
            if (value)
            {
                if (myClickEventListener != null)
                {
                    myClickEventListener.unlisten();
                    myClickEventListener = null;
                }
                
                myDropdownButtonDown.setActive(false);
                myDropdownButtonUp.setActive(false);
            }
            else
            {
                // Added only if missing, so repeated calls don't stack handlers.
                if (myClickEventListener == null)
                {
                    myClickEventListener = listenEvents<MouseClickEvent>(evt =>
                    {
                        if (evt.isLeftButtonClick)
                        {
                            setInputMode(GameContext.windowManager.isHovered(this) && !GameContext.windowManager.isHovered(myDropdownButtonDown) && !GameContext.windowManager.isHovered(myDropdownButtonUp));
                        }
                    });
                }
                myDropdownButtonDown.setActive(true);
                myDropdownButtonUp.setActive(true);
            }
        }

        /// <summary>
        /// Does nothing when the field is missing or the mode doesn't change. Entering copies the
        /// full unrounded value into the field. Leaving parses it and applies it through setValue,
        /// so it is clamped and the delegates run.
        /// </summary>
        public void setInputMode(bool isInputMode)
        {
            if (mySpinInputField != null)
            {
                if (myIsInputMode != isInputMode)
                {
                    if (isInputMode)
                    {
                        mySpinInputField.setText(myValue.ToString());
                    }
                    else
                    {
                        float newValue;
                        // Commas are accepted as the decimal separator. A failed parse keeps the
                        // previous value.
                        if (NIMathUtils.TryParse(mySpinInputField.getText().Replace(",", "."), out newValue))
                        {
                            setValue(newValue);
                        }
                    }
                    mySpinInputField.setActive(isInputMode);
                    myIsInputMode = isInputMode;
                }
            }
        }

        public void setOnValueChangeDelegate(OnValueChangeDelegate valueChangeDelegate)
        {
            myValueChangeDelegate = valueChangeDelegate;
        }
    
        public void setOnValueUpdateDelegate(OnValueUpdateDelegate valueUpdateDelegate)
        {
            myValueUpdateDelegate = valueUpdateDelegate;
        }

        public void setRoundValue(int value)
        {
            myRoundValue = value;
        }

        /// <summary>
        /// Example: cycling with range 0 to 10, 11 becomes 0 and -1 becomes 10. Without cycling, 11
        /// is clamped to 10. An update delegate skips both cases.
        /// </summary>
        private void updateValue()
        {
            if (myValueUpdateDelegate != null)
            {
                myValue = myValueUpdateDelegate(myValue);
            }
            else if (myIsCycle)
            {
                if (myValue > myMaxValue)
                {
                    myValue = myMinValue;
                }
                else if (myValue < myMinValue)
                {
                    myValue = myMaxValue;
                }
                myValue = Mathf.Clamp(myValue, myMinValue, myMaxValue);
            }
            else
            {
                myValue = Mathf.Clamp(myValue, myMinValue, myMaxValue);
            }

            // Only the text is rounded. myValue keeps full precision.
            myValueText.setTextAsIs(myValue.roundXdigits(myRoundValue).ToString());
            if (myValueChangeDelegate != null)
            {
                myValueChangeDelegate(myValue);
            }
        }

        /// <summary>
        /// Raising the minimum above the maximum pulls the maximum up with it. Example: range 0 to
        /// 5 with setMinValue(8) becomes 8 to 8, and the value becomes 8.
        /// </summary>
        public void setMinValue(float value)
        {
            myMinValue = value;
            if (myMaxValue < myMinValue)
            {
                myMaxValue = myMinValue;
            }
            updateValue();
        }

        /// <summary>
        /// With isUpdateValue false, the value is not re-clamped and no delegate fires, so it may
        /// sit above the new maximum.
        /// </summary>
        public void setMaxValue(float value, bool isUpdateValue = true)
        {
            myMaxValue = value;
            if (myMaxValue < myMinValue)
            {
                myMinValue = myMaxValue;
            }
            if (isUpdateValue)
            {
                updateValue();
            }
        }

        public void setStep(float value)
        {
            myStep = value;
        }

        public float getMinValue()
        {
            return myMinValue;
        }

        public float getMaxValue()
        {
            return myMaxValue;
        }

        public float getStep()
        {
            return myStep;
        }

        /// <summary>
        /// With callUpdateValue false, the value is shown as given, with no clamping and no change
        /// notification. With true, updateValue rewrites the text anyway.
        /// </summary>
        public void setValue(float value, bool callUpdateValue = true)
        {
            myValue = value;
            myValueText.setTextAsIs(myValue.roundXdigits(myRoundValue).ToString());
            if (callUpdateValue)
            {
                updateValue();
            }
        }

        public float getValue()
        {
            return myValue;
        }

        /// <summary>
        /// Writes only values that differ from the defaults unSerializeExtra uses: step 1, the full
        /// float range, wheel on, no cycling, 1 digit. This keeps the two methods in step.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            if (!Str.isNullOrEmpty(myLabel))
                serializer.add("label", myLabel);

            if (!myStep.equal(1))
                serializer.add("step", myStep);

            if (!myMaxValue.equal(float.MaxValue))
                serializer.add("maxValue", myMaxValue);

            if (!myMinValue.equal(float.MinValue))
                serializer.add("minValue", myMinValue);

            if (!IsWheelEnabled)
                serializer.add("wheelEnabled", false);

            if (myIsCycle)
                serializer.add("isCycle", true);

            if (!((float)myRoundValue).equal(1))
                serializer.add("roundDigits", myRoundValue);
        }

        public override void unSerializeExtra(JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);

            // The current value is not restored here, only the settings.
            myLabel = serializer.getStr("label");
            myStep = serializer.getFloat("step", 1);
            myMaxValue = serializer.getFloat("maxValue", float.MaxValue);
            myMinValue = serializer.getFloat("minValue", float.MinValue);
            IsWheelEnabled = serializer.getBool("wheelEnabled", true);
            myIsCycle = serializer.getBool("isCycle");
            myRoundValue = serializer.getInt("roundDigits", 1);
        }

        /// <summary>
        /// Each wheel unit moves ten steps. Example: step 0.5 and wheelValue 1 add 5, then clamp or
        /// wrap.
        /// </summary>
        public override void bubbleWheelEvent(float wheelValue, IEvent evt)
        {
            if (!myIsInputMode && IsWheelEnabled
                               && wheelValue.notZero())
            {
                setValue(myValue + myStep * wheelValue * 10);
            }
        }
    
        /// <summary>
        /// Removes both delegates, so later changes only clamp or wrap and notify nobody.
        /// </summary>
        public void clear()
        {
            myValueUpdateDelegate = null;
            myValueChangeDelegate = null;
        }
    }
}
