/*
 * Holds one named text style: a Unity font asset plus size, style, color, line and character
 * spacing, and outline, glow, underlay and face effect settings. A new instance is a usable
 * default named System with the built-in Arial font, white colors and zero effect values.
 * unSerialize overwrites the fields from a JSON object and resolves the font asset at once through
 * LoadFont, so callers get a ready Font rather than a name.
 */
using App;
using Events;
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace Core
{
  public class FontStyleData : ISerializable
  {
    public Str myName = Str.create("System");
    /// <summary>
    /// Runs for every new instance, including each one created just before unSerialize; with the
    /// name Arial, LoadFont returns the built-in font without touching the resource manager.
    /// </summary>
    public Font myFont = LoadFont(Str.create("Arial"));
    public int mySize = 24;
    public FontStyle myFontStyle = FontStyle.Normal;
    public Color myColor = Color.white;
    public float myOutlineWidth = 0;
    public float myOutlineSoftness = 0;
    public Color myOutlineColor = Color.white;
    public bool myGlowEnable = false;
    public Color myGlowColor = Color.white;
    public float myGlowOffset = 0;
    public float myGlowInner = 0;
    public float myGlowOuter = 0;
    public float myGlowPower = 0;
    public bool myUnderlayEnable = false;
    public Color myUnderlayColor = Color.white;
    public float myUnderlayOffsetX = 0;
    public float myUnderlayOffsetY = 0;
    public float myUnderlayDilate = 0;
    public float myUnderlaySoftness = 0;
    public Color myFaceColor = Color.white;
    public float myFaceDilate = 0;
    public float myFaceSoftness = 0;
    public float myLineSpacing = 0f;
    public float myCharSpacing = 0f;

    public void serialize(JsonSerializer name)
    {
    }

    public void unSerialize(JsonSerializer param)
    {
      myName = Str.create(param.getString("name"));
      // The font is looked up here rather than kept as a name; a name whose resource handle comes
      // back null falls back to built-in Arial.
      Str fontName = Str.create(param.getString("font"));
      myFont = LoadFont(fontName);
      mySize = param.getInt("fontSize");
      myFontStyle = SerializerHelper.fontStyleFromString(param.getString("fontStyle"));
      myColor = StringUtils.fromHex(param.getString("color"));
      // Outline, glow, underlay and face colors default to white when their key is absent, whereas
      // the main color key is read with no default.
      myOutlineColor = StringUtils.fromHex(param.getString("outlineColor", "#FFFFFF"));
      myOutlineWidth = param.getFloat("outlineWidth");
      myOutlineSoftness = param.getFloat("outlineSoftness");
      myGlowEnable = param.getBool("glowEnable", false);
      myGlowColor = StringUtils.fromHex(param.getString("glowColor", "#FFFFFF"));
      myGlowOffset = param.getFloat("glowOffset");
      myGlowInner = param.getFloat("glowInner");
      myGlowOuter = param.getFloat("glowOuter");
      myGlowPower = param.getFloat("glowPower");
      myUnderlayEnable = param.getBool("underlayEnable", false);
      myUnderlayColor = StringUtils.fromHex(param.getString("underlayColor", "#FFFFFF"));
      myUnderlayOffsetX = param.getFloat("underlayOffsetX");
      myUnderlayOffsetY = param.getFloat("underlayOffsetY");
      myUnderlayDilate = param.getFloat("underlayDilate");
      myUnderlaySoftness = param.getFloat("underlaySoftness");
      myFaceColor = StringUtils.fromHex(param.getString("faceColor", "#FFFFFF"));
      myFaceDilate = param.getFloat("faceDilate");
      myFaceSoftness = param.getFloat("faceSoftness");
      myLineSpacing = param.getFloat("lineSpacing");
      myCharSpacing = param.getFloat("charSpacing");
    }
    
    /// <summary>
    /// Only a name other than exactly Arial is looked up, under the Fonts/ prefix (name Title loads
    /// Fonts/Title); both Arial and a null handle yield the built-in Arial.ttf.
    /// </summary>
    public static Font LoadFont(Str name)
    {
      if (name.String != "Arial")
      {
        ResourceHandle<Font> fontHandle = GameContext.resourceManager.Load<Font>(Str.create("Fonts/" + name.String));
        if (fontHandle != null)
          return fontHandle.Asset();
      }
      return (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
    }
  }
}
