/*
 * Loads named cursor textures and sets the first one loaded as the hardware cursor. It falls back
 * to the system cursor on mobile, when the player has switched the custom cursor off, or when
 * nothing has been loaded. The switch is stored in PlayerPrefs, defaults to on, and changing it
 * reapplies the cursor at once.
 */
using System.Collections.Generic;
using App;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.cursor
{
	public class CursorManager
	{
		// В этом листе будут храниться текстуры
		private readonly List<Texture2D> myTextures = new List<Texture2D>();

		// В этом словаре будут храниться текстуры по имени
    private readonly Dictionary<string, Texture2D> myCursorTextures = new Dictionary<string, Texture2D>();

		public Vector2 cursorHotspot = Vector2.zero;

		public void refresh()
		{
			// The preference is read through GameContext.cursorManager rather than through this
			// instance.
			if (!GameContext.isMobilePlatform() && GameContext.cursorManager.isCustomCursorPreffered() && myTextures.Count > 0)
			{
				Cursor.SetCursor(myTextures[0], cursorHotspot, CursorMode.Auto);
			}
			else
			{
				setSystemCursor();
			}
		}

		public void setCursorPreffered(bool isPreffered)
		{
			PlayerPrefs.SetInt("CUSTOM_CURSOR_CHECKBOX_STATE", isPreffered ? 1 : 0);
			refresh();
		}

		public bool isCustomCursorPreffered()
		{
			// The default of 1 means a player who has never touched the setting gets the custom
			// cursor.
			return PlayerPrefs.GetInt("CUSTOM_CURSOR_CHECKBOX_STATE", 1) == 1;
		}

		public void readCursorTextures(List<string> cursorNames)
		{
			for (var i = 0; i < cursorNames.Count; i++)
			{
				var texture = GameContext.resourceManager.Load<Texture2D>(Str.create("Textures/ui/cursors/" + cursorNames[i])).Asset();
				// Dictionary.Add throws on a repeated name, so each cursor name can be read only
				// once.
				myCursorTextures.Add(cursorNames[i], texture);
				myTextures.Add(texture);
			}
		}

		public void setSystemCursor()
		{
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
	}
}
