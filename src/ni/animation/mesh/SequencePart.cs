/*
 * Plain data tying a sequence name to a part object, with two flags.
 */
using ni.game.based;
using ni.utils.str;

namespace ni.animation.mesh {
	public class SequencePart {
		public Str mySequenceName;
		public BaseObject mySequencePart;
		public bool myIndependent, myIgnoreParentSequenceAndCameraChanges;
	}
}
