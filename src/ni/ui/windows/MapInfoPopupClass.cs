/*
 * Builds the popup used to show text for a mission on the map. build starts object creation, then
 * construct names the object and runs onObjectCreated. There, MapInfoPopup subscribes to the
 * tutorial-active variable so that showing is allowed only while that variable is zero or below.
 * Its destroy handler removes the subscription and cleans up.
 */
using ni.ui;
using ni.ui.windows;
using ni.game.based;
using ni.utils.str;
using ni.utils.calc;
using ni.game.logic;
using ni.animation.mesh;
using ni.animation;
using ni.events;
using UnityEngine;
using ni.utils.math;
using App;

namespace ni.ui.windows
{
    public abstract class MapInfoPopupClass : MapInfoPopup
    {
        public static MapInfoPopup build()
        {
            // The null argument goes straight to startObjectCreation. construct must follow so the
            // object is named and initialized.
            MapInfoPopup popup = BaseObject.startObjectCreation<MapInfoPopup>(null);
            construct(popup);
            return popup;
        }

        public static void construct(MapInfoPopup container)
        {
            container.name = "MapInfoPopup";
            container.onObjectCreated();
        }
    }

    /// <summary>
    /// Информашка, что бы посмотреть текстовую нфу по миссии
    /// </summary>
    public class MapInfoPopup : InfoPopupBase
    {
        private static readonly Str str_TitleTextStyle = Str.create("InfoPopupOnTheMap");
        private static readonly Str str_TextStyle = Str.create("AdditionalText");
        private static readonly Str LEVEL_NOT_AVAILABLE = Str.create("%level_not_available%");
        private static readonly Str LEVEL_PLAYED_TIMES = Str.create("%level_played_times%");
        private static readonly Str best_time_with_value = Str.create("%best_time_with_value%");

        public override void onObjectCreated()
        {
            CalcVar tutorialVar = GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive);
            // Registered before base.onObjectCreated runs. Each change sets myIsShowEnabled from
            // the new value: 1 disables showing and 0 enables it.
            ulong tutorialVarListenerId = tutorialVar.addValueListener((CalcVar calcVar, float oldValue, float newValue) =>
            {
                myIsShowEnabled = TypeConvert.asFloat(newValue) <= 0f;
            });
            // The listener id captured above is the only handle for removing the subscription on
            // destroy.
            addDestroyHandler(new HookHandler(() =>
            {
                tutorialVar.removeValueListener(tutorialVarListenerId);
                cleanUp();
            }));
            base.onObjectCreated();
        }
    
        public void setTexts(int levelNumber)
        {
        }

        public void setTexts(string titleText, string firstText = "", string secondText = "")
        {
        }

        protected override void createControls()
        {
            base.createControls();
        }
    }
}
