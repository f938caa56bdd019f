/*
 * Shows a ring of feature buttons above a level entity when a FeaturesMenuEvent asks for it, and
 * hides it on an outside left click, a chosen action or level unload. The show path stops any
 * running scale tween, hides and frees the previous target and buttons, and builds pooled
 * MenuButtonComponents through loadButtons. It then disables the target's collider, parents the
 * popup above the target and plays a scale-in tween. hideAndFree is the teardown path: _hide
 * cancels any pending close job, parks the window and fires a FeaturesMenuEvent. freeTargetEntity
 * then restores the collider, and freeMenuButtons returns the buttons to their pool.
 */
using System.Collections.Generic;
using App;
using Components;
using Core;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.features;
using ni.tween;
using ni.ui.controls;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.ui.levelui {
public class LevelMenuPopup : UIWindowBase {
    private static readonly Str str_menuFeature = Str.create("menuFeature");

    /// <summary>
    /// Entity the menu is attached to; its hot zone or mesh collider stays disabled while this is
    /// set.
    /// </summary>
    private Entity myTargetEntity;
    private Bounds myTargetBounds;
    private List<MenuButtonComponent> myMenuButtons;
    /// <summary>
    /// Id of a scheduled close job, 0 when none, so repeated outside clicks schedule at most one
    /// close.
    /// </summary>
    private int myCloseJob;

    public override void onObjectCreated() {
        base.onObjectCreated();
        TransformDataComponent.SetConstantScale(true);
        TransformDataComponent.SetAutoUpdate(true);
        myMenuButtons = new();
        
        this.listenEvents((FeaturesMenuEvent evt) => {
            var entity = getEntity();
            var menuComponent = entity.getComponent<TweenRegistry>(TweenRegistry.index);
            // The scale-in tween is cached on the popup's TweenRegistry under menuFeature and
            // reused across shows.
            var tween = menuComponent.FindTween(str_menuFeature);

            // Finalising first stops a half-played scale-in before the menu is rebuilt or left as
            // it is.
            if(tween!=null){
                tween.finalise(false);
            }

            if(!evt.myIsShow) return;
            if(isActiveDeeply()){
                _hide();
            }
            freeTargetEntity();
            freeMenuButtons();
            // With no valid features the popup stays hidden and no target is stored, so no
            // collider gets disabled.
            if(!loadButtons(evt)){
                return;
            }
            
            myTargetEntity = evt.myEntity;
            if(myTargetEntity!=null && myTargetEntity.isAlive()){
                var meshAnimator = myTargetEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                
                myTargetBounds = meshAnimator.calculateFrameAABB();
                var hotZone = meshAnimator.getPartByType(PartTypeEnum.hotzone);
                // The hot zone collider is disabled when the animator has one, otherwise the whole
                // mesh collider; freeTargetEntity re-enables the same choice.
                if(hotZone!=null) {
                    hotZone.getCollider().Enabled = false;
                } else {
                    meshAnimator.getCollider().Enabled = false;
                }
                var newYScale= myTargetBounds.max.y;
                var localPosition = (Vector2)meshAnimator.transform.localPosition;
                // Placed at the target's x and at its y plus the top of its frame bounds, with z
                // set to -200.
                LevelObject.getLevelObject().addChild(this, new (localPosition.x, localPosition.y+newYScale, -200f));
            }
            if(tween == null) {
                tween = TweenEffects.scaleEffect(getEntity(), 0.01f, 1f);
                menuComponent.AddTween(str_menuFeature, tween);
            }
            // Starting at the tween's 0.01 start scale keeps the popup from appearing at full size
            // before the tween's first update.
            TransformDataComponent.SetScale(.01f, .01f);
            TransformDataComponent.ApplyChanges();
            showNow();
            tween.rewind();
            TweenEngine.addTween(tween);
        });
        
        this.listenEvents((MouseClickEvent evt) => {
            // Only a left click outside this popup while it is visible closes it, and the close
            // runs as a job with delay 0 rather than inline.
            if(!GameContext.windowManager.isHovered(this) && evt.isLeftButtonClick){
                if(myCloseJob == 0){
                    if(isActiveDeeply()){
                        myCloseJob = GameContext.jobProcessor.Schedule(0, hideAndFree, "hide menu", false, 0, null);
                    }
                }
            }
        });

        this.listenEvents((ni.game.based.LevelUnLoadedEvent evt) =>{
            hideAndFree();
            return;
        });
    }

    private void hideAndFree(){
        _hide();
        freeTargetEntity();
        freeMenuButtons();
    }

    private void _hide(){
        cancelHideMenuPopupJob();
        hideNow();
        // In hideAndFree this fires before freeTargetEntity, so the event still carries the
        // current target.
        GameContext.eventRouter.fireEvent(new FeaturesMenuEvent(null, myTargetEntity, false));
    }

    public override void hideNow(){
        base.hideNow();
        WindowManager.park(this);
    }

    private void freeTargetEntity(){
        // Mirrors the disabling in the show handler: the hot zone collider if the animator has
        // one, else the mesh collider.
        if(myTargetEntity!=null && myTargetEntity.isAlive()){
            var animator = myTargetEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            var meshAnimator = animator.GetMeshAnimator();
            var hotZone = meshAnimator.getPartByType(PartTypeEnum.hotzone);
            if(hotZone!=null) {
                hotZone.getCollider().Enabled = true;
            } else {
                animator.GetMeshAnimator().getCollider().Enabled = true;
            }
            myTargetEntity = null;
        }
    }

    private void freeMenuButtons() {
        for(int i = 0; i < myMenuButtons.Count; i++) {
            // free parks each pooled button and cancels its resource update job; the buttons are
            // reused, not destroyed.
            myMenuButtons[i].free();
        }
        myMenuButtons.Clear();
    }

    public void cancelHideMenuPopupJob(){
        // Resetting to 0 lets the next outside click schedule a new close.
        if(myCloseJob > 0) {
            GameContext.jobProcessor.Cancel(myCloseJob);
            myCloseJob = 0;
        }
    }

    private bool loadButtons(FeaturesMenuEvent showFeaturesMenuEvent) {
        var validFeatures = showFeaturesMenuEvent.myFeaturesMenuFeature.getValidFeatures(showFeaturesMenuEvent.myEntity);
        // Features are added in reverse, so with the arc laid out from right to left they read
        // left to right in getValidFeatures order.
        for(int i = validFeatures.Count - 1; i >= 0; i--) {
            var feature = validFeatures[i];
            var butthis = MenuButtonComponent.getOrCreate(feature);
            // setListener replaces earlier listeners, which matters because the button may come
            // from the pool after an earlier show.
            butthis.setListener((ButtonBaseControl btn) => {
                // When the feature can act, the menu closes and the listeners are removed before
                // doActions runs; otherwise the level info popup is switched and refreshed and the
                // menu stays open.
                if(feature.canDoActions()) {
                    hideAndFree();
                    butthis.removeAllListeners();
                    feature.doActions(showFeaturesMenuEvent.myEntity);
                } else {
                    var levelInfoPopup = GameContext.GetBootManager().getLevelInfoPopup();
                    levelInfoPopup.setPopupType();
                    levelInfoPopup.requeueUpdate();
                }
            });
            butthis.setActive(true);
            butthis.initialize(feature, showFeaturesMenuEvent.myEntity);
            myMenuButtons.Add(butthis);
        }
        float angleStep = 45; // angle between buttons
        float radius = 1.2f; // distance from origin
        // Centres the arc on straight up. With 3 buttons middleAngle is -45, so the angles are
        // -45, 0 and 45; rotating Vector2.up times 1.2 about Z gives positions rounding to (0.85,
        // 0.85), (0, 1.2) and (-0.85, 0.85).
        float middleAngle = -angleStep / 2 * (myMenuButtons.Count - 1);
        for(int i = 0; i < myMenuButtons.Count; i++) {
            var button = myMenuButtons[i];
            var pos = (Vector2)(Quaternion.AngleAxis(angleStep * i + middleAngle, Vector3.forward) * (Vector3)Vector2.up * radius);
            addChild(button, new (pos.x.roundXdigits(2), pos.y.roundXdigits(2), 0));
            button.transform.localScale = Vector3.one;
        }
        // false makes the show handler return without storing a target or showing the popup.
        return myMenuButtons.Count > 0;
    }

    protected override void onShow() {
        // Hides the level info popup whenever this menu is shown.
        GameContext.GetBootManager().getLevelInfoPopup().hidePopup(true);
    }
}
}
