using ni.ui.std;
using UnityEngine;

namespace ni.leveleditor
{
    /// <summary>
    /// The cheat panel for the level's weather parameters, opened from CheatManager on the shared
    /// canvas; CheatManager places it and destroys the previous one.
    /// </summary>
    public class WeatherParamsPanel : PanelStd
    {
        public static WeatherParamsPanel create()
        {
            WeatherParamsPanel panel = new WeatherParamsPanel();
            panel._init("WeatherParamsPanel", new Color(0.2f, 0.2f, 0.2f, 1f));
            return panel;
        }
    }
}
