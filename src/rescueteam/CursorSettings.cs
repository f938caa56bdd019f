using System.Collections.Generic;
using App;
using Events;
using ni.utils.str;
using UnityEngine;

namespace rescueteam
{
	/// <summary>
	/// The game's cursors: the textures shipped under Textures/ui/cursors, the names the cursor
	/// manager loads them by.
	/// </summary>
	public static class CursorSettings
	{
		private static readonly Str str_cursorsPath = Str.create("Textures/ui/cursors");

		/// <summary>
		/// Names of the cursor textures in the order the resources list them; the first one is the
		/// custom pointer. Empty when the game ships none, and the system cursor is kept then.
		/// </summary>
		public static List<string> GetCursorUrls()
		{
			List<string> names = new List<string>();
			ResourceHandle<Texture2D>[] cursors = GameContext.resourceManager.LoadAll<Texture2D>(str_cursorsPath);
			for (int i = 0; i < cursors.Length; i++)
			{
				names.Add(cursors[i].Asset().name);
			}
			return names;
		}
	}
}
