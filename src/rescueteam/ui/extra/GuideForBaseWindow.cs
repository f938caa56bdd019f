/*
 * Builds a four-tab window about the main base: a fixed intro page plus person, build and call
 * lists filled from the game data model. onObjectCreated keeps a strict order. It fills the intro
 * page, clones the item container twice before any items exist, fills each list and inserts the
 * tabs. Each tab gets a callback that swaps the slider content. It creates mySlider, and only then
 * selects the first tab. Showing the window reselects the intro tab and registers it as a system
 * modal with a hide screen; hiding undoes both.
 */
using System.Collections.Generic;
using App;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.based.text;
using ni.serialization;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.ui.levelui;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;
using rescueteam.utils;

namespace rescueteam.ui.extra
{
    public class GuideForBaseWindow : MeshAnimator
    {
        /// <summary>
        /// Kept as a field because onShowWindow selects this tab again on every show.
        /// </summary>
        TabButtonControl myGuideTab;
        /// <summary>
        /// Assigned only in createVerticalSliderButton; every tab callback dereferences it, so no
        /// tab may be selected before that call.
        /// </summary>
        protected ni.ui.controls.scroll.SliderControlNew mySlider;

        BaseGuideItemContainer myPersonContainer;
        BaseGuideItemContainer myBuildContainer;
        BaseGuideItemContainer myCallContainer;

        BaseObject myGuideContent;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            initGuideItem();

            BuyItemUtil.setWindowName(this, "%mainBaseInfo%");

            ButtonControl closeButton = (ButtonControl)findChildByHierarchyPath("backButtonItem/button");
            closeButton.setText("text", "%back_btn%");
            closeButton.setListener((ButtonBaseControl evt) => {
                hideWindow();
            });

            // The container found in the layout becomes the person list; the other two are clones
            // taken before any items are added, so all three start from the same empty template.
            myPersonContainer = findChildByNameAndTypeDeep<BaseGuideItemContainer>("itemContainer");
            myBuildContainer = ItemContainer<BaseGuideItemControl>.clone<BaseGuideItemContainer>(myPersonContainer);
            myCallContainer = ItemContainer<BaseGuideItemControl>.clone<BaseGuideItemContainer>(myPersonContainer);

            // All three lists start hidden until the tab bound to each one is used.
            myPersonContainer.setActive(false);
            myBuildContainer.setActive(false);
            myCallContainer.setActive(false);

            RescueTeamGameDataModel model = GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>();

            // Each tab type gets its own list from the model; an empty list leaves its container
            // with no items.
            createItems(myPersonContainer, model.getGuideForBase(GuideForBaseTabType.Person));
            createItems(myBuildContainer, model.getGuideForBase(GuideForBaseTabType.Build));
            createItems(myCallContainer, model.getGuideForBase(GuideForBaseTabType.Call));


            // The tab strip is loaded from its own resource and pinned to the left-top of
            // rightTopContainer with no offset.
            MeshAnimator tabAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("three.tabs"));

            NIContainer rightTopContainer = findChildByNameAndTypeDeep<NIContainer>("rightTopContainer");
            rightTopContainer.addChild(tabAnimator, defaultChildPosition, false);

            tabAnimator.addLayout(new LeftTopLayout(tabAnimator, rightTopContainer, Anchor.LEFT_TOP, 0f, 0f));

            TabButtonContainer tabButtons = tabAnimator.findChildByNameAndTypeDeep<TabButtonContainer>("tabContainer");

            // The intro tab uses a different tab resource from the list tabs, and the last tab
            // uses a flipped variant.
            myGuideTab = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("normal.tabcontrol"));

            TabButtonControl personGuideTab = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("horizontal.tabcontrol"));
            TabButtonControl builderdueTab = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("horizontal.tabcontrol"));
            TabButtonControl callGuideTab = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("fliped.tabcontrol"));

            myGuideTab.setContainer(myGuideContent);
            personGuideTab.setContainer(myPersonContainer);
            builderdueTab.setContainer(myBuildContainer);
            callGuideTab.setContainer(myCallContainer);


            // Insertion order fixes the indices used by initializeItemByIndex below: 0 intro, 1
            // person, 2 build, 3 call.
            tabButtons.insertItem(myGuideTab, 0f, 0f);
            tabButtons.insertItem(personGuideTab, 0f, 0f);
            tabButtons.insertItem(builderdueTab, 0f, 0f);
            tabButtons.insertItem(callGuideTab, 0f, 0f);

            layout();

            // Each callback points the shared slider at its tab's content and lays the window out
            // again, so scrolling follows the selected tab.
            tabButtons.initializeItemByIndex(0, () => {
                mySlider.changeContent(myGuideContent);
                layout();
            }, Str.create("%guide_btn%"));

            tabButtons.initializeItemByIndex(1, () => {
                mySlider.changeContent(myPersonContainer);
                layout();
            }, Str.create("%person%"));

            tabButtons.initializeItemByIndex(2, () => {
                mySlider.changeContent(myBuildContainer);
                layout();
            }, Str.create("%build%"));

            tabButtons.initializeItemByIndex(3, () => {
                mySlider.changeContent(myCallContainer);
                layout();
            }, Str.create("%calls%"));


            myPersonContainer.IgnoredChildForResize = true;
            myBuildContainer.IgnoredChildForResize = true;
            myCallContainer.IgnoredChildForResize = true;

            BuyItemUtil.recalculateMinWidthForItemBack(this);

            createVerticalSliderButton();

            // Selected last, after mySlider exists, because the index 0 callback calls
            // mySlider.changeContent.
            myGuideTab.selectTab();
        }

        /// <summary>
        /// Adds one item per entry, in list order, and initializes it with that entry.
        /// </summary>
        void createItems(BaseGuideItemContainer container, List<GuideForBase> guideForBase)
        {
            for(int i = 0; i < guideForBase.Count; i++)
            {
                container.addItem().initialize(guideForBase[i]);
            }
        }

        /// <summary>
        /// Fills the fixed intro page with a title key, the resolved text of the level 71 guide and
        /// its icon resource, then lays the page out.
        /// </summary>
        private void initGuideItem()
        {
            myGuideContent = findChildByNameAndTypeDeep<BaseObject>("guideContent");

            string gc_title = "%mainbase%";
            string gc_text = GameContext.locale.Resolve(StringUtils.createString("%level_71_guide%"));
            string icon_id = "rtuiextraguide0";

            ((TextObjectTMP)myGuideContent.findChildByHierarchyPath("titleBack/text")).setText(gc_title);
            AnimatorRegistry.reloadFromResource(myGuideContent.findChildByNameAndTypeDeep<MeshAnimator>("icon"), Str.create(icon_id));
            myGuideContent.findChildByNameAndTypeDeep<TextObjectTMP>("text").setText(gc_text);

            myGuideContent.layout();
        }

        /// <summary>
        /// Creates the vertical scroll bar sized to its container, widens the window back, and
        /// binds the slider to the intro content and the ScrollMask object.
        /// </summary>
        private void createVerticalSliderButton()
        {
            MeshAnimator buttonBack = findChildByNameAndTypeDeep<MeshAnimator>("ScrollMask");
            NIContainer verticalScrollContainer = findChildByNameAndTypeDeep<NIContainer>("verticalScrollContainer");
            
            // Read before the scroll bar is added, so it is the container's own height; it becomes
            // both the bar's minimum and starting height.
            float minHeight = verticalScrollContainer.getWindowHeight();

            MeshAnimator sliderAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("buildwindow.vertical.scroll"));

            verticalScrollContainer.addChild(sliderAnimator, defaultChildPosition, false);
            sliderAnimator.addLayout(new LeftTopLayout(sliderAnimator, verticalScrollContainer, Anchor.LEFT_TOP, 0f, 0f));

            CalcVar heightVar = sliderAnimator.getAlignmentHolder().getHeightCalcVar();
            heightVar.setMinValue(minHeight);
            heightVar.setValue(minHeight);

            CalcVar width = findChildByNameAndTypeDeep<MeshAnimator>("back").getAlignmentHolder().getWidthCalcVar();
            // The back grows by 0.42 units and its minimum is raised to match, so later layouts
            // keep the new width; e.g. 10 becomes 10.42 with minimum 10.42.
            float value = width.getValue() + 0.42f;
            width.setMinValue(value);
            width.setValue(value);

            layout();

            mySlider = sliderAnimator.findChildByNameAndTypeDeep<SliderControlNew>("ScrollButton");
            mySlider.initScroll(myGuideContent, buttonBack);
        }

        /// <summary>
        /// Reselects the intro tab on every show, so the window always reopens on its first page.
        /// </summary>
        protected override void onShowWindow()
        {
            base.onShowWindow();


            myGuideTab.selectTab();

            GameContext.windowManager.addWindow(this, WindowType.SystemModal);
            setActive(true);
            GameContext.windowManager.createHideScreen(this, null);

        }
        public override void layout()
        {
            base.layout();
        }


        /// <summary>
        /// Reverses onShowWindow: unregisters the window, deactivates it and disables its hide
        /// screen.
        /// </summary>
        protected override void onHideWindow()
        {
            base.onHideWindow();
            GameContext.windowManager.removeWindow(this);
            setActive(false);
            WindowManager.disableHideScreen(this);
        }
    }
}
