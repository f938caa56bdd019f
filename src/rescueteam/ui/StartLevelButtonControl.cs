/*
 * Drives one map button that starts a level: it picks which level to offer, shows the level's
 * name, status, icon and tint, and on click either opens the start confirmation window or reports
 * that resources are short. setupStartLevelButton is the entry point (reached through
 * initializeButton). It resets the button, chooses a level from the serialized myLevelNames list,
 * then sets listeners and visuals; a chosen level of 0 hides the button. The confirmation window,
 * the last level window and the hover popup live in static fields, so all buttons share one of
 * each, and hideAllWindows can close them from anywhere.
 */
using System.Text;
using App;
using App.Processing;
using Collections;
using Spots;
using ni;
using ni.animation.mesh;
using ni.core;
using ni.game.based;
using ni.game.based.text;
using ni.serialization;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils.math;
using ni.utils.str;
using rescueteam.events;
using UnityEngine;
using LogicHelper = ni.game.logic.LogicHelper;
namespace rescueteam.ui;

public class StartLevelButtonControl : ButtonControl
{
    //Текущий уровень
    protected int myCurrentLevel;
    /// <summary>
    /// Localisation keys built from the level number in setTitleAndDescription; myTitle also feeds
    /// setLevelName.
    /// </summary>
    protected Str myTitle;
    protected Str myDescription;
    protected TextObjectTMP myLevelNameText;
    protected TextObjectTMP myStatusText;
    protected MeshAnimator myLevelNameContainer;
    protected MeshAnimator myBack;
    private MeshAnimator myIcon;
    protected MeshAnimator mySelector;
    /// <summary>
    /// Static fields: shared by every button, so opening a popup or window from one button replaces
    /// the one another button opened.
    /// </summary>
    private static StartLevelWindow myStartLevelWindow;
    protected LevelData myData;
    private static ILevelWindow myLevelWindow;
    private static LevelInfoPopup myInfoPopup;

    /// <summary>
    /// Level numbers this button may offer, in priority order, filled by unSerializeExtra.
    /// </summary>
    protected readonly ItemList<int> myLevelNames = new ItemList<int>(8);

    public int CurrentLevel { get => myCurrentLevel; }
    protected virtual Str LockIconName { get => Str.Empty; }
    
    public Str Title => myTitle;
    public Str Description => myDescription;
    public MeshAnimator Back => myBack;

    private static readonly Str statusTextFontStyle = Str.create("ScienceTitleGreen");
    private static readonly Str timerFontStyle = Str.create("TextBlue");

    public override void onObjectCreated()
    {
        base.onObjectCreated();

        myBack = findChildByNameAndTypeDeep<MeshAnimator>("back");
        mySelector = findChildByNameAndTypeDeep<MeshAnimator>("selector");
        myLevelNameContainer = findChildByNameAndTypeDeep<MeshAnimator>("levelName");
        MeshAnimator t = myLevelNameContainer.findChildByNameAndTypeDeep<MeshAnimator>("textContainer");
        myLevelNameText = t.findChildByNameAndTypeDeep<TextObjectTMP>("title");
        myStatusText = findChildByNameAndTypeDeep<TextObjectTMP>("percent");
    }

    protected override void moveButtonChild(float deltaY)
    {
        // Every child is moved both in its Unity transform and in TransformDataComponent, from the
        // same starting y, so the two stay in agreement.
        myBack.forEachChildren<BaseObject>(delegate(BaseObject child)
        {
            Vector3 v = child.transform.localPosition;
            child.transform.localPosition = PositionUtils.WithY(v, v.y + deltaY);
            child.TransformDataComponent.SetY(v.y + deltaY);
            return true;
        }, true);
    }

    protected override void visualizeState(NIButtonStates currentState)
    {
        if (myBack != null)
        {
            // The tint is computed once for the state and applied to each MeshAnimator child
            // visited; updateShader makes the new HSBA visible.
            Vector4 c = getButtonHSBA(currentState);
            myBack.forEachChildren<MeshAnimator>(delegate(MeshAnimator child)
            {
                child.HSBA = c;
                child.updateShader();
                return true;
            }, false);
        }
    }

    protected void setLevelName(Str levelName)
    {
        myLevelNameText.setText(levelName.String, "");
        myLevelNameContainer.layoutPreservingPosition();
        layoutPreservingPosition();
    }

    protected void setStatusText(string text)
    {
        // The font style is reset only when it differs, so repeated calls skip applyModifications.
        if (myStatusText.getFontStyle() != statusTextFontStyle)
        {
            myStatusText.setFontStyle(statusTextFontStyle);
            myStatusText.applyModifications();
        }
        myStatusText.setText(text, "");
        // An empty status is left out of resizing, so the name container shrinks to the title
        // alone.
        myStatusText.IgnoredChildForResize = string.IsNullOrEmpty(text);
        myLevelNameContainer.layoutPreservingPosition();
        layoutPreservingPosition();
    }

    /// <summary>
    /// Timer variant: time is in seconds, and 0 or less leaves the text out of resizing. Passing
    /// callLayout false lets the caller run the layout once after several changes.
    /// </summary>
    protected void setStatusText(int time, bool callLayout = true)
    {
        if (myStatusText.getFontStyle() != timerFontStyle)
        {
            myStatusText.setFontStyle(timerFontStyle);
            myStatusText.applyModifications();
        }
        myStatusText.setText(StringUtils.secondsToMMSSTimeString(time), "");
        myStatusText.IgnoredChildForResize = time <= 0;
        if (callLayout)
        {
            myLevelNameContainer.layoutPreservingPosition();
            layoutPreservingPosition();
        }
    }

    public override void serializeExtra(JsonSerializer serializer)
    {
        base.serializeExtra(serializer);
        // levelName is written only when the list has entries; description is always written.
        if (myLevelNames.Count() > 0)
        {
            StringBuilder sb = StringUtils.getStaticBuilder();
            for (var i = 0; i < myLevelNames.Count(); i++)
            {
                sb.Append(myLevelNames.Get(i));
                // A separator follows every entry but the last, so the numbers 1,2,3,4 are written as
                // "1;2;3;4".
                if (i < myLevelNames.Count() - 1)
                {
                    sb.Append(';');
                }
            }
            serializer.add("levelName", sb.ToString());
        }
        serializer.add("description", Description);
    }

    public override void unSerializeExtra(JsonSerializer serializer)
    {
        base.unSerializeExtra(serializer);
        // Reverses serializeExtra: "3;7;9" becomes 3, 7 and 9, appended to myLevelNames in that
        // order.
        string levelName = serializer.getString("levelName", "");
        if (!string.IsNullOrEmpty(levelName))
        {
            string[] allLevels = levelName.Split(';');
            for (var i = 0; i < allLevels.Length; i++)
            {
                myLevelNames.Add(NIMathUtils.ParseToInt(allLevels[i]));
            }
        }
    }

    protected void setActionOnClick()
    {
        setListener(delegate
        {
            // Levels above the total level count skip the resource check. With 10 levels, level 12
            // always opens the window; level 5 opens it only when its Cost is covered by free
            // resources.
            if (myCurrentLevel > LogicHelper.getTotalLevelCount() || LogicHelper.isEnoughFreeResources(myData.Cost))
            {
                openStartWindow();
            }
            else
            {
                // Otherwise a MissionUnavailableEvent is fired and the not-enough-workers popup
                // replaces any open info popup.
                GameContext.eventRouter.fireEvent(new MissionUnavailableEvent());
                _showInfoPopupNotEnoughWorkers();
            }
        });
    }

    /// <summary>
    /// Virtual so subclasses can show another window; openStartWindow treats a null return as no
    /// window shown.
    /// </summary>
    protected virtual ILevelWindow showConfirmationWindow()
    {
        myStartLevelWindow = StartLevelWindowClass.getInstance();
        myStartLevelWindow.initialize(this, myData);
        myStartLevelWindow.showWindow();
        
        return myStartLevelWindow;
    }
    
    private void openStartWindow()
    {
        // The window is kept in the shared static field so hover handlers and hideAllWindows can
        // reach it.
        myLevelWindow = showConfirmationWindow();
        if (myLevelWindow != null)
        {
            hideInfoPopup();
        }
    }

    protected void showPopupOnHover()
    {
        setBubbleListener(EventDispatcher._hoverEnterEvent, delegate(IEvent _)
        {
            // Не показываем подсказку если открыто окно с иконками
            if (myLevelWindow == null || !myLevelWindow.isOpened(myCurrentLevel))
            {
                _showInfoPopup();
            }
        });
        setBubbleListener(EventDispatcher._hoverLeaveEvent, delegate(IEvent _)
        {
            hideInfoPopup();
        });
    }

    /// <summary>
    /// A level counts as locked if it was already completed, is not unlocked, or is a collector
    /// level while ConfigConstants.CollectorsEdition() is false.
    /// </summary>
    private static bool isLevelLocked(int levelNum)
    {
        LevelData levelData = GameContext.GetBootManager().getGameDataModel().getLevelData(levelNum);
        if (LogicHelper.isLevelWasCompleted(levelNum) || !levelData.isLevelUnlocked())
        {
            return true;
        }
        return levelData.IsCollectorLevel && !ConfigConstants.CollectorsEdition();
    }

    protected virtual void setState()
    {
        setIconAndSequence();
    }

    protected virtual void setTitleAndDescription()
    {
        // Keys are derived from myCurrentLevel, so setAvailableLevel must run first.
        myTitle = Str.create(StringUtils.createLevelKey(myCurrentLevel));
        myDescription = Str.create(StringUtils.createLevelDescKey(myCurrentLevel));
        setLevelName(myTitle);
    }

    protected void resetButton()
    {
        myData = null;
        myCurrentLevel = 0;
    }
    
    /// <summary>
    /// The level currently loaded wins if it is in the list. Otherwise the first listed level that
    /// isLevelLocked does not reject is taken. With list 3, 7, 9 and level 7 loaded, 7 is chosen;
    /// elsewhere 3 is taken unless locked, then 7, then 9. If none qualify, myCurrentLevel stays 0
    /// and myData stays null from resetButton.
    /// </summary>
    protected void setAvailableLevel()
    {
        int currentLevel = LevelObject.getLevelObject().getLevelNum();
        if (myLevelNames.Contains(currentLevel))
        {
            myData = GameContext.GetBootManager().getGameDataModel().getLevelData(currentLevel);
            myCurrentLevel = currentLevel;
            return;
        }
        for (var i = 0; i < myLevelNames.Count(); i++)
        {
            int l = myLevelNames.Get(i);
            if (!isLevelLocked(l))
            {
                myData = GameContext.GetBootManager().getGameDataModel().getLevelData(l);
                myCurrentLevel = l;
                return;
            }
        }
        myCurrentLevel = 0;
    }
    
    public virtual bool initializeButton(bool registerCollider)
    {
        bool success = setupStartLevelButton();
        // The hover collider is registered whether or not setup found a level.
        if (registerCollider)
        {
            var col = myBack.getCollider();
            registerHoverCollider(col);
        }

        return success;
    }

    protected virtual bool setupStartLevelButton()
    {
        // Reset before choosing, so data from an earlier run never leaks into a new choice.
        resetButton();
        setAvailableLevel();
        if (myCurrentLevel == 0)
        {
            setActive(false);
            return false;
        }
        setActive(true);
        setTitleAndDescription();
        setStatusText("");
        // Listeners are cleared before new ones are added, so setting the button up again does not
        // stack handlers.
        removeAllListeners();
        // For the level already loaded, the selector uses sequence 0 and hovering shows only the
        // title with the fixed "%alreadyAtPlace%" text; no click action is set.
        if (LevelObject.getLevelObject().getLevelNum() == myCurrentLevel)
        {
            mySelector.setSequence(0, SequenceSwitchType.Force);

            RescueTeamLevelInfoPopup levelInfoPopup =
                LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
            setBubbleListener(EventDispatcher._hoverEnterEvent, delegate(IEvent _)
            {
                if (!levelInfoPopup.isActive())
                {
                    levelInfoPopup.showPopupWithTitleAndDescription(myBack.getEntity(), 
                        myTitle, Str.create("%alreadyAtPlace%"), getPopupPosition(), false);
                }
            });
            setBubbleListener(EventDispatcher._hoverLeaveEvent, delegate(IEvent _)
            {
                levelInfoPopup.hidePopup(true);
            });
        }
        else
        {
            // For any other level, the selector uses sequence 1 and the button gets the start
            // action and the cost and profit hover popup.
            mySelector.setSequence(1, SequenceSwitchType.Force);
            setActionOnClick();
            showPopupOnHover();
        }
        // Runs last, since setIconAndSequence reads myData and myCurrentLevel set above.
        setState();
        return true;
    }

    protected virtual UnityEngine.Vector3 getPopupPosition()
    {
        // The popup anchors at the back's right half-width: a back at x 4 that is 2 wide gives x
        // 5.
        Vector3 p = myBack.transform.position;
        
        return new UnityEngine.Vector3(p.x + myBack.getWindowWidth() / 2,
            p.y, p.z);
    }
    
    private void setIconAndSequence()
    {
        Str iconName;
        // Back sequences: 0 when the conditions are met and the level is loaded or its Cost is
        // covered, 2 when the conditions are met but Cost is not covered, 1 when the conditions
        // are not met.
        if (LogicHelper.isAvailableInProfile(myData.Conditions))
        {
            iconName = myData.Icon;
            // Показываем как разблокированную миссию
            if (LevelObject.getLevelObject().getLevelNum() == myCurrentLevel ||
                LogicHelper.isAvailableInProfile(myData.Cost))
            {
                myBack.setSequence(0, SequenceSwitchType.Force);
            }
            // Если недостаточно денег/ресурсов
            else
            {
                myBack.setSequence(2, SequenceSwitchType.Force);
            }
        }
        else
        {
            // Locked levels use LockIconName, which is empty in this class, so they fall through
            // to the level-number text below.
            iconName = LockIconName;
            myBack.setSequence(1, SequenceSwitchType.Force);
        }

        if (!Str.isNullOrEmpty(iconName))
        {
            if (myIcon == null)
            {
                setIcon(iconName);
            }
            else if (myIcon.getName() != iconName)
            {
                myIcon.clearLayouts();
                myIcon.destroy();
                setIcon(iconName);
            }
        }
        else
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", 
                "Для уровня "+myCurrentLevel+" не пробиты данные(Нету иконки)");
            // With no icon name, the level number is drawn as text 0.71 above the back's origin.
            var levelNumText = TextObjectTMPClass.build("levelNum", myCurrentLevel.ToString(), Str.create("WindowTitle"));
            myBack.addChild(levelNumText, new UnityEngine.Vector3(0, 0.71f, -0.001f), true);
        }
    }

    protected void setIcon(Str iconName)
    {
        myIcon = MeshAnimatorClass.build(iconName, false);
        // The small negative z puts the icon just in front of the back.
        myBack.addPart(Str.create("icon"), myIcon, new UnityEngine.Vector3(0, 0, -0.001f),
            PartTypeEnum.normal, false, true);
        // The icon is pinned to the top-left of the back0 child. Its layout is its own, so the
        // back's layout leaves it out (it would pin it to the screen's origin).
        myIcon.IgnoredChildForResize = true;
        myIcon.addLayout(new Pivot(myIcon, findChildByNameAndTypeDeep<BaseObject>("back0"),
            Anchor.LEFT_TOP, 0, 0));
        myIcon.layout();
    }

    private static void hideInfoPopup()
    {
        if (myInfoPopup != null)
        {
            myInfoPopup.hidePopup(true);
        }
    }

    public static void hideAllWindows()
    {
        // Static, so any code can close the shared hover popup and confirmation window.
        hideInfoPopup();
        if (myLevelWindow != null)
        {
            myLevelWindow.hideWindow();
        }
    }

    protected virtual LevelInfoPopup showInfoPopupAndReturn()
    {
        var popup = LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
        popup.setPosition(getPopupPosition());
        popup.showPopupOnMap(myBack.getEntity(), Title, Description, myData.Cost, myData.Profit);
        return popup;
    }

    protected virtual LevelInfoPopup showInfoPopupNotEnoughWorkersAndReturn()
    {
        var popup = RTMapMissingRequirementsPopupClass.getInstance();
        // The shared popup is parked and hidden at once, so it starts from a clean state before it
        // is moved and shown again.
        WindowManager.park(popup, default);
        popup.hideNow();
        popup.setPosition(getPopupPosition());
        popup.showNotEnoughResourcesPopupOnMap(myBack.getEntity(), Title, Description, myData.Cost);
        return popup;
    }

    private void _showInfoPopup()
    {
        // The previous popup is hidden first, since only the latest one is kept in myInfoPopup for
        // later hiding.
        hideInfoPopup();
        myInfoPopup = showInfoPopupAndReturn();
    }

    private void _showInfoPopupNotEnoughWorkers()
    {
        hideInfoPopup();
        myInfoPopup = showInfoPopupNotEnoughWorkersAndReturn();
    }
}
