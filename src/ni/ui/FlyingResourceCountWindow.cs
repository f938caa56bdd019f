/*
 * Shows a floating resource amount as an icon on the left and a count text on the right, with the
 * text style chosen by a leading minus sign. build creates the object and runs onObjectCreated,
 * which adds the text child and assigns a cycling z value. setResourceIcon then loads the icon and
 * fits it to size. The resource name is only stored so callers can read it back.
 */
using ni.animation;
using ni.animation.mesh;
using ni.camera;
using ni.game.based;
using ni.game.based.text;
using ni.ui.alignment;
using ni.utils.str;
using UnityEngine;

namespace ni.ui
{
	public abstract class FlyingResourceCountWindowClass: FlyingResourceCountWindow
	{
		public static FlyingResourceCountWindow build()
		{
			var ret = startObjectCreation<FlyingResourceCountWindow>();
	
			FlyingResourceCountWindowClass.construct(ret);
	
			return ret;
		}
	
		public static void construct(FlyingResourceCountWindow control)
		{
			control.onObjectCreated();
		}
	}
	
	public class FlyingResourceCountWindow : BaseObject
	{
		private static readonly Str str_FlyingResourceCountWindowFontStyle_Positive = Str.create("FlyingResourceCountWindowFontStyle_Positive");
		private static readonly Str str_FlyingResourceCountWindowFontStyle_Negative = Str.create("FlyingResourceCountWindowFontStyle_Negative");
		
		private Str myResourceIconName = Str.Empty;
		private Str myResourceName = Str.Empty;

		static int z_index = 0;
		public float zIndex;
		MeshAnimator myResourceIcon;
		TextObjectTMP myResourceCount;

		override public void onObjectCreated()
		{
			// The static counter runs from 1 to 50 and then wraps: the 51st window gets 0, and the
			// next one gets 1 again.
			z_index++;
			if (z_index > 50)
			{
				z_index = 0;
			}
			zIndex = z_index;

			myResourceCount = TextObjectTMPClass.build("ResourceCount", string.Empty, 
				str_FlyingResourceCountWindowFontStyle_Negative, "Left");
            addChild(myResourceCount);
            myResourceCount.setRectTransformPivot(new Vector2(0.0f, 0.5f));
		}
		
		public void setResourceIcon(Str resName)
		{
			// The same name keeps the existing icon. A new name destroys the old icon before
			// loading the new one.
			if(!myResourceIconName.Equals(resName))
			{
				if(myResourceIcon != null)
				{
					myResourceIcon.destroy();
				}
				
				myResourceIconName = resName;
				myResourceIcon = AnimatorRegistry.createFromJson<MeshAnimator>(resName);
				myResourceIcon.setSequence(myResourceIcon.getDefaultSequence());
				addChild(myResourceIcon);

				Bounds mesh_bounds = myResourceIcon.calculateFrameAABB();
				Vector3 maxSize = myResourceIcon.calculateMaxAABB().size;
				float maxSizeX = maxSize.x;
				float maxSizeY = maxSize.y;
				// A zero extent is replaced by 1, so the scale below never divides by zero.
				if(maxSizeX == 0.0f) maxSizeX = 1.0f;
				if(maxSizeY == 0.0f) maxSizeY = 1.0f;

				// Fits the larger extent into 0.45 units. For example, a 0.9 by 0.3 icon gives
				// min(0.5, 1.5) = 0.5.
				float resScale = Mathf.Min(0.45f / maxSizeX, 0.45f / maxSizeY);
				myResourceIcon.transform.localScale = new Vector3(resScale, resScale, 1.0f);
				myResourceIcon.TransformDataComponent.SetScale(resScale, resScale);

				// Moves the frame's center to x = -0.15, y = 0, mirroring the count text placed at
				// x = 0.15 with its left pivot. Both the Unity transform and
				// TransformDataComponent are set so that they agree.
				Vector3 localPosition = new Vector3(-0.15f - mesh_bounds.center.x*resScale, -mesh_bounds.center.y*resScale, 0.0f);
				myResourceIcon.transform.localPosition = localPosition;
				myResourceIcon.TransformDataComponent.SetPosition(localPosition);
			}
		}
		
		public void setResourceCount(string resourceCountText)
		{
			if(resourceCountText.StartsWith("-"))
			{
				myResourceCount.setFontStyle(str_FlyingResourceCountWindowFontStyle_Negative);			
			}
			else
			{
				myResourceCount.setFontStyle(str_FlyingResourceCountWindowFontStyle_Positive);		
			}
			myResourceCount.transform.localPosition = new Vector3(0.15f, 0.0f, 0.0f);
			myResourceCount.setTextAsIs(resourceCountText);
		}

		public override void setAlpha(float value)
		{
			// myResourceIcon is assigned only in setResourceIcon, so this method expects that call
			// to have happened first.
			myResourceIcon.setAlpha(value);
			myResourceCount.setAlpha(value);
		}
		
		public void setResourceName(Str resourceName)
		{
			myResourceName = resourceName;
		}

		public Str getResourceName()
		{
			return myResourceName;
		}
	}
}
