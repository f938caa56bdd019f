/*
 * Maps style names to FontStyleData, starting with a default entry named System, and fills the map
 * from a fontStyles JSON array. A lookup of an unknown name logs an error and returns the System
 * entry instead of null.
 */
using System.Collections.Generic;
using System.Linq;
using App;
using ni.serialization;
using ni.utils.str;

namespace Core
{
  public class FontStyleRegistry : ISerializable
  {
    private readonly Dictionary<Str, FontStyleData> myFontStyles = new();

    public FontStyleRegistry()
    {
      // This entry is the fallback for GetFontStyle, so it has to exist before any lookup.
      myFontStyles.Add(Str.create("System"), new FontStyleData());
    }

    public Str[] GetFontStyleNames()
    {
      return myFontStyles.Keys.ToArray();
    }

    public FontStyleData GetFontStyle(Str name)
    {
      myFontStyles.TryGetValue(name, out var style);
      if (style == null)
      {
        GameContext.GetLogger(LogLevel.error)?.Log("red", "Unknown fontStyle requested: "+name);
        return myFontStyles[Str.create("System")];
      }
      return style;
    }

    public void serialize(JsonSerializer name)
    {
    }

    public void unSerialize(JsonSerializer param)
    {
      JsonSerializer.Array array = param.getJsonSerializerArray("fontStyles");
      if (array != null)
      {
        for (int i = 0; i < array.size(); i++)
        {
          JsonSerializer item = array.getItem(i);
          FontStyleData style = new FontStyleData();
          style.unSerialize(item);
          // The first style with a given name wins; a configured System entry is ignored because
          // the default one is already present.
          if(!myFontStyles.ContainsKey(style.myName))
            myFontStyles.Add(style.myName, style);
        }
      }
    }
  }
}
