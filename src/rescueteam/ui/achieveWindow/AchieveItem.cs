/*
 * A list row that shows one achievement. onObjectCreated finds the child controls once, by name or
 * by hierarchy path. initialize then fills them from an Achieve: title and description keys,
 * progress text with its small icon, the main icon, and the completed state. initialize can run
 * again on the same row, because it clears the icon container before adding a new icon.
 */
using ni.ui.controls;
using ni.utils.str;
using ni.game.based.text;
using ni.animation.mesh;
using ni.game.achievements;
using ni.game.based;
using ni.ui;
using ni.utils;
using ni.utils.math;
using App;

namespace rescueteam.ui.achieveWindow
{
    public class AchieveItem : MultilineItemControl
    {
        /// <summary>
        /// Name of the row layout that the base item control builds.
        /// </summary>
        protected override Str ItemName { get; } = Str.create("achieve.item");

        private NIContainer myIconContainer;
        private TextObjectTMP myAchieveName;
        private TextObjectTMP myAchieveDesc;
        private MeshAnimator myLockIcon;
        private TextObjectTMP myCompleteText;
        private CheckboxControl myCompleteCheckBox;
        private IconTextControl myStatusIconText;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            var content = myItem.findChildByNameAndTypeDeep<BaseObject>("content");

            myLockIcon = content.findChildByNameAndTypeDeep<MeshAnimator>("lockIcon");
            myIconContainer = content.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
            myAchieveName = (TextObjectTMP)content.findChildByHierarchyPath("description/title");
            myAchieveDesc = (TextObjectTMP)content.findChildByHierarchyPath("description/desc");

            myCompleteCheckBox = (CheckboxControl)myItem.findChildByHierarchyPath("checkboxContainer/checkboxContainer/checkbox");
            // The checkbox's hover collider is cleared.
            myCompleteCheckBox.clearHoverCollider();
            myCompleteText = (TextObjectTMP)myItem.findChildByHierarchyPath("checkboxContainer/text");

            myStatusIconText = myItem.findChildByNameAndTypeDeep<IconTextControl>("status");

        }

        public void initialize(Achieve achieve)
        {
            Str iconName = achieve.getSmallIcon();
            // A missing small icon only triggers a debug warning. The rest of the row is still
            // filled.
            if (Str.isNullOrEmpty(iconName))
            {
                GameContext.GetWarningLogger(LogLevel.debug)?.Log("red", "Не указано имя иконки для ачивки=" + achieve.getNameKey());
            }

            myAchieveName.setText(achieve.getNameKey());
            myAchieveDesc.setText(achieve.getDescriptionKey());
            myStatusIconText.setText(achieve.getProgressText());
            MeshAnimator iconTextIcon = myStatusIconText.setIcon(iconName);

            // Old icons are destroyed first, so a reused row never shows more than one main icon.
            myIconContainer.forEachChildren<BaseObject>((child) => { child.destroy(); return true; });
            MeshAnimator icon = MeshAnimatorClass.build(achieve.getIcon());
            myIconContainer.addChild(icon);

            // Both freshly set icons get their stencil mask adjusted.
            correctStencilMask(iconTextIcon);
            correctStencilMask(icon);
            bool isCompleted = achieve.getCompleted();
            // The lock icon shows only while the achievement is incomplete. The completed text and
            // the checked box show only once it is complete.
            myLockIcon.setActive(!isCompleted);
            myCompleteText.setActive(isCompleted);
            myCompleteCheckBox.setChecked(isCompleted);

            // Layout runs again after the text and icons change.
            callLayout();
        }
    }
}
