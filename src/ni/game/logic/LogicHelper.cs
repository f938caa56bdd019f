/*
 * Static helpers for progress that is kept in the user profile, and for variables kept by the
 * global and level logic managers. Profile keys are built from prefixes or suffixes:
 * "_COMPLETED_LEVEL_" plus a level number, or a worker role plus "_HIRED" or "_Reserved". Level
 * queries, worker counts, icon lookups and resource-cost checks all read these keys. The cost
 * checks send each requirement name to a worker count or to a research value depending on its
 * suffix. Writes go through userProfile, so later reads of the same key see them.
 */
using System;
using System.Collections.Generic;
using Events;
using ni.game.based;
using ni.game.gameresources;
using ni.game.logic.craft;
using ni.manuscript;
using ni.utils.calc;
using UnityEngine;
using static ni.ui.WindowManager;
using ni.utils.math;
using ni.utils.str;
using static App.ConfigConstants;
using static App.GameContext;

namespace ni.game.logic
{
public static class LogicHelper
{
    /// <summary>
    /// Profile key suffix for the count of workers of a role that are currently busy.
    /// </summary>
    private const string Reserved = "_Reserved";
    /// <summary>
    /// Suffix used both for the profile key of hired workers and for requirement names that refer
    /// to workers.
    /// </summary>
    private const string _HIRED = "_HIRED";
    /// <summary>
    /// Requirement names with this suffix are read directly from the profile under their full name.
    /// </summary>
    private const string _RESEARCHED = "_RESEARCHED";

    public static void setExtraMode(bool mode)
    {
        // Stored as 1 or 0 so that isExtraMode can read it back by parsing the value as a number.
        globalLogicManager.setVariableValue(SystemStrings.str_extraModeFlag, mode ? 1 : 0);
    }

    public static bool isExtraModeAvailable()
    {
        // Extra mode needs the collector's edition. Then it also needs debug and cheat mode
        // together, or a completed final standard level.
        if (!CollectorsEdition())
            return false;
        return (DebugMode() && CheatMode())
               || userProfile.GetBool("_COMPLETED_LEVEL_" + LevelsNumber());
    }

    public static bool isExtraMode()
    {
        bool result = false;
        var value = globalLogicManager.getVariableValue(SystemStrings.str_extraModeFlag);
        if (value != null)
        {
            // The stored value is read through its text form, so either an int or a float variable
            // works; any non-zero parse result means extra mode is on.
            NIMathUtils.TryParse(value.ToString(), out int res);
            result = res != 0;
        }
        return result;
    }

    /**
     * @param workerRole - Role name for worker
     * @return количество свободных работников указанной специализации. Тех, которых можно отправить на работу.
     */
    public static int getAvailableWorkersCount(Str workerRole)
    {
        // Example: 10 hired and 4 reserved leaves 6 available. The result can be negative if more
        // are reserved than hired.
        return getBoughtWorkersCount(workerRole) - getReservedWorkersCount(workerRole);
    }

    /**
     * @param workerRole - Role name for worker
     * @return общее количество работников данной специализации
     */
    public static int getBoughtWorkersCount(Str workerRole)
    {
        return userProfile.GetInt(workerRole.String + _HIRED);
    }

    public static int getBoughtWorkersLimit(Str workerRole)
    {
        return userProfile.GetInt(workerRole.String + "_LIMIT");
    }

    public static int getReservedWorkersCount(Str role)
    {
        return userProfile.GetInt(role.String + Reserved);
    }

    public static void reserveWorkersCount(Str role, int delta)
    {
        // Adds delta to the reserved count, so a negative delta returns workers to the free pool.
        userProfile.IncrementInt(role.String + Reserved, delta);
    }

    /**
     * @return Стандарный уровень, который был не пройден
     */
    public static int getFirstNotPassedStandardLevel()
    {
        int levelNum;
        // Scans levels 1 to 999 and stops at the first one without a completion flag. It returns
        // 1000 if all of them are flagged.
        for (levelNum = 1; levelNum < 1000; ++levelNum)
        {
            if (!userProfile.GetBool("_COMPLETED_LEVEL_" + levelNum))
            {
                break;
            }
        }
        return levelNum;
    }

    public static Str getIconName(Str varName)
    {
        Str iconName = null;
        GameResource iconChipResource = GetBootManager().getGameDataModel().getResource(varName);
        if(iconChipResource != null)
        {
            iconName = iconChipResource.getIcon();
        }
        // Falls back to the variable name itself when no resource exists or the resource has no
        // icon.
        if(Str.isNullOrEmpty(iconName))
        {
            iconName = varName;
        }

        return iconName;
    }

    public static Str getIcon2Name(Str varName)
    {
        Str iconName = null;
        GameResource iconChipResource = GetBootManager().getGameDataModel().getResource(varName);
        if(iconChipResource != null)
        {
            iconName = iconChipResource.getIcon2();
        }

        if(Str.isNullOrEmpty(iconName))
        {
            // Falls back through getIconName, so the final fallback is still the variable name.
            iconName = getIconName(varName);
        }

        return iconName;
    }

    /**
     * @return Уровень который нужно пройти по порядку
     */
    public static int getFirstNotPassedLevel()
    {
        int levelNum;
        for (levelNum = 1; levelNum < 1000; ++levelNum)
        {
            if (!isLevelWasCompleted(levelNum))
            {
                break;
            }
        }
        return levelNum;
    }

    /**
     * @return Последний запущенный но не пройденный уровень. -1, если все запущенные уровни пройдены или уровней больше нет
     */
    public static int getLastPlayedNotCompletedLvl()
    {
        // A missing key reads as -1 and means no level was ever started.
        int lastLvl = userProfile.GetIntOrDefault("_LAST_PLAYED_LEVEL", -1);
        if (lastLvl == -1)
        {
            return -1;
        }

        if(!userProfile.GetBool("_WAS_LAST_PLAYED_LEVEL_COMPLETED"))
        {
            return lastLvl;
        }

        return -1;
    }

    /**
     * @return Уровень, который нужно играть, например при запуске из меню. В обычном режиме - это либо уровень,
     *         на котором остановился игрок последним, либо уровень, следующий за последним выполненным
     *         в extra режиме - уровень следующий за последним выполненным
     */
    public static int getLevelToPlay()
    {
        // Example with 20 standard levels: last 7 not completed gives 7; last 7 completed gives 8;
        // last 20 completed gives 20; last 23 completed gives 20. No recorded level gives 1.
        int lastLvl = userProfile.GetInt("_LAST_PLAYED_LEVEL");
        bool wasCompleted = userProfile.GetBool("_WAS_LAST_PLAYED_LEVEL_COMPLETED");
        if (lastLvl > 0)
        {
            if (!wasCompleted || lastLvl == LevelsNumber())
            {
                return lastLvl;
            }
            return lastLvl > LevelsNumber() ? LevelsNumber() : lastLvl + 1;
        }
        return 1;
    }

    public static int getPassedLevelsCount()
    {
        int passedLevelsCount = 0;
        if (isExtraMode())
        {
            // In extra mode only the extra levels are counted. With 20 standard and 5 extra
            // levels, that is levels 21 to 25.
            for (int i = LevelsNumber() + 1; i < LevelsNumber() + ExtraLevelsNumber() + 1; i++)
            {
                if (isLevelWasCompleted(i))
                {
                    passedLevelsCount++;
                }
            }
        }
        else
        {
            for (int i = 1; i < LevelsNumber() + 1; i++)
            {
                if (isLevelWasCompleted(i))
                {
                    passedLevelsCount++;
                }
            }
        }
        return passedLevelsCount;
    }

    /**
     * @param levelNum - уровень для проверки
     */
    public static bool isLevelWasCompleted(int levelNum)
    {
        // Numbers 0 and below count as completed, so asking about the level before level 1 gives
        // true.
        if (levelNum <= 0)
        {
            return true;
        }
        return userProfile.GetBool("_COMPLETED_LEVEL_" + levelNum);
    }

    public static int getLevelReceivedStarsCount(int levelNum)
    {
        return userProfile.GetStarsOnLevel(levelNum);
    }

    public static void completeLevel(int levelNum)
    {
        userProfile.SetBool("_COMPLETED_LEVEL_" + levelNum, true);
    }

    public static readonly Str str_3stars_level_time = Str.create("3stars.level.time");

    public static void writeLevelInfoToProfile(int levelNum, int levelTime)
    {
        App.UserProfileManager l = userProfile;
        // Marks the last played level as completed and sets the level's completion flag before the
        // best time is updated.
        l.SetBool("_WAS_LAST_PLAYED_LEVEL_COMPLETED", true);
        LogicHelper.completeLevel(levelNum);
        String numOfPlaysStr = "_PLAY_TIMES_LEVEL_";
        l.IncrementInt(numOfPlaysStr, 1);
        String bestTimeStr = "_BEST_TIME_LEVEL_" + levelNum;
        int bestTime = l.GetInt(bestTimeStr);
        // A new time is stored when no best time exists yet (0 or less), or when it is positive
        // and strictly lower. Example: best 90000 and new 85000 stores 85000; a new 95000 keeps
        // 90000.
        if (bestTime > 0 && levelTime > 0 && levelTime < bestTime || bestTime <= 0)
        {
            l.SetInt(bestTimeStr, levelTime);
            bestTime = levelTime;
        }
        // The resulting best time, new or kept, is published to the level logic variable so that
        // level logic can read it.
        logicManager.setVariableValue(SystemStrings.str_lastLevelBestTime, bestTime);
    }

    public static int getBestLevelTimeInMilliSeconds(int levelNumber)
    {
        return userProfile.GetInt("_BEST_TIME_LEVEL_" + levelNumber);
    }

    /**
     * Disables @{link @link BaseObject#WindowManager.removeDarken()} on all objects in 
     * window
     * 
     * @param window BaseObject which window must be processed
     */
    public static void removeDarkenFromWindow(BaseObject window)
    {
        // Clears darkening on the window's own entity first and then on each child that
        // forEachChildren visits.
        removeDarken(window.getEntity());
        window.forEachChildren(delegate (BaseObject bo)
        {
            removeDarken(bo.getEntity());
            return true;
        }, true);
    }

    public static void setTutorialsPermissions()
    {
        // Tutorial-type scripts are switched on or off together, following the hint checkbox saved
        // in the profile.
        ManuscriptEngine.enableScriptsForType(SystemStrings.str_tutorial, userProfile.GetHintCheckboxState());
    }

    private static List<Str> _mainResourcesNamesList;

    /// <summary>
    /// Built once, on the first call, from the logic variables tagged as resources. Later calls
    /// return the same list object, so variables added afterwards are not included.
    /// </summary>
    public static List<Str> getMainResourcesNames()
    {
        if (_mainResourcesNamesList == null)
        {
            _mainResourcesNamesList = new List<Str>();
            List<CalcVar> mainResourceVars = logicManager.getVariables(SystemStrings.str_resource);
            for (int i = 0; i < mainResourceVars.Count; i++)
            {
                _mainResourcesNamesList.Add(mainResourceVars[i].getName());
            }
        }
        return _mainResourcesNamesList;
    }

    /**
     * @param switchVarName - switch_<event>_<entity name>. "" for null/empty names. 
     * @return True if entity use switches for it's init event and all switches are ON 
     */
    public static bool checkSwitchVar(Str switchVarName)
    {
        // An empty or null name means no switch is needed, so the check passes.
        if(Str.isNullOrEmpty(switchVarName))
        {
            return true;
        }

        CalcVar switchVar = logicManager.tryGetVariable(switchVarName);
        
        // A named switch with no variable behind it counts as off.
        if(switchVar == null)
        {
            return false;
        }
        
        // The value is cast to int, so a float like 0.5 truncates to 0 and counts as off.
        return (int)switchVar.getValue() != 0;
    }

    public static bool checkRepeatsVar(Str repeatsVarName)
    {
        if (Str.isNullOrEmpty(repeatsVarName))
        {
            return true;
        }

        CalcVar repeatsVar = logicManager.tryGetVariable(repeatsVarName);

        // Unlike a missing switch, a missing repeats variable does not block anything.
        if (repeatsVar == null)
        {
            return true;
        }

        return (int)repeatsVar.getValue() != 0;
    }

    public static List<CraftRecipe> getAvailableCraftRecipes()
    {
        var craftReceipts = gameObjectDescriptorManager.getCraftRecipes();
        List<CraftRecipe> availableCraftReceipts = new List<CraftRecipe>();
        var levelObject = LevelObject.getLevelObject();
        // Without a loaded level there is no level number to test against, so an empty list comes
        // back.
        if(levelObject == null)
        {
            return availableCraftReceipts;
        }
        var levelNum = levelObject.getLevelNum();
        for (int i = 0; i < craftReceipts.Count; i++)
        {
            if(craftReceipts[i].isAvailable(levelNum))
            {
                // Each recipe that passes is refreshed from its variables before it is returned.
                craftReceipts[i].updateFromVar();
                availableCraftReceipts.Add(craftReceipts[i]);
            }
        }

        return availableCraftReceipts;
    }

    public static bool isAvailableInProfile(string key, int value)
    {
        // The comparison is inclusive: holding exactly the cost counts as enough.
        return userProfile.GetInt(key) >= value;
    }
    /*
     * Если в профайле доступно, больше или равно, например, 100 кристалов разума 1го типа, то return true
     * 
     * @param cost - Данные о стоимости с вами и доступном profile значении количества этих самых ресурсов 
     */
    public static bool isAvailableInProfile(KeyedRegistry<Str, int> cost)
    {
        // A null cost needs nothing, and an empty cost also passes because the loop never runs.
        if(cost == null)
        {
            return true;
        }
        for(int i = 0;i < cost.GetCount();i++)
        {
            if(!isAvailableInProfile(cost.GetKey(i).String, cost.GetItem(i)))
            {
                return false;
            }
        }
        return true;
    }

    public static int getGlobalResourceValue(Str testName)
    {
        var name = testName.String;
        // Example: "miner_HIRED" strips the suffix and returns the free workers of role "miner",
        // not all hired ones.
        if (name.EndsWith(_HIRED))
        {
            return getAvailableWorkersCount(Str.create(name.Substring(0, name.Length - _HIRED.Length)));
        }
        else if (name.EndsWith(_RESEARCHED))
        {
            return userProfile.GetInt(name);
        }
        // A name with neither suffix logs at debug level and counts as 0.
        App.GameContext.GetLogger(App.LogLevel.debug)?.Log("Некорректные данные. Нужна доработка.name=" + name);
        return 0;
    }

    public static bool isEnoughFreeResources(Str testName, int value)
    {
        var name = testName.String;
        if (name.EndsWith(_HIRED))
        {
            // Compares free workers, hired minus reserved, against the required amount.
            return getAvailableWorkersCount(Str.create(name.Substring(0, name.Length - _HIRED.Length))) 
                   >= value;
        }
        else if (name.EndsWith(_RESEARCHED))
        {
            return isAvailableInProfile(name, value);
        }
        // An unrecognised name fails the check rather than passing it.
        App.GameContext.GetLogger(App.LogLevel.debug)?.Log("Некорректные данные. Нужна доработка.name=" + name);
        return false;
    }
    
    public static Str getResourceNameForProfileRequirement(Str requirementName)
    {
        var name = requirementName.String;
        if (name.EndsWith(_HIRED))
        {
            return Str.create(name.Substring(0, name.Length - _HIRED.Length));
        }
        else if (name.EndsWith(_RESEARCHED))
        {
            return Str.create(name.Substring(0, name.Length - _RESEARCHED.Length));
        }
        App.GameContext.GetLogger(App.LogLevel.debug)?.Log("Некорректные данные. Нужна доработка.name=" + name);
        // An unrecognised name is returned unchanged after the debug log.
        return requirementName;
    }
    
    /*
     * @param Данные о стоимости на профайл данных и заработанный вами на данный момент.
     *        Проверяется достаточно ли свободных(не занятых закупкой/выработкой) ресурсов(и изучения технологий)
     *        Пример. Свободно 10 человек психологов, при нужде в 15, вернет false.
     */
    public static bool isEnoughFreeResources(KeyedRegistry<Str, int> profileCost)
    {
        if(profileCost == null)
        {
            return true;
        }
        // Stops at the first requirement that is not met; a null or empty registry passes.
        for(int i = 0;i < profileCost.GetCount();i++)
        {
            int costValue = profileCost.GetItem(i);
            if(!isEnoughFreeResources(profileCost.GetKey(i), costValue))
            {
                return false;
            }
        }
        return true;
    }

    public static int getTotalLevelCount()
    {
        return LevelsNumber() + ExtraLevelsNumber();
    }
}
}
