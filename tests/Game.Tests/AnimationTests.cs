using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The animators: the registry of animator settings that the game ships
    /// (Config/meshAnimatorRegistry), and a mesh animator built from its description switching
    /// between its sequences.
    /// </summary>
    [Collection("GameContext")]
    public class AnimationTests
    {
        /// <summary>
        /// An animator with a two-frame idle0 at 30 fps (the shipped registry sets 15 for
        /// arrowapply's idle0) and a three-frame walk0 at 10 fps.
        /// </summary>
        private const string animatorDescription = @"{
            ""format"": ""meshAnimator"",
            ""name"": ""arrowapply"",
            ""sequences"": [
                { ""name"": ""idle0"", ""fps"": 30, ""frames"": [ { ""w"": 1, ""h"": 1 }, { ""w"": 1, ""h"": 1 } ] },
                { ""name"": ""walk0"", ""fps"": 10, ""frames"": [ { ""w"": 2, ""h"": 1 }, { ""w"": 2, ""h"": 1 }, { ""w"": 2, ""h"": 1 } ] }
            ]
        }";

        private static MeshAnimator createAnimator()
        {
            AnimatorRegistry.loadRegistry();
            return AnimatorRegistry.createFromJson<MeshAnimator>(JsonSerializer.createFromText(animatorDescription));
        }

        [Fact]
        public void LoadingTheRegistryAgainDropsWhatWasSetSince()
        {
            AnimatorRegistry.loadRegistry();
            AnimatorRegistry.setFPSToRegistry("arrowapply", "walk0", 12);
            Assert.Equal(12, AnimatorRegistry.getFPSFromRegistry("arrowapply", "walk0"));

            AnimatorRegistry.loadRegistry();

            Assert.Equal(-1, AnimatorRegistry.getFPSFromRegistry("arrowapply", "walk0"));
        }

        [Fact]
        public void AnAnimatorStartsOnIdleAndSwitchesToASequenceByName()
        {
            MeshAnimator animator = createAnimator();
            int changes = 0;
            animator.setChangedSequenceDelegate(() => changes++);
            Assert.Equal("idle0", animator.getCurrentSequenceName().String);

            int index = animator.setSequence(Str.create("walk0"));

            Assert.Equal(1, index);
            Assert.Equal("walk0", animator.getCurrentSequenceName().String);
            Assert.Equal(1, animator.getCurrentSequenceIndex());
            Assert.Equal(0, animator.CurFrameIndex);
            Assert.Equal(10f, animator.getCurrentSequenceFPS());

            // Back on idle0, the registry's frame rate wins over the description's.
            animator.setSequence(Str.create("idle0"));
            Assert.Equal(15f, animator.getCurrentSequenceFPS());
            // Every switch tells the changed-sequence delegate.
            Assert.Equal(2, changes);
        }

        [Fact]
        public void AnUnknownSequenceNameFallsBackToTheDefaultSequence()
        {
            MeshAnimator animator = createAnimator();
            animator.setSequence(Str.create("walk0"));

            int index = animator.setSequence(Str.create("jump0"));

            Assert.Equal(0, index);
            Assert.Equal("idle0", animator.getCurrentSequenceName().String);
        }
    }
}
