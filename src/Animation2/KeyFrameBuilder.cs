/*
 * Builds animation key frames from an entity's current state and attaches them to sequences.
 * CreateKeyFrame allocates a key frame, and FillKeyFrame copies into it the entity's part,
 * transform, color, play state and visibility as tween parameters and commands. AddKeyFrame stores
 * a finished key frame on a sequence, or, when that sequence has a camera list, hands it to each
 * non-null camera entry instead. SetVisibility edits the command list that FillKeyFrame creates,
 * so it must run after a fill.
 */
using Collections;
using Components;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using Spots;
using Entity = Core.Entity;

namespace Animation2
{
    public static class KeyFrameBuilder
    {
        /// <summary>
        /// When myCameras is set, the key frame goes to every non-null camera entry through
        /// AddKeyFrame, and the sequence's own myKeyFrames list is not touched.
        /// </summary>
        public static void AddKeyFrame(KeyFrame keyFrame, Sequence sequence)
        {
            if (sequence.myCameras != null)
            {
                for (int i = 0; i < sequence.myCameras.GetCount(); i++)
                    if (sequence.myCameras.get(i) != null)
                        AddKeyFrame(keyFrame, sequence.myCameras.get(i));

                // Returning here keeps a sequence that has cameras from also storing the key frame
                // in its own list.
                return;
            }

            // The list is created on first use with capacity 8, so a sequence without key frames
            // can keep it null.
            if (sequence.myKeyFrames == null)
                sequence.myKeyFrames = new ItemList<KeyFrame>(8);

            sequence.myKeyFrames.add(keyFrame);
        }

        /// <summary>
        /// Fills the given instance in place and returns that same instance. The entity must have
        /// an EntityTransform, because its result is used with no null check.
        /// </summary>
        public static KeyFrame FillKeyFrame(KeyFrame keyFrame, ni.utils.str.Str partName, Entity entity,
            int frame = 0)
        {
            EntityTransform entityTransform = entity.getComponent<EntityTransform>(EntityTransform.index);
            BaseObject part = entityTransform.GetBaseObject();
            keyFrame.myPart = part;
            keyFrame.myPartName = partName;
            // The mesh animator is optional. Without it, myFrame, mySequence and myCamera keep
            // their earlier values, so the frame argument has no effect.
            MeshAnimatorComponent meshAnimatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);

            if (meshAnimatorComponent != null)
            {
                MeshAnimator meshAnimator = meshAnimatorComponent.GetMeshAnimator();
                keyFrame.myFrame = frame;
                keyFrame.mySequence = meshAnimator.getCurrentSequenceName();
                keyFrame.myCamera = meshAnimator.getCameraIndex();
            }

            // Captures position, scale and angle as the entity has them at this moment.
            KeyParameter.TransformParameter transformParameter = new KeyParameter.TransformParameter();
            transformParameter.X = entityTransform.GetX();
            transformParameter.Y = entityTransform.GetY();
            transformParameter.Z = entityTransform.GetZ();
            transformParameter.ScaleX = entityTransform.GetScaleX();
            transformParameter.ScaleY = entityTransform.GetScaleY();
            transformParameter.Angle = entityTransform.GetXYAngle();

            // The view deform fields are set only when view deform is on. Otherwise they keep the
            // defaults of a new TransformParameter.
            if (entityTransform.IsUseViewDeform())
            {
                transformParameter.UseViewDeform = entityTransform.IsUseViewDeform();
                transformParameter.ViewScaleX = entityTransform.GetViewScaleX();
                transformParameter.ViewScaleY = entityTransform.GetViewScaleY();
                transformParameter.ViewAngle = entityTransform.GetViewAngle();
            }

            keyFrame.addTweenParameters(transformParameter);

            var hsba = part.HSBA;
            var rgbt = part.RGBT;

            KeyParameter.ColorParameter colorParameter = new KeyParameter.ColorParameter();
            // Hue and alpha are copied as they are, while saturation and brightness are multiplied
            // by 100. For example, 0.5 becomes 50.
            colorParameter.Hue = hsba.x;
            colorParameter.Saturation = hsba.y * 100;
            colorParameter.Brightness = hsba.z * 100;
            colorParameter.Alpha = hsba.w;
            colorParameter.RedTint = rgbt.x;
            colorParameter.GreenTint = rgbt.y;
            colorParameter.BlueTint = rgbt.z;
            colorParameter.Tint = rgbt.w;
            keyFrame.addTweenParameters(colorParameter);
            // A new command list replaces any earlier one, so filling the same key frame again
            // drops its old commands.
            keyFrame.myCommands = new ItemList<KeyFrameCommand>(8);

            AnimationComponent animationComponent = entity.getComponent<AnimationComponent>(AnimationComponent.index);

            // A Play or Stop command is added only when the entity has an AnimationComponent.
            if (animationComponent != null)
            {
                if (animationComponent.IsPlaying())
                    keyFrame.myCommands.add(new PlayCommand());
                else
                    keyFrame.myCommands.add(new StopCommand());
            }

            // Every fill ends with exactly one VisibleCommand, which follows the optional Play or
            // Stop command.
            if (part.Visible)
                keyFrame.myCommands.add(new VisibleCommand(true));
            else
                keyFrame.myCommands.add(new VisibleCommand(false));

            return keyFrame;
        }

        public static KeyFrame CreateKeyFrame(ni.utils.str.Str partName, Entity entity, int frame = 0)
        {
            KeyFrame keyFrame = new KeyFrame();
            return FillKeyFrame(keyFrame, partName, entity, frame);
        }

        /// <summary>
        /// Removes the first command whose exact type is VisibleCommand, so subclasses do not
        /// match. It then appends a new VisibleCommand, which moves the visibility command to the
        /// end of the list.
        /// </summary>
        public static void SetVisibility(KeyFrame keyFrame, bool visible)
        {
            for (int i = 0; i < keyFrame.myCommands.GetCount(); i++)
            {
                if (keyFrame.myCommands.get(i).GetType() == typeof(VisibleCommand))
                {
                    keyFrame.myCommands.removeAt(i);
                    break;
                }
            }

            if (visible) keyFrame.myCommands.add(new VisibleCommand(true));
            else keyFrame.myCommands.add(new VisibleCommand(false));
        }
    }
}
