/*
 * Wraps a TextMeshPro input field in a game object. onObjectCreated builds a screen-space overlay
 * canvas holding the field, its masked viewport and text, then wires the edit callbacks and
 * applies the font style and stored text. Each update turns the object's world position into
 * canvas pixels so the overlay field follows it, and raises the global text-input flag while the
 * field has focus. Unserialization only stores values in fields, several of which take effect when
 * onObjectCreated runs, so loading has to come before creation. Outline, underlay and glow all
 * edit one private copy of the font material, made on first use.
 */
namespace ni.game.based.ui
{
    using App;
    using App.Processing;
    using Collections;
    using Core;
    using ni.serialization;
    using ni.utils.material;
    using ni.utils.str;
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class InputFieldObject : BaseObject
    {
        private TMP_InputField myTMPInputField;
        private GameObject myTextViewport;
        private TextMeshProUGUI myTextComponent;
        private TMP_FontAsset myFontAsset;
        /// <summary>
        /// Private copy of the text's font material, made by the first of setOutline, setUnderlay
        /// or setGlow and reused while the text component still points at it.
        /// </summary>
        private Material myOwnMaterial;
        private GameObject myCanvas;

        public int myFitToWidth;
        private FontStyleData myFontStyle;

        private float myX;
        private float myY;
        /// <summary>
        /// Applied to the background image only inside onObjectCreated, and saved only when it is
        /// below 1.
        /// </summary>
        private float myBackAlpha = 1f;
        private float myWidth = 160;
        private float myHeight = 30;
        /// <summary>
        /// Set as the field's text at the very end of onObjectCreated, after the font style.
        /// </summary>
        private string myTextSerialized = string.Empty;
        public TextAlignmentOptions myAlignment = TextAlignmentOptions.TopLeft;
        private string myOldFontStyle = string.Empty;
        public EnumLabel FontStyle = new EnumLabel("FontStyleEnum");

        private ActionHandler myOnEndEditDelegate;
        private ActionHandler myOnValueChangedDelegate;

        private GameObject inputFieldGO;
        public bool myIsNumbersOnly = false;
        /// <summary>
        /// Id of the pending delayed value-changed job; 0 means no job is pending.
        /// </summary>
        private int onValueChangedJob;

        public override void onObjectCreated()
        {
            registerForUpdates();

            // The canvas renders as a screen-space overlay, so the field is drawn over the scene
            // in screen pixels, and onUpdateEvent has to move it to match the object every update.
            myCanvas = new GameObject("Canvas");
            myCanvas.transform.parent = this.transform;
            Canvas canv = myCanvas.AddComponent<Canvas>();
            canv.renderMode = RenderMode.ScreenSpaceOverlay;
            myCanvas.AddComponent<CanvasScaler>();
            myCanvas.AddComponent<GraphicRaycaster>();

            inputFieldGO = new GameObject( "InputField", typeof( RectTransform));
            inputFieldGO.transform.SetParent(myCanvas.transform);
            myTMPInputField = inputFieldGO.AddComponent<TMP_InputField>();
            var backgroundImage = inputFieldGO.AddComponent<Image>();
            // Only the alpha of the image's colour is changed, using myBackAlpha as loaded before
            // creation.
            Color backColor = backgroundImage.color;
            backColor.a = myBackAlpha;
            backgroundImage.color = backColor;

            myTextViewport = new GameObject("Viewport", typeof(RectTransform));
            myTextViewport.gameObject.transform.SetParent(myTMPInputField.transform);
            // RectMask2D clips text that runs past the viewport, which matters because
            // setFontStyle turns word wrapping off.
            myTextViewport.AddComponent<RectMask2D>();
            myTMPInputField.textViewport = (RectTransform)myTextViewport.transform;

            var textGO = new GameObject("Text");
            textGO.transform.SetParent(myTextViewport.transform);
            myTextComponent = textGO.AddComponent<TextMeshProUGUI>();
            myTMPInputField.textComponent = myTextComponent;

            var canvasTransform = (RectTransform)myCanvas.transform;
            transform.localPosition = new Vector3(myX, myY, 0);
            // Initial placement only; onUpdateEvent overwrites this position on every update.
            myTMPInputField.transform.position = new Vector2(getWindowX() + canvasTransform.sizeDelta.x / 2 , -getWindowY() + canvasTransform.sizeDelta.y / 2 );

            setSize(myWidth, myHeight);

            // When editing ends, the global text-input flag that onUpdateEvent raised is cleared
            // before the end-edit callback runs.
            myTMPInputField.onEndEdit.AddListener((evt) =>
            {
                GameContext.TEXT_INPUT_MODE = false;
                if (myOnEndEditDelegate != null)
                {
                    myOnEndEditDelegate();
                }
            });

            // Debounces changes: each change cancels the pending job and schedules a new one after
            // a delay of 200, so the callback fires once after typing pauses rather than on every
            // keystroke.
            myTMPInputField.onValueChanged.AddListener((evt) =>
            {
                if (onValueChangedJob > 0)
                {
                    GameContext.jobProcessor.Cancel(onValueChangedJob);
                }

                if (myIsNumbersOnly)
                {
                    // Keeps only the first run of digits: "a12b34" becomes "12", and text with no
                    // digits becomes empty.
                    var txt = getText();
                    txt = System.Text.RegularExpressions.Regex.Match(txt, @"\d+").Value;
                    setText(txt);
                }

                onValueChangedJob = GameContext.jobProcessor.Schedule(200, () =>
                {
                    if (myOnValueChangedDelegate != null)
                    {
                        myOnValueChangedDelegate();
                    }

                    // Clearing the id marks that no job is pending, so the next change has nothing
                    // to cancel.
                    onValueChangedJob = 0;
                }, "delay for editbox", false, 0, null);
            });

            if (FontStyle.value == "Second")
            {
                FontStyle.value = "System";
            }
            setFontStyle(FontStyle.value);

            setText(myTextSerialized);
        }

        public void setNumbersOnly(bool isNumbersOnly)
        {
            myIsNumbersOnly = isNumbersOnly;
        }

        /// <summary>
        /// Focus is requested through the job processor after a delay of 100. The null check covers
        /// a field destroyed in the meantime. Selecting the game object and sending a synthetic
        /// pointer click activates the field for typing.
        /// </summary>
        public void setFocus()
        {
            GameContext.jobProcessor.Schedule(100, () =>
            {
                if (myTMPInputField != null)
                {
                    EventSystem system = EventSystem.current;
                    system.SetSelectedGameObject(myTMPInputField.gameObject, null);
                    
                    PointerEventData pointer = new PointerEventData(system);
                    myTMPInputField.OnPointerClick(pointer);
                }
            }, "SetFocus", false, 0, null);
        }

        /// <summary>
        /// Gives the field, its viewport and its text area the same rectangle, so the text spans
        /// the whole field with no inset. The children must already exist, so onObjectCreated has
        /// to run first.
        /// </summary>
        public void setSize(float width, float height)
        {
            ((RectTransform)myTMPInputField.transform).sizeDelta = new Vector2(width, height);
            ((RectTransform)myTextViewport.transform).sizeDelta = new Vector2(width, height);
            ((RectTransform)myTextComponent.transform).sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Only the field's pivot changes; the viewport and text keep theirs.
        /// </summary>
        public void setPivot(Vector2 pivot)
        {
            ((RectTransform)myTMPInputField.transform).pivot = pivot;
        }

        protected override void onUpdateEvent()
        {
            base.onUpdateEvent();

            // uiCenter is the world position of the screen's top-right corner times 100, which
            // gives the world-to-pixel scale used below.
            var uiCenter = GameContext.MainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
            uiCenter *= 100;
            var canvasTransform = ((RectTransform)myCanvas.transform);
            Vector2 sizeDelta = canvasTransform.sizeDelta;
            Vector3 thisPos = this.transform.position;
            // Example: on a 1920-pixel screen whose top-right corner is at world x 9.6, uiCenter.x
            // is 960. An object at world x 1 gets 1*100*(1920/960)/2 = 100. Adding half of a
            // 1920-wide canvas (960) gives 1060, measured from the canvas's left edge instead of
            // its centre.
            myTMPInputField.transform.position = new Vector2( thisPos.x * 100 * (Screen.width / uiCenter.x) / 2.0f + sizeDelta.x / 2, thisPos.y * 100 * (Screen.height / uiCenter.y) / 2.0f + sizeDelta.y / 2 );

            // This only raises the flag; it is lowered in the onEndEdit listener, not here.
            if (myTMPInputField.isFocused)
            {
                GameContext.TEXT_INPUT_MODE = myTMPInputField.isFocused;
            }
        }

        public bool Interactable
        {
            get
            {
                return myTMPInputField.interactable;
            }
            set
            {
                myTMPInputField.interactable = value;
            }
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("text", myTMPInputField.text);
            serializer.add("fontStyle", FontStyle.value);
            serializer.add("alignment", myAlignment.ToString());

            // Position and size are read back from the live transforms before writing, so moves
            // and setSize calls made after loading are saved.
            var inputT = (RectTransform)myTMPInputField.transform;

            var thisT = ((Vector2)transform.localPosition);
            myX = thisT.x;
            myY = thisT.y;

            var thisR = ((Vector2)inputT.sizeDelta);
            myWidth = thisR.x;
            myHeight = thisR.y;

            // Optional keys are written only when they differ from the defaults _unSerializeImpl
            // uses for missing keys: alpha 1, fitToWidth 0, numbers-only false.
            if (myBackAlpha < 1f)
            {
                serializer.add("backAlpha", myBackAlpha);
            }

            serializer.add("myX", myX);
            serializer.add("myY", myY);

            serializer.add("myWidth", myWidth);
            serializer.add("myHeight", myHeight);

            if (myFitToWidth > 0)
            {
                serializer.add("fitToWidth", myFitToWidth);
            }

            if (myIsNumbersOnly)
            {
                serializer.add("isNumbersOnly", true);
            }
        }

        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);

            FontStyle.value = serializer.getString("fontStyle", "");

            var sAlignment = serializer.getStr("alignment", Str.create("Left"));
            // Enum.Parse needs a TextAlignmentOptions member name, such as the "Left" default or a
            // name written by serialize through ToString; any other string throws.
            myAlignment = (TextAlignmentOptions)Enum.Parse(typeof(TextAlignmentOptions), sAlignment.String);

            myFitToWidth = serializer.getInt("fitToWidth", 0);
            // These values are only stored here; position, size and background alpha are applied
            // when onObjectCreated runs after loading.
            myX = serializer.getFloat("myX", 0f);
            myY = serializer.getFloat("myY", 0f);

            myBackAlpha = serializer.getFloat("backAlpha", 1f);

            myWidth = serializer.getFloat("myWidth", 160);
            myHeight = serializer.getFloat("myHeight", 30);

            myIsNumbersOnly = serializer.getBool("isNumbersOnly", false);
        }

        public void setText(string text)
        {
            myTMPInputField.text = text;
        }

        public string getText()
        {
            return myTMPInputField.text;
        }

        public void setCharacterLimit(int length)
        {
            myTMPInputField.characterLimit = length;
        }

        /// <summary>
        /// Checks the font currently on the text component, so the answer follows the last
        /// setFontStyle call.
        /// </summary>
        public bool isCharExistsInFont(char c)
        {
            return myTMPInputField.textComponent.font.HasCharacter(c);
        }

        /// <summary>
        /// Looks the asset up under Fonts/FontAssets/ and returns null when the resource manager
        /// finds nothing.
        /// </summary>
        public static TMP_FontAsset getFontAssetByName(Str fontName)
        {
            var resource = GameContext.resourceManager.Load<TMP_FontAsset>(Str.create("Fonts/FontAssets/" + fontName.String));
            if (resource != null)
            {
                return resource.Asset();
            }

            return null;
        }

        public void setFontStyle(string fontStyle, int fontSize = 0)
        {
            FontStyle.value = fontStyle;
            // The style and font asset are resolved again only when the style name changes;
            // repeated calls with the same name reuse the cached myFontStyle and myFontAsset.
            if (fontStyle != myOldFontStyle)
            {
                myOldFontStyle = fontStyle;
                myFontStyle = GameContext.FontStyles.GetFontStyle(Str.create(fontStyle));
                // The asset name is the style font's name plus " SDF": a font named Body loads
                // Fonts/FontAssets/Body SDF.
                myFontAsset = getFontAssetByName(Str.create(myFontStyle.myFont.name + " SDF"));
            }
            myTMPInputField.fontAsset = myFontAsset;
            myTMPInputField.textComponent.font = myFontAsset;
            myTMPInputField.textComponent.color = myFontStyle.myColor;

            // A size of 0 means use the style's size; any other value overrides it on both the
            // field and its text component.
            if (fontSize == 0)
            {
                myTMPInputField.pointSize = myFontStyle.mySize;
            } else
            {
                myTMPInputField.pointSize = fontSize;
                myTextComponent.fontSize = fontSize;
            }            
            transform.localScale = new Vector3(1, 1, 1);

            if (myFontStyle.myOutlineWidth > 0f)
            {
                setOutline(myFontStyle.myOutlineColor, myFontStyle.myOutlineWidth);
            }

            // Glow and underlay are each either enabled with the style's values or switched off by
            // keyword on the text's current shared material. That material is myOwnMaterial only
            // if one of the setters below has cloned it.
            if (myFontStyle.myGlowEnable)
            {
                setGlow(myFontStyle.myGlowColor, myFontStyle.myGlowOffset, myFontStyle.myGlowInner, myFontStyle.myGlowOuter, myFontStyle.myGlowPower);
            } else
            {
                myTMPInputField.textComponent.fontSharedMaterial.DisableKeyword("GLOW_ON");
            }

            if (myFontStyle.myUnderlayEnable)
            {
                setUnderlay(myFontStyle.myUnderlayColor, myFontStyle.myUnderlayOffsetX, myFontStyle.myUnderlayOffsetY, myFontStyle.myUnderlayDilate, myFontStyle.myUnderlaySoftness);
            } else
            {
                myTMPInputField.textComponent.fontSharedMaterial.DisableKeyword("UNDERLAY_ON");
            }

            // Alignment comes from the serialized myAlignment. Auto-sizing and wrapping are off,
            // so text keeps the style's size on one line and is clipped by the viewport mask.
            myTMPInputField.textComponent.alignment = myAlignment;
            myTMPInputField.textComponent.fontStyle = (FontStyles)myFontStyle.myFontStyle;
            myTMPInputField.textComponent.enableAutoSizing = false;
            myTMPInputField.textComponent.autoSizeTextContainer = false;
            myTMPInputField.textComponent.enableWordWrapping = false;
        }

        public void setOnEndEditDelegate(ActionHandler onEndEditDelegate)
        {
            myOnEndEditDelegate = onEndEditDelegate;
        }

        public void setOnValueChangedDelegate(ActionHandler onValueChangedDelegate)
        {
            myOnValueChangedDelegate = onValueChangedDelegate;
        }

        /// <summary>
        /// Clones the text's shared material the first time, or again if the text has since been
        /// given another material, and then edits only that copy; setUnderlay and setGlow follow
        /// the same rule and share the copy.
        /// </summary>
        public void setOutline(Color color, float width)
        {
            if (myOwnMaterial == null || myTMPInputField.textComponent.fontSharedMaterial != myOwnMaterial)
            {
                myOwnMaterial = new Material(myTMPInputField.textComponent.fontSharedMaterial);
                myTMPInputField.textComponent.fontSharedMaterial = myOwnMaterial;
            }

            myOwnMaterial.SetColor(MaterialUtils._OutlineColor, color);
            myOwnMaterial.SetFloat(MaterialUtils._OutlineWidth, width);
        }

        public void setUnderlay(Color color, float offsetX, float offsetY, float dilate, float softness)
        {
            if (myOwnMaterial == null || myTMPInputField.textComponent.fontSharedMaterial != myOwnMaterial)
            {
                myOwnMaterial = new Material(myTMPInputField.textComponent.fontSharedMaterial);
                myTMPInputField.textComponent.fontSharedMaterial = myOwnMaterial;
            }

            // The keyword switches underlay on in the shader. UpdateMeshPadding then recomputes
            // padding so glyph quads leave room for the offset, dilated underlay.
            myOwnMaterial.EnableKeyword("UNDERLAY_ON");

            myOwnMaterial.SetColor(MaterialUtils._UnderlayColor, color);
            myOwnMaterial.SetFloat(MaterialUtils._UnderlayOffsetX, offsetX);
            myOwnMaterial.SetFloat(MaterialUtils._UnderlayOffsetY, offsetY);
            myOwnMaterial.SetFloat(MaterialUtils._UnderlayDilate, dilate);
            myOwnMaterial.SetFloat(MaterialUtils._UnderlaySoftness, softness);

            myTMPInputField.textComponent.UpdateMeshPadding();
        }

        public void setGlow(Color color, float offset, float inner, float outer, float power)
        {
            if (myOwnMaterial == null || myTMPInputField.textComponent.fontSharedMaterial != myOwnMaterial)
            {
                myOwnMaterial = new Material(myTMPInputField.textComponent.fontSharedMaterial);
                myTMPInputField.textComponent.fontSharedMaterial = myOwnMaterial;
            }

            // Same pattern as setUnderlay: enable the keyword, set the parameters, then recompute
            // padding.
            myOwnMaterial.EnableKeyword("GLOW_ON");

            myOwnMaterial.SetColor(MaterialUtils._GlowColor, color);
            myOwnMaterial.SetFloat(MaterialUtils._GlowOffset, offset);
            myOwnMaterial.SetFloat(MaterialUtils._GlowInner, inner);
            myOwnMaterial.SetFloat(MaterialUtils._GlowOuter, outer);
            myOwnMaterial.SetFloat(MaterialUtils._GlowPower, power);

            myTMPInputField.textComponent.UpdateMeshPadding();
        }
    }
}
