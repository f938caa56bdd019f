using System.Collections.Generic;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic {
	/// <summary>
	/// One idle animation of an animator, read from Config/IdleAnimations (an entry of the array
	/// under the animator's name, found by its "animationKey"): the sequences to play, played
	/// RepeatsCount times (-1: endlessly) in order or at random, with a pause of up to
	/// TimeBetweenAnimations ms between them, then NextAnimation.
	/// </summary>
	public class IdleAnimation {
		private readonly List<Str> mySequences = new List<Str>();

		public int RepeatsCount { get; private set; }

		public Str NextAnimation { get; private set; }

		public bool IsRandom { get; private set; }

		/// <summary>
		/// The pause before the next sequence in milliseconds; 0 for none.
		/// </summary>
		public int TimeBetweenAnimations { get; private set; }

		/// <summary>
		/// A new list each call: ImportedIdleFeature plays its list by removing the sequences from
		/// it, and asks again for a fresh one when it starts over.
		/// </summary>
		public LinkedList<Str> getSequenses() {
			return new LinkedList<Str>(mySequences);
		}

		/// <summary>
		/// A missing "repeatsCount" reads as -1, endless.
		/// </summary>
		public void unSerialize(JsonSerializer serializer) {
			mySequences.Clear();
			JsonSerializer.Array sequences = serializer.getJsonSerializerArray("sequences");
			if (sequences != null) {
				for (int i = 0; i < sequences.size(); i++) {
					mySequences.Add(Str.create(sequences.getNode(i).Value));
				}
			}

			RepeatsCount = serializer.getInt("repeatsCount", -1);
			NextAnimation = serializer.getStr("nextAnimation");
			IsRandom = serializer.getBool("isRandom", false);
			TimeBetweenAnimations = serializer.getInt("timeBetweenAnimations", 0);
		}
	}
}
