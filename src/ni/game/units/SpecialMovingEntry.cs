/*
 * Holds a ground entry and a character entry read from JSON, each with a name, a sequence and a
 * camera index; a camera index defaults to -1 when its key is absent.
 */
using ni.serialization;
using ni.utils.str;

namespace ni.game.units
{
	public class SpecialMovingEntry
	{
		public Str myGroundName;
		public Str myGroundSequence;
		public int myGroundCamera = -1;

		public Str myCharacterName;
		public Str myCharacterSequence;
		public int myCharacterCamera = -1;

		public SpecialMovingEntry(JsonSerializer jsonSerializer)
		{
			myGroundName = jsonSerializer.getStr("groundName");
			myGroundSequence = jsonSerializer.getStr("groundSequence");

			myCharacterName = jsonSerializer.getStr("characterName");
			myCharacterSequence = jsonSerializer.getStr("characterSequence");

			myGroundCamera = jsonSerializer.getInt("groundCamera", -1);
			myCharacterCamera = jsonSerializer.getInt("characterCamera", -1);
		}
	}
}
