/*
 * A TextMeshPro-backed game object that localizes, formats and fits its text, applies font styles
 * from a style table, and reports cached text bounds for layout. setText and setTextAsIs produce
 * myText. A fit pass then writes it to the mesh, forces a rebuild, measures it through getBounds,
 * and sizes the RectTransform from either fixed fit sizes or the measurement. Layout-affecting
 * setters such as setText, setFontStyle, setAlignment and the rect size setters raise myUpdated,
 * which makes getBounds recompute instead of returning myBounds. Each style gets a per-object
 * material copy, so effects and darkening change only this text.
 */
using System;
using System.Text.RegularExpressions;
using ni.ui;
using ni.events;
using ni.serialization;
using ni.utils.colliders;
using ni.utils.color;
using ni.utils.math;
using ni.utils.material;
using ni.utils;
using TMPro;
using UnityEngine;
using Str = ni.utils.str.Str;
using ni.utils.str;
using App;
using Animation2;
using Collections;
using Core;
using Events;

namespace ni.game.based.text
{
	[RequireComponent(typeof(TextMeshPro))]
	public class TextObjectTMP : BaseObject
	{
		public readonly EnumLabel AlignmentList = new EnumLabel("TextAlignmentEnum");
		public readonly EnumLabel FontStyle = new EnumLabel("FontStyleEnum");
		public TextAlignmentApplier AlignmentApplier;

		private Bounds myBounds;
		private FontStyleData myFontStyle;
		private Str myOldFontStyle = Str.Empty;
		private TextMeshPro myTextMesh;
		private TMP_FontAsset myFontAsset;
		private Material myOwnMaterial;
		/// <summary>
		/// Static cache shared by all instances, keyed by font asset name.
		/// </summary>
		private static readonly HashMap<string, TMP_FontAsset> myFontAssets = new HashMap<string, TMP_FontAsset>(true, "TextObjectTMP.myFontAssets");
		public bool myIsDarkable = true;
		public bool myIsUpper;
		public bool myIsNumbersOnly;
		/// <summary>
		/// The final displayed string after localization, formatting and filtering. getBounds
		/// measures this string.
		/// </summary>
		public string myText = string.Empty;
		/// <summary>
		/// Fixed sizes in hundredths of a unit; for example, 250 gives a 2.5-unit rect. A value of
		/// 0 or less sizes that dimension from the measured text instead.
		/// </summary>
		public int myFitToWidth;
		public int myFitToHeight;
		public bool myWrapWords;

		/// <summary>
		/// The raw input of the last setText. setText returns early when both text and value match
		/// this call's predecessors, and serialize stores this raw form.
		/// </summary>
		public string myOldText = string.Empty;
		public string myOldValue = string.Empty;

		/// <summary>
		/// When false, getBounds returns the cached myBounds.
		/// </summary>
		private bool myUpdated;
		/// <summary>
		/// Raised by the material effect setters and consumed only in setFontStyle, where it
		/// triggers UpdateMeshPadding.
		/// </summary>
		private bool myUpdatePadding;


		/// <summary>
		/// Counts actual bounds recomputations; the _test_ methods reset and read it to check
		/// caching.
		/// </summary>
		private int myBoundsCalculationCounter;

		public void _test_clearBoundsCalculationCounter()
		{
			myBoundsCalculationCounter = 0;
		}

		public int _test_getBoundsCalculationCounter()
		{
			return myBoundsCalculationCounter;
		}

		private static TMP_FontAsset getFontAssetByName(string fontName)
		{
			// A null lookup result is treated as a miss. A failed load returns null and caches
			// nothing.
			TMP_FontAsset fontAsset = myFontAssets[fontName];

			if (fontAsset == null)
			{
				Str path = Str.create("Fonts/FontAssets/" + fontName);
				ResourceHandle<TMP_FontAsset> res = GameContext.resourceManager.Load<TMP_FontAsset>(path);
				if (res != null)
				{
					fontAsset = res.Asset();
					myFontAssets.Put(fontName, fontAsset);
					return fontAsset;
				}
			}
			return fontAsset;
		}

		private bool createOwnMaterial(Str fontStyle)
		{
			myUpdated = true;
			// The first call copies the shared material. Later calls copy again only when the
			// font's atlas texture differs from the copy's; otherwise they reassign the existing
			// copy. Returns true when a new copy was made.
			if (myOwnMaterial == null || myOwnMaterial.GetTexture(ShaderUtilities.ID_MainTex) != getTextMesh().font.material.GetTexture(ShaderUtilities.ID_MainTex))
			{
				myOwnMaterial = new Material(myOwnMaterial == null ? getTextMesh().fontSharedMaterial : getTextMesh().font.material);
				getTextMesh().fontSharedMaterial = myOwnMaterial;
				return true;
			}
			else
			{
				getTextMesh().fontSharedMaterial = myOwnMaterial;
			}
			return false;
		}

		private void setOutline(Color color, float width, float softness = 0, float thickness = 0)
		{
			myUpdated = true;
			myUpdatePadding = true;
			myOwnMaterial.SetColor(ShaderUtilities.ID_OutlineColor, color);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_OutlineWidth, width);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_OutlineSoftness, softness);
			myOwnMaterial.SetFloat(MaterialUtils._OutlineThickness, thickness);
		}

		private void setFace(Color color, float dilate = 0, float softness = 0)
		{
			myUpdated = true;
			myUpdatePadding = true;
			myOwnMaterial.SetColor(ShaderUtilities.ID_FaceColor, color);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_FaceDilate, dilate);
			myOwnMaterial.SetFloat(MaterialUtils._FaceSoftness, softness);
		}

		private void setGlow(Color color, float offset, float inner, float outer, float power)
		{
			myUpdated = true;
			myUpdatePadding = true;
			// The keyword must be enabled for the glow values to render. setFontStyle disables it
			// when the style has no glow.
			myOwnMaterial.EnableKeyword("GLOW_ON");
			myOwnMaterial.SetColor(ShaderUtilities.ID_GlowColor, color);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_GlowOffset, offset);
			myOwnMaterial.SetFloat(MaterialUtils._GlowInner, inner);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_GlowOuter, outer);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_GlowPower, power);
		}

		private void setUnderlay(Color color, float offsetX, float offsetY, float dilate, float softness)
		{
			myUpdated = true;
			myUpdatePadding = true;
			myOwnMaterial.EnableKeyword("UNDERLAY_ON");
			myOwnMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, color);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_UnderlayOffsetX, offsetX);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_UnderlayOffsetY, offsetY);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_UnderlayDilate, dilate);
			myOwnMaterial.SetFloat(ShaderUtilities.ID_UnderlaySoftness, softness);
		}

		public float getTextWidth()
		{
			Bounds bounds = getBounds();
			return bounds.max.x - bounds.min.x;
		}

		public float getTextHeight()
		{
			Bounds bounds = getBounds();
			return bounds.max.y - bounds.min.y;
		}

		private RectTransform getRectTransform()
		{
			return getTextMesh().rectTransform;
		}

		private Bounds _getBounds()
		{
			Bounds bounds = getTextMesh().bounds;
			Vector3 scale = transform.localScale;
			float minX = bounds.min.x * scale.x;
			float maxX = bounds.max.x * scale.x;
			float minY = bounds.min.y * scale.y;
			float maxY = bounds.max.y * scale.y;
			float minZ = bounds.min.z * scale.z;
			float maxZ = bounds.max.z * scale.z;
			bounds.SetMinMax(new Vector3(minX, minY, minZ), new Vector3(maxX, maxY, maxZ));
			return bounds;
		}

		public Bounds getBounds()
		{
			// Empty text gives zero-size bounds at the origin and leaves both the cache and the
			// dirty flag untouched.
			if (string.IsNullOrEmpty(myText))
			{
				return default;
			}
			if (!myUpdated)
			{
				return myBounds;
			}
			myUpdated = false;
			myBoundsCalculationCounter++;
			TextMeshPro textMesh = getTextMesh();
			myBounds = textMesh.bounds;
			// GetTextInfo lays out myText so its per-line extents can be read; the box is the
			// union of all lines.
			TMP_TextInfo textInfo = textMesh.GetTextInfo(myText);
			TMP_LineInfo[] lineInfos = textInfo.lineInfo;
			int lineCount = textInfo.lineCount;
			if (lineCount == 0)
			{
				// With no lines, the full mesh bounds scaled by localScale are returned.
				return _getBounds();
			}
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;

			// Example: lines spanning x -1..1 and -2..0.5 with localScale.x 2 give bounds of x
			// -4..2.
			for (int i = 0; i < lineCount; i++)
			{
				TMP_LineInfo lineInfo = lineInfos[i];
				float minLineX = lineInfo.lineExtents.min.x;
				float maxLineX = lineInfo.lineExtents.max.x;
				float minLineY = lineInfo.lineExtents.min.y;
				float maxLineY = lineInfo.lineExtents.max.y;
				if (minX > minLineX)
				{
					minX = minLineX;
				}
				if (maxX < maxLineX)
				{
					maxX = maxLineX;
				}
				if (minY > minLineY)
				{
					minY = minLineY;
				}
				if (maxY < maxLineY)
				{
					maxY = maxLineY;
				}
			}
			// Line extents are unscaled, so x and y are multiplied by localScale; z comes from the
			// mesh bounds.
			Vector3 scale = transform.localScale;
			float minZ = myBounds.min.z * scale.z;
			float maxZ = myBounds.max.z * scale.z;
			myBounds.SetMinMax(new Vector3(minX * scale.x, minY * scale.y, minZ), new Vector3(maxX * scale.x, maxY * scale.y, maxZ));
			return myBounds;
		}

		public override BaseCollider getCollider()
		{
			if (myCollider == null)
			{
				myCollider = new BaseCollider(this, this.GetComponent<BoxCollider>(), null);
			}
			return myCollider;
		}

		public override Bounds calculateMaxAABB()
		{
			return getBounds();
		}

		public override Bounds calculateFrameAABB()
		{
			return getBounds();
		}

		public override void onObjectCreated()
		{
			// Darken events are ignored while darkening is blocked or the object is marked
			// non-darkable.
			listenEvents<DarkenEvent>(evt =>
			{
				if (!isBlockDarken && myIsDarkable)
				{
					setDarken(evt.isDarken);
				}
			});
		}

		public override void serialize(JsonSerializer serializer)
		{
			base.serialize(serializer);

			// Stores the raw input so a reload localizes it again. The optional keys below are
			// written only when they differ from the defaults _unSerializeImpl falls back to.
			serializer.add("text", myOldText);
			serializer.add("fontStyle", getFontStyle().String);
			serializer.add("alignment", AlignmentList.value);
			if (myFitToWidth > 0)
				serializer.add("fitToWidth", myFitToWidth);
			if (myFitToHeight > 0)
				serializer.add("fitToHeight", myFitToHeight);
			if (myWrapWords)
				serializer.add("wrap", true);
			if (!myIsDarkable)
				serializer.add("isDarkable", false);
			if (myIsUpper)
				serializer.add("isUpper", true);
			if (myIsNumbersOnly)
				serializer.add("isNumbersOnly", true);
			Vector2 pivot = getRectTransform().pivot;
			if (!NIMathUtils.equal(pivot.x, 0.5f))
				serializer.add("rectTransform.pivot.x", pivot.x);
			if (!NIMathUtils.equal(pivot.y, 0.5f))
				serializer.add("rectTransform.pivot.y", pivot.y);
		}

		protected override void _unSerializeImpl(JsonSerializer serializer)
		{
			base._unSerializeImpl(serializer);

			myText = serializer.getString("text", "");
			// Width is reset to 1 here; the fit pass inside setText may resize it later.
			setRectTransformWidth(1f);
			getRectTransform().pivot = new Vector2(serializer.getFloat("rectTransform.pivot.x", 0.5f), serializer.getFloat("rectTransform.pivot.y", 0.5f));
			setAlignment(serializer.getString("alignment", "Center"));
			FontStyle.value = serializer.getStr("fontStyle").String;
			// Fit sizes and wrap are read before setText, so its fit pass sees them. isUpper and
			// isNumbersOnly are read after the style but still before setText, which applies them.
			myFitToWidth = serializer.getInt("fitToWidth", 0);
			myFitToHeight = serializer.getInt("fitToHeight", 0);
			myWrapWords = serializer.getBool("wrap", false);
			setFontStyle(Str.create(FontStyle.value));
			myIsDarkable = serializer.getBool("isDarkable", true);
			myIsUpper = serializer.getBool("isUpper", false);
			myIsNumbersOnly = serializer.getBool("isNumbersOnly", false);
			if (!string.IsNullOrEmpty(myText))
			{
				setText(myText);
			}
			// Forces the next getBounds to remeasure, even when setText was skipped because the
			// text was empty.
			myUpdated = true;
		}

		public float getLineSpacing()
		{
			return getTextMesh().lineSpacing;
		}

		private void setLineSpacing(float lineSpacing)
		{
			myUpdated = true;
			getTextMesh().lineSpacing = lineSpacing;
		}

		private void setCharSpacing(float charSpacing)
		{
			myUpdated = true;
			getTextMesh().characterSpacing = charSpacing;
		}

		public TextMeshPro getTextMesh()
		{
			if (myTextMesh == null)
			{
				myTextMesh = this.GetComponent<TextMeshPro>();
				// Wrapping is turned on at first fetch. setFontStyle turns it off, and the fit
				// passes then decide it again.
				myTextMesh.enableWordWrapping = true;
			}
			return myTextMesh;
		}

		public override void setAlpha(float value)
		{
			Color color = getTextMesh().color;
			color.a = value;
			getTextMesh().color = color;
		}

		public override float getAlpha()
		{
			return getTextMesh().color.a;
		}

		public string getText()
		{
			return getTextMesh().text;
		}

		public int getCharacterCount()
		{
			return getTextMesh().textInfo.characterCount;
		}

		public void setMaxVisibleCharacters(int count)
		{
			getTextMesh().maxVisibleCharacters = count;
		}

		public void setText(string text, string value = "")
		{
			if (text == myOldText && value == myOldValue)
			{
				return;
			}
			myUpdated = true;
			myOldText = text;
			myOldValue = value;
			// Literal backslash-n sequences become newlines; each line is then localized
			// separately and the lines are rejoined.
			myText = text.Replace("\\n", "\n");
			var textLines = myText.Split('\n');
			myText = string.Empty;
			for (int i = 0; i < textLines.Length; i++)
			{
				string textLine = textLines[i];
				myText += GameContext.locale.Resolve(textLine);
				if (i < (textLines.Length - 1))
				{
					myText += "\n";
				}
			}
			if (!string.IsNullOrEmpty(value))
			{
				// value fills format placeholders; for example, "Level {0}" with value "7" gives
				// "Level 7".
				myText = string.Format(myText, value);
			}
			if (myIsUpper)
			{
				myText = myText.ToUpper();
				// ToUpper turns any literal backslash-n left by localization into backslash-N, so
				// that sequence is mapped to a newline here.
				myText = myText.Replace("\\N", "\n");
			}
			if (myIsNumbersOnly)
			{
				// Keeps only the first run of digits: "Level 12 of 40" becomes "12". Text with no
				// digits becomes empty.
				myText = Regex.Match(myText, @"\d+").Value;
			}

			fitToWidthAndHeight();
		}

		public void setTextAsIs(string text)
		{
			myUpdated = true;
			// Skips localization, formatting and filtering. Because the result is recorded as
			// myOldText, a later setText with that same string and the last value does nothing.
			myText = text.Replace("\\n", "\n"); ;
			myOldText = myText;
			fitToWidthAndHeight();
		}

		public void setRectTransformPivot(Vector2 pivot)
		{
			getRectTransform().pivot = pivot;
		}

		public void setRectTransformWidth(float value)
		{
			myUpdated = true;
			// Layout failures are reported to the error manager instead of being thrown.
			try
			{
				getTextMesh().rectTransform.setWidth(value);
			}
			catch (Exception ex)
			{
				GameContext.errorManager.registerException(ex, "");
			}
		}

		public void setRectTransformHeight(float value)
		{
			myUpdated = true;
			try
			{
				getTextMesh().rectTransform.setHeight(value);
			}
			catch (Exception ex)
			{
				GameContext.errorManager.registerException(ex, "");
			}
		}

		public void forceUpdatePatch()
        {
			myUpdated = true;
			myTextMesh.ForceMeshUpdate(false, false);
		}

		private void forceUpdate()
		{
			try
			{
				// The true argument rebuilds even when the object is inactive.
				getTextMesh().ForceMeshUpdate(true, false);
			}
			catch (Exception ex)
			{
				GameContext.errorManager.registerException(ex, "");
			}
			// The caller has raised myUpdated, so this call recomputes and refreshes myBounds,
			// which the fit passes read next. The measured size is also pushed to the alignment
			// holder.
			Bounds bounds = calculateMaxAABB();
			float width = bounds.max.x - bounds.min.x;
			float height = bounds.max.y - bounds.min.y;
			getAlignmentHolder().getWidthCalcVar().setValue(width);
			getAlignmentHolder().getHeightCalcVar().setValue(height);
		}

		public override float getPreferredWidth()
		{
			return getTextMesh().preferredWidth;
		}

		public override float getPreferredHeight()
		{
			return getTextMesh().preferredHeight;
		}

		/// <summary>
		/// Pushes the same size as forceUpdate but without a mesh rebuild, so it uses cached bounds
		/// unless they were marked dirty.
		/// </summary>
		public void applyAABB()
		{
			Bounds bounds = calculateMaxAABB();
			float width = bounds.max.x - bounds.min.x;
			float height = bounds.max.y - bounds.min.y;
			getAlignmentHolder().getWidthCalcVar().setValue(width);
			getAlignmentHolder().getHeightCalcVar().setValue(height);
		}

		private void fitToWidthAndHeight()
		{
			if (myWrapWords)
			{
				fitWithWrap();
			}
			else
			{
				fitNoWrap();
			}
		}

		private void fitWithWrap()
		{
			// Any fixed width or height truncates with an ellipsis; with neither, the text
			// overflows.
			TextOverflowModes overflowMode = TextOverflowModes.Overflow;
			TextMeshPro textMesh = getTextMesh();
			textMesh.enableWordWrapping = myWrapWords;

			if (myFitToWidth > 0)
			{
				overflowMode = TextOverflowModes.Ellipsis;
				setRectTransformWidth((myFitToWidth / 100f).roundXdigits(2));
			}

			if (myFitToHeight > 0)
			{
				overflowMode = TextOverflowModes.Ellipsis;
				setRectTransformHeight((myFitToHeight / 100f).roundXdigits(2));
			}

			textMesh.overflowMode = overflowMode;

			// The replace runs again to catch literal backslash-n sequences that arrived through
			// localization or format values.
			myText = myText.Replace("\\n", "\n"); ;
			textMesh.text = myText;

			forceUpdate();

			// Unfixed dimensions are sized after measuring: width from the measured bounds, height
			// from a single line of the font.
			if (myFitToWidth <= 0)
			{
				setRectTransformWidth((myBounds.max.x - myBounds.min.x).roundXdigits(2));
			}

			if (myFitToHeight <= 0)
			{
				setRectTransformHeight(getSingleLineSize(textMesh).roundXdigits(2));
			}
		}

		private float getSingleLineSize(TextMeshPro textMesh)
		{
			float fontSize = textMesh.font.faceInfo.pointSize;
			float size = textMesh.fontSize;
			float lineHeight = textMesh.font.faceInfo.lineHeight;
			// Example: lineHeight 110 at pointSize 90 with fontSize 5 gives 110/90*5*0.11 ≈ 0.67.
			return lineHeight / fontSize * size * 0.11f;
		}

		private void fitNoWrap()
		{
			if (myFitToWidth > 0)
			{
				// A fixed width turns wrapping on even here, so long text breaks inside the width.
				// Only a fixed height uses an ellipsis.
				getTextMesh().enableWordWrapping = true;
				setRectTransformWidth((myFitToWidth / 100f).roundXdigits(2));
			}

			if (myFitToHeight > 0)
			{
				getTextMesh().overflowMode = TextOverflowModes.Ellipsis;
				setRectTransformHeight((myFitToHeight / 100f).roundXdigits(2));
			}
			else
			{
				getTextMesh().overflowMode = TextOverflowModes.Overflow;
			}

			myText = myText.Replace("\\n", "\n"); ;
			getTextMesh().text = myText;


			forceUpdate();

			// These setters raise myUpdated again, so the next getBounds remeasures against the
			// resized rect.
			if (myFitToWidth <= 0)
			{
				setRectTransformWidth((myBounds.max.x - myBounds.min.x).roundXdigits(2));
			}

			if (myFitToHeight <= 0)
			{
				setRectTransformHeight((myBounds.max.y - myBounds.min.y).roundXdigits(2));
			}
		}

		public Str getFontStyle()
		{
			return Str.create(FontStyle.value);
		}

		public void setFontSize(float fontSize)
		{
			myUpdated = true;
			getTextMesh().fontSize = fontSize;
		}

		public void setFontStyle(Str fontStyle)
		{
			// Reapplying the most recently applied style is skipped.
			if (fontStyle == myOldFontStyle)
			{
				return;
			}

			myUpdated = true;
			FontStyle.value = fontStyle.String;
			myOldFontStyle = fontStyle;
			myFontStyle = GameContext.FontStyles.GetFontStyle(fontStyle);

			// The asset name is the style's font name plus " SDF", loaded and cached through
			// getFontAssetByName.
			myFontAsset = getFontAssetByName(myFontStyle.myFont.name + " SDF");

			TextMeshPro textMesh = getTextMesh();

			textMesh.font = myFontAsset;

			setTextColor(myFontStyle.myColor);

			// Style sizes are stored in tenths; for example, 50 gives fontSize 5.
			textMesh.fontSize = myFontStyle.mySize / 10f;

			// getBounds multiplies by localScale, so resetting the scale here keeps measurements
			// at style size.
			transform.localScale = new Vector3(1, 1, 1);
			TransformDataComponent.SetScale(1, 1);

			// The copy must exist before the effect setters below, all of which write to
			// myOwnMaterial.
			createOwnMaterial(fontStyle);

			if (myFontStyle.myOutlineWidth > 0)
			{
				setOutline(myFontStyle.myOutlineColor, myFontStyle.myOutlineWidth, myFontStyle.myOutlineSoftness);
			}

			if (myFontStyle.myGlowEnable)
			{
				setGlow(myFontStyle.myGlowColor, myFontStyle.myGlowOffset, myFontStyle.myGlowInner, myFontStyle.myGlowOuter, myFontStyle.myGlowPower);
			}
			else
			{
				textMesh.fontSharedMaterial.DisableKeyword("GLOW_ON");
			}

			if (myFontStyle.myUnderlayEnable)
			{
				setUnderlay(myFontStyle.myUnderlayColor, myFontStyle.myUnderlayOffsetX, myFontStyle.myUnderlayOffsetY,
					myFontStyle.myUnderlayDilate, myFontStyle.myUnderlaySoftness);
			}
			else
			{
				textMesh.fontSharedMaterial.DisableKeyword("UNDERLAY_ON");
			}

			setFace(myFontStyle.myFaceColor, myFontStyle.myFaceDilate);

			// setFace always raises myUpdatePadding, so the padding is recomputed on every style
			// change that reaches this point.
			if (myUpdatePadding)
			{
				myTextMesh.UpdateMeshPadding();
				myUpdatePadding = false;
			}

			textMesh.fontSharedMaterial.DisableKeyword("BEVEL_ON");
			textMesh.fontStyle = (FontStyles)myFontStyle.myFontStyle;
			textMesh.enableAutoSizing = false;
			textMesh.autoSizeTextContainer = false;
			// The fit passes turn wrapping back on when a width is fixed.
			textMesh.enableWordWrapping = false;
			// Objects still carrying the default name are renamed to "TEXT: " plus the current
			// text.
			if (name == "GameObject")
			{
				name = "TEXT: " + myText;
			}

			setLineSpacing(myFontStyle.myLineSpacing);
			setCharSpacing(myFontStyle.myCharSpacing);
		}

		public void applyAlignment()
		{
			myUpdated = true;
			getTextMesh().alignment = NITextAlignmentOptions.fromString(AlignmentList.value).Value;
		}

		public void setAlignment(string alignment)
		{
			myUpdated = true;
			getTextMesh().alignment = NITextAlignmentOptions.fromString(alignment).Value;
			// Stores the applied enum's own name, so the label matches what TextMeshPro was given.
			AlignmentList.value = getTextMesh().alignment.ToString();
		}

		public void setAlignment(NITextAlignmentOptions alignment)
		{
			myUpdated = true;
			getTextMesh().alignment = alignment.Value;
			AlignmentList.value = getTextMesh().alignment.ToString();
		}

		public TextAlignmentOptions getAlignment()
		{
			return getTextMesh().alignment;
		}

		public void setTextColor(Color color)
		{
			getTextMesh().color = color;
		}

		public Color getTextColor()
		{
			return getTextMesh().color;
		}

		protected override void onApplyModifications()
		{
			fitToWidthAndHeight();
		}

		public override bool setDarken(bool darken, bool forcedMode = false)
		{
			// Recolors only when the base class reports that the darken state changed.
			var isChanged = base.setDarken(darken, forcedMode);
			if (isChanged)
			{
				darkenText(darken);
			}
			return isChanged;
		}

		public void darkenText(bool isDarken)
		{
			// Does nothing while darkening is blocked or disabled in the config.
			if (isBlockDarken || !ConfigConstants.AllowDarken())
				return;

			if (isDarken)
			{
				// Darkening divides every channel of the grayscale color by 1.5, so a gray level
				// of 0.6 becomes 0.4. Underlay and outline are dimmed the same way from their
				// style colors.
				setTextColor(getTextColor().getGrayscaleColor() / 1.5f);
				if (myFontStyle.myUnderlayEnable)
				{
					setUnderlay(myFontStyle.myUnderlayColor.getGrayscaleColor() / 1.5f, myFontStyle.myUnderlayOffsetX,
						myFontStyle.myUnderlayOffsetY, myFontStyle.myUnderlayDilate, myFontStyle.myUnderlaySoftness);
				}
				if (myFontStyle.myOutlineWidth > 0)
				{
					setOutline(myFontStyle.myOutlineColor.getGrayscaleColor() / 1.5f, myFontStyle.myOutlineWidth, myFontStyle.myOutlineSoftness);
				}
			}
			else
			{
				// Undarkening restores the style colors instead of reversing the division.
				setTextColor(myFontStyle.myColor);
				if (myFontStyle.myUnderlayEnable)
				{
					setUnderlay(myFontStyle.myUnderlayColor, myFontStyle.myUnderlayOffsetX, myFontStyle.myUnderlayOffsetY,
						myFontStyle.myUnderlayDilate, myFontStyle.myUnderlaySoftness);
				}
				if (myFontStyle.myOutlineWidth > 0)
				{
					setOutline(myFontStyle.myOutlineColor, myFontStyle.myOutlineWidth, myFontStyle.myOutlineSoftness);
				}
			}
		}
	}
}
