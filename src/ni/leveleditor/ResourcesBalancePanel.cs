using System;
using System.Collections.Generic;
using App;
using ni.game.logic;
using ni.ui.std;
using ni.utils.calc;
using UnityEngine;

namespace ni.leveleditor
{
    /// <summary>
    /// The cheat panel for the level's resource balance, opened from CheatManager on the shared
    /// canvas; CheatManager places it and destroys the previous one. Each resource of the level
    /// has a row whose buttons take ResourceBalancePanelAmountStep from it or add it.
    /// </summary>
    public class ResourcesBalancePanel : PanelStd
    {
        public const float ROW_HEIGHT = 30f;
        public const float WIDTH = 300f;

        public static ResourcesBalancePanel create()
        {
            ResourcesBalancePanel panel = new ResourcesBalancePanel();
            panel._init("ResourcesBalancePanel", new Color(0.2f, 0.2f, 0.2f, 1f));
            int step = ConfigConstants.ResourceBalancePanelAmountStep();
            List<CalcVar> resources = GameContext.logicManager.getVariables(SystemStrings.str_resource);
            for (int i = 0; i < resources.Count; i++)
            {
                CalcVar resource = resources[i];
                addRow(panel, i, () => resource.getName() + ": " + resource.getValue(), sign => resource.inc(sign * step));
            }
            panel.setRectTransform(Vector2.zero, new Vector2(WIDTH, resources.Count * ROW_HEIGHT));
            return panel;
        }

        /// <summary>
        /// A row of the panel: its text, then a "-" and a "+" button that make the change one step
        /// down (-1) or up (1) and show the text again.
        /// </summary>
        public static void addRow(PanelStd panel, int row, Func<string> text, Action<int> change)
        {
            TextStd label = UIHelper.createText("text");
            panel.addChild(label);
            label.setAlignment(AlignmentStd.TopLeft);
            label.setRectTransform(new Vector2(0, -row * ROW_HEIGHT), new Vector2(WIDTH - 2 * ROW_HEIGHT, ROW_HEIGHT));
            label.text = text();
            for (int i = 0; i < 2; i++)
            {
                int sign = i * 2 - 1;
                ButtonStd button = UIHelper.createSimpleButton(sign < 0 ? "-" : "+", Color.gray);
                panel.addChild(button);
                button.setAlignment(AlignmentStd.TopLeft);
                button.setRectTransform(new Vector2(WIDTH - (2 - i) * ROW_HEIGHT, -row * ROW_HEIGHT), new Vector2(ROW_HEIGHT, ROW_HEIGHT));
                button.onClick.AddListener(() =>
                {
                    change(sign);
                    label.text = text();
                    GameContext.GetLogger(LogLevel.player)?.Log("blue", panel.gameObject.name + ": " + label.text);
                });
            }
        }
    }
}
