using ni.ui.std;
using UnityEngine;

namespace ni.leveleditor
{
    /// <summary>
    /// The cheat panel for the level's resource balance, opened from CheatManager on the shared
    /// canvas; CheatManager places it and destroys the previous one.
    /// </summary>
    public class ResourcesBalancePanel : PanelStd
    {
        public static ResourcesBalancePanel create()
        {
            ResourcesBalancePanel panel = new ResourcesBalancePanel();
            panel._init("ResourcesBalancePanel", new Color(0.2f, 0.2f, 0.2f, 1f));
            return panel;
        }
    }
}
