/*
 * Runs on level failure. It plays a sound, pauses level logic, and opens a confirmation window
 * with restart and map buttons. It also records in the user profile that the last played level was
 * not completed and raises that level's play counter. The action completes synchronously; what
 * happens next depends on which window button the player uses.
 */
using App;
using App.Processing;
using Core;
using ni.core;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.serialization;
using ni.ui;
using ni.ui.controls;
using UnityEngine;
using Entity = Core.Entity;

namespace rescueteam.logic.actions
{
    public class OpenFailedMenuAction : ActionBase
    {
        /// <summary>
        /// Text shown in the window. It is read from the JSON key "description" with an empty
        /// default and written back only when not empty.
        /// </summary>
        private string myDescription;

        public override ActionBase createInstance ()
        {
            return new OpenFailedMenuAction();
        }
		
        protected override void saveToJson (JsonSerializer json)
        {
            base.saveToJson(json);		
            json.addNotEmpty("description", myDescription);
        }
		
        public override void loadFromJson (JsonSerializer json)
        {
            base.loadFromJson(json);

            myDescription = json.getString("description", "");
        }
		
        protected override bool process (FeatureBase feature, Entity entity, ActionHandler complete)
        {
            base.process(feature, entity, complete);

            GameContext.audioManager.PlaySoundByName("level_failed", false, 8, false);

            TimeManager.SetPauseByLevelLogic(true);
            ConfirmationWindowBase confirmationWindow = GameContext.GetBootManager().createConfirmationWindow();
            confirmationWindow.setDescription(myDescription);
            // The button texts are passed as these percent-wrapped keys.
            confirmationWindow.setAcceptButtonText("%restart_btn%");
            confirmationWindow.setCancelButtonText("%map_btn%");

            // Accepting destroys the window before replaying the level. Closing the window returns
            // to the map.
            confirmationWindow.setActionDelegate(
                                                 delegate
                                                 {
                                                     if(confirmationWindow != null)
                                                         confirmationWindow.destroy();
                                                     GameContext.GetBootManager().replayLevel();
                                                 });
            confirmationWindow.setClosedDelegate(delegate { BaseBootManager.returnToMap(); } );

            //--- level counters
            int levelNum = LevelObject.getLevelObject().getLevelNum();
            GameContext.userProfile.SetBool("_WAS_LAST_PLAYED_LEVEL_COMPLETED", false);
            int count = GameContext.userProfile.GetInt("_PLAY_TIMES_LEVEL_" + levelNum);
            GameContext.userProfile.SetInt("_PLAY_TIMES_LEVEL_" + levelNum, count + 1);
            GameContext.userProfile.SaveProfile(false);

            complete();
            return true;
        }
    }
}
