/*
 * Per-level settings held as properties, plus the unlock check. ThreeStarsLevelTime is fixed by
 * the constructor and the other properties are settable.
 */
using System.Collections.Generic;
using ni.game.logic;
using ni.ui.levelui;
using ni.utils.calc;
using ni.utils.str;
using Events;

namespace ni.core
{
using static LogicHelper;
 
public class LevelData : VariablesList
{
    public LevelData(int threeStarsLevelTime) => ThreeStarsLevelTime = threeStarsLevelTime;
    
    /// <summary>
    /// If ShowOnlyIfConditionCompleted is set and the profile does not meet Conditions, the level
    /// is locked. Otherwise a null or empty LevelToUnlock means unlocked, and a list needs every
    /// listed level completed. For example, [3, 4] with level 4 unfinished returns false.
    /// </summary>
    public bool isLevelUnlocked()
    {
        if (ShowOnlyIfConditionCompleted)
        {
            if (!isAvailableInProfile(Conditions)) return false;
        }
                
        if (LevelToUnlock == null) return true;
                
        for (var w = 0; w < LevelToUnlock.Count; w++)
        {
            if (!isLevelWasCompleted(LevelToUnlock[w])) return false;
        }

        return true;
    }

    
    public int ThreeStarsLevelTime { get; }
    public List<int> LevelToUnlock { get; set; }
    public int WorkTime { get; set; }
    
    public string Weather { get; set; }
    public string WeatherAnimator { get; set; }
    public string WeatherSequence { get; set; }
    public float WeatherStartSizeX { get; set; }
    public float WeatherStartSizeY { get; set; }
    public float WeatherParticleAngle { get; set; }
    public float WeatherAngle { get; set; }
    public float WeatherIntensity { get; set; }
    public float WeatherSpeed { get; set; }
    
    public bool IsLightning { get; set; }
    public bool IsDarkness { get; set; }
    public float DarknessAlpha { get; set; }
    
    public KeyedRegistry<Str, int> Conditions { get; set; }
    public KeyedRegistry<Str, int> Cost { get; set; }
    public List<Str> CostParamNames { get; set; }
    public KeyedRegistry<SpecialResource, int> Profit { get; set; }
    
    public Str Icon { get; set; }
    public bool IsCollectorLevel { get; set; }
    
    public bool ShowOnlyIfConditionCompleted { get; set; }
}
}
