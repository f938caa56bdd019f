/*
 * Static tables of asset names: ten art file names and five music track names. MusicTimes holds
 * five time strings, the same count as MusicNames, so one index can address both arrays.
 */
using ni.utils.str;
namespace App
{
	public static class AudioAssets
	{
		public static readonly Str[] ArtFileNames = new Str[]
		{
			Str.create("Art_1"),
			Str.create("Art_2"),
			Str.create("Art_3"),
			Str.create("Art_4"),
			Str.create("Art_5"),
			Str.create("Art_6"),
			Str.create("Art_7"),
			Str.create("Art_8"),
			Str.create("Art_9"),
			Str.create("Art_10")
		};

		public static readonly Str[] MusicNames = new Str[]
		{
			Str.create("Lobby"),
			Str.create("beach"),
			Str.create("forest"),
			Str.create("mountains"),
			Str.create("winter")
		};

		public static readonly Str[] MusicTimes = new Str[]
		{
			Str.create("00:32"),
			Str.create("01:20"),
			Str.create("01:35"),
			Str.create("01:48"),
			Str.create("00:44")
		};
	}
}
