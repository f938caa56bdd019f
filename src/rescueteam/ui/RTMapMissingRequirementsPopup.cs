/*
 * Shows a map popup that lists the resources a player still lacks. It finds the cost entries whose
 * required amount is above the player's global resource value and adds one icon, amount and title
 * row for each. The show call stores the entity, optionally defers the setup through the popup
 * timing queue, and then activates the popup. Setup clears old rows first and stops early when no
 * entity has been stored. It then fills the title and rows, shows the row container, lays out and
 * repositions.
 */
using App;
using Core;
using Events;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.game.based.text;
using ni.game.logic;
using ni.ui;
using ni.utils.calc;
using ni.utils.str;
using ni.utils.ui;
using System.Collections.Generic;
using Entity = Core.Entity;

namespace rescueteam.ui
{
    public class RTMapMissingRequirementsPopup : RescueTeamLevelInfoPopup
    {
        /// <summary>
        /// Item template that the "allContent" container instantiates in findControls; every
        /// control this popup uses lives inside that generated item.
        /// </summary>
        private static readonly Str missionContentName = Str.create("missing.requirements.infopopup.all.content");

        /// <summary>
        /// Holds one row per missing resource; clearPopup empties it and showContainers makes it
        /// visible again.
        /// </summary>
        protected IconTextDescriptionContainer myCostDescriptionItemContainer;
        
        protected override void findControls()
        {
            var allContent = findChildByNameAndTypeDeep<MeshAnimatorContainer>("allContent");
            allContent.ItemName = missionContentName;
            // The item name must be set before addItem, because addItem builds the content from
            // that template.
            var contentContainer = allContent.addItem();

            var titleBackContainer = contentContainer.findChildByNameAndTypeDeep<MeshAnimator>("titleBackContainer");
            myBack = findChildByNameAndTypeDeep<MeshAnimator>("back");
            myArrow = findChildByNameAndTypeDeep<MeshAnimator>("arrow");
            myTitleBack = titleBackContainer.findChildByNameAndTypeDeep<MeshAnimator>("titleBack");
            // The color is set here, after the back, arrow and title back have been found and
            // before the title text is looked up.
            setPopupColor();
            myTitle = titleBackContainer.findChildByNameAndTypeDeep<TextObjectTMP>("title");
            
            
            var contentBack = contentContainer.findChildByNameAndTypeDeep<MeshAnimator>("content");
            var descriptionContainer = contentBack.findChildByNameAndTypeDeep<MeshAnimator>("description");
            myDescription = descriptionContainer.findChildByNameAndTypeDeep<TextObjectTMP>("description");
            myDescription.setAlignment(descriptionTextAlignment);
            
            myCostDescriptionItemContainer = contentBack.findChildByNameAndTypeDeep<IconTextDescriptionContainer>("itemsContainer");
        }
        
        /// <summary>
        /// Stores the entity before anything else, because clearPopup treats a null myLastEntity as
        /// "nothing to show" and setup then skips all content.
        /// </summary>
        public void showNotEnoughResourcesPopupOnMap(Entity entity, Str title, Str description, KeyedRegistry<Str, int> costInProfile = null, bool showImmediately = false)
        {
            cancelUpdateDataJobs();
            myLastEntity = entity;
            // Repositioning stays locked from here until the setup callback runs; when the show is
            // queued, the lock holds until the queue calls it.
            myRepositionLock = true;
            
            if(showImmediately)
            {
                // When the flag is true, setup and activation are deferred into the popup timing
                // queue, with _hidePopup given as its second callback.
                myPopupTiming.queueShowPopup(() =>
                {
                    myRepositionLock = false;
                    setupNotEnoughResourcesMapInfoPopup(title, description, costInProfile);
                    setActive(true);
                }, _hidePopup);
            }
            else
            {
                // When the flag is false, the lock is released and the popup is filled and
                // activated at once.
                myRepositionLock = false;
                setupNotEnoughResourcesMapInfoPopup(title, description, costInProfile);
                setActive(true);
            }
        }
        
        public void setupNotEnoughResourcesMapInfoPopup(Str title, Str description, KeyedRegistry<Str, int> costInProfile = null)
        {
            // A true result means no entity is stored; the title, rows and layout are then left
            // exactly as they were.
            if (clearPopup())
            {
                return;
            }
            if (!Str.isNullOrEmpty(title))
            {
                myTitle.setText(title.String);
            }
            // A null cost registry gives an empty list, so only the title is refreshed and no rows
            // are added.
            var costList = getNotEnoughResourcesListMapPopup(costInProfile);
            addMissingCostInfoToLineMapPopup(myCostDescriptionItemContainer, costList);
            setPopupColor(false, true);
            showContainers();
            layout();
            // Repositioning comes after layout so it uses the popup's new size.
            reposition(true);
        }

        /// <summary>
        /// Builds the missing amounts only. For example, a cost of 50 with a current value of 30
        /// adds an entry of 20, while a current value of 50 or more adds nothing.
        /// </summary>
        public static IReadOnlyList<CalcVar> getNotEnoughResourcesListMapPopup(KeyedRegistry<Str, int> costList)
        {
            var missingResourcesList = new List<CalcVar>();
            if (costList == null)
            {
                return missingResourcesList;
            }
            for (var i = 0; i < costList.Count; i++)
            {
                var name = costList.keyAt(i);
                var cost = costList[name];
                var current = LogicHelper.getGlobalResourceValue(name);
                if (current < cost)
                {
                    // The entry is keyed by the name mapped through
                    // getResourceNameForProfileRequirement, not by the raw registry key.
                    missingResourcesList.Add(new CalcVar(LogicHelper.getResourceNameForProfileRequirement(name), cost - current));
                }
            }
            return missingResourcesList;
        }

        /// <summary>
        /// Appends rows to the container without clearing it, so callers clear it first (clearPopup
        /// does this here). Only entries kept by InfoPopupUtils.getFilteredCostList get a row.
        /// </summary>
        public static void addMissingCostInfoToLineMapPopup(IconTextDescriptionContainer container, IReadOnlyList<CalcVar> missingResourcesList)
        {
            var gdm = GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>();
            var filteredMissingResourcesList = InfoPopupUtils.getFilteredCostList(missingResourcesList);
            for (var i = 0; i < filteredMissingResourcesList.Count; ++i)
            {
                var costItem = filteredMissingResourcesList[i];
                var item = container.addItem();
                item.setIcon(LogicHelper.getIconName(costItem.getName()));
                // The value is cast to int, which truncates it, so 20.9 shows as "20". The amount
                // is drawn in the red text style.
                item.setText(((int)costItem.getValue()).ToString(), InfoPopupUtils.str_Red);
                item.setDescription(gdm.getGlobalResourceTitle(costItem.getName()).String);
            }
        }
        
        protected override bool clearPopup()
        {
            // Returning true tells setup to stop; the container is cleared only when an entity is
            // present.
            if (myLastEntity == null) return true;
            myCostDescriptionItemContainer.clear();
            return false;
        }
        protected override void showContainers()
        {
            myCostDescriptionItemContainer.setActive(true);
            myCostDescriptionItemContainer.IgnoredChildForResize = false;
        }
    }
}
