/*
 * An info popup for an auto mission that is already running. It shows a fixed title, a "now on
 * mission" description, the level's profit items and the workers assigned to the mission. The
 * worker rows and the win percent are read from the "autoMissions" object in the user profile,
 * keyed by the level number. Clearing hides, empties and zeroes the size of the workers and
 * produce containers. showContainers then reveals only the containers that gained at least one
 * child.
 */
using App;
using ni.animation.mesh;
using ni.game.based.text;
using ni.game.logic;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using ni.utils.ui;
using rescueteam.ui;
using System;
using UnityEngine;

namespace rescueteam.ui
{
    public class RunningAutoMissionInfoPopup: AutoMissionInfoPopup
    {

        private static readonly Str missionContentName = Str.create("running.mission.infopopup.all.content");
        /// <summary>
        /// Set once in findControls, so the description stays the same for every level.
        /// </summary>
        private static readonly Str onMissionStr = Str.create("%nowOnMission%");

        protected IconTextContainer myWorkersContainer;
        protected override void findControls()
        {
            var allContent = findChildByNameAndTypeDeep<MeshAnimatorContainer>("allContent");
            allContent.ItemName = missionContentName;
            // The item template name must be assigned before addItem, since every control below is
            // looked up inside the generated item.
            var contentContainer = allContent.addItem();
            
            var titleBackContainer = contentContainer.findChildByNameAndTypeDeep<MeshAnimator>("titleBackContainer");
            myBack = findChildByNameAndTypeDeep<MeshAnimator>("back");
            myArrow = findChildByNameAndTypeDeep<MeshAnimator>("arrow");
            myTitleBack = titleBackContainer.findChildByNameAndTypeDeep<MeshAnimator>("titleBack");
            setPopupColor();
            myTitle = titleBackContainer.findChildByNameAndTypeDeep<TextObjectTMP>("title");
            
            
            var contentBack = contentContainer.findChildByNameAndTypeDeep<MeshAnimator>("content");

            myWorkersContainer = contentBack.findChildByNameAndTypeDeep<IconTextContainer>("workersContainer");
            
            var descriptionContainer = contentBack.findChildByNameAndTypeDeep<MeshAnimator>("description");
            myDescription = descriptionContainer.findChildByNameAndTypeDeep<TextObjectTMP>("description");
            myDescription.setAlignment(descriptionTextAlignment);
            
            myDescription.setText(onMissionStr.String);
            myProvideLine = contentBack.findChildByNameAndTypeDeep<MeshAnimator>("produce");
            // The produce line is optional in the layout; without it the produce fields stay null
            // and the other members skip them.
            if (myProvideLine != null)
            {
                myProvideItemContainer = myProvideLine.findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
                myProvideLabelContainer = myProvideLine.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
                UIUtils.createIcon(myProvideLabelContainer, ProvideIcon, true);
            }
        }

        protected override void showContainers()
        {
            // The produce line is shown only when it has items, and the workers line only when it
            // has children. Empty lines stay hidden and are left out of resizing.
            if (myProvideLine != null && myProvideItemContainer.getChildren().GetCount() > 0)
            {
                myProvideLine.setActive(true);
                myProvideLine.IgnoredChildForResize = false;
            }
            if (myWorkersContainer.getChildren().GetCount() > 0)
            {
                myWorkersContainer.setActive(true);
                myWorkersContainer.IgnoredChildForResize = false;
            }
        }

        /// <summary>
        /// winPercent is set to 0 first, so it stays 0 when the profile has no "autoMissions" or no
        /// entry for this level. Otherwise it is the stored "winPercent" rounded to int, e.g. 66.6
        /// gives 67.
        /// </summary>
        protected void addWorkersToLine(int levelNum, out int winPercent)
        {
            winPercent = 0;

            var autoMissionsJson = GameContext.userProfile.GetObject("autoMissions");
            if (autoMissionsJson == null)
            {
                // A missing "autoMissions" object is logged at error level and no worker rows are
                // added.
                GameContext.GetLogger(LogLevel.error)?.Log("red", "autoMissions = null");
                return;
            }
            var autoMission = autoMissionsJson.getObject(levelNum.ToString());
            if (autoMission != null)
            {
                winPercent = Mathf.RoundToInt(autoMission.getFloat("winPercent"));
                // Each element of "workers" gives one row from its "name" and "count" fields,
                // added through InfoPopupUtils.addProfitToLine.
                var workers = autoMission.getJsonSerializerArray("workers");
                for (var i = 0; i < workers.size(); i++)
                {
                    var productionData = workers.getItem(i);
                    var name = Str.create(productionData.getString("name"));
                    var count = productionData.getInt("count");
                    InfoPopupUtils.addProfitToLine(this, myWorkersContainer, name, count);
                }
            }
            return;
        }

        protected override void setData(int levelNum)
        {
            // Profit rows come from the level data, while worker rows come from the user profile;
            // setData discards the win percent.
            var ldm = GameContext.GetBootManager().getGameDataModel();
            var levelData = ldm.getLevelData(levelNum);
            
            myTitle.setText(SystemStrings.str_autoMissionTitle.String);


            if (levelData.Profit != null && myProvideLine != null)
            {
                // 0.7 is passed to addProfitToLine as the scale value, unchanged.
                InfoPopupUtils.addProfitToLine(this, myProvideItemContainer, levelData.Profit, 0.7f);
            }
            
            addWorkersToLine(levelNum, out _);
        }
        
        /// <summary>
        /// Returns true, without touching anything, when no entity is stored. Otherwise both lines
        /// are hidden, excluded from resizing, emptied and given zero width and height, so an old
        /// size does not carry into the next layout.
        /// </summary>
        protected override bool clearPopup()
        {
            if (myLastEntity == null) return true;
            myWorkersContainer.setActive(false);
            myWorkersContainer.IgnoredChildForResize = true;
            myWorkersContainer.clear();
            myWorkersContainer.setWindowWidth(0);
            myWorkersContainer.setWindowHeight(0);
            if (myProvideLine != null)
            {
                myProvideLine.setActive(false);
                myProvideLine.IgnoredChildForResize = true;
                myProvideItemContainer.clear();
                myProvideLine.setWindowWidth(0);
                myProvideLine.setWindowHeight(0);
            }
            return false;
        }
    }
}
