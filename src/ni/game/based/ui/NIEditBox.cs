/*
 * Shows a string value in a loaded window and lets the user edit it through an input field. A left
 * click on the hovered control opens the field, and a click elsewhere or Enter closes it and
 * stores the field text through setValue. setValue writes the text on screen, runs the optional
 * update delegate, which may rewrite the value, and then the change delegate. Copy and paste
 * shortcuts move the value to and from the clipboard. The window path and optional scale are read
 * in _unSerializeImpl and used in onObjectCreated.
 */
using App;
using App.Processing;

namespace ni.game.based.ui
{
    public class NIEditBox : BaseObject
    {
        public delegate void OnValueChangeDelegate(string value);

        public delegate string OnValueUpdateDelegate(string value);

        private ni.utils.str.Str myWindowPath;

        private ni.ui.UIWindowBaseObject myEditBox;

        private ni.game.based.text.TextObjectTMP myValueText;

        private ni.animation.mesh.MeshAnimator mySpinBack;

        private string myValue;

        private bool myIsInputMode;

        private OnValueChangeDelegate myValueChangeDelegate;

        private OnValueUpdateDelegate myValueUpdateDelegate;

        private InputFieldObject mySpinInputField;

        private ni.events.IListenerHolder myClickEventListener;

        public NIEditBox()
        {
            // Paste goes through setValue, so pasted text passes the update and change delegates
            // just like typed text.
            this.addShortcutDelegate(ni.ui.Clipboard.CLIPBOARD_COPY, () => { ni.ui.Clipboard.String = myValue; });

            this.addShortcutDelegate(ni.ui.Clipboard.CLIPBOARD_INSERT, () => { this.setValue(ni.ui.Clipboard.String); });
        }

        public override void onObjectCreated()
        {
            // myWindowPath comes from _unSerializeImpl, so that must run before this.
            myEditBox = GameContext.windowManager.createAsControl<ni.ui.UIWindowBaseObject>("spinControl");
            myEditBox.loadFromFile(myWindowPath);
            this.addChild(myEditBox);

            myValueText = this.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("Text");
            mySpinBack = this.findChildByNameAndTypeDeep<ni.animation.mesh.MeshAnimator>("SpinBack");
            myClickEventListener = this.listenEvents<ni.ui.MouseClickEvent>((evt) =>
            {
                if (!evt.isLeftButtonClick)
                    return;

                // Every left click reaches this handler. A click on the hovered control enters
                // input mode, and a click anywhere else leaves it, which commits the typed text.
                // Without a SpinBack child, input mode is never entered.
                this.setInputMode(mySpinBack != null && GameContext.windowManager.isHovered(this));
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

            // Scale is applied only if scaleX or scaleY was present in the serialized data.
            if (isScaleChanged && mySpinBack != null)
            {
                PositionUtils.setLocalScale(mySpinBack.transform, new UnityEngine.Vector3(scaleX, scaleY, 1));
            }

            if (mySpinBack != null)
            {
                this.registerHoverCollider(mySpinBack.getCollider());
            }
            // Needed for onUpdateEvent, which polls Enter while the field is open.
            this.registerForUpdates();
        }

        /// <summary>
        /// Read-only only removes the click listener, so a click can no longer open the field; a
        /// field that is already open stays open until Enter.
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
            }
            else if (myClickEventListener == null)
            {
                // Same handler as in onObjectCreated. It is added only when none is held, so
                // repeated calls do not stack listeners.
                myClickEventListener = this.listenEvents<ni.ui.MouseClickEvent>((evt) =>
                {
                    if (!evt.isLeftButtonClick)
                        return;

                    this.setInputMode(mySpinBack != null && GameContext.windowManager.isHovered(this));
                });
            }
        }

        public void setInputMode(bool isInputMode)
        {
            // Does nothing without an input field or when the mode would not change, so the text
            // is committed once per close.
            if (mySpinInputField != null && myIsInputMode != isInputMode)
            {
                if (isInputMode)
                {
                    mySpinInputField.setText(myValue);
                    mySpinInputField.setFocus();
                }
                else
                {
                    // Closing commits the field text through setValue, which runs both delegates.
                    this.setValue(mySpinInputField.getText());
                }

                mySpinInputField.setActive(isInputMode);
                myIsInputMode = isInputMode;
            }
        }

        protected override void onUpdateEvent()
        {
            if (myIsInputMode)
            {
                // Polls the keys in addition to the KeyDownEvent listener; whichever comes second
                // is ignored by setInputMode because the mode has already changed.
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.KeypadEnter) || UnityEngine.Input.GetKey(UnityEngine.KeyCode.Return))
                {
                    this.setInputMode(false);
                }
            }

            base.onUpdateEvent();
        }

        public void setOnValueChangeDelegate(OnValueChangeDelegate valueChangeDelegate)
        {
            myValueChangeDelegate = valueChangeDelegate;
        }

        public void setOnValueUpdateDelegate(OnValueUpdateDelegate valueUpdateDelegate)
        {
            myValueUpdateDelegate = valueUpdateDelegate;
        }

        /// <summary>
        /// Unlike setOnValueChangeDelegate, this goes to the input field itself and needs it to
        /// exist, so it must be called after onObjectCreated.
        /// </summary>
        public void setOnValueChangedDelegate(ActionHandler onValueChangedDelegate)
        {
            mySpinInputField.setOnValueChangedDelegate(onValueChangedDelegate);
        }

        /// <summary>
        /// hasValueChanged is taken before the update delegate runs. The delegate may rewrite the
        /// value, and the change delegate receives the rewritten value. The text shown is the
        /// rewritten value.
        /// </summary>
        public void setValue(string value, bool callUpdateValue = true)
        {
            bool hasValueChanged = myValue != value;
            myValue = value;
            myValueText.setTextAsIs(myValue);

            // With callUpdateValue false, neither delegate runs and the raw value stays shown.
            // Setting "5" when the value is already "5" still runs the update delegate but not the
            // change delegate.
            if (callUpdateValue)
            {
                if (myValueUpdateDelegate != null)
                {
                    myValue = myValueUpdateDelegate(myValue);
                    myValueText.setTextAsIs(myValue);
                }

                if (hasValueChanged && myValueChangeDelegate != null)
                {
                    myValueChangeDelegate(myValue);
                }
            }
        }

        public string getValue()
        {
            return myValue;
        }

        /// <summary>
        /// Reads the field directly, so while editing it can differ from getValue, which changes
        /// only on commit.
        /// </summary>
        public string getValueFromNativeField()
        {
            return mySpinInputField.getText();
        }

        public override void serialize(ni.serialization.JsonSerializer serializer)
        {
            base.serialize(serializer);
            serializer.add("windowPath", myWindowPath.String);
        }

        protected override void _unSerializeImpl(ni.serialization.JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);
            myWindowPath = serializer.getStr("windowPath");

            // isScaleChanged becomes true if either key is present; the |= keeps a true result
            // from scaleX.
            this.isScaleChanged = serializer._getFloat("scaleX", out this.scaleX);
            this.isScaleChanged |= serializer._getFloat("scaleY", out this.scaleY);
        }

        private bool isScaleChanged;
        private float scaleX = 1;
        private float scaleY = 1;
    }
}
