/*
 * Holds one guide entry read from a JSON item: locale keys, icon name and sequence, icon position
 * and scale, and the tab type, all fixed at construction.
 */
using ni.serialization;
using ni.utils.str;
using UnityEngine;

namespace rescueteam
{
	public class GuideForBase
	{
		public readonly Str myLocaleKey;

		public readonly Str myCategoryLocale;

		public readonly Str myIconName;

		public readonly Str myIconSequence;

		public readonly Vector2 myIconPosition;

		public readonly Vector2 myIconScale;

		public readonly GuideForBaseTabType myType;

		public GuideForBase(JsonSerializer item)
		{
			// A missing tabType yields Person, and a missing iconPosition or iconScale yields the
			// zero vector.
			this.myType = item.getEnum<GuideForBaseTabType>("tabType", GuideForBaseTabType.Person);
			this.myLocaleKey = item.getStr("localeKey");
			this.myCategoryLocale = item.getStr("categoryLocale");
			this.myIconName = item.getStr("iconName");
			this.myIconSequence = item.getStr("iconSequence");
			this.myIconPosition = item.getVector2("iconPosition", default(Vector2));
			this.myIconScale = item.getVector2("iconScale", default(Vector2));
		}
	}
}
