/*
 * Shows a column of countdown widgets, one per active booster, driven by BoosterEvent
 * notifications. initialize subscribes to booster and level-unload events. A start event either
 * creates a widget through addBoosterProgressComponent or restarts the countdown of the existing
 * one, and a stop event destroys it through removeBoosterProgressComponent. The map of live
 * widgets is the shared state: its count sets the spacing in getY, and
 * updateSpecialResourceComponentsPosition lays out the first maxDisplayed entries in enumeration
 * order while any others stay hidden. reset runs on level unload and on destroy, and tears every
 * widget down.
 */
using System;
using System.Collections.Generic;
using App;
using Collections;
using ni.events;
using ni.tween;
using ni.utils.math;
using ni.utils.str;

namespace ni.ui.levelui{
public class LevelBoosterProgressPanel : UIWindowBase  {
    public static List<Str> myBoosterItemNames = new() {Str.create("bonusitm0"), Str.create("bonusitm1"), Str.create("bonusitm2"), Str.create("bonusitm3") };
    /// <summary>
    /// Live widgets keyed by booster name, at most one per booster; its Count drives the spacing
    /// computed in getY.
    /// </summary>
    private  readonly HashMap<Str,BoosterProgressComponent> myBoosterProgressComponentsMap = new(false, "");
    /// <summary>
    /// Booster names this panel reacts to, mapped to the icon resource for their widget;
    /// BoosterEvents for names missing here are ignored by the listener in initialize.
    /// </summary>
    public static HashMap<Str,Str> myBoosterToItemNameMap;
    private static readonly Str str_BoosterProgressComponentPath = Str.create("Data/Windows/BoosterProgressComponent");

    /// <summary>
    /// Static, so widget control names stay distinct across every panel instance:
    /// BoosterProgressComponent_0, BoosterProgressComponent_1 and so on.
    /// </summary>
    private static int boosterProgressComponentID = 0;

    static LevelBoosterProgressPanel() {
        var boosterToItemNameMap = new HashMap<Str,Str>(false, "");
        boosterToItemNameMap.Put(Str.create("booster.worker.runspeed"), Str.create("bonusitm0$base"));
        boosterToItemNameMap.Put(Str.create("booster.productionspeed"), Str.create("bonusitm1$base"));
        boosterToItemNameMap.Put(Str.create("booster.worker.jobspeed"), Str.create("bonusitm2$base"));
        boosterToItemNameMap.Put(Str.create("booster.worker.add"), Str.create("bonusitm3$base"));
        myBoosterToItemNameMap = boosterToItemNameMap;
    }
    
    /// <summary>
    /// The destroy handler drops both subscriptions before reset, so neither lambda can call into
    /// this panel after it is destroyed.
    /// </summary>
    public void initialize(){
        var levelUnLoadedEventListenerHolder = GameContext.eventRouter.registerListener<ni.game.based.LevelUnLoadedEvent>((ni.game.based.LevelUnLoadedEvent evt) => {
            reset();
            return;
        });
        var boosterEventListenerHolder = GameContext.eventRouter.registerListener<ni.game.gameresources.events.BoosterEvent>((ni.game.gameresources.events.BoosterEvent evt) => {
            if(myBoosterToItemNameMap.ContainsKey(evt.boosterName)){
                if(evt.isStarted){
                    addBoosterProgressComponent(evt.boosterName);
                } else {
                    removeBoosterProgressComponent(evt.boosterName);
                }
            }
        });
        addDestroyHandler(()=>{
            boosterEventListenerHolder.unlisten();
            levelUnLoadedEventListenerHolder.unlisten();
            reset();
        });
    }
    
    private void removeBoosterProgressComponent(Str boosterName) {
        var boosterProgressComponent = myBoosterProgressComponentsMap[boosterName];
        // A null result means there is no widget for this booster, so a stop event with no
        // matching start does nothing.
        if(boosterProgressComponent != null) {
            myBoosterProgressComponentsMap.Remove(boosterName);
            boosterProgressComponent.destroy();
            // Relayout fills the freed slot, which can activate a widget that was hidden because
            // all five slots were taken.
            updateSpecialResourceComponentsPosition();
        }
    }
    
    private void addBoosterProgressComponent(Str boosterName) {
        var boosterProgressComponent= myBoosterProgressComponentsMap[boosterName];
        // A repeated start event for a running booster only restarts its countdown at 15 instead
        // of adding a second widget.
        if(boosterProgressComponent == null){
            boosterProgressComponent = GameContext.windowManager.createAsControl<BoosterProgressComponent>("BoosterProgressComponent_" + boosterProgressComponentID);
            boosterProgressComponentID++;
            boosterProgressComponent.loadFromFile(str_BoosterProgressComponentPath);
            boosterProgressComponent.setIcon(myBoosterToItemNameMap[boosterName]);
            boosterProgressComponent.startCountdown(15);
            myBoosterProgressComponentsMap.Put(boosterName, boosterProgressComponent);
            // getY runs after Put, so the spacing already counts the new widget.
            addChild(boosterProgressComponent, new (topX, getY(currentlyDisplayed), 0));
            // Once five widgets are shown, a new one stays in the map but inactive, and only
            // widgets shown here get the zoom tween and its cleanup handler.
            if(currentlyDisplayed < maxDisplayed){
                currentlyDisplayed++;
                var tween = TweenEffects.zoomEffect(boosterProgressComponent.transform, isUseGameplayTime, 0.5f);
                tween.rewind();
                TweenEngine.addTween(tween);
                // tween sticks to a target, so need to stop it and remove it from engine to prevent log errors after target destruction
                boosterProgressComponent.addDestroyHandler(()=>{
                    tween.finalise(false);
                    TweenEngine.removeTween(tween);
                    tween.destroy(false);
                });
                updateSpecialResourceComponentsPosition(); // update boosterProgressComponent position only if it was displayed in UI
            } else {
                boosterProgressComponent.setActive(false);
            }
        } else {
            boosterProgressComponent.startCountdown(15);
        }
    }

    private void updateSpecialResourceComponentsPosition(){
        var itemsEnumerator = myBoosterProgressComponentsMap.GetEnumerator();
        // Slots are reassigned from zero on every relayout: the first five entries in map
        // enumeration order are activated and placed, and any further entries are left as they
        // are.
        currentlyDisplayed = 0;
        while(itemsEnumerator.MoveNext()){
            if(currentlyDisplayed >= maxDisplayed) break;
            var boosterProgressComponent = ((HashMap<Str,BoosterProgressComponent>.Entry)itemsEnumerator.Current).Value;
            boosterProgressComponent.setActive(true);
            boosterProgressComponent.transform.localPosition = new (topX, getY(currentlyDisplayed), 0f);
            currentlyDisplayed++;
        }
    }

    public override void reset() {
        // Destroying a widget also runs its destroy handler, which stops and removes its zoom
        // tween before the map is cleared.
        var enumerator = myBoosterProgressComponentsMap.GetEnumerator();
        while(enumerator.MoveNext()){
            var boosterProgressComponent = ((HashMap<Str,BoosterProgressComponent>.Entry)enumerator.Current).Value;
            if(boosterProgressComponent!=null){
                boosterProgressComponent.destroy();
            }
        }
        myBoosterProgressComponentsMap.Clear();
        currentlyDisplayed = 0;
    }

    /// <summary>
    /// Passed to TweenEffects.zoomEffect for each widget that gets shown.
    /// </summary>
    public bool isUseGameplayTime = true;
    /// <summary>
    /// Centres the visible rows on y = 0 with stepY between them, index 0 on top. With 3 widgets
    /// the top offset is (3-1)*0.9/2 = 0.9, giving 0.9, 0 and -0.9; with 7 widgets only 5 count,
    /// giving 1.8 down to -1.8. A single widget sits at centerY.
    /// </summary>
    private float getY(int componentIndex) {
        var componentsCount = myBoosterProgressComponentsMap.Count;
        if(componentsCount <= 1){
            return centerY;
        }
        return (Math.Min(componentsCount, maxDisplayed) - 1) * stepY / 2 - (stepY * (float)componentIndex).roundXdigits(2);
    }
    
    private int currentlyDisplayed = 0;
    private const int maxDisplayed = 5;
    private const float topX = 0.8f;
    private const float centerY = 0;
    private const float stepY = 0.9f;
}
}
