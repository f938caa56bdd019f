/*
 * Builds a debug context menu whose items depend on where the game is when the menu object is
 * created: outside a level only a terrain toggle, inside a level a location set or a town set.
 * Each C-method adds one item through the AddButtonItem/AddCheckboxItem wrappers and binds a
 * B-callback. Most checkbox callbacks store their state in DebugConfig under the same key the item
 * reads its initial state from, so a newly built menu shows the last written value. The three
 * frame-rate checkboxes are wired by hand to act as a radio group.
 */
using App;
using ni.ui;
using ni.ui.controls;
using ni.utils.debug;
using UnityEngine;

namespace AnimatorPartsEditor
{
    public class DebugMenu : ContextMenuControl
    {
        /// <summary>
        /// Assigned only by the job scheduled in onSetActive, and holds the last requested active
        /// state.
        /// </summary>
        private bool myIsListen;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            // Items are built once, after base setup, so the layout reflects the level state at
            // the moment the menu object is created.
            createHomeInfo();
        }

        /// <summary>
        /// A mission gets the location layout, the base level the town layout, anywhere else only
        /// the terrain toggle; both layouts start with it.
        /// </summary>
        private void createHomeInfo()
        {
            if (!ni.game.based.LevelManager.InLevel)
                C00_MainScreen();
            else if (GameContext.isMainBase())
                C02_TownInfo();
            else
                C01_LocationInfo();
        }


        private void C01_LocationInfo()
        {
            C00_MainScreen();
            C11_BalancePanel();
        }

        private void C02_TownInfo()
        {
            C00_MainScreen();
            C07_ChangeScale();
            C08_Fps();
            C03_DebugStats();
            C05_ShowAllBounds();
            C04_ComicsAndDialogs();
            C09_EnableLogs();
            C14_AddWorkers();
            C13_ReloadData();
            C12_SendLogs();
            C11_BalancePanel();
            C10_DebugMap();
        }

        private void C05_ShowAllBounds()
        {
            // The stored key matches the label, and B45_ShowAllBounds writes that same key back.
            AddCheckboxItem("Show all bounds", DebugConfig.getBool("Show all bounds", false), B45_ShowAllBounds);
        }

        private void C04_ComicsAndDialogs()
        {
            AddCheckboxItem("Show Comics And Dialogs", DebugConfig.getBool("ShowComicsAndDialogs", true), B46_ShowComicsAndDialogs);
        }

        private void C03_DebugStats()
        {
            // Unlike the other checkboxes, this one takes its initial state from the boot
            // manager's live setting, and B47_ShowDebugStats writes nothing to DebugConfig.
            AddCheckboxItem("Debug stats", GameContext.GetBootManager().isDebugStatsShown(), B47_ShowDebugStats);
        }

        private void C07_ChangeScale()
        {
            // The key "Change Scale" differs from the label; B48_ChangeScale writes that key, and
            // it defaults to checked.
            AddCheckboxItem("Скейл уровня", DebugConfig.getBool("Change Scale", true), B48_ChangeScale);
        }

        private void C08_Fps()
        {
            // A box starts checked only if vsync is off and targetFrameRate equals its rate
            // exactly, so with vsync on or any other rate none is checked; -1 is Unity's default
            // target rate, used here for "Max Fps".
            CheckboxControl maxFps = AddCheckboxItem("Max Fps", QualitySettings.vSyncCount == 0 && Application.targetFrameRate == -1);
            CheckboxControl fps30 = AddCheckboxItem("30 Fps", QualitySettings.vSyncCount == 0 && Application.targetFrameRate == 30);
            CheckboxControl fps60 = AddCheckboxItem("60 Fps", QualitySettings.vSyncCount == 0 && Application.targetFrameRate == 60);

            // Checking a box applies its rate and unchecks the other two, while unchecking one
            // changes nothing because B999_Fps returns false. For example, checking "30 Fps" sets
            // vSyncCount 0 and targetFrameRate 30, then clears "Max Fps" and "60 Fps".
            maxFps.addListener(checkbox =>
            {
                if (B999_Fps(checkbox, -1))
                {
                    fps30.setChecked(false);
                    fps60.setChecked(false);
                }
            });
            fps30.addListener(checkbox =>
            {
                if (B999_Fps(checkbox, 30))
                {
                    maxFps.setChecked(false);
                    fps60.setChecked(false);
                }
            });
            fps60.addListener(checkbox =>
            {
                if (B999_Fps(checkbox, 60))
                {
                    maxFps.setChecked(false);
                    fps30.setChecked(false);
                }
            });
        }

        private void C00_MainScreen()
        {
            AddCheckboxItem("Show terrain", DebugConfig.getBool("ShowTerrain", false), B49_ShowTerrains);
        }

        private void C10_DebugMap()
        {
            AddButtonItem("Дебаг карта", B35_DebugMap);
        }

        private void C11_BalancePanel()
        {
            AddButtonItem("Баланс-панель", B37_ShowBalancePanel);
        }

        private void C12_SendLogs()
        {
            AddButtonItem("Send logs", B40_SendLogs);
        }

        private void C13_ReloadData()
        {
            AddButtonItem("Reload Data", B41_ReloadData);
        }

        private void C14_AddWorkers()
        {
            // Starts unchecked unless B42_FreeWorkers has stored true under "EnableFreeWorkers".
            AddCheckboxItem("Add 2 workers", DebugConfig.getBool("EnableFreeWorkers", DebugConfig.getBool("EnableFreeWorkers", false)), B42_FreeWorkers);
        }

        private void C09_EnableLogs()
        {
            // With no stored value, the log checkbox falls back to GameContext.IsLogEnabled().
            AddCheckboxItem("Enable Logs", DebugConfig.getBool("EnableLogs", GameContext.IsLogEnabled()), B43_EnableLogs);
        }

        public ButtonControl AddButtonItem(string name, ButtonBaseControl.onButtonPressed onButtonPressed)
        {
            // Both wrappers pass the same constants, 3 and 0.28, to the base add methods, so every
            // item in this menu is created with identical values for them.
            return addButtonItem(name, 3f, 0.28f, onButtonPressed);
        }

        /// <summary>
        /// onButtonPressed may be null for checkboxes whose listeners are attached afterwards, as
        /// the frame-rate group does.
        /// </summary>
        public CheckboxControl AddCheckboxItem(string name, bool isChecked, ButtonBaseControl.onButtonPressed onButtonPressed = null)
        {
            return addCheckboxItem(name, 3f, 0.28f, isChecked, onButtonPressed);
        }


        #region callbacks

        private void B35_DebugMap(ButtonBaseControl button)
        {
            ni.core.BaseBootManager.openDebugMap();
            // The menu closes after opening its tool here and in B37_ShowBalancePanel;
            // B40_SendLogs and B41_ReloadData leave it open.
            setActive(false);
        }

        private void B37_ShowBalancePanel(ButtonBaseControl button)
        {
            BalanceSettingsMenu.Toggle();
            setActive(false);
        }

        #endregion


        #region debug callbacks

        private void B40_SendLogs(ButtonBaseControl button)
        {
            ni.utils.mail.MailSender.sendExceptionWithAttachment("Логи отправленные вручную");
        }

        private void B41_ReloadData(ButtonBaseControl button)
        {
            // Refreshes game data through the cheat manager first, then reloads ConfigConstants.
            ni.leveleditor.CheatManager.updateGameData();
            ConfigConstants.Reload();
        }

        private void B42_FreeWorkers(ButtonBaseControl checkbox)
        {
            // The cast requires the callback to be registered on a CheckboxControl, which every
            // AddCheckboxItem caller here satisfies; the other checkbox callbacks follow the same
            // pattern.
            bool value = ((CheckboxControl) checkbox).isChecked();
            // Only the stored flag changes; this callback updates no game object directly, and the
            // same holds for B46 and B48.
            DebugConfig.setBool("EnableFreeWorkers", value, true);
        }

        private void B43_EnableLogs(ButtonBaseControl checkbox)
        {
            bool logsOn = ((CheckboxControl) checkbox).isChecked();
            DebugConfig.setBool("EnableLogs", logsOn, true);
            // Updates both the stored value and the live log setting, so the running game and the
            // next menu built agree.
            GameContext.SetLogEnabled(logsOn);
        }

        private void B45_ShowAllBounds(ButtonBaseControl checkbox)
        {
            bool value = ((CheckboxControl) checkbox).isChecked();
            // Applies the bounds display immediately, then stores it.
            ni.leveleditor.CheatManager.showAllBounds(value);
            DebugConfig.setBool("Show all bounds", value, true);
        }

        private void B46_ShowComicsAndDialogs(ButtonBaseControl checkbox)
        {
            bool value = ((CheckboxControl) checkbox).isChecked();
            DebugConfig.setBool("ShowComicsAndDialogs", value, true);
        }

        private void B47_ShowDebugStats(ButtonBaseControl checkbox)
        {
            bool isChecked = ((CheckboxControl) checkbox).isChecked();
            GameContext.GetBootManager().showDebugStats(isChecked);
        }

        private void B48_ChangeScale(ButtonBaseControl checkbox)
        {
            bool shouldScale = ((CheckboxControl) checkbox).isChecked();
            DebugConfig.setBool("Change Scale", shouldScale, true);
        }

        private void B49_ShowTerrains(ButtonBaseControl checkbox)
        {
            bool showTerrain = ((CheckboxControl) checkbox).isChecked();
            GameContext.terrainManager.showTerrains(showTerrain);
            DebugConfig.setBool("ShowTerrain", showTerrain, true);
        }

        private static bool B999_Fps(ButtonBaseControl checkbox, int frameRate)
        {
            // Returning false on uncheck leaves the current rate in place and the other boxes
            // untouched.
            if (!((CheckboxControl) checkbox).isChecked())
            {
                return false;
            }

            // vSyncCount must be 0 because Unity ignores targetFrameRate while vsync is on.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = frameRate;
            return true;
        }

        #endregion

        protected override void onSetActive(bool isActive)
        {
            base.onSetActive(isActive);
            // The flag is set inside a job handed to GameContext.jobProcessor rather than
            // directly, so it takes the new value only when that job runs.
            GameContext.jobProcessor.Schedule(0, () => { myIsListen = isActive; }, "isActive", false, 0, null);
        }
    }
}
