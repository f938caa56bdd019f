using ni.core;
using ni.game.based;
using ni.ui.std;
using UnityEngine;

namespace ni.leveleditor
{
    /// <summary>
    /// The cheat panel for the level's weather parameters, opened from CheatManager on the shared
    /// canvas; CheatManager places it and destroys the previous one. Each parameter has a row whose
    /// buttons change it by a step and make the level's weather again with it.
    /// </summary>
    public class WeatherParamsPanel : PanelStd
    {
        public static WeatherParamsPanel create()
        {
            WeatherParamsPanel panel = new WeatherParamsPanel();
            panel._init("WeatherParamsPanel", new Color(0.2f, 0.2f, 0.2f, 1f));
            LevelObject level = LevelObject.getLevelObject();
            LevelData weather = level.startValues;
            // A level without level data has no weather to change.
            if (weather == null)
            {
                TextStd label = UIHelper.createText("text");
                panel.addChild(label);
                label.setAlignment(AlignmentStd.TopLeft);
                label.setRectTransform(Vector2.zero, new Vector2(ResourcesBalancePanel.WIDTH, ResourcesBalancePanel.ROW_HEIGHT));
                label.text = "No weather data for this level";
                panel.setRectTransform(Vector2.zero, new Vector2(ResourcesBalancePanel.WIDTH, ResourcesBalancePanel.ROW_HEIGHT));
                return panel;
            }
            ResourcesBalancePanel.addRow(panel, 0, () => "Intensity: " + weather.WeatherIntensity, sign =>
            {
                weather.WeatherIntensity += sign * 10;
                level.createWeatherEffects();
            });
            ResourcesBalancePanel.addRow(panel, 1, () => "Speed: " + weather.WeatherSpeed, sign =>
            {
                weather.WeatherSpeed += sign;
                level.createWeatherEffects();
            });
            ResourcesBalancePanel.addRow(panel, 2, () => "Angle: " + weather.WeatherAngle, sign =>
            {
                weather.WeatherAngle += sign * 5;
                level.createWeatherEffects();
            });
            ResourcesBalancePanel.addRow(panel, 3, () => "Particle angle: " + weather.WeatherParticleAngle, sign =>
            {
                weather.WeatherParticleAngle += sign * 5;
                level.createWeatherEffects();
            });
            panel.setRectTransform(Vector2.zero, new Vector2(ResourcesBalancePanel.WIDTH, 4 * ResourcesBalancePanel.ROW_HEIGHT));
            return panel;
        }
    }
}
