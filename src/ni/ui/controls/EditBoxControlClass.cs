/*
 * Builds a numeric edit box: a value label over a three-piece stretched background, with optional
 * decrement and increment spin buttons and an optional dropdown list of choices. The value lives
 * in myValue, and every applied change goes through updateValue, which clamps or wraps it between
 * the minimum and maximum, formats the label and notifies the change delegate. Clicking the box
 * switches to a text input field, and leaving input mode by Enter or by a click elsewhere parses
 * the typed text back into the value. The mouse wheel, spin buttons, incValue and decValue move
 * the value by myStep, and the dropdown sets it to the index of the chosen item.
 */
using App;
using App.Processing;
using Collections;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.logic;
using ni.game.units;
using ni.serialization;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.utils.math;
using ni.utils.str;
using ni.utils.ui;
using System;
using UnityEngine;

namespace ni.ui.controls
{
    public abstract class EditBoxControlClass : EditBoxControl
    {
        /// <summary>
        /// Creates a bare EditBoxControl and runs construct on it, so the returned control is
        /// already assembled and laid out.
        /// </summary>
        public static EditBoxControl build(string objectName, float width, float height, bool dropdownMenu = false, bool hasSpinButtons = false)
        {
            EditBoxControl control = startObjectCreation<EditBoxControl>(null);
            construct(control, objectName, width, height, dropdownMenu, hasSpinButtons);
            return control;
        }

        /// <summary>
        /// Name, window size and collider size are set first, then _construct assembles the
        /// children, and onObjectCreated is called only after that.
        /// </summary>
        public static void construct(EditBoxControl control, string objectName, float width, float height, bool dropdownMenu = false, bool hasSpinButtons = false)
        {
            control.name = objectName;
            control.NeedRepack = false;
            control.setWindowWidth(width);
            control.setWindowHeight(height);
            control.myColliderWidth = width;
            control.myColliderHeight = height;
            control._construct(width, height, dropdownMenu, hasSpinButtons);
            control.onObjectCreated();
        }
    }

    public class EditBoxControl : NIContainer
    {
        private static readonly Str LEFT_ARROW = Str.create("rsmallbtn4");
        private static readonly Str RIGHT_ARROW = Str.create("rsmallbtn3");
        private static readonly Str str_rdbtnbg0 = Str.create("rdbtnbg0");
        private static readonly Str DROPDOWN_BUTTON = Str.create("rsmallbtn1");

        /// <summary>
        /// When true, stepping past either bound jumps to the opposite bound instead of stopping
        /// there; see updateValue.
        /// </summary>
        public bool IsCycled { get; set; }
        public bool HasSpinButtons { get; set; }

        /// <summary>
        /// Lays the parts out left to right, each anchored to the one before: decrement button,
        /// left cap, stretched center, right cap, increment button. The dropdown button sits on the
        /// center's right edge, and the value text is centered on the center piece.
        /// </summary>
        public void _construct(float width, float height, bool dropdownMenu = false, bool hasSpinButtons = false)
        {
            HasSpinButtons = hasSpinButtons;
            // Decrement spin part buttons
            if (HasSpinButtons)
            {
                myDropdownButtonDown = ButtonControlClass.build(LEFT_ARROW);
                addChild(myDropdownButtonDown);
                addLayout(new LeftTopLayout(myDropdownButtonDown, this, Anchor.LEFT_TOP, 0, 0));
            }

            // Value part
            myLeftBack = AnimatorRegistry.createFromJson<MeshAnimator>(str_rdbtnbg0);
            // The left cap shows frame 0 of the idle sequence. The center uses frame 1 of the same
            // animation, and the right cap reuses frame 0 mirrored.
            myLeftBack.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
            myLeftBack.setFrame(0);
            myLeftBack.registerHoverCollider(myLeftBack.getCollider(), null);
            myLeftBack.setCalcVars(myLeftBack);
            myLeftBack.DeltaTimeUpdaterComponent.SetUpdateEnabled(true);
            myLeftBack.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
            addChild(myLeftBack);

            // Space taken by the fixed-width pieces: both caps, plus both spin buttons when
            // present. Example: width 2, cap 0.1 and buttons 0.2 each give 0.2 + 0.4 = 0.6,
            // leaving 1.4 for the center.
            float occupiedWith = myLeftBack.getWindowWidth() * 2;

            // if spin
            if (HasSpinButtons)
            {
                occupiedWith += myDropdownButtonDown.getWindowWidth() * 2;
                // With spin buttons the left cap sits right of the decrement button; otherwise it
                // starts at the control's own top-left corner.
                addLayout(new RightTopLayout(myLeftBack, myDropdownButtonDown, Anchor.LEFT_TOP, 0, 0));
            }
            else
            {
                addLayout(new LeftTopLayout(myLeftBack, this, Anchor.LEFT_TOP, 0, 0));
            }

            float finalWidth = width - occupiedWith;

            // Val input
            myInputField = InputFieldObjectClass.build("myInputField", width * 100 / 2, 14, "EditorFont2", 14);
            // Pivot (0, 1) puts the field's origin at its top-left corner, matching the LEFT_TOP
            // anchor of its layout.
            myInputField.setPivot(new Vector2(0, 1));
            addChild(myInputField);
            if (HasSpinButtons)
            {
                addLayout(new RightTopLayout(myInputField, myDropdownButtonDown, Anchor.LEFT_TOP, 0, 0));
            }
            else
            {
                addLayout(new LeftTopLayout(myInputField, this, Anchor.LEFT_TOP, 0, 0));
            }

            myCenterBack = AnimatorRegistry.createFromJson<MeshAnimator>(str_rdbtnbg0);
            // Stretches the center piece to fill the remaining width, measured in left-cap widths.
            // With the example above, 1.4 / 0.1 gives a scale of 14.
            myCenterBack.TransformDataComponent.SetScaleX(finalWidth / myLeftBack.getWindowWidth());
            myCenterBack.TransformDataComponent.ApplyChanges();
            myCenterBack.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
            myCenterBack.setFrame(1);
            myCenterBack.registerHoverCollider(myCenterBack.getCollider(), null);
            myCenterBack.setCalcVars(myCenterBack);
            myCenterBack.DeltaTimeUpdaterComponent.SetUpdateEnabled(true);
            myCenterBack.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
            addChild(myCenterBack);
            addLayout(new RightTopLayout(myCenterBack, myLeftBack, Anchor.LEFT_TOP, 0, 0));
            // If dropdown menu
            if (dropdownMenu)
            {
                myDropdownButton = ButtonControlClass.build(DROPDOWN_BUTTON);
                addChild(myDropdownButton, new Vector3(0, 0, -0.01f));
                addLayout(new RightTopLayout(myDropdownButton, myCenterBack, Anchor.RIGHT_TOP, 0, 0));
                // The dropdown list is built on the first click only. Later clicks reuse it,
                // reactivate it and refill its items.
                myDropdownButton.setBubbleListener(EventDispatcher._leftClickEvent, evt =>
                {
                    if (mySlider == null)
                    {
                        float width = dropdownMenuItemWidth;
                        mySlider = SliderControlClass.build("mySlider", width, 3, false, new Vector3(width + 0.1f, 3, 0));
                        IGridLayoutControl sliderCont = mySlider.getContentContainer();
                        sliderCont.setGridItemType(typeof(DropdownMenuItem));
                        sliderCont.setParameters(1, 0, 0, 0);
                        addChild(mySlider, new Vector3(0, 0, -0.2f));
                        addLayout(new LeftTopLayout(mySlider, myCenterBack, Anchor.LEFT_TOP, 0, 0));
                        this.layout();
                        mySlider.IgnoredChildForResize = true;
                        mySlider.NeedRepack = false;
                    }
                    mySlider.setActive(true);
                    IGridLayoutControl _srefreshedSliderCont = mySlider.getContentContainer();
                    // The item count comes from the count provider each time the list opens;
                    // without a provider the list is set up with zero items.
                    uint provideCount = 0;
                    if (myOnGetItemsCountDropdownMenu != null)
                    {
                        provideCount = (uint)myOnGetItemsCountDropdownMenu();
                    }
                    // Each row is sized to dropdownMenuItemWidth. Clicking a row sets the value to
                    // that row's index (id) and closes the list, and the view provider then fills
                    // the row's content.
                    _srefreshedSliderCont.setup(provideCount, (id, control) =>
                    {
                        DropdownMenuItem drpItem = (DropdownMenuItem)control;
                        drpItem.setWindowWidth(dropdownMenuItemWidth);
                        drpItem.layout();
                        drpItem.getButtonControl().setBubbleListener(EventDispatcher._leftClickEvent, (evt1) =>
                        {
                            setValue(id);
                            mySlider.setActive(false);
                        });
                        myOnProvideDropdownMenuItemView(id, control);
                    }, null);
                    mySlider.layout();
                    // The content position is reset to 0 on every opening.
                    mySlider.setContentPosition(0);
                });
            }

            myRightBack = AnimatorRegistry.createFromJson<MeshAnimator>(str_rdbtnbg0);
            // A negative X scale mirrors the left-cap artwork to form the right end.
            myRightBack.TransformDataComponent.SetScaleX(-1);
            myRightBack.TransformDataComponent.ApplyChanges();
            myRightBack.setSequence(SystemStrings.str_idle0, SequenceSwitchType.Normal);
            myRightBack.setFrame(0);
            myRightBack.registerHoverCollider(myRightBack.getCollider(), null);
            myRightBack.setCalcVars(myRightBack);
            myRightBack.DeltaTimeUpdaterComponent.SetUpdateEnabled(true);
            myRightBack.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
            addChild(myRightBack);

            addLayout(new RightTopLayout(myRightBack, myCenterBack, Anchor.LEFT_TOP, 0, 0));

            // Increment spin part buttons
            if (HasSpinButtons)
            {
                myDropdownButtonUp = ButtonControlClass.build(RIGHT_ARROW);
                addChild(myDropdownButtonUp);
                addLayout(new RightTopLayout(myDropdownButtonUp, myRightBack, Anchor.LEFT_TOP, 0, 0));
            }

            // Clicking any of the three background pieces enters input mode.
            myLeftBack.setBubbleListener(EventDispatcher._leftClickEvent, evt =>
            {
                setInputMode(true);
            });
            myCenterBack.setBubbleListener(EventDispatcher._leftClickEvent, evt =>
            {
                setInputMode(true);
            });
            myRightBack.setBubbleListener(EventDispatcher._leftClickEvent, evt =>
            {
                setInputMode(true);
            });

            myValueText = TextObjectTMPClass.build("text", string.Empty, Str.create("EditorFont2"), "Left");
            myValueText.setAlignment(NITextAlignmentOptions.Left);
            // The initial text is 0, matching the default of myValue before any setValue call.
            myValueText.setTextAsIs(0.ToString());
            myValueText.applyAlignment();
            addChild(myValueText, new Vector3(0, 0, -0.01f));
            addLayout(new CenterLayout(myValueText, myCenterBack, Anchor.CENTER, 0, 0));

            if (HasSpinButtons)
            {
                //Subscribe increment/decrement events
                if (myDropdownButtonDown != null)
                {
                    // Spin buttons change myValue directly and then run updateValue, so bounds,
                    // wrapping, formatting and the change delegate all apply. The spin delegate
                    // then receives false for a decrement and true for an increment.
                    myDropdownButtonDown.addListener(btn =>
                    {
                        myValue -= myStep;
                        updateValue();
                        mySpinValueChanged?.Invoke(false);
                    });
                }

                if (myDropdownButtonUp != null)
                {
                    myDropdownButtonUp.addListener(btn =>
                    {
                        myValue += myStep;
                        updateValue();
                        mySpinValueChanged?.Invoke(true);
                    });
                }
            }

            // Every left click reaches this listener. It enters input mode only when the pointer
            // is over this control but not over either spin button; any other click leaves input
            // mode, which commits the typed text. The listener is stored in myClickEventListener
            // so setReadOnly can remove it.
            myClickEventListener = listenEvents<MouseClickEvent>(evt =>
            {
                if (evt.isLeftButtonClick)
                {
                    setInputMode((GameContext.windowManager.isHovered(this))
                            && !GameContext.windowManager.isHovered(myDropdownButtonDown)
                            && !GameContext.windowManager.isHovered(myDropdownButtonUp));
                }
            });
            // Enter or keypad Enter commits the text and leaves input mode; onUpdateEvent also
            // polls these keys.
            listenEvents<KeyDownEvent>(evt =>
            {
                if (evt.myKeyCode == KeyCode.Return || evt.myKeyCode == KeyCode.KeypadEnter)
                {
                    setInputMode(false);
                }
            });

            //This is actually will call the update method
            this.registerForUpdates();
            this.layout();
        }

        protected override void onUpdateEvent()
        {
            // Polls Enter each frame while editing, as a second path out of input mode.
            // setInputMode ignores the call once the mode is already off.
            if (myIsInputMode)
            {
                if (UnityEngine.Input.GetKey(KeyCode.Return) || UnityEngine.Input.GetKey(KeyCode.KeypadEnter))
                {
                    setInputMode(false);
                }
            }

            base.onUpdateEvent();

            // An open dropdown closes on any click unless one of its items is hovered. The check
            // is scheduled through the job processor with zero delay rather than run inline.
            if (mySlider != null && mySlider.isActive())
            {
                if (GameContext.windowManager.isAnyClicked())
                {
                    GameContext.jobProcessor.Schedule(0, () =>
                    {
                        if (!mySlider.isAnyItemHovered())
                        {
                            mySlider.setActive(false);
                        }
                    }, "context menu", false, 0, null);
                }
            }
        }

        /// <summary>
        /// Read-only removes the global click listener, so clicks no longer toggle input mode, and
        /// hides the spin buttons; passing false restores both. A repeated call with the same value
        /// adds or removes nothing further, because the listener is only changed when its presence
        /// differs.
        /// </summary>
        public void setReadOnly(bool value = true)
        {
            if (value == true)
            {
                if (myClickEventListener != null)
                {
                    myClickEventListener.unlisten();
                    myClickEventListener = null;
                }

                if (HasSpinButtons)
                {
                    myDropdownButtonDown.setActive(false);
                    myDropdownButtonUp.setActive(false);
                }
            }
            else
            {
                if (myClickEventListener == null)
                {
                    myClickEventListener = listenEvents<MouseClickEvent>(evt =>
                    {
                        if (evt.isLeftButtonClick)
                        {
                            setInputMode((GameContext.windowManager.isHovered(this))
                                    && !GameContext.windowManager.isHovered(myDropdownButtonDown)
                                    && !GameContext.windowManager.isHovered(myDropdownButtonUp));
                        }
                    });
                }

                if (HasSpinButtons)
                {
                    myDropdownButtonDown.setActive(true);
                    myDropdownButtonUp.setActive(true);
                }
            }
        }

        /// <summary>
        /// Acts only on a real mode change, and only when an input field is enabled and present.
        /// Entering copies the current value into the field; leaving parses the text back, then the
        /// field is hidden.
        /// </summary>
        private void setInputMode(bool isInputMode)
        {
            if (HasInputField && myInputField != null && myIsInputMode != isInputMode)
            {
                if (isInputMode)
                {
                    myInputField.setText(myValue.ToString());
                }
                else
                {
                    float value;
                    // Commas are turned into dots before parsing. A failed parse keeps the
                    // previous value.
                    if (NIMathUtils.TryParse(myInputField.getText().Replace(",", "."), out value))
                    {
                        setValue(value);
                    }
                }
                myInputField.setActive(isInputMode);
                myIsInputMode = isInputMode;
            }
        }

        /// <summary>
        /// When false, the wheel no longer steps the value; an open dropdown still receives wheel
        /// events.
        /// </summary>
        public bool IsWheelEnabled { get; set; } = true;
        /// <summary>
        /// When false, setInputMode does nothing, so the box never switches to text entry.
        /// </summary>
        public bool HasInputField { get; set; } = true;

        public void setOnValueChangeDelegate(OnValueChangeDelegate valueChangeDelegate)
        {
            myValueChangeDelegate = valueChangeDelegate;
        }

        public void setOnValueUpdateDelegate(OnValueUpdateDelegate valueUpdateDelegate)
        {
            myValueUpdateDelegate = valueUpdateDelegate;
        }

        public void setOnSpinValueChanged(ValueCallback<bool> spinValueChangedDelegate)
        {
            mySpinValueChanged = spinValueChangedDelegate;
        }

        /// <summary>
        /// Both dropdown callbacks are set together. The count provider is read each time the list
        /// opens, and the view delegate is called for each row set up.
        /// </summary>
        public void setOnProvideDropdownMenuItemView(CountProvider onProvideItemsCount, OnProvideViewDelegate onProvideDropdownMenuItemView)
        {
            myOnGetItemsCountDropdownMenu = onProvideItemsCount;
            myOnProvideDropdownMenuItemView = onProvideDropdownMenuItemView;
        }

        /// <summary>
        /// Digit count passed to NIMathUtils.roundXdigits when the label is formatted without a
        /// custom update delegate.
        /// </summary>
        public void setRoundValue(int value)
        {
            myRoundValue = value;
        }

        /// <summary>
        /// Single path for normalizing and showing the value: bounds first, then the label text,
        /// then the change delegate, then a relayout.
        /// </summary>
        private void updateValue()
        {
            // Wrapping jumps to the bound itself rather than carrying the overflow. Example: with
            // min 0, max 10 and step 1, a value of 10 + 1 = 11 becomes 0, and 0 - 1 becomes 10.
            // With step 3, 9 + 3 = 12 also becomes 0.
            if (IsCycled)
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

            string text;
            // A custom update delegate fully replaces the default rounded text.
            if (myValueUpdateDelegate != null)
            {
                text = myValueUpdateDelegate(myValue);
            }
            else
            {
                text = NIMathUtils.roundXdigits(myValue, myRoundValue).ToString();
            }
            myValueText.setTextAsIs(text);
            if (myValueChangeDelegate != null)
            {
                myValueChangeDelegate(myValue);
            }

            layout();
        }

        /// <summary>
        /// Raises the maximum when it would fall below the new minimum, keeping min &lt;= max.
        /// Example: with max 3, setMinValue(5) makes both bounds 5.
        /// </summary>
        public void setMinValue(float value, bool isUpdateValue = true)
        {
            myMinValue = value;
            if (myMaxValue < myMinValue)
            {
                myMaxValue = myMinValue;
            }
            if (isUpdateValue)
            {
                updateValue();
            }
        }

        /// <summary>
        /// Lowers the minimum when it would exceed the new maximum. With isUpdateValue false, the
        /// current value and label are left untouched until the next update.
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
        /// With callUpdateValue false, the value is stored unclamped, the label keeps its old text
        /// and no change delegate fires.
        /// </summary>
        public void setValue(float value, bool callUpdateValue = true)
        {
            myValue = value;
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
        /// Key names written here must match those read in _unSerializeImpl.
        /// </summary>
        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("step", myStep);
            serializer.add("maxValue", myMaxValue);
            serializer.add("minValue", myMinValue);
            serializer.add("wheelEnabled", IsWheelEnabled);
            serializer.add("roundDigits", myRoundValue);
        }

        /// <summary>
        /// Missing keys fall back to the field-initializer defaults: step 1, the full float range,
        /// wheel enabled and 1 rounding digit. IsCycled is read from isCycle and defaults to false.
        /// Bounds are assigned directly, so the min &lt;= max correction in setMinValue and
        /// setMaxValue is not applied here.
        /// </summary>
        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);
            myStep = serializer.getFloat("step", 1);
            myMaxValue = serializer.getFloat("maxValue", float.MaxValue);
            myMinValue = serializer.getFloat("minValue", float.MinValue);
            IsWheelEnabled = serializer.getBool("wheelEnabled", true);
            IsCycled = serializer.getBool("isCycle", false);
            myRoundValue = serializer.getInt("roundDigits", 1);
        }

        /// <summary>
        /// An open dropdown takes the wheel event and stops its propagation. Otherwise, outside
        /// input mode and with the wheel enabled, each notch moves the value by myStep, or by ten
        /// steps with Shift held: step 0.5 with Shift moves 5. Propagation is stopped even for a
        /// zero wheel value.
        /// </summary>
        public override void captureWheelEvent(float wheelValue, IEvent evt)
        {
            if (mySlider != null && mySlider.isActive())
            {
                mySlider.bubbleWheelEvent(wheelValue, evt);
                evt.setStopPropagation(true);
            }
            else
            {
                if (!myIsInputMode && IsWheelEnabled)
                {
                    float mult = GameContext.windowManager.isAnyShiftPressed() ? 10 : 1;
                    if (wheelValue > 0)
                    {
                        setValue(myValue + (myStep * mult));
                        mySpinValueChanged?.Invoke(true);
                    }
                    else if (wheelValue < 0)
                    {
                        setValue(myValue - (myStep * mult));
                        mySpinValueChanged?.Invoke(false);
                    }

                    evt.setStopPropagation(true);
                }
            }
        }

        /// <summary>
        /// Same effect as one increment spin click, routed through setValue so bounds and delegates
        /// apply.
        /// </summary>
        public void incValue()
        {
            setValue(myValue + myStep);
            mySpinValueChanged?.Invoke(true);
        }

        public void decValue()
        {
            setValue(myValue - myStep);
            mySpinValueChanged?.Invoke(false);
        }

        public void setEditBoxFondStyle(Str fonstyle)
        {
            myValueText.setFontStyle(fonstyle);
        }

        /// <summary>
        /// Width used for each dropdown row and for the list itself. The list width is read only
        /// when the list is first built, while rows pick it up each time they are set up.
        /// </summary>
        public float dropdownMenuItemWidth { get => myDropDownMenuItemWidth; set => myDropDownMenuItemWidth = value; }

        private ButtonControl myDropdownButtonUp;
        private ButtonControl myDropdownButtonDown;
        private ButtonControl myDropdownButton;

        private MeshAnimator myLeftBack;
        private MeshAnimator myCenterBack;
        private MeshAnimator myRightBack;

        private TextObjectTMP myValueText;
        private InputFieldObject myInputField;
        private SliderControl mySlider;

        private IListenerHolder myClickEventListener;

        /// <summary>
        /// myValue starts at 0, with an unbounded range and a step of 1.
        /// </summary>
        private float myStep = 1;
        private float myValue;
        private float myMaxValue = float.MaxValue;
        private float myMinValue = float.MinValue;

        private bool myIsInputMode;
        private int myRoundValue = 1;

        /// <summary>
        /// Receives true when the value was stepped up and false when stepped down, after the new
        /// value has been applied.
        /// </summary>
        private ValueCallback<bool> mySpinValueChanged;

        public delegate void OnValueChangeDelegate(float value);
        private OnValueChangeDelegate myValueChangeDelegate;

        public delegate string OnValueUpdateDelegate(float value);
        private OnValueUpdateDelegate myValueUpdateDelegate;

        // Dropdown config
        private float myDropDownMenuItemWidth = 1.6f;

        private OnProvideViewDelegate myOnProvideDropdownMenuItemView;
        private CountProvider myOnGetItemsCountDropdownMenu;

        /// <summary>
        /// Row type for the dropdown list, created by the grid through setGridItemType.
        /// </summary>
        public class DropdownMenuItem : ButtonItem
        {
            public const float defaultItemWidth = 1.6f;
            private ButtonControl myButtonControl;

            public ButtonControl getButtonControl()
            {
                return myButtonControl;
            }

            /// <summary>
            /// Builds the inner button with an empty press callback. The dropdown setup later
            /// attaches the real click listener through getButtonControl and resizes the row to
            /// dropdownMenuItemWidth.
            /// </summary>
            public override void onObjectCreated()
            {
                ButtonBaseControl.onButtonPressed cl = (button) =>
                {
                };

                ButtonItemClass.construct(this, BaseObject.strButtonFont, "button", defaultItemWidth, 0.28f, cl, out myButtonControl);
                myButtonControl.setWindowWidth(defaultItemWidth);
                myButtonControl.layout();
                addLayout(new LeftTopLayout(myButtonControl, this, Anchor.LEFT_TOP, 0, 0));
                layout();
                base.onObjectCreated();
            }
        }
    }
}
