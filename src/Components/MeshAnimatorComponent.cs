/*
 * Holds a mesh animator for the owning entity plus a list of patches applied to it, and saves and
 * restores the animator's playback state. Setting an animator copies its name to the owner's
 * BlackboardComponent. On save it writes the current sequence, and the after-sequence index, frame
 * rate and camera only when they differ from defaults, then the animator's extra data and patches.
 * On load the patches are read and applied before the sequence is set, so the sequence is chosen
 * on the patched animator.
 */
using Animation2;
using Collections;
using Core;
using ni.animation;
using ni.animation.mesh;
using ni.animation.mesh.Patch;
using ni.game.logic;
using ni.serialization;
using ni.utils.str;
using Spots;
using System;

namespace Components {
    public class MeshAnimatorComponent : ComponentKey {
        public static readonly int index = TypeRegistry.Get(typeof(MeshAnimatorComponent)).GetIndex();
        private MeshAnimator myMeshAnimator;

        public bool AutoUpdate = true;

        /// <summary>
        /// Switch mode used when unSerialize restores the saved sequence; Reset sets it back to
        /// Normal.
        /// </summary>
        public SequenceSwitchType myForceSwitchingSequence;
        /// <summary>
        /// Created by the first AddPatch and replaced by unSerialize with whatever the JSON holds.
        /// </summary>
        private ItemList<BasePatch> myPatches;

        override public void Reset() {
            AutoUpdate = true;
            SetMeshAnimator(null);
            myForceSwitchingSequence = SequenceSwitchType.Normal;
            myPatches = null;
        }

        public MeshAnimator GetMeshAnimator() {
            return myMeshAnimator;
        }

        public void SetMeshAnimator(MeshAnimator value) {
            myMeshAnimator = value;

            if (myMeshAnimator != null)
                GetOwner().Get<BlackboardComponent>(BlackboardComponent.index).SetName(myMeshAnimator.getName());
        }

        public void AddPatch(BasePatch basePatch) {
            // The first call creates the list and adds without scanning; later calls replace an
            // entry that Equals the new patch in place, so equal patches are kept once.
            if (myPatches == null) {
                myPatches = new ItemList<BasePatch>(8);
            } else {
                for (int i = 0; i < myPatches.GetCount(); i++) {
                    if (myPatches.GetAt(i).Equals(basePatch)) {
                        myPatches.SetAt(i, basePatch);
                        return;
                    }
                }
            }
            myPatches.Add(basePatch);
        }

        private void RemoveInvalidPatches() {
            if (myPatches != null) {
                // Walks backwards so RemoveAt does not shift items that have not been checked yet.
                for (int i = myPatches.GetCount() - 1; i >= 0; --i) {
                    if (!myPatches.GetAt(i).isApplicable()) {
                        myPatches.RemoveAt(i);
                    }
                }
            }
        }

        public void ReloadAnimation(Str resourcePath) {
            GetMeshAnimator().reloadFromResource(resourcePath, null);
        }

        // JSON
        override public void serialize(JsonSerializer js) {

            // A "class" key is written only for animator subclasses, naming the concrete type.
            Type animatorType = GetMeshAnimator().GetType();
            if (animatorType != typeof(MeshAnimator)) {
                js.add("class", animatorType.ToString());
            }

            js.add("type", SystemStrings.str_meshAnimator);
            base.serialize(js);

            js.add("sequenceName", GetMeshAnimator().getCurrentSequenceName(false));

            if (GetMeshAnimator().AfterInSequenceIndex != -1) {
                js.add("AfterInSequenceIndex", GetMeshAnimator().AfterInSequenceIndex);
            }

            float FPS = GetMeshAnimator().getCurrentSequenceFPS();
            int registregFPS = AnimatorRegistry.getFPSFromRegistry(GetMeshAnimator().getName().String,
                                                                    GetMeshAnimator().getCurrentSequenceName(false).String,
                                                                    -1);

            // fps is stored only when it differs from the registry's rate for this animator and
            // sequence, or from 30 when the registry has none: with no entry, 24 fps is written
            // and 30 is not.
            if ((registregFPS != -1 && FPS != registregFPS) ||
                (registregFPS == -1 && FPS != 30)) {
                js.add("fps", GetMeshAnimator().getCurrentSequenceFPS());
            }

            // The camera is saved only when the animator has cameras and index 0 is not the one in
            // use.
            if (GetMeshAnimator().getCamerasCount() > 0 && GetMeshAnimator().getCameraIndex() != 0) {
                js.add("camera", GetMeshAnimator().getCameraIndex());
            }

            GetMeshAnimator().serializeExtra(js);

            // Serialize Patches
            BasePatch.serializePatches(js, myPatches);
        }

        override public void unSerialize(JsonSerializer js) {
            base.unSerialize(js);

            // Load Patches
            myPatches = BasePatch.loadPatchesFromJson(js);

            BasePatch.doPatches(GetMeshAnimator(), myPatches);

            try {
                GetMeshAnimator().setSequence(js.getStr("sequenceName"), myForceSwitchingSequence);
            } catch (GameDataException) {
                // A GameDataException from the saved sequence name falls back to the default
                // sequence with normal switching.
                GetMeshAnimator().setSequence(GetMeshAnimator().getDefaultSequence(), SequenceSwitchType.Normal);
            }

            int afterInSequenceIndex = js.getInt("AfterInSequenceIndex", -1);
            if (afterInSequenceIndex != -1) {
                GetMeshAnimator()._sys_setup_AfterInSequence(afterInSequenceIndex, GetMeshAnimator().getCurrentSequenceIndex());
            }


            int fps = js.getInt("fps", -1);
            // -1 means no fps key was saved, so the animator keeps its own rate.
            if (fps > -1) {
                GetMeshAnimator().setCurrentSequenceFPS(fps);
            }

            int camera = js.getInt("camera", -1);
            // Without a saved camera, the animator's original camera is used.
            if (camera == -1) {
                camera = GetMeshAnimator().tryGetOriginalCamera();
            }
            GetMeshAnimator().setCameraIndex(camera);

            GetMeshAnimator().unSerializeExtra(js);
        }
    }
}
