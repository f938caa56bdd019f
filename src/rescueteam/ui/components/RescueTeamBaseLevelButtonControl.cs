/*
 * Map button for the main base. It uses a fixed title key, applies no state visuals and places its
 * info popup, with cost and profit, at the back's world position. Its click sound is "map_play".
 */
using ni.utils.str;
using ni.serialization;
using ni.ui.levelui;
using ni.ui;

using UnityEngine;

namespace rescueteam.ui.components {
    public class RescueTeamBaseLevelButtonControl : RescueTeamLevelButtonControl {
        
        #region Setters

        /// <summary>
        /// Left empty, so no state sequence or icon is applied to the base button.
        /// </summary>
        protected override void setState() {}

        protected override void setTitleAndDescription() {
            myTitle = Str.create("%MainBase%");
            myDescription = Str.create(StringUtils.createLevelDescKey(myCurrentLevel));
            setLevelName(myTitle);
        }

        #endregion

        #region Helpers
        protected override LevelInfoPopup showInfoPopupAndReturn() {
            RescueTeamLevelInfoPopup levelInfoPopup = LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
            Vector3 posInPopup = getPopupPosition();

            levelInfoPopup.setPosition(posInPopup);

            levelInfoPopup.showPopupOnMap(myBack.getEntity(), Title, Description, myData.Cost, myData.Profit, false);
            return levelInfoPopup;
        }

        protected override Vector3 getPopupPosition() {
            return myBack.transform.position;
        }
        #endregion

        #region Other
        public override void unSerialize(JsonSerializer serializer) {
            base.unSerialize(serializer);
            // Set after base.unSerialize, so this sound replaces any click sound read from the
            // serialized data.
            myClickSound = str_levelButtonClickSound;
        }
        #endregion

        #region Private & Protected fields
        private static readonly Str str_levelButtonClickSound = Str.create("map_play");
        #endregion
    }
}
