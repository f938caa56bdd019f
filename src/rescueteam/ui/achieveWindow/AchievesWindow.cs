/*
 * A lazily built achievements window with a scrolling list of achievement rows and a
 * collected/total counter. AchievesWindowClass builds the one instance from "achieve.window",
 * parks it, centres it and hides it. onObjectCreated wires the close shortcut and back button,
 * adds the counter, and sizes the scroll area and background. Every show rebuilds the grid and
 * counter, then registers the window as system modal with a hide screen. Hiding undoes that
 * registration.
 */
using ni.utils.str;
using ni.animation;
using ni.ui;
using App;
using ni.game.achievements;
using ni.ui.controls.scroll;
using ni.game.based.text;
using ni.ui.controls;
using ni.utils;
using ni.tween;
using ni.ui.levelui;
using ni.ui.alignment;
using ni.animation.mesh;
using ni.game.based;
using ni.camera;
using rescueteam.utils;
using ni.events;
using UnityEngine;
using ni.serialization;

namespace rescueteam.ui.achieveWindow
{
    public abstract class AchievesWindowClass
    {
        /// <summary>
        /// Despite its name, this holds the layout key of the achievements window.
        /// </summary>
        private static readonly Str str_guideWindow = Str.create("achieve.window");

        private static AchievesWindow windowInstance;

        /// <summary>
        /// The first call builds the window and leaves it hidden, so the first openWindow shows it.
        /// </summary>
        public static AchievesWindow getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = build();
                WindowManager.park(windowInstance);
                LevelUIBase.placeWindowAtCenter(windowInstance);
                windowInstance.hideWindow();
            }

            return windowInstance;
        }

        private static AchievesWindow build()
        {
            return AnimatorRegistry.createFromJson<AchievesWindow>(str_guideWindow);
        }
    }

    public class AchievesWindow : MeshAnimator
    {
        /// <summary>
        /// Offset vector passed to the grid parameters.
        /// </summary>
        private static readonly UnityEngine.Vector2 achievesOffsets = new UnityEngine.Vector2(-0.08f, 0);

        private SliderControl mySlider;
        private TextObjectTMP myTotalCountText;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            name = "achievesWindow";
            
            BuyItemUtil.setWindowName(this, "%achieves_title%");
            addShortcutDelegate(WindowManager.str_window_close, hideWindow);
            mySlider = findChildByNameAndTypeDeep<SliderControl>("sliderControl");
            ((ButtonControl)findChildByHierarchyPath("backButtonItem/button")).setListener((evt) => { GameContext.eventRouter.fireEvent(new WindowSoundEvent()); hideWindow(); });

            //total 
            BaseObject total = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("trainingcenter.workerscount"));
            BaseObject proceed = findChildByNameAndTypeDeep<BaseObject>("itemBack");

            addChild(total, defaultChildPosition, false);
            // The counter is anchored to the bottom of "itemBack" with offsets 0.62 and 0.02.
            addTailLayout(new CenterTopLayout(total, proceed, Anchor.BOTTOM, 0.62f, 0.02f));
            myTotalCountText = total.findChildByNameAndTypeDeep<TextObjectTMP>("text");

            NIContainer verticalScrollContainer = findChildByNameAndTypeDeep<NIContainer>("verticalScrollContainer");
            // The container height is captured before the scroll is added. It becomes both the
            // minimum and the current scroll height, so the scroll fills the container.
            float containerHeight = verticalScrollContainer.getWindowHeight();
            MeshAnimator verticalScroll = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("vertical.scroll"));
            verticalScrollContainer.addChild(verticalScroll, defaultChildPosition, false);
            verticalScroll.addLayout(new LeftTopLayout(verticalScroll, verticalScrollContainer, Anchor.LEFT_TOP, 0, 0));
            var mwHeight = verticalScroll.getAlignmentHolder().getHeightCalcVar();
            mwHeight.setMinValue(containerHeight);
            mwHeight.setValue(containerHeight);

            var back = findChildByNameAndTypeDeep<MeshAnimator>("back");
            var backWidth = back.getAlignmentHolder().getWidthCalcVar();
            // The background is widened by 0.42, and that width becomes its minimum.
            float minWidth = backWidth.getValue() + 0.42f;
            backWidth.setMinValue(minWidth);
            backWidth.setValue(minWidth);

            // Layout runs before initButton, so the scroll button is set up against final sizes.
            layout();
            mySlider.findChildByNameAndTypeDeep<ScrollMeshControl>("Scroll").initButton();
        }
        
        private void initialize ()
        {
            // The slider content is reset, then the grid gets one entry per achievement. Each
            // created control is filled with the achievement at its index.
            mySlider.resetContent();
            IGridLayoutControl gridContainer = mySlider.getContentContainer();
            gridContainer.setGridItemType(typeof(AchieveItem));
            
            gridContainer.setParameters(1, 0, 0, -0.22f, achievesOffsets);
            
            gridContainer.setup(
                (uint)AchieveManager.getAchievesCount(),
                (id, control) => { (control as AchieveItem).initialize(AchieveManager.getAchieve(id)); });
            mySlider.setWheelEnabled(true);
            
            // Builds a locale string such as "%collected%: 3/10" from the completed and total
            // counts.
            myTotalCountText.setText(StringUtils.createLocaleString(new string[] { "%collected%", ": ", 
                AchieveManager.getCompletedAchievesCount().ToString(), "/", 
                AchieveManager.getAchievesCount().ToString() }));

            layout();
        }

        /// <summary>
        /// Acts as a toggle: it hides an active window and shows an inactive one.
        /// </summary>
        public void openWindow() 
        {
            if (isActive()) 
            { 
                hideWindow(); 
                return; 
            }

            showWindow();
        }

        protected override void onShowWindow()
        {
            // The window is repopulated on every show, so the list and counter reflect the current
            // achievement state.
            initialize();
            GameContext.windowManager.addWindow(this, WindowType.SystemModal);
            setActive(true);
            GameContext.windowManager.createHideScreen(this);
        }

        protected override void onHideWindow()
        {
            GameContext.windowManager.removeWindow(this);
            setActive(false);
            WindowManager.disableHideScreen(this);
        }
    }
}
