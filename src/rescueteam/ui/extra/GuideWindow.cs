/*
 * Shows a single guide or biography page in a shared modal window. GuideWindowClass builds the
 * window from the guide.window resource on first request and parks it. initialize shows a level
 * guide together with the best and three-star times. initializeBiography shows a biography and
 * hides the times. Both fill the slider through ExtraWindow, set the title and show the window. On
 * each show setPosition rebuilds the placement: beside the level UI while a level object exists,
 * otherwise centred. A MaxRuler lays the window out again when the watched app windows change.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.serialization;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.utils.calc;
using ni.utils.str;
using rescueteam.utils;
using UnityEngine;

namespace rescueteam.ui.extra
{

    public abstract class GuideWindowClass
    {
        private static GuideWindow windowInstance;

        private static readonly Str str_guideWindow = Str.create("guide.window");

        /// <summary>
        /// The first call builds and parks the window at the origin; later calls return the same
        /// instance, so its state carries over between uses.
        /// </summary>
        public static GuideWindow getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = build();

                WindowManager.park(windowInstance, Vector3.zero);
            }
            return windowInstance;
        }

        private static GuideWindow build()
        {
            return AnimatorRegistry.createFromJson<GuideWindow>(str_guideWindow);
        }

    }

    public class GuideWindow : MeshAnimator
    {
        SliderControl mySlider;
        BaseObject myTimes;
        TextObjectTMP myBestTime;
        TextObjectTMP myTotalTime;

        /// <summary>
        /// Offsets passed to addCorrectLeftLayout when the window sits beside the level UI.
        /// </summary>
        private const float XOffset = 0.84f;
        private const float YOffset = -1.2f;

        private Layout leftCenterLayout;
        private Layout centerLayout;
        private ni.ui.alignment.MaxRuler maxRuler;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            ButtonControl closeButton = (ButtonControl)findChildByHierarchyPath("backButtonItem/button");
            closeButton.setListener((ButtonBaseControl evt) => {
                hideWindow();
            });

            closeButton.findChildByNameAndTypeDeep<TextObjectTMP>("text").setText("%back_btn%");

            mySlider = findChildByNameAndTypeDeep<SliderControl>("sliderControl");
            myTimes = findChildByNameAndTypeDeep<BaseObject>("levelTimes");
            myBestTime = (TextObjectTMP)myTimes.findChildByHierarchyPath("currentAndTotalTimes/bestTime");
            myTotalTime = (TextObjectTMP)myTimes.findChildByHierarchyPath("currentAndTotalTimes/totalTime");

            // add slider to map for move content of window if it haven't place
            // get correct height
            NIContainer verticalContainer = findChildByNameAndTypeDeep<NIContainer>("verticalScrollContainer");
            // Read before the scroll bar is added, so the bar's height matches the container
            // alone.
            float minHeight = verticalContainer.getWindowHeight();

            // load slider
            MeshAnimator sliderAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("vertical.scroll"));

            verticalContainer.addChild(sliderAnimator, defaultChildPosition, false);
            sliderAnimator.addLayout(new LeftTopLayout(sliderAnimator, verticalContainer, Anchor.LEFT_TOP, 0f, 0f));

            CalcVar heightVar = sliderAnimator.getAlignmentHolder().getHeightCalcVar();
            heightVar.setMinValue(minHeight);
            heightVar.setValue(minHeight);

            CalcVar width = findChildByNameAndTypeDeep<MeshAnimator>("back").getAlignmentHolder().getWidthCalcVar();
            // Widens the back by 0.42 units and raises its minimum to the same value so later
            // layouts keep it; e.g. 10 becomes 10.42.
            float value = width.getValue() + 0.42f;
            width.setMinValue(value);
            width.setValue(value);

            layout();

            // initButton is called after layout, once the scroll bar and back have their final
            // sizes.
            ScrollMeshControl meshControl = mySlider.findChildByNameAndTypeDeep<ScrollMeshControl>("Scroll");
            meshControl.initButton();
        }

        protected override void onShowWindow()
        {
            // Placement is rebuilt before the window is registered, so a window opened inside a
            // level and later outside one is repositioned each time.
            setPosition();
            GameContext.windowManager.addWindow(this, WindowType.SystemModal);
            setActive(true);
            GameContext.windowManager.createHideScreen(this, null);
        }

        protected override void onHideWindow()
        {
            GameContext.windowManager.removeWindow(this);
            setActive(false);
            WindowManager.disableHideScreen(this);
        }

        /// <summary>
        /// Times are filled and myTimes reactivated before the content is built and the window
        /// shown; initializeBiography deactivates myTimes instead.
        /// </summary>
        public void initialize(int levelNumber)
        {
            setTimeValues(levelNumber);
            ExtraWindow.showGuideForLevel(levelNumber, mySlider);

            BuyItemUtil.setWindowName(this, "%guide_window%");

            layout();
            showWindow();
        }

        public void initializeBiography(int id)
        {
            myTimes.setActive(false);
            ExtraWindow.showBiography(id, mySlider);

            BuyItemUtil.setWindowName(this, "%bio_window%");

            layout();
            showWindow();
        }

        /// <summary>
        /// The best time comes from LogicHelper in milliseconds, while the three-star target is in
        /// seconds and is shown after " / ". If the level has no data, the target stays 0.
        /// </summary>
        private void setTimeValues(int levelNumber)
        {
            myTimes.setActive(true);

            int time = 0;
            LevelData level = GameContext.GetBootManager().getGameDataModel().getLevelData(levelNumber);
            if (level != null)
            {
                time = level.ThreeStarsLevelTime;
            }

            myBestTime.setText(StringUtils.millisecondsToMMSSTimeString(LogicHelper.getBestLevelTimeInMilliSeconds(levelNumber)));
            myTotalTime.setText(StringUtils.createString(" / ", StringUtils.secondsToMMSSTimeString(time)));
            layout();
        }

        /// <summary>
        /// Removes any layouts added on an earlier show, then prepares a MaxRuler that watches the
        /// left edge of the main and main visible app windows. The ruler is created only once, with
        /// a destroy hook that clears it. Later shows only clear it before new delegates are added.
        /// </summary>
        private void setPosition()
        {
            if (leftCenterLayout != null)
                removeTailLayout(leftCenterLayout);
            if (centerLayout != null)
                removeTailLayout(centerLayout);
            if (maxRuler == null)
            {
                maxRuler = new ni.ui.alignment.MaxRuler();
                maxRuler.watchLeftX(GameContext.windowManager.MainAppWindow);
                maxRuler.watchLeftX(GameContext.windowManager.MainVisibleAppWindow);
                addDestroyHandler(new HookHandler(() => maxRuler.clear()));
            }
            else
                maxRuler.clear();

            // Inside a level, the window uses the corrected left layout with XOffset and YOffset,
            // and the ruler's delegate replaces that layout and lays out again. Outside a level,
            // it is centred on MainMinimalAppWindow and the ruler only re-runs layout.
            if (LevelObject.getLevelObject() != null)
            {
                if (leftCenterLayout == null)
                    leftCenterLayout = ni.ui.levelui.LevelUIBase.addCorrectLeftLayout(this, XOffset, YOffset);
                maxRuler.addDelegate((() =>
                {
                    removeTailLayout(leftCenterLayout);
                    leftCenterLayout = ni.ui.levelui.LevelUIBase.addCorrectLeftLayout(this, XOffset, YOffset);
                    layout();
                }));
            }
            else
            {
                if (centerLayout == null)
                    centerLayout = new CenterLayout(this, GameContext.windowManager.MainMinimalAppWindow, Anchor.CENTER, 0f, 0f);
                // The centre layout is created once and re-added on each show, because the start
                // of this method removes it.
                addTailLayout(centerLayout);
                maxRuler.addDelegate(layout);
            }
            layout();
            // The ruler is applied last, once the new layout and its delegate are in place.
            maxRuler.applyRuler();
        }
    }
}
