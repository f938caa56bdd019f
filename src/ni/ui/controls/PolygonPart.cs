/*
 * Keeps polygon outlines keyed by sequence or camera name, in an auto registry and a non-auto
 * registry. setBoundsRegistryItem picks the outline for the current sequence and camera,
 * preferring auto items. It then applies that outline's points, z rotation and vertical scale to
 * the mesh and collider. The last applied item, camera and sequence are cached, so repeating the
 * same call does no work. calculateFrameAABB reports the mesh bounds scaled by the transform,
 * including the Y scale that setAuto changes.
 */
using Events;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace ni.ui.controls {
    public abstract class PolygonPartClass : PolygonPart {
        protected PolygonPartClass() {
        }

        /// <summary>
        /// The part returned by createFromJson is only set up once construct has run its
        /// onObjectCreated.
        /// </summary>
        public static PolygonPart build(Str animatorName, bool gameplayTime) {
            PolygonPart part = AnimatorRegistry.createFromJson<PolygonPart>(animatorName, gameplayTime, false);
            construct(part);
            return part;
        }

        public static void construct(PolygonPart part) {
            part.onObjectCreated();
        }
    }
    
    public class PolygonPart : MeshPolygon {
        private readonly KeyedRegistry<Str, BoundsRegistryItem> myRegistryItems = new KeyedRegistry<Str, BoundsRegistryItem>();
        private readonly KeyedRegistry<Str, BoundsRegistryItem> myAutoItems = new KeyedRegistry<Str, BoundsRegistryItem>();
        /// <summary>
        /// Together with myBoundsRegistryItem, these record what was last applied. The value -1
        /// matches no real camera, so the first call always goes on to apply an item.
        /// </summary>
        private Str myBoundsSequenceCached = Str.Empty;
        private int myBoundsCameraCached = -1;
        private bool myIsAuto = false;

        private static readonly Str str_sysSequenceName = Str.create("system_all");
        private BoundsRegistryItem myBoundsRegistryItem;

        /// <summary>
        /// Each item is filed under its sequence key in the registry that matches its isAuto flag.
        /// </summary>
        public void addBoundsRegistryItem(BoundsRegistryItem item) {
            if (item.isAuto()) {
                myAutoItems.put(item.getSequence(), item);
            } else {
                myRegistryItems.put(item.getSequence(), item);
            }
        }

        public bool isAuto() {
            return myIsAuto;
        }

        /// <summary>
        /// Halves ScaleY when auto turns on and doubles it when auto turns off, so the scale stays
        /// in step with the flag. For example, 2 becomes 1 and then 2 again. Passing the current
        /// value leaves the scale unchanged but still applies the transform.
        /// </summary>
        public void setAuto(bool auto) {
            if (myIsAuto != auto) {
                if (auto) {
                    TransformDataComponent.SetScaleY(TransformDataComponent.GetScaleY() / 2);
                } else {
                    TransformDataComponent.SetScaleY(TransformDataComponent.GetScaleY() * 2);
                }
            }

            TransformDataComponent.ApplyChanges();

            myIsAuto = auto;
        }

        public BoundsRegistryItem getAnyRegistryItem() {
            if (myAutoItems.size() > 0) {
                return myAutoItems.getAnyValue();
            }

            if (myRegistryItems.size() > 0) {
                return myRegistryItems.getAnyValue();
            }

            return null;
        }
        
        public void setBoundsRegistryItem(Str sequenceName, Sequence sequence, int currentCamera, int cameraCount) {
            BoundsRegistryItem boundsRegistryItem = getBoundsRegistryItem(sequenceName, sequence, currentCamera);

            // The sequence name is compared by reference, so an equal Str held in a different
            // instance misses the cache.
            if (ReferenceEquals(myBoundsRegistryItem, boundsRegistryItem) && myBoundsCameraCached == currentCamera && ReferenceEquals(myBoundsSequenceCached, sequenceName)) {
                return;
            }
            
            // When no item is found, nothing changes and the last applied outline, rotation and
            // collider stay as they were.
            if (boundsRegistryItem != null) {
                myBoundsRegistryItem = boundsRegistryItem;
                myBoundsCameraCached = currentCamera;
                myBoundsSequenceCached = sequenceName;

                if (boundsRegistryItem.isAuto()) {
                    // A cameraCount of zero or less skips the division and resets the rotation.
                    if (cameraCount > 0) {
                        // For example, with 8 cameras each step is 45 degrees. With current camera
                        // 5 and the item's camera index 2, the rotation is (5-2)*45 = 135 degrees
                        // about z.
                        float deltaAngle = 360f / cameraCount;
                        float diffFrameToCamera = (currentCamera - boundsRegistryItem.getCameraIndexForAuto()) * deltaAngle;
                        _sys_getViewObject().transform.localRotation = Quaternion.Euler(0, 0, diffFrameToCamera);
                    } else {
                        _sys_getViewObject().transform.localRotation = Quaternion.Euler(0, 0, 0);
                    }
                    setAuto(true);
                } else {
                    _sys_getViewObject().transform.localRotation = Quaternion.Euler(0, 0, 0);
                    setAuto(false);
                }
                // The new points are applied to the mesh before the collider is enabled and
                // rebuilt, so the collider takes the new shape.
                setPoints(boundsRegistryItem.getPoints());
                applyModifications();
                getCollider().Enabled = true;
                updateCollider();
            }
        }
        
        /// <summary>
        /// Searches the auto registry, then the non-auto one, and last falls back to any non-auto
        /// item. Auto items are never used as that last fallback.
        /// </summary>
        private BoundsRegistryItem getBoundsRegistryItem(Str sequenceName, Sequence sequence, int currentCamera) {
            BoundsRegistryItem boundsRegistryItem = _getBoundsRegistryItem(myAutoItems, sequenceName, sequence, currentCamera);
            if (boundsRegistryItem != null) {
                return boundsRegistryItem;
            }

            boundsRegistryItem = _getBoundsRegistryItem(myRegistryItems, sequenceName, sequence, currentCamera);
            if (boundsRegistryItem != null) {
                return boundsRegistryItem;
            }

            if (myRegistryItems.size() > 0) {
                return myRegistryItems.getAnyValue();
            }

            return null;
        }
    
        /// <summary>
        /// Within one registry, tries the sequence's camera name at currentCamera, then
        /// getSequenceCameraName(currentCamera), but only when the sequence has cameras. After that
        /// it tries the sequence name, then the shared "system_all" key.
        /// </summary>
        private BoundsRegistryItem _getBoundsRegistryItem(KeyedRegistry<Str, BoundsRegistryItem> registryItems, Str sequenceName, Sequence sequence, int currentCamera) {
            BoundsRegistryItem boundsRegistryItem;
            if (sequence.myCameras != null && !sequence.myCameras.isEmpty()) {
                Str cameraName = sequence.myCameraNames.get(currentCamera);
                boundsRegistryItem = registryItems.get(cameraName);
                if (boundsRegistryItem != null) {
                    return boundsRegistryItem;
                }

                boundsRegistryItem = registryItems.get(getSequenceCameraName(currentCamera));
                if (boundsRegistryItem != null) {
                    return boundsRegistryItem;
                }
            }

            boundsRegistryItem = registryItems.get(sequenceName);
            if (boundsRegistryItem == null) {
                boundsRegistryItem = registryItems.get(str_sysSequenceName);
            }

            return boundsRegistryItem;
        }

        /// <summary>
        /// Scales the recalculated mesh bounds by ScaleX and ScaleY, and z becomes 0. For example,
        /// min(-1,-2) and max(1,2) with scales 3 and 0.5 give min(-3,-1) and max(3,1).
        /// </summary>
        public override Bounds calculateFrameAABB() {
            myMesh.RecalculateBounds();
            float transformScaleSize = TransformDataComponent.GetScaleX();
            float transformScale = TransformDataComponent.GetScaleY();
            Bounds bounds = myMesh.bounds;
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            float minX = min.x * transformScaleSize;
            float minY = min.y * transformScale;
            float maxX = max.x * transformScaleSize;
            float maxY = max.y * transformScale;
            bounds.min = new Vector3(minX, minY);
            bounds.max = new Vector3(maxX, maxY);
            return bounds;
        }
    }
}
