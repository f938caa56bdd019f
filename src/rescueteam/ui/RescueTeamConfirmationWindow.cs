/*
 * Confirmation dialog with a fixed title, a mirrored character icon and two buttons. Accept runs
 * the action delegate, and cancel closes the window.
 */
using ni.animation.mesh;
using ni.game.based.text;
using ni.ui.controls;
using ni.ui;
using ni.utils.str;
using ni.utils.ui;
using ni.game.based;
using Components;
using UnityEngine;

namespace rescueteam.ui
{

	public class RescueTeamConfirmationWindow : ConfirmationWindowBase
	{
		private static readonly Str iconName = Str.create("rtcallava1");

		public override void onObjectCreated()
		{
			base.onObjectCreated();
			setTitleText("%confirTitle%");
            setIcon();
		}

		protected override void getControls()
		{
			// Hides the icon border when present.
			BaseObject back = findChildByHierarchyPath("icon/border");
			if (back != null)
			{
                back.setActive(false);
			}
			MeshAnimator myButtonsContainer = findChildByNameAndTypeDeep<MeshAnimator>("buttons");
			if (myButtonsContainer != null)
			{
				MeshAnimator acceptButton = myButtonsContainer.findChildByNameAndTypeDeep<MeshAnimator>("acceptButton");
				// Once the buttons container is found, the acceptButton and cancelButton children
				// are expected to exist.
				myAcceptButton = acceptButton.findChildByNameAndTypeDeep<ButtonControl>("button");
				myAcceptButton.setListener(delegate (ButtonBaseControl btn)
				{
					// If no action delegate is set, accept does nothing.
					if (myActionDelegate != null)
					{
						myActionDelegate();
					}
                });

				MeshAnimator cancelButton = myButtonsContainer.findChildByNameAndTypeDeep<MeshAnimator>("cancelButton");
				myCancelButton = cancelButton.findChildByNameAndTypeDeep<ButtonControl>("button");
				myCancelButton.setListener(delegate (ButtonBaseControl btn)
				{
					closeWindow();
				});
                // Layout runs before width matching so the button backs have measured sizes, and
                // runs again so the equalized widths are applied to placement.
                layout();
                UIUtils.setSameWidth(myAcceptButton.getChildByName("back"), myCancelButton.getChildByName("back"));
                layout();
            }
			MeshAnimator titleBack = findChildByNameAndTypeDeep<MeshAnimator>("titleBack");
			if (titleBack != null)
			{
				myTitleText = titleBack.findChildByNameAndTypeDeep<TextObjectTMP>("title");
			}
			myDescription = (TextObjectTMP)getChildByName("text");

		}

        private void setIcon()
        {
            BaseObject iconContainer = findChildByHierarchyPath("icon/iconContainer");
            if (iconContainer != null)
            {
                // Built from iconName and mirrored horizontally by the negative X scale.
                MeshAnimator icon = MeshAnimatorClass.build(iconName);
                EntityTransform iconTransform = icon.TransformDataComponent;
                iconTransform.SetScaleX(-1);
                iconTransform.ApplyChanges();
                iconContainer.addChild(icon);
            }
        }
    }

}
