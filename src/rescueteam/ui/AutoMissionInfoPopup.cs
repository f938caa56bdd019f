/*
 * Hover popup for an auto mission level that shows the mission title, a three-part description,
 * the work time and the level's profit. AutoMissionInfoPopupClass builds one shared instance from
 * the infopopup resource, parks it at the origin and hides it right away. findControls adds one
 * content item to the allContent container and looks up the popup's parts; the provide line is
 * optional. showPopup stores the entity and position and queues the display through the popup
 * timing. When the display runs, old content is cleared, new data is filled in, visible lines are
 * switched on, and the popup is laid out and repositioned. clearPopup also acts as a guard: with
 * no stored entity it returns true and nothing is shown.
 */
using App;
using Core;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.game.based.text;
using ni.game.logic;
using ni.ui;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;
using Entity = Core.Entity;

namespace rescueteam.ui
{
    public class AutoMissionInfoPopupClass : AutoMissionInfoPopup
    {
        private static readonly Str str_name = Str.create("AutoMissionInfoPopup");
        private static readonly Str str_resname = Str.create("infopopup");

        /// <summary>
        /// Shared by all callers and built only on the first getInstance call.
        /// </summary>
        private static AutoMissionInfoPopup windowInstance;

        public static AutoMissionInfoPopup getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = build();
                WindowManager.park(windowInstance, Vector3.zero);
                // Starts hidden, so it only appears through showPopup.
                windowInstance.hideNow();
            }

            return windowInstance;
        }

        private static AutoMissionInfoPopup build()
        {
            var v = AnimatorRegistry.createFromJson<AutoMissionInfoPopup>(str_resname);
            construct(v);
            return v;
        }

        private static void construct(AutoMissionInfoPopup levelInfoPopup)
        {
            levelInfoPopup.name = str_name.String;
        }
    }
    
    public class AutoMissionInfoPopup : rescueteam.ui.RescueTeamLevelInfoPopup
    {
        private static readonly Str missionContentName = Str.create("mission.infopopup.all.content");

        private TextObjectTMP myTime;
        
        protected override void findControls()
        {
            // The item name is set before addItem, so the added item uses missionContentName; the
            // title and content parts below are searched inside that item.
            var secondContainersMeshAnimatorContainer = this.findChildByNameAndTypeDeep<ni.ui.MeshAnimatorContainer>("allContent");
            secondContainersMeshAnimatorContainer.ItemName = missionContentName;
            var mainMeshAnimator = secondContainersMeshAnimatorContainer.addItem();
            
            var titleBackContainerMeshAnimator = mainMeshAnimator.findChildByNameAndTypeDeep<MeshAnimator>("titleBackContainer");
            // myBack and myArrow are searched on the whole popup rather than inside the added
            // item.
            myBack = findChildByNameAndTypeDeep<MeshAnimator>("back");
            myArrow = findChildByNameAndTypeDeep<MeshAnimator>("arrow");
            myTitleBack = titleBackContainerMeshAnimator.findChildByNameAndTypeDeep<MeshAnimator>("titleBack");
            setPopupColor(true, false, false);

            myTitle = titleBackContainerMeshAnimator.findChildByNameAndTypeDeep<TextObjectTMP>("title");

            var contentMeshAnimator = mainMeshAnimator.findChildByNameAndTypeDeep<MeshAnimator>("content");

            var descriptionMeshAnimator = contentMeshAnimator.findChildByNameAndTypeDeep<MeshAnimator>("description");
            myDescription = descriptionMeshAnimator.findChildByNameAndTypeDeep<TextObjectTMP>("description");
            myDescription.setAlignment(descriptionTextAlignment);
            // The description starts empty; setData fills it for each level.
            myDescription.setTextAsIs(string.Empty);

            var costAndProduceMeshAnimator = contentMeshAnimator.findChildByNameAndTypeDeep<MeshAnimator>("costAndProduce");

            myCostLine = costAndProduceMeshAnimator.findChildByNameAndTypeDeep<MeshAnimator>("cost");
            myCostLabelContainer = myCostLine.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
            UIUtils.createIcon(myCostLabelContainer, CostIcon);

            myProvideLine = costAndProduceMeshAnimator.findChildByNameAndTypeDeep<MeshAnimator>("provideAndTime");
            // The provide line is optional; when it is absent myTime and the provide fields stay
            // null, and setData, showContainers and clearPopup skip them.
            if (myProvideLine != null)
            {
                myProvideItemContainer = myProvideLine.findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
                myProvideLabelContainer = myProvideLine.findChildByNameAndTypeDeep<NIContainer>("iconContainer");

                myTime = myProvideLine.findChildByHierarchyPath("timer/text") as TextObjectTMP;
        
                UIUtils.createIcon(myProvideLabelContainer, ProvideIcon);
            }
        }

        /// <summary>
        /// Registers no event listeners; the popup changes only through showPopup.
        /// </summary>
        protected override void listenEvents()
        {
        }

        public void showPopup(Entity entity, int levelNum, Vector3 position = default(Vector3))
        {
            myLastEntityPosition = position;
            myLastEntity = entity;
            // Repositioning stays locked from this request until the queued show callback runs and
            // releases it.
            myRepositionLock = true;
            // The first delegate runs when the popup is due to show; the second hides it
            // immediately.
            myPopupTiming.queueShowPopup(() =>
            {
                myRepositionLock = false;
                clearPopup();

                showPopup(levelNum);
                setActive(true);
            }, delegate { hideNow(); });
        }

        private void showPopup(int levelNum)
        {
            // True means no entity is stored, so the popup is left empty and is not laid out.
            if (clearPopup())
            {
                return;
            }

            setData(levelNum);

            showContainers();

            // Layout comes after showContainers so lines still marked IgnoredChildForResize are
            // left out of the size; reposition then uses that size.
            layout();
            reposition(true);
        }

        protected virtual void setData(int levelNum)
        {
            // The level's work time and profit are read from the game data model.
            var levelData = GameContext.GetBootManager().getGameDataModel().getLevelData(levelNum);

            myTitle.setText(SystemStrings.str_autoMissionTitle.String, "");
            // auto mission description
            var s = StringUtils.createLocaleString(
                StringUtils.createString("%level", levelNum.ToString(), "_1desc%"), " ",
                StringUtils.createString("%level", levelNum.ToString(), "_2desc%"), " ",
                StringUtils.createString("%level", levelNum.ToString(), "_3desc%"));
            myDescription.setText(s, "");
            
            // Set time
            if (myTime != null)
            {
                myTime.setText(StringUtils.secondsToMMSSTimeString(levelData.WorkTime), "");
            }

            // Profit is added only when the level has some and the provide line exists.
            if (levelData.Profit != null && myProvideLine != null)
            {
                InfoPopupUtils.addProfitToLine(this, myProvideItemContainer, levelData.Profit);
            }
        }

        protected override void showContainers()
        {
            myCostLine.setActive(true);
            myCostLine.IgnoredChildForResize = false;

            // The provide line appears only if setData added at least one profit item.
            if (myProvideLine != null && myProvideItemContainer.getChildren().GetCount() > 0)
            {
                myProvideLine.setActive(true);
                myProvideLine.IgnoredChildForResize = false;
            }
        }

        protected override bool clearPopup()
        {
            if (myLastEntity == null)
            {
                return true;
            }

            // Each line is reset to hidden, ignored for resizing and zero size, so lines from the
            // previous level keep no space.
            myDescription.setText("", "");
            
            myCostLine.setActive(false);
            myCostLine.IgnoredChildForResize = true;
            myCostLine.setWindowWidth(0f);
            myCostLine.setWindowHeight(0f);

            if (myProvideLine != null)
            {
                myProvideLine.setActive(false);
                myProvideLine.IgnoredChildForResize = true;
                myProvideItemContainer.clear();
                myProvideLine.setWindowWidth(0f);
                myProvideLine.setWindowHeight(0f);
            }

            // False tells showPopup that the popup was cleared and can be filled.
            return false;
        }
    }
}
