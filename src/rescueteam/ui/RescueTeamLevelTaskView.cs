/*
 * Binds a task view to its prefab: findControls resolves the named children that the base
 * LevelTaskView works with and builds the status, clock, completion and reward icons into their
 * containers. complete additionally reveals the win container after the base handling.
 */
using UnityEngine;
using ni.animation.mesh;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using ni.ui.window.tasks;
using ni.ui.windows.inventory;
using ni.utils;
using ni.utils.str;

using ni.game.based;

namespace rescueteam.ui{
    public class RescueTeamLevelTaskView: LevelTaskView{
        /// <summary>
        /// Resource names of the icon animations built into the view's icon containers.
        /// </summary>
        static readonly Str str_provideIcon = Str.create("rtpopupico1");
        static readonly Str str_clockIcon = Str.create("rtpopupico3");
        static readonly Str str_statusIcon =Str.create("rtpopupico4");
        static readonly Str str_completeIcon =Str.create("rtpopupico5");

        protected override void findControls() {
            my3StarsIcon = this.findChildByNameAndTypeDeep<MeshAnimator>("3starsIcon");
            my5StarsIcon = this.findChildByNameAndTypeDeep<MeshAnimator>("5starsIcon");

            BaseObject content = this.findChildByNameAndTypeDeep<BaseObject>("content");
            myIconBack = content.findChildByNameAndTypeDeep<BaseObject>("iconBack");

            BaseObject description = content.findChildByNameAndTypeDeep<BaseObject>("description");
            myTaskName = description.findChildByNameAndTypeDeep<TextObjectTMP>("name");
            myTaskDescription = description.findChildByNameAndTypeDeep<TextObjectTMP>("taskDescription");

            myWinContainer = description.findChildByNameAndTypeDeep<BaseObject>("winText");
            // The completion icon sits inside the win container, so it becomes visible only when
            // complete activates that container.
            myWinContainer.findChildByHierarchyPath("iconContainer").addChild(MeshAnimatorClass.build(str_completeIcon), default(Vector3), true);

            BaseObject statusContainer = content.findChildByNameAndTypeDeep<BaseObject>("statusContainer");

            BaseObject statusContainerIconContainer = statusContainer.findChildByHierarchyPath("completeStatus/iconContainer");
            BaseObject timerContainerIconCntainer = statusContainer.findChildByHierarchyPath("timerStatus/iconContainer");
            BaseObject provideIconContainer = statusContainer.findChildByHierarchyPath("provideData/iconContainer");

            statusContainerIconContainer.addChild(MeshAnimatorClass.build(str_statusIcon), default(Vector3), true);
            timerContainerIconCntainer.addChild(MeshAnimatorClass.build(str_clockIcon), default(Vector3), true);
            
            myProvideIcon = MeshAnimatorClass.build(str_provideIcon);
            // The reward icon is mirrored horizontally with a negative X scale; ApplyChanges
            // commits the transform change before the icon is parented.
            myProvideIcon.TransformDataComponent.SetScaleX(-1);
            myProvideIcon.TransformDataComponent.ApplyChanges();
            provideIconContainer.addChild(myProvideIcon, default(Vector3), true);

            myTimerContainer = statusContainer.findChildByNameAndTypeDeep<BaseObject>("timerStatus");
            // These casts assume the prefab holds the expected types at these paths; a mismatch
            // throws InvalidCastException.
            myTimerText = (TextObjectTMP)statusContainer.findChildByHierarchyPath("timerStatus/progressbarContainer/text");
            myTimerProgressBar = (ProgressBarCompositeAnimator)statusContainer.findChildByHierarchyPath("timerStatus/progressbarContainer/progressBar");
            
            myStatusText = (TextObjectTMP)statusContainer.findChildByHierarchyPath("completeStatus/progressbarContainer/text");
            myStatusProgressBar = (ProgressBarCompositeAnimator)statusContainer.findChildByHierarchyPath("completeStatus/progressbarContainer/progressBar");
            
            myRewardContainer = (IconTextContainer)statusContainer.findChildByHierarchyPath("provideData/progressContainer");
            
        }
        
        /// <summary>
        /// Runs the base completion handling first, then shows the win text container located by
        /// findControls.
        /// </summary>
        public override void complete(Task task) {
            base.complete(task);
            myWinContainer.setActive(true);
        }

        public override void unComplete(){
            base.unComplete();
        }
    }
}
