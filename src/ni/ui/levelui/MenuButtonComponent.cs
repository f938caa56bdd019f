/*
 * Provides the pooled buttons used by LevelMenuPopup, one per feature icon name, kept in a static
 * dictionary and parked under a shared holder object while unused. getOrCreate loads the layout
 * and picks a background resource. initialize binds a feature and target and writes them into the
 * button entity's object descriptor. For most icons it also starts a repeating check that swaps
 * the background between an available and an unavailable look. free cancels that job and parks the
 * button again. onObjectCreated gives the button entity components pointing at its icon, so
 * hovering shows the level info popup for it. updateButtonIcon keeps the icon's frame and tint in
 * step with the button's state.
 */
using System.Collections.Generic;
using Animation2;
using App;
using Components;
using Core;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.features;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.ui.levelui{
class MenuButtonComponent : UIWindowBase {
    private static readonly Str str_MenuButtonComponentPath = Str.create("Data/Windows/LevelMenuPopupButton");
    /// <summary>
    /// Pool keyed by feature icon name; entries are only ever added, so every later request for an
    /// icon name reuses the same button.
    /// </summary>
    private static readonly Dictionary<Str, MenuButtonComponent> myMenuButtonComponentsDictionary = new Dictionary<Str, MenuButtonComponent>();
    private static readonly Str str_gmbtn0 = Str.create("gmbtn0");
    private static readonly Str str_gmbtn1 = Str.create("gmbtn1");
    private static readonly Str str_gmbtn2 = Str.create("gmbtn2");
    private static readonly Str str_gmbtn3 = Str.create("gmbtn3");
    private static readonly Str str_gmico5 = Str.create("gmico5");
    private static readonly Str str_gmico6 = Str.create("gmico6");

    /// <summary>
    /// Created on the first getOrCreate call and parked; free moves buttons back under it.
    /// </summary>
    private static BaseObject myMenuButtonComponentsHolder;
    private ButtonControl myButtonMesh;
    private Vector3 myButtonMeshOriginalPosition;
    private Vector3 myButtonMeshPressedPosition;
    private MeshAnimator myButtonIcon;
    private Vector3 myButtonIconOriginalPosition;
    private Vector3 myButtonIconPressedPosition;
    private FeatureBase myFeature;
    /// <summary>
    /// Id of the resource update job started by initialize; free cancels it.
    /// </summary>
    private int myButtonResUpdater;
    /// <summary>
    /// Set to false for the fixed-background icons, which then skip the availability check in
    /// initialize.
    /// </summary>
    private bool myIsNeedButtonResUpdate = true;
    public override void onObjectCreated() {
        myButtonMesh = this.findChildByNameAndTypeDeep<ButtonControl>("Button");
        myButtonMeshOriginalPosition = myButtonMesh.transform.localPosition;
        // The pressed position is 0.02 lower on y; the icon gets the same offset so both move
        // together.
        myButtonMeshPressedPosition = new Vector3(myButtonMeshOriginalPosition.x, myButtonMeshOriginalPosition.y-.02f, myButtonMeshOriginalPosition.z);

        myButtonIcon = this.findChildByNameAndTypeDeep<MeshAnimator>("ButtonIcon");
        myButtonIconOriginalPosition = myButtonIcon.transform.localPosition;
        myButtonIconPressedPosition = new Vector3(myButtonIconOriginalPosition.x, myButtonIconOriginalPosition.y-.02f, myButtonIconOriginalPosition.z);
        
        // The button entity gets an animator, renderer target, object descriptor and transform
        // base, all pointing at the icon; initialize fills the descriptor that the hover popup is
        // shown for.
        var entity = getEntity();
        var icon = entity.add<MeshAnimatorComponent>(GameContext.entityEngine.getComponent<MeshAnimatorComponent>());
        icon.SetMeshAnimator(myButtonIcon);
        entity.getComponent<RendererComponent>(RendererComponent.index).baseObject = icon.GetMeshAnimator();
        entity.getOrAdd<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).SetGameObjectDescriptor(new GameObjectDescriptor());
        entity.getComponent<EntityTransform>(EntityTransform.index).SetBaseObject(myButtonIcon);
        if(myButtonMesh!=null){
            // Every state change resyncs the icon; the down state shifts both meshes to their
            // pressed positions, and any other state restores them.
            myButtonMesh.addOnSetStateDelegate((NIButtonStates previousState,
                NIButtonStates currentState)=>{
                updateButtonIcon();
                if(currentState == NIButtonStates.down){
                    myButtonMesh.transform.localPosition = myButtonMeshPressedPosition;
                    myButtonIcon.transform.localPosition = myButtonIconPressedPosition;
                } else {
                    myButtonMesh.transform.localPosition = myButtonMeshOriginalPosition;
                    myButtonIcon.transform.localPosition = myButtonIconOriginalPosition;
                }
            });
            myButtonMesh.addBubbleListener(EventDispatcher._hoverEnterEvent, (IEvent evt) => {
                GameContext.GetBootManager().getLevelInfoPopup().showPopup(entity);
                EntityHoverState.clearEnterAndLeave();
            });
            myButtonMesh.addBubbleListener(EventDispatcher._hoverLeaveEvent, (IEvent evt) => {
                GameContext.GetBootManager().getLevelInfoPopup().hidePopup();
            });
        }
    }
    public static MenuButtonComponent getOrCreate(FeatureBase feature) {
        MenuButtonComponent menuButtonComponent;
        var resName = feature.getIconName();
        if(myMenuButtonComponentsDictionary.ContainsKey(resName)) {
            menuButtonComponent = myMenuButtonComponentsDictionary[resName];
        } else {
            menuButtonComponent =  GameContext.windowManager.createAsControl<MenuButtonComponent>("MenuButtonComponent");
            menuButtonComponent.loadFromFile(str_MenuButtonComponentPath);
            // gmico5 and gmico6 get a fixed background and skip the availability swap; every other
            // icon starts on gmbtn0 until initialize runs updateButtonRes.
            if(resName == str_gmico5){
                menuButtonComponent.setButtonResource(str_gmbtn1);
                menuButtonComponent.myIsNeedButtonResUpdate = false;
            } else if(resName == str_gmico6){
                menuButtonComponent.setButtonResource(str_gmbtn0);
                menuButtonComponent.myIsNeedButtonResUpdate = false;
            } else {
                menuButtonComponent.setButtonResource(str_gmbtn0);
            }
            
            menuButtonComponent.setButtonIcon(resName);
            myMenuButtonComponentsDictionary.Add(resName, menuButtonComponent);
            // The holder is created once and parked, so pooled buttons have a parent while not
            // under a popup.
            if(myMenuButtonComponentsHolder == null){
                myMenuButtonComponentsHolder = BaseObjectClass.build("MenuButtonComponentsHolder");
                WindowManager.park(myMenuButtonComponentsHolder, default);
            }
            myMenuButtonComponentsHolder.addChild(menuButtonComponent, default, false);
        }
        return menuButtonComponent;
    }

    public void free() {
        // Undoes initialize and the popup's addChild: it cancels the update job, moves the button
        // back under the holder and resets the pressed state, so the button does not come back
        // pushed down.
        GameContext.gameplayProcessor.Cancel(myButtonResUpdater);
        myMenuButtonComponentsHolder.addChild(this, default, false);
        myButtonMesh.setState(NIButtonStates.up);
        setActive(false);
    }

    public void initialize(FeatureBase feature, Entity targetEntity) {
        myFeature = feature;
        var button = getEntity();
        var transformD = button.getComponent<EntityTransform>(EntityTransform.index);
        // The entity transform takes the button's current world position, which the popup set
        // through addChild before this call.
        transformD.SetPosition(transform.position);
        // Pooled buttons are reused, so each initialize swaps the previous feature for this one in
        // the descriptor.
        var objectDescriptor = button.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor();
        // The features are copied into a new list before removal, so the descriptor's own
        // collection is not changed while it is enumerated.
        foreach(var oldFeature in new List<FeatureBase>(objectDescriptor.getAllFeatures())) {
            objectDescriptor.removeFeature(oldFeature);
        }
        objectDescriptor.addFeature(feature);

        var levelObjectData = targetEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
        if(levelObjectData != null) {
            objectDescriptor.setName(levelObjectData.GetMeshAnimator().getName());
        }
        objectDescriptor.setLocalizedName(feature.getPresentationName());
        updateButtonIcon();
        
        // Checks once right away, so the correct background shows at once, then keeps checking
        // through the scheduled job that free cancels.
        if(myIsNeedButtonResUpdate){
            updateButtonRes(targetEntity);
            myButtonResUpdater = GameContext.gameplayProcessor.Schedule(1000, () => {
                updateButtonRes(targetEntity);
            }, "ButtonResUpdaterJob", true, 0, null);    
        }
        
    }

    private void updateButtonRes(Entity targetEntity) {
        // gmbtn2 when the feature can act on the target, gmbtn3 otherwise; the resource is
        // reloaded only when it actually changes.
        if(myFeature.canDoActions(targetEntity)) {
            if(myButtonMesh.getResName() != str_gmbtn2) {
                setButtonResource(str_gmbtn2);
            }
        } else {
            if(myButtonMesh.getResName() != str_gmbtn3) {
                setButtonResource(str_gmbtn3);
            }
        }
    }

    private void setButtonIcon(Str resName) {
        myButtonIcon.reloadFromResource(resName);
        updateButtonIcon();
    }
    private void setButtonResource(Str resName) {
        myButtonMesh.reloadFromResource(resName);
        updateButtonIcon();
    }

    /// <summary>
    /// The icon copies the button mesh's current frame index so both show the same frame; on hover,
    /// brightness is raised to 0.3 through HSBA, and updateShader applies the tint.
    /// </summary>
    public void updateButtonIcon() {
        if(myButtonIcon != null && myButtonMesh!=null){
            myButtonIcon.setFrame(myButtonMesh.CurFrameIndex);
            var curState = myButtonMesh.getCurrentState();
            if(curState == NIButtonStates.hover) {
                myButtonIcon.HSBA = new(0.0f, 0f, 0.3f, 1.0f);
            } else {
                myButtonIcon.HSBA = new(0f, 0f, 0f, 1.0f);
            }
            myButtonIcon.updateShader();
        }

    }

    /// <summary>
    /// Removes earlier listeners first, so a pooled button reused by another show fires only the
    /// newest handler.
    /// </summary>
    public void setListener(ButtonBaseControl.onButtonPressed listener) {
        myButtonMesh.removeAllListeners();
        myButtonMesh.addListener(listener);
    }

    /// <summary>
    /// Called after a successful click, so further clicks on this button do nothing until
    /// setListener runs again.
    /// </summary>
    public void removeAllListeners() {
        myButtonMesh.removeAllListeners();
    }
}
}
