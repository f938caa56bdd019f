/*
 * Provides the loading screen as a lazily built singleton and fills it with a random tip each time
 * it is shown. On creation the screen collects tips from research data, worker training data,
 * craft recipes and buildings, each carrying an icon, a name and a description. showNow resets the
 * progress bar, picks a tip and activates the screen; setProgressStatus then only moves the bar
 * forward until hideNow deactivates it.
 */
using System.Collections.Generic;
using App;
using ni.animation;
using ni.game.based;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using ni.animation.mesh;
using ni.utils.math;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.craft;
using rescueteam.utils;

namespace rescueteam.ui{

    public abstract class RescueTeamLoadingScreenClass: RescueTeamLoadingScreen{


        /// <summary>
        /// The resource is chosen by ConfigConstants.CollectorsEdition() on each access of
        /// str_windowName, but getInstance reads it only for the first build.
        /// </summary>
        static readonly Str str_collectorwindowName = Str.create("loading.window");
        static readonly Str str_standartWindowName = Str.create("standart.loading.window");
        static Str str_windowName => ConfigConstants.CollectorsEdition() ? str_collectorwindowName : str_standartWindowName;
        static RescueTeamLoadingScreen windowInstance;



        /// <summary>
        /// Builds the screen on the first call and returns the same instance afterwards.
        /// </summary>
        public static RescueTeamLoadingScreen getInstance(){
            if(null == windowInstance){
                windowInstance = build();
            }
            return windowInstance;
        }
        private static RescueTeamLoadingScreen build(){
                return AnimatorRegistry.createFromJson<RescueTeamLoadingScreen>(str_windowName);
        }
    }

    public class RescueTeamLoadingScreen: MeshAnimator{

        private List<TipStructure> myTips = new List<TipStructure>();
        /// <summary>
        /// Display data for one tip; when omitted, position and scale default to zero vectors and
        /// iconSequence to null.
        /// </summary>
        private class TipStructure{
            public Str iconName;
            public Str itemName;
            public Str description;
            public Str iconSequence;
            public Vector2 position;
            public Vector2 scale;
            public TipStructure(Str iconName, Str itemName, Str description, Str iconSequence = null, Vector2 position = default, Vector2 scale=default) {
                this.iconName = iconName;
                this.itemName = itemName;
                this.description = description;
                this.iconSequence = iconSequence;
                this.position = position;
                this.scale = scale;
            }
        }

        private BaseObject myBack;
        private ProgressBarCompositeAnimator myProgressBar;
        private TextObjectTMP myTitleText;
        private TextObjectTMP myItemNameText;
        private TextObjectTMP myDescriptionText;
        
        /// <summary>
        /// isBlockDarken is set here and on the big icon in generategameTip. The screen is centred
        /// on the main app window, and the tip list is filled once, at creation.
        /// </summary>
        public override void onObjectCreated(){
            base.onObjectCreated();
            isBlockDarken = true;
            myTitleText = this.findChildByNameAndTypeDeep<TextObjectTMP>("loadingtext");
            myItemNameText = this.findChildByNameAndTypeDeep<TextObjectTMP>("itemname");
            myDescriptionText = this.findChildByNameAndTypeDeep<TextObjectTMP>("itemdescription");
            myBack = this.findChildByNameAndTypeDeep<BaseObject>("back");
            myProgressBar = this.findChildByNameAndTypeDeep<ProgressBarCompositeAnimator>("progressBar");
            addTailLayout(new CenterLayout(this, GameContext.windowManager.MainAppWindow, ni.ui.alignment.Anchor.CENTER, 0.0f, 0.00f));
            layout();
            loadTipsItems();
        }

        /// <summary>
        /// Does nothing if the loadingtext child was not found.
        /// </summary>
        public void setTitleText(Str titleText)
        {
            if(null != myTitleText)
            {
                myTitleText.setText(titleText.String);
            }
            
        }

        /// <summary>
        /// Tips are appended in this order: laboratory and engineering research, trained workers,
        /// craft recipes, then production and worker-base buildings.
        /// </summary>
        private void loadTipsItems(){
            loadResearchItems();
            loadTrainWorkersItems();
            loadCraftRecipes();
            loadBuildings();
        }

        private void loadBuildings(){
            List<BuildingData> productionBuildingsData = GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>().getBuildingData(BuildingType.production);
            for(int i = 0; i < productionBuildingsData.Count; i++){
                BuildingData complex = productionBuildingsData[i];
                myTips.Add(new TipStructure(complex.myIconName, complex.myName, complex.myDescription,complex.myIconSequence, complex.myIconPosition, complex.myIconScale));
            }

            productionBuildingsData = GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>().getBuildingData(BuildingType.workerBase);
            for(int i = 0; i < productionBuildingsData.Count; i++){
                BuildingData block = productionBuildingsData[i];
                myTips.Add(new TipStructure(block.myIconName, block.myName, block.myDescription,block.myIconSequence, block.myIconPosition, block.myIconScale));
            }
        }


        /// <summary>
        /// Name and description keys are made by wrapping the recipe name in percent signs, e.g. a
        /// recipe named rope yields %rope% and %rope_desc%.
        /// </summary>
        private void loadCraftRecipes(){
            List<CraftRecipe> craftRecipes = GameContext.gameObjectDescriptorManager.getCraftRecipes();
            for(int i = 0; i < craftRecipes.Count; i++){
                CraftRecipe craftRecipe = craftRecipes[i];
                myTips.Add(new TipStructure(craftRecipe.IconName
                    , Str.create("%" + craftRecipes[i].getName() + "%")
                    , Str.create("%" + craftRecipes[i].getName() + "_desc%")
                    ,craftRecipe.IconSequence
                    , craftRecipe.BigIconPosition
                    , craftRecipe.BigIconScale
                ));
            }
        }



        /// <summary>
        /// Logs an error and adds no worker tips when the technic data is null or empty; otherwise
        /// only the first entry's workers are used, with their lock description as the tip text.
        /// </summary>
        private void loadTrainWorkersItems(){
            var technicData = TrainWorkersData.getTrainWorkersData(WorkerType.Technic);
            if(null == technicData || technicData.Count == 0){
                GameContext.GetLogger(LogLevel.error)?.Log("red","technicData=null");
                return;
            }
           var skills = technicData[0].getWorkers();
            for(int j = 0; j < skills.Count; j++){
                var worker = skills[j];
               myTips.Add(new TipStructure(worker.BigIcon, worker.Title, worker.LockDescription, worker.BigIconSequence, worker.BigIconPosition, worker.BigIconScale));
            }
        }

        private void loadResearchItems(){
            RescueTeamGameDataModel gdm = GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>();
            List<ResearchData> techs = gdm.getResearchData(ResearchType.Laboratory);
            for(int i = 0; i < techs.Count; i++){
                ResearchData research = techs[i];
                myTips.Add(new TipStructure(research.myIconName, research.myName, research.myDescription,research.myIconSequence, research.myIconPosition, research.myIconScale));
            }

            techs = gdm.getResearchData(ResearchType.Engineering);
            for(int i = 0; i < techs.Count; i++){
                ResearchData research = techs[i];
                myTips.Add(new TipStructure(research.myIconName, research.myName, research.myDescription,research.myIconSequence, research.myIconPosition, research.myIconScale));
            }
        }

        /// <summary>
        /// Keeps the bar monotonic: with the bar at 0.6, a call with 0.4 is ignored and a call with
        /// 0.8 sets it. showNow resets it to 0 so a new load starts from empty.
        /// </summary>
        public void setProgressStatus(float value){
            if(myProgressBar.getValue() < value){
                myProgressBar.setValue(value);
            }
        }

        public void showNow(){
            myProgressBar.setValue(0, false);
            generategameTip();
            setActive(true);
        }
        /// <summary>
        /// Draws an index with NIMathUtils.randomNormal over 0 and the tip count, sets the tip's
        /// big icon through BuyItemUtil, writes the name and description texts, then calls layout
        /// again.
        /// </summary>
        public void generategameTip(){
            int randIndex = NIMathUtils.randomNormal(0, myTips.Count);
            TipStructure tip = myTips[randIndex];
            BuyItemUtil.setBigIcon(this, tip.iconName, tip.iconSequence, tip.position, tip.scale).isBlockDarken = true;
            
            myItemNameText.setText(tip.itemName.String);
            myDescriptionText.setText(tip.description.String);
            layout();
        }

        public void hideNow(){
            setActive(false);
        }
    }
}
