/*
 * Holds one animation sequence: its frames, FPS, key frames and links to related sequences. A
 * sequence may own camera sequences in myCameras. Each linking property's setter also writes the
 * new value into the backing field of every non-null camera, so the cameras share the links, the
 * end hook and the end-of-animation check. The key frame helpers filter myKeyFrames by frame
 * index, part or part name into a list the caller supplies. Removing key frames re-sorts the rest
 * by frame and resets each one.
 */
using App.Processing;
using Collections;
using ni.game.based;
using ni.utils.colliders;
using ni.utils.str;

namespace ni.animation.mesh {
	public class Sequence {
		public bool isOriginalSequence, isFlippedSequence;
		public int myIndex;
		public float myFPS;
		public Frame[] myFrames;
		public ItemList<Sequence> myCameras;
		public ItemList<ni.utils.str.Str> myCameraNames;
		/// <summary>
		/// The setter writes the cameras' backing field, not their property, so the value reaches
		/// only direct cameras and not cameras of cameras. The other linking properties below
		/// follow the same pattern.
		/// </summary>
		public Str mainSequenceName {
			get => myMainSequenceName;
			set {
				myMainSequenceName = value;
				if (myCameras != null) {
					for (int i = 0; i < myCameras.Count(); i++) {
						if (myCameras.Get(i) != null) {
							myCameras.Get(i).myMainSequenceName = value;
						}
					}
				}
			}
		}
		public Sequence mainSequence {
			get => myMainSequence;
			set {
				myMainSequence = value;
				if (myCameras != null) {
					for (int i = 0; i < myCameras.Count(); i++) {
						if (myCameras.Get(i) != null) {
							myCameras.Get(i).myMainSequence = value;
						}
					}
				}
			}
		}

		public Sequence newSequence {
			get => myNewSequence;
			set {
				myNewSequence = value;
				if (myCameras != null) {
					for (int i = 0; i < myCameras.Count(); i++) {
						if (myCameras.Get(i) != null) {
							myCameras.Get(i).myNewSequence = value;
						}
					}
				}
			}
		}

		public Sequence delSequence {
			get => myDelSequence;
			set {
				myDelSequence = value;
				if (myCameras != null) {
					for (int i = 0; i < myCameras.Count(); i++) {
						if (myCameras.Get(i) != null) {
							myCameras.Get(i).myDelSequence = value;
						}
					}
				}
			}
		}

		public Sequence inSequence {
			get => myInSequence;
			set {
				myInSequence = value;
				if (myCameras != null) {
					for (int i = 0; i < myCameras.Count(); i++) {
						if (myCameras.Get(i) != null) {
							myCameras.Get(i).myInSequence = value;
						}
					}
				}
			}
		}

		public Sequence outSequence {
			get => myOutSequence;
			set {
				myOutSequence = value;
				if (myCameras != null) {
					for (int i = 0; i < myCameras.Count(); i++) {
						if (myCameras.Get(i) != null) {
							myCameras.Get(i).myOutSequence = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// Propagated to the cameras the same way, so each camera runs the same end-of-animation
		/// hook object.
		/// </summary>
		public ActionHandler endOfAnimationHook {
			get => myEndOfAnimationHook;
			set {
				myEndOfAnimationHook = value;
				if (myCameras != null) {
					for (int i = 0; i < myCameras.Count(); i++) {
						if (myCameras.Get(i) != null) {
							myCameras.Get(i).myEndOfAnimationHook = value;
						}
					}
				}
			}
		}

		public ConditionCheck _sys_endOfAnimationDelegate {
			get => myEndOfAnimation;
			set {
				myEndOfAnimation = value;
				if (myCameras != null) {
					for (int i = 0; i < myCameras.Count(); i++) {
						if (myCameras.Get(i) != null) {
							myCameras.Get(i).myEndOfAnimation = value;
						}
					}
				}
			}
		}

		public int myCopyCamera = -1;
		public float mySpeedCoeff = 1.0f;
		private Sequence myInSequence, myOutSequence, myNewSequence, myDelSequence;
		private ConditionCheck myEndOfAnimation;
		private ActionHandler myEndOfAnimationHook;
		public ItemList<KeyFrame> myKeyFrames;
		/// <summary>
		/// The comparator holds no state, so one static instance serves every sequence's sort.
		/// </summary>
		private static readonly KeyFrameIndexComparator myKeyFrameIndexComparator = new KeyFrameIndexComparator();

		public int myFramesCountForComposite;
		private ni.utils.str.Str myMainSequenceName;
		private Sequence myMainSequence;

		/// <summary>
		/// Returns 0 when there are no key frames. Otherwise it returns the largest myFrame: for
		/// frames {3, 7, 5} it returns 7. Because max starts at -1, a list whose frames are all
		/// below -1 also yields -1.
		/// </summary>
		public int getLastKeyFrameIndex() {
			if (myKeyFrames == null || myKeyFrames.Count() == 0) {
				return 0;
			}

			int max = -1;
			for (int i = 0; i < myKeyFrames.Count(); i++) {
				KeyFrame frame = myKeyFrames.Get(i);
				if (frame.myFrame > max) {
					max = frame.myFrame;
				}
			}

			return max;
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift entries that have not been checked yet. After
		/// removal it sorts by frame and resets every remaining key frame. A null or empty list
		/// returns before any of this.
		/// </summary>
		public void removeKeyFrames(int frameIndex) {
			if (myKeyFrames == null || myKeyFrames.Count() == 0) {
				return;
			}

			for (int i = myKeyFrames.Count() - 1; i >= 0; i--) {
				if (myKeyFrames.Get(i).myFrame == frameIndex) {
					myKeyFrames.RemoveAt(i);
				}
			}

			myKeyFrames.Sort(myKeyFrameIndexComparator);
			_resetKeyFrames();
		}

		/// <summary>
		/// Appends matches to keyFrames without clearing it first, so repeated calls add up. This
		/// applies to every overload.
		/// </summary>
		public void loadKeyFrames(int frameIndex, ItemList<KeyFrame> keyFrames) {
			if (myKeyFrames == null || myKeyFrames.Count() == 0) {
				return;
			}

			for (int i = 0; i < myKeyFrames.Count(); i++) {
				KeyFrame keyFrame = myKeyFrames.Get(i);
				if (keyFrame.myFrame == frameIndex) {
					keyFrames.Add(keyFrame);
				}
			}
		}

		public void loadKeyFrames(BaseObject part, ItemList<KeyFrame> keyFrames) {
			if (myKeyFrames == null || myKeyFrames.Count() == 0) {
				return;
			}

			for (int i = 0; i < myKeyFrames.Count(); i++) {
				KeyFrame keyFrame = myKeyFrames.Get(i);
				// Matches the part with ==, so only key frames bound to that part object are
				// collected.
				if (keyFrame.myPart == part) {
					keyFrames.Add(keyFrame);
				}
			}
		}

		public void loadKeyFrames(int frameIndex, BaseObject part, ItemList<KeyFrame> keyFrames) {
			if (myKeyFrames == null || myKeyFrames.Count() == 0) {
				return;
			}

			for (int i = 0; i < myKeyFrames.Count(); i++) {
				KeyFrame keyFrame = myKeyFrames.Get(i);
				if (keyFrame.myPart == part && keyFrame.myFrame == frameIndex) {
					keyFrames.Add(keyFrame);
				}
			}
		}

		public void loadKeyFrames(int frameIndex, Str partName, ItemList<KeyFrame> keyFrames) {
			if (myKeyFrames == null || myKeyFrames.Count() == 0) {
				return;
			}

			for (int i = 0; i < myKeyFrames.Count(); i++) {
				KeyFrame keyFrame = myKeyFrames.Get(i);
				// The part name is compared by Str reference, so a name with equal text but held
				// in a different Str instance does not match.
				if (ReferenceEquals(keyFrame.myPartName, partName) && keyFrame.myFrame == frameIndex) {
					keyFrames.Add(keyFrame);
				}
			}
		}

		/// <summary>
		/// Unlike the other helpers it has no null check, so myKeyFrames must be set before it is
		/// called.
		/// </summary>
		public void _resetKeyFrames() {
			for (int i = 0; i < myKeyFrames.Count(); i++) {
				myKeyFrames.Get(i)._reset();
			}
		}
	}
}
