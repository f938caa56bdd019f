/*
 * Builds a TutorialArrow from the given resource, or from the configured default when the name is
 * null or empty, then calls onObjectCreated on it explicitly and sets isBlockDarken.
 */
using ni.animation;
using ni.animation.mesh;
using ni.utils.str;

namespace ni.game.tutorial
{
	public abstract class TutorialArrowClass
	{
		public static TutorialArrow build(Str resName = null)
		{
			if (Str.isNullOrEmpty(resName))
			{
				resName = App.ConfigConstants.TutorialArrowResourceName();
			}

			var meshAnimator = AnimatorRegistry.createFromJson<TutorialArrow>(resName);
			construct(meshAnimator);

			return meshAnimator;
		}

		private static void construct(TutorialArrow meshAnimator)
		{
			// параметры
			meshAnimator.onObjectCreated();
			meshAnimator.isBlockDarken = true;
		}
	}
}
