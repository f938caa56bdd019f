/*
 * Orders key frames by ascending myFrame, returning 0 when two key frames share a frame.
 */
using System.Collections.Generic;

namespace ni.animation.mesh {
	public class KeyFrameIndexComparator : IComparer<KeyFrame> {
		public int Compare(KeyFrame a, KeyFrame b) {
			if (a.myFrame > b.myFrame) {
				return 1;
			}

			return a.myFrame == b.myFrame ? 0 : -1;
		}
	}
}
