/*
 * Shows a number that can be changed by up and down buttons, the mouse wheel, clipboard paste or
 * typing into an input field, and keeps it between a minimum and a maximum. Each path adjusts
 * myValue and then goes through updateValue. That method either hands the value to an optional
 * update delegate or clamps it, wrapping around first when cycling is on, then shows it rounded
 * and fires the change delegate. Typed text is parsed when input mode ends. Step, limits, cycling,
 * wheel use and rounding come from serialized data and can also be changed with setters.
 */
using App;

namespace ni.game.based.ui
{
    public class NISpinControl : BaseObject
    {
        public delegate void OnValueChangeDelegate(float value);

        public delegate float OnValueUpdateDelegate(float value);

        private ni.utils.str.Str myWindowPath;

        private ni.ui.UIWindowBaseObject mySpinControl;

        private ni.game.based.text.TextObjectTMP myValueText;

        private ni.animation.mesh.MeshAnimator mySpinBack;

        private float myValue;

        private float myStep = 1.0f;

        /// <summary>
        /// Together with myMinValue this starts at the float extremes, so clamping has no effect
        /// until limits are set.
        /// </summary>
        private float myMaxValue = float.MaxValue;

        private float myMinValue = float.MinValue;

        private bool myIsInputMode;

        private bool myIsCycle;

        private OnValueChangeDelegate myValueChangeDelegate;

        private OnValueUpdateDelegate myValueUpdateDelegate;

        private ni.ui.controls.ButtonControl myDropdownButtonUp;

        private ni.ui.controls.ButtonControl myDropdownButtonDown;

        private InputFieldObject mySpinInputField;

        /// <summary>
        /// Digit count passed to roundXdigits; it affects only the shown text, not the stored
        /// value.
        /// </summary>
        private int myRoundValue = 1;

        private ni.events.IListenerHolder myClickEventListener;

        /// <summary>
        /// Checked by bubbleWheelEvent and stored under "wheelEnabled".
        /// </summary>
        public bool IsWheelEnabled = true;

        public NISpinControl()
        {
            this.addShortcutDelegate(ni.ui.Clipboard.CLIPBOARD_COPY, () => { ni.ui.Clipboard.Float = myValue; });

            this.addShortcutDelegate(ni.ui.Clipboard.CLIPBOARD_INSERT, () =>
            {
                // Pasted values go through updateValue, so they are clamped or wrapped like
                // stepped values.
                myValue = ni.ui.Clipboard.Float;
                this.updateValue();
            });
        }

        public override void onObjectCreated()
        {
            mySpinControl = GameContext.windowManager.createAsControl<ni.ui.UIWindowBaseObject>("spinControl");
            mySpinControl.loadFromFile(myWindowPath);
            this.addChild(mySpinControl);

            myValueText = this.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("Text");
            myDropdownButtonDown = this.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("SpinButtonDown");
            if (myDropdownButtonDown != null)
            {
                // Both arrows change the value by myStep through incValue and decValue.
                myDropdownButtonDown.addListener((btn) => { this.decValue(); });
            }

            myDropdownButtonUp = this.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("SpinButtonUp");
            if (myDropdownButtonUp != null)
            {
                myDropdownButtonUp.addListener((btn) => { this.incValue(); });
            }

            mySpinBack = this.findChildByNameAndTypeDeep<ni.animation.mesh.MeshAnimator>("SpinBack");
            myClickEventListener = this.listenEvents<ni.ui.MouseClickEvent>((evt) =>
            {
                if (!evt.isLeftButtonClick)
                    return;

                // Input mode opens only for a click on the control that misses both arrow buttons,
                // so arrow clicks step the value without opening the field. A click anywhere else
                // closes the field and commits it.
                this.setInputMode(GameContext.windowManager.isHovered(this) &&
                                  !GameContext.windowManager.isHovered(myDropdownButtonDown) &&
                                  !GameContext.windowManager.isHovered(myDropdownButtonUp));
            });
            this.listenEvents<ni.ui.KeyDownEvent>((evt) =>
            {
                if (evt.myKeyCode == UnityEngine.KeyCode.KeypadEnter || evt.myKeyCode == UnityEngine.KeyCode.Return)
                {
                    this.setInputMode(false);
                }
            });

            mySpinInputField = this.findChildByNameAndTypeDeep<InputFieldObject>("SpinInputField");
            if (mySpinInputField != null)
            {
                mySpinInputField.setActive(false);
            }

            this.registerHoverCollider(mySpinBack.getCollider());
            // Needed for onUpdateEvent, which polls Enter while the field is open.
            this.registerForUpdates();
        }

        public void incValue()
        {
            // With value 9, step 1 and max 10 this gives 10. Another press gives 11, which is
            // clamped back to 10, or wrapped to the minimum when cycling is on.
            myValue += myStep;
            updateValue();
        }

        public void decValue()
        {
            myValue -= myStep;
            updateValue();
        }

        protected override void onUpdateEvent()
        {
            if (myIsInputMode)
            {
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.KeypadEnter) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.Return))
                {
                    this.setInputMode(false);
                }
            }

            base.onUpdateEvent();
        }

        public void setReadOnly(bool value = true)
        {
            if (value)
            {
                if (myClickEventListener != null)
                {
                    myClickEventListener.unlisten();
                    myClickEventListener = null;
                }

                // Read-only also hides both arrow buttons, while the wheel and paste can still
                // change the value.
                myDropdownButtonDown.setActive(false);
                myDropdownButtonUp.setActive(false);
            }
            else
            {
                if (myClickEventListener == null)
                {
                    myClickEventListener = this.listenEvents<ni.ui.MouseClickEvent>((evt) =>
                    {
                        if (!evt.isLeftButtonClick)
                            return;

                        this.setInputMode(GameContext.windowManager.isHovered(this) &&
                                          !GameContext.windowManager.isHovered(myDropdownButtonDown) &&
                                          !GameContext.windowManager.isHovered(myDropdownButtonUp));
                    });
                }

                myDropdownButtonDown.setActive(true);
                myDropdownButtonUp.setActive(true);
            }
        }

        private void setInputMode(bool isInputMode)
        {
            if (mySpinInputField != null && myIsInputMode != isInputMode)
            {
                if (isInputMode)
                {
                    // The field starts from the unrounded value, so it can show more digits than
                    // the label.
                    mySpinInputField.setText(myValue.ToString());
                }
                else
                {
                    float newValue;
                    // A comma is turned into a dot, so "1,5" is read as 1.5. A failed parse keeps
                    // the previous value.
                    if (ni.utils.math.NIMathUtils.TryParse(mySpinInputField.getText().Replace(",", "."), out newValue))
                        setValue(newValue);
                }

                mySpinInputField.setActive(isInputMode);
                myIsInputMode = isInputMode;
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

        private void updateValue()
        {
            // An update delegate replaces the whole limit logic: its result is kept without
            // clamping or wrapping.
            if (myValueUpdateDelegate != null)
            {
                myValue = myValueUpdateDelegate(myValue);
            }
            else if (myIsCycle)
            {
                // Wraps only past the limits; the equal checks keep a value sitting on a limit
                // from wrapping. With min 0 and max 10, 11 becomes 0 and -1 becomes 10, and the
                // clamp below then changes nothing.
                if (myValue > myMaxValue && !ni.utils.math.NIMathUtils.equal(myValue, myMaxValue))
                {
                    myValue = myMinValue;
                }
                else if (myValue < myMinValue && !ni.utils.math.NIMathUtils.equal(myValue, myMinValue))
                {
                    myValue = myMaxValue;
                }

                myValue = UnityEngine.Mathf.Clamp(myValue, myMinValue, myMaxValue);
            }
            else
            {
                myValue = UnityEngine.Mathf.Clamp(myValue, myMinValue, myMaxValue);
            }

            // The label shows the value rounded to myRoundValue digits, while myValue keeps full
            // precision.
            myValueText.setTextAsIs(
                ni.utils.math.NIMathUtils.roundXdigits(myValue, myRoundValue).ToString());
            // Fires on every call, even when the value did not change.
            if (myValueChangeDelegate != null)
                myValueChangeDelegate(myValue);
        }

        public void setMinValue(float value)
        {
            myMinValue = value;
            // Raising the maximum keeps the minimum no greater than it. The value is then
            // re-clamped and the change delegate fires.
            if (myMaxValue < myMinValue)
            {
                myMaxValue = myMinValue;
            }

            updateValue();
        }

        public void setMaxValue(float value, bool isUpdateValue = true)
        {
            myMaxValue = value;
            if (myMaxValue < myMinValue)
            {
                myMinValue = myMaxValue;
            }

            // With isUpdateValue false, the current value is left as it is, possibly outside the
            // new limit, until the next update.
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

        public void setValue(float value, bool callUpdateValue = true)
        {
            myValue = value;
            myValueText.setTextAsIs(
                ni.utils.math.NIMathUtils.roundXdigits(myValue, myRoundValue).ToString());
            // With callUpdateValue false, the value is stored without clamping and no delegate
            // fires. Otherwise updateValue clamps it and shows it again.
            if (callUpdateValue)
            {
                updateValue();
            }
        }

        public float getValue()
        {
            return myValue;
        }

        public override void serialize(ni.serialization.JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("windowPath", myWindowPath.String);
            serializer.add("step", myStep);
            serializer.add("maxValue", myMaxValue);
            serializer.add("minValue", myMinValue);
            serializer.add("wheelEnabled", IsWheelEnabled);
            serializer.add("isCycle", myIsCycle);
            serializer.add("roundDigits", myRoundValue);
        }

        /// <summary>
        /// Defaults are step 1, limits at the float extremes, wheel on, no cycling and one rounding
        /// digit. The limits are read as stored, with no check that min is at most max.
        /// </summary>
        protected override void _unSerializeImpl(ni.serialization.JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);
            myWindowPath = serializer.getStr("windowPath");
            myStep = serializer.getFloat("step", 1f);
            myMaxValue = serializer.getFloat("maxValue", float.MaxValue);
            myMinValue = serializer.getFloat("minValue", float.MinValue);
            IsWheelEnabled = serializer.getBool("wheelEnabled", true);
            myIsCycle = serializer.getBool("isCycle", false);
            myRoundValue = serializer.getInt("roundDigits", 1);
        }

        public override void bubbleWheelEvent(float wheelValue, ni.ui.IEvent evt)
        {
            // The wheel is ignored while typing, when it is disabled, or for a zero value.
            if (myIsInputMode || !IsWheelEnabled || !ni.utils.math.NIMathUtils.notZero(wheelValue))
            {
                return;
            }

            // With step 1 and a wheel value of 0.1 this adds 1, or 10 with Shift held, and a
            // negative wheel value lowers the value. The result goes through setValue and so
            // through updateValue.
            float multiplier = GameContext.windowManager.isAnyShiftPressed() ? 10 : 1;
            this.setValue(myValue + myStep * wheelValue * multiplier * 10, true);
        }
    }
}
