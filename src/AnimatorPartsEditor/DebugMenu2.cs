/*
 * Builds a debug context menu whose checkbox items mirror boolean debug settings and whose button
 * items run one-off cheats or open a time control panel. onObjectCreated adds each item, reading
 * its initial checked state from DebugConfig (or, for the click-debug probe, from GameContext) and
 * wiring a press delegate from the nested handler class. Pressing a checkbox runs a handler that
 * casts the sender to CheckboxControl, reads its new state and writes it back under the same
 * DebugConfig key, so the menu shows the stored state the next time it is built. The handler
 * delegates are created once and cached in static fields shared by every menu instance.
 */
namespace AnimatorPartsEditor {
    using Animation2;
    using App;
    using Core;
    using Components;
    using System;
    using Collections;
    using ni.ui;
    using UnityEngine;
    using ni.utils.debug;
    using Entity = Core.Entity;

    public class DebugMenu2 : ni.ui.controls.ContextMenuControl {
		/// <summary>
		/// Holds the press handlers as instance methods of one static Instance, created in the
		/// static constructor, and caches one delegate per handler in a static field;
		/// onObjectCreated fills each field with ?? on first use, so later menus reuse the same
		/// delegate objects instead of allocating new ones.
		/// </summary>
		[Serializable]
		private sealed class DebugMenuHandlers {
            public static readonly DebugMenuHandlers Instance;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed BlockCancelWorkHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed BlockFreeWorkersHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed DebugProbeHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed ImmediateWorkHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed EnableHeroRunHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed ShowSpotsHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed ShowSpotsTextHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed ShowBoundsBlockerHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed ShowSplashesHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed AlwaysShowTipsHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed AlwaysShowDialogsHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed LoadSavedMainBaseHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed RemoveTutorialsHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed BadLevelCompletedHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed AddGlobalResourcesHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed CompleteNextLevelHandler;
			public static ni.ui.controls.ButtonBaseControl.onButtonPressed TimeControlHandler;

			static DebugMenuHandlers() {
				Instance = new DebugMenuHandlers();
			}

			/// <summary>
			/// Every checkbox handler below casts the sender to CheckboxControl, so it may only be
			/// attached to a checkbox item; any other control type would throw
			/// InvalidCastException. The checked state is stored under a key that onObjectCreated
			/// also reads as the item's initial state.
			/// </summary>
			internal void SetBlockCancelWork(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("BlockCancelWork", isChecked, true);
			}

			internal void SetBlockFreeWorkers(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("BlockGetFreeRunningWorkers", isChecked, true);
			}

			/// <summary>
			/// Unlike the other checkboxes this one goes through ApplyClickDebug, which also
			/// switches the GameContext flag and the mouse click listener before storing the
			/// setting.
			/// </summary>
			internal void ToggleClickDebug(ni.ui.controls.ButtonBaseControl button) {
				DebugMenu2.ApplyClickDebug(((ni.ui.controls.CheckboxControl) button).isChecked());
			}

			internal void SetImmediateWork(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("ImmediateWork", isChecked, true);
			}

			internal void SetEnableHeroRun(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("EnableHeroRun", isChecked, true);
			}

			internal void ShowSpots(ni.ui.controls.ButtonBaseControl button) {
				ni.game.based.SpotManager.showSpots(((ni.ui.controls.CheckboxControl) button).isChecked());
			}

			/// <summary>
			/// The value is stored first and the refresh is called afterwards with no argument, so
			/// any state it reads from DebugConfig is already the new one.
			/// </summary>
			internal void SetShowSpotsText(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("DebugShowSpotsText", isChecked, true);
				ni.game.based.SpotManager.showSpotsDebugText();
			}

			internal void SetShowBoundsBlocker(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("ShowBoundsBlocker", isChecked, true);
			}

			internal void SetShowSplashes(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("ShowSplashes", isChecked, true);
			}

			internal void SetAlwaysShowTips(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("AlwaysShowTips", isChecked, true);
			}

			internal void SetAlwaysShowDialogs(ni.ui.controls.ButtonBaseControl button) {
				bool isChecked;
				isChecked = ((ni.ui.controls.CheckboxControl) button).isChecked();
				DebugConfig.setBool("AlwaysShowDialogs", isChecked, true);
			}

			internal void SetLoadSavedMainBase(ni.ui.controls.ButtonBaseControl button) {
				DebugConfig.setBool("LoadSavedMainBase", ((ni.ui.controls.CheckboxControl) button).isChecked(), true);
			}

			internal void SetRemoveTutorials(ni.ui.controls.ButtonBaseControl button) {
				DebugConfig.setBool("RemoveTutorials", ((ni.ui.controls.CheckboxControl) button).isChecked(), true);
			}

			internal void SetBadLevelCompleted(ni.ui.controls.ButtonBaseControl button) {
				DebugConfig.setBool("BadLevelCompleted", ((ni.ui.controls.CheckboxControl) button).isChecked(), true);
			}

			/// <summary>
			/// Plain buttons ignore the sender and do one action per press; this one and
			/// CompleteNextLevel hand the work entirely to the boot manager and the cheat manager.
			/// </summary>
			internal void AddGlobalResource(ni.ui.controls.ButtonBaseControl button) {
				GameContext.GetBootManager().addGlobalResource();
			}

			internal void CompleteNextLevel(ni.ui.controls.ButtonBaseControl button) {
				ni.leveleditor.CheatManager.cheatCompleteNextLevel();
			}

			/// <summary>
			/// Each press creates a fresh TimeControlWindow sized 2.4 by 3.5 and laid out against
			/// the main visible app window; nothing here looks for a panel that is already open.
			/// </summary>
			internal void OpenTimeControlPanel(ni.ui.controls.ButtonBaseControl button) {
				TimeControlWindow window;
				window = ni.game.based.BaseObject.createObject<TimeControlWindow>(null);
				window.setWindowWidth(2.4f);
				window.setWindowHeight(3.5f);
				window.setCalcVars(GameContext.windowManager.MainVisibleAppWindow);
				window.layout();
				// Parked in the top window layer, so the main window's collider doesn't take its
				// clicks.
				ni.ui.WindowManager.park(window);
				GameContext.windowManager.addWindow(window, WindowType.SystemTopNoModal);
				window.enableDD(true);
				// The last dragged position is restored from LevelEditorConfig, defaulting to 0 on
				// both axes when nothing is stored, and ApplyChanges commits the two setters to
				// the transform.
				window.TransformDataComponent.SetX(LevelEditorConfig.GetFloat("TimeControlPanelPositionX", 0f));
				window.TransformDataComponent.SetY(LevelEditorConfig.GetFloat("TimeControlPanelPositionY", 0f));
				window.TransformDataComponent.ApplyChanges();
				// The delegate in the third drag-listener slot saves the window's current X and Y
				// under the same keys read above, so the next panel that opens reads those values
				// back.
				window.setDDListeners(null, null, delegate() {
					LevelEditorConfig.SetFloat("TimeControlPanelPositionX", window.TransformDataComponent.GetX(), true);
					LevelEditorConfig.SetFloat("TimeControlPanelPositionY", window.TransformDataComponent.GetY(), true);
				});
				// Finally anchors the window's alignment holder to the center of the main visible
				// window's holder, with zero offsets on both axes.
				ni.ui.alignment.Anchor.AlignCenter(window.getAlignmentHolder(), GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder(), 0f, 0f, ni.ui.alignment.Anchor.CENTER);
			}
		}

		/// <summary>
		/// Defaults differ per key: ShowSplashes and LoadSavedMainBase start checked when no value
		/// is stored, while every other config-backed item starts unchecked. The three buttons pass
		/// a fixed 2.2 by 0.2 size pair, whereas checkboxes go through AddCheckboxItem's 5.0 and
		/// 0.28.
		/// </summary>
		public override void onObjectCreated() {
			base.onObjectCreated();
			this.AddCheckboxItem("Блок отмены работы", DebugConfig.getBool("BlockCancelWork", false), DebugMenuHandlers.BlockCancelWorkHandler ?? (DebugMenuHandlers.BlockCancelWorkHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetBlockCancelWork)));
			this.AddCheckboxItem("Не брать для работы свободных бегущих рабочих", DebugConfig.getBool("BlockGetFreeRunningWorkers", false), DebugMenuHandlers.BlockFreeWorkersHandler ?? (DebugMenuHandlers.BlockFreeWorkersHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetBlockFreeWorkers)));
			// Initial state comes from GameContext.isClickDebug rather than DebugConfig, which is
			// the same flag that ApplyClickDebug sets.
			this.AddCheckboxItem("Щуп для дебага", GameContext.isClickDebug(), DebugMenuHandlers.DebugProbeHandler ?? (DebugMenuHandlers.DebugProbeHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.ToggleClickDebug)));
			this.AddCheckboxItem("Мгновенная работа", DebugConfig.getBool("ImmediateWork", false), DebugMenuHandlers.ImmediateWorkHandler ?? (DebugMenuHandlers.ImmediateWorkHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetImmediateWork)));
			this.AddCheckboxItem("Бег героя по ПКМ", DebugConfig.getBool("EnableHeroRun", false), DebugMenuHandlers.EnableHeroRunHandler ?? (DebugMenuHandlers.EnableHeroRunHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetEnableHeroRun)));
			this.AddCheckboxItem("Показать споты", DebugConfig.getBool("DebugShowSpots", false), DebugMenuHandlers.ShowSpotsHandler ?? (DebugMenuHandlers.ShowSpotsHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.ShowSpots)));
			this.AddCheckboxItem("Показывать текст на спотах", DebugConfig.getBool("DebugShowSpotsText", false), DebugMenuHandlers.ShowSpotsTextHandler ?? (DebugMenuHandlers.ShowSpotsTextHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetShowSpotsText)));
			this.AddCheckboxItem("Показывать баундс блокировки при постройке", DebugConfig.getBool("ShowBoundsBlocker", false), DebugMenuHandlers.ShowBoundsBlockerHandler ?? (DebugMenuHandlers.ShowBoundsBlockerHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetShowBoundsBlocker)));
			this.AddCheckboxItem("Показывать сплеши при загрузке", DebugConfig.getBool("ShowSplashes", true), DebugMenuHandlers.ShowSplashesHandler ?? (DebugMenuHandlers.ShowSplashesHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetShowSplashes)));
			this.AddCheckboxItem("Всегда показывать подсказки", DebugConfig.getBool("AlwaysShowTips", false), DebugMenuHandlers.AlwaysShowTipsHandler ?? (DebugMenuHandlers.AlwaysShowTipsHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetAlwaysShowTips)));
			this.AddCheckboxItem("Всегда показывать диалоги", DebugConfig.getBool("AlwaysShowDialogs", false), DebugMenuHandlers.AlwaysShowDialogsHandler ?? (DebugMenuHandlers.AlwaysShowDialogsHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetAlwaysShowDialogs)));
			this.AddCheckboxItem("Загрузка сохраненной базы", DebugConfig.getBool("LoadSavedMainBase", true), DebugMenuHandlers.LoadSavedMainBaseHandler ?? (DebugMenuHandlers.LoadSavedMainBaseHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetLoadSavedMainBase)));
			this.AddCheckboxItem("Отключить туториалы", DebugConfig.getBool("RemoveTutorials", false), DebugMenuHandlers.RemoveTutorialsHandler ?? (DebugMenuHandlers.RemoveTutorialsHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetRemoveTutorials)));
			this.AddCheckboxItem("\"Плохой\" чит на выполнение уровня", DebugConfig.getBool("BadLevelCompleted", false), DebugMenuHandlers.BadLevelCompletedHandler ?? (DebugMenuHandlers.BadLevelCompletedHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.SetBadLevelCompleted)));
			this.addButtonItem("Add Global Resources", 2.2f, 0.2f, DebugMenuHandlers.AddGlobalResourcesHandler ?? (DebugMenuHandlers.AddGlobalResourcesHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.AddGlobalResource)));
			this.addButtonItem("Complete next Level", 2.2f, 0.2f, DebugMenuHandlers.CompleteNextLevelHandler ?? (DebugMenuHandlers.CompleteNextLevelHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.CompleteNextLevel)));
			this.addButtonItem("Time Control", 2.2f, 0.2f, DebugMenuHandlers.TimeControlHandler ?? (DebugMenuHandlers.TimeControlHandler = new ni.ui.controls.ButtonBaseControl.onButtonPressed(DebugMenuHandlers.Instance.OpenTimeControlPanel)));
		}

		/// <summary>
		/// Switches click debugging on or off globally: it sets the GameContext flag, toggles
		/// DebugConfig's mouse click listener and stores the choice under EnableClickDebug. Being
		/// public and static, it can be called without a menu instance.
		/// </summary>
		public static void ApplyClickDebug(bool enabled) {
			GameContext.setClickDebug(enabled);
			DebugConfig.activateMouseClickListener(enabled);
			ni.game.logic.WorkerBase workerBase;
			EntityList<Entity> workers;
			Entity worker;
			// Only enabling touches workers: each non-null worker of each non-null base in the
			// str_worker list gets addCollider(null) on its mesh animator, and disabling leaves
			// colliders as they are. A null base list skips the loop entirely.
			if (enabled) {
				System.Collections.Generic.IReadOnlyList<ni.game.logic.WorkerBase> workerBases;
				workerBases = WorkerBaseComponent.GetBaseList(ni.game.logic.SystemStrings.str_worker);
				if (workerBases != null) {
					for (int i = workerBases.Count - 1; i >= 0; i--) {
						workerBase = workerBases[i];
						if (workerBase != null) {
							workers = workerBase.Workers;
							for (int j = workers.GetCount() - 1; j >= 0; j--) {
								worker = workers.get(j);
								if (worker != null) {
									worker.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().addCollider(null);
								}
							}
						}
					}
				}
			}
			// Stored last, after the runtime flag and the listener have already been switched.
			DebugConfig.setBool("EnableClickDebug", enabled, true);
		}

		/// <summary>
		/// Wraps addCheckboxItem with the fixed size arguments 5.0 and 0.28 and returns the created
		/// checkbox so callers can keep a reference to it.
		/// </summary>
		public ni.ui.controls.CheckboxControl AddCheckboxItem(string text, bool isChecked, ni.ui.controls.ButtonBaseControl.onButtonPressed onPressed = null) {
			return this.addCheckboxItem(text, 5.0f, 0.28f, isChecked, onPressed);
		}
	}
}
