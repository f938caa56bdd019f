/*
 * Assembles a SliderControl from parts: a white-pixel mask anchored to its left-top corner, and a
 * ScrollMeshControl named Scroll that carries a button loaded from a JSON resource. Width and
 * height set both the window size and the collider size.
 */
namespace ni.ui.controls.scroll
{
	using ni.animation;
	using ni.animation.mesh;
	using ni.game.based;
	using ni.ui.alignment;
	using ni.utils.str;
	using UnityEngine;


	public abstract class SliderControlClass : SliderControl
	{
		private static readonly Str str_rscrollbtn1 = Str.create("rscrollbtn1");

		public static SliderControl build(string objectName, float width, float height, bool isHorizontal, Vector3 scrollPosition)
		{
			SliderControl slider = BaseObject.startObjectCreation<SliderControl>();
			construct(slider, objectName, width, height, isHorizontal, scrollPosition);
			return slider;
		}

		public static void construct(SliderControl slider, string objectName, float width, float height, bool isHorizontal, Vector3 scrollPosition)
		{
			slider.name = objectName;
			slider.NeedRepack = false;

			slider.setWindowWidth(width);
			slider.setWindowHeight(height);
			slider.myColliderWidth = width;
			slider.myColliderHeight = height;

			MeshAnimator mask = AnimatorRegistry.createFromJson<MeshAnimator>(ni.game.logic.SystemStrings.strsyswhitepixel);
			mask.NeedRepack = false;
			mask.IgnoredChildForResize = true;
			mask.setWindowWidth(width);
			mask.setWindowHeight(height);
			mask.name = ni.game.logic.SystemStrings.SliderMaskName.String;
			slider.addChild(mask);
			slider.addLayout(new LeftTopLayout(mask, slider, Anchor.LEFT_TOP, 0.0f, 0.0f));

			ScrollMeshControl scrollControl = ScrollMeshControlClass.build("Scroll");
			// Orientation is set after build returns, so it reaches the control after its
			// onObjectCreated has run.
			scrollControl.ScrollHorizontal = isHorizontal;

			ButtonControl button = AnimatorRegistry.createFromJson<ButtonControl>(str_rscrollbtn1);
			button.IgnoredChildForResize = true;
			button.name = "ScrollButton";
			// The button sits at the scroll's origin, 0.1 forward on Z.
			scrollControl.addChild(button, new Vector3(0.0f, 0.0f, 0.1f));

			slider.addChild(scrollControl, scrollPosition, true);
			// onObjectCreated runs last, after the mask, the scroll and the button are all
			// attached.
			slider.onObjectCreated();
		}
	}
}
