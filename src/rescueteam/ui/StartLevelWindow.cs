/*
 * Builds one shared confirmation popup that starts a level chosen on the map.
 * StartLevelWindowClass builds the popup lazily, parks it hidden with WindowManager, and once sets
 * it to close when the map window is clicked. A level button calls initialize, which positions the
 * popup at that button, fills it with the level's title, description, cost and profit, and wires
 * accept and cancel. Accept hides the popup and loads the level unless that level is already
 * loaded.
 */
using App;
using App.Processing;
using Events;
using Spots;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;
namespace rescueteam.ui;

public abstract class StartLevelWindowClass
{
    private static StartLevelWindow windowInstance;
    private static BaseObject listeningObject;
    
    public static StartLevelWindow getInstance()
    {
        if (windowInstance == null)
        {
            windowInstance = build();
            WindowManager.park(windowInstance, default);
            windowInstance.setActive(false);
        }
        // Close-by-click is registered once, against the map window instance fetched on that first
        // call.
        if (listeningObject == null)
        {
            listeningObject = MapWindowNewClass.getInstance();
            UIUtils.addCloseByClick(windowInstance, windowInstance.hideWindow, listeningObject);
        }
        
        return windowInstance;
    }

    private static StartLevelWindow build()
    {
        var window = AnimatorRegistry.createFromJson<StartLevelWindow>(Str.create("start.level.window"), false, false, null, null,
            null, false, false);
        window.name = "StartLevelWindow";
        return window;
    }
}

public class StartLevelWindow : RescueTeamLevelInfoPopup,  ILevelWindow
{
    public StartLevelButtonControl LevelButton => myLevelButton;
    
    private StartLevelButtonControl myLevelButton;
    private CancelAndAcceptButtonControls myActionButtons;
    
    public override void onObjectCreated()
    {
        base.onObjectCreated();
        myActionButtons = findChildByNameAndTypeDeep<CancelAndAcceptButtonControls>("buttons");
        
        // The content container, back and arrow each lose their labels and get one label specific
        // to this window.
        BlackboardComponent contentLabels = myAllContentContainer.getEntity().get<BlackboardComponent>(BlackboardComponent.index);
        contentLabels.ClearLabels();
        contentLabels.AddLabel(Str.create("StartLevelWindowAllContentContainer"));
        
        BlackboardComponent backLabels = myBack.getEntity().get<BlackboardComponent>(BlackboardComponent.index);
        backLabels.ClearLabels();
        backLabels.AddLabel(Str.create("StartLevelWindowBack"));
        
        BlackboardComponent arrowLabels = myArrow.getEntity().get<BlackboardComponent>(BlackboardComponent.index);
        arrowLabels.ClearLabels();
        arrowLabels.AddLabel(Str.create("StartLevelWindowArrow"));
    }

    protected override void listenEvents()
    {
        // A SerializerEventOne makes the popup reposition itself.
        listenEvents<SerializerEventOne>(delegate(SerializerEventOne _)
        {
            reposition(true);
        });
    }

    protected override void clearColliders()
    {
        
    }
    
    public void initialize(StartLevelButtonControl levelButtonControl, LevelData levelData)
    {
        myLevelButton = levelButtonControl;
        myActionButtons.setAcceptDelegate(delegate(IEvent click)
        {
            hideWindow();
            startLevel();
            return;
        });
        // Accept is enabled only while free resources cover the level's Cost; cancel always just
        // hides.
        myActionButtons.enableAcceptButton(LogicHelper.isEnoughFreeResources(levelData.Cost));

        myActionButtons.setCancelDelegate(delegate(IEvent click)
        {
            hideWindow();
            return;
        });
        
        MeshAnimator levelBack = levelButtonControl.Back;
        var btnPos = levelBack.transform.position;
        Vector3 popupPos;
        // A base level button anchors the popup at its own position; other buttons offset it by
        // half the back's width, as StartLevelButtonControl.getPopupPosition does.
        if (levelButtonControl is rescueteam.ui.components.RescueTeamBaseLevelButtonControl)
        {
            popupPos = btnPos;
        }
        else
        {
            popupPos = new Vector3(btnPos.x + levelBack.getWindowWidth() / 2,
                btnPos.y, btnPos.z);
        }
        setPosition(popupPos);
        showPopupOnMap(levelBack.getEntity(), levelButtonControl.Title, levelButtonControl.Description, levelData.Cost, levelData.Profit);
    }

    private void startLevel()
    {
        LevelObject l = LevelObject.getLevelObject();
        // Nothing happens if the chosen level is the one already loaded.
        if (l.getLevelNum() != LevelButton.CurrentLevel)
        {
            if (l is RescueTeamBaseLevel)
            {
                // From a base level, a preloader shows and a checkpoint is saved first; sounds
                // stop and the level loads only in the save callback.
                GameContext.GetBootManager().showPreloader(false);
                LevelManager.InLevel = false;
                l.saveCheckPoint(delegate
                {
                    GameContext.audioManager.StopAllSounds();
                    GameContext.GetBootManager().playLevel(LevelButton.CurrentLevel.ToString());
                });
            }
            else
            {
                GameContext.audioManager.StopAllSounds();
                LevelManager.InLevel = false;
                GameContext.GetBootManager().playLevel(LevelButton.CurrentLevel.ToString());
            }
        }
    }
    
    protected override void onShowWindow()
    {
        // Shown as a tooltip window, and darkened when WindowManager is in darken mode.
        GameContext.windowManager.addWindow(this, WindowType.Tooltip);
        if (WindowManager.isDarkenMode)
        {
            WindowManager.setDarkenHSBA(getEntity(), true);
        }
        setActive(true);
    }
    
    protected override void onHideWindow()
    {
        GameContext.windowManager.removeWindow(this);
        setActive(false);
    }
    
    public bool isOpened(int levelNum)
    {
        // True only after initialize, while the popup is active, and for that same level. Hover
        // popups use this to stay hidden under their own open window.
        return myLevelButton != null && isActive() && myLevelButton.CurrentLevel == levelNum;
    }
}
