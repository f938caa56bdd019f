/*
 * Builds a menu panel with a close button, a "Pause" checkbox tied to the time manager's cheat
 * pause, and a button that opens an EditorToolsPanel. That tool panel is created on first use and
 * kept in a static field, so every menu instance shares it and it outlives the menu that made it;
 * later clicks only make it active again. A gameplay pause event listener keeps the checkbox in
 * step and is unregistered when the menu is destroyed.
 */
using UnityEngine;
using ni.game;
using ni.events;
using ni.ui.controls;
using ni.ui;
using ni.ui.controls.scroll;
using ni.ui.alignment;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using ni.game.based;
using ni.game.based.text;
using ni.animation.mesh;
using ni.animation;
using Collections;
using Animation2;
using App;
using Events;

namespace AnimatorPartsEditor
{
	public class MainMenuPanel : VerticalLayoutPanel
	{
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			MeshAnimator j2_background = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"), false, false, null, null, null, false, false);
			j2_background.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
			j2_background.updateShader();
			j2_background.setSequence(0, SequenceSwitchType.Normal);
			addBack(j2_background);
			ButtonControl j2_exitBtn = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"), false, false, null, null, null, false, false);
			// Unlike the tool panel's close button, this one destroys the menu. Destroying it also
			// runs the destroy handler added at the end of this method.
			j2_exitBtn.addListener((ButtonControl) => { this.destroy(); });
			j2_exitBtn.initialize();
			addChild(j2_exitBtn, new Vector3(0, 0, -0.001f), false);
			j2_exitBtn.IgnoredChildForResize = true;
			addTailLayout(new RightTopLayout(j2_exitBtn, this, Anchor.RIGHT_TOP, 0, 0));
			// The checkbox starts from the current cheat pause flag and writes each new state back
			// through SetPauseByCheatManager.
			myPause = addCheckboxItem(BaseObject.strNormalFont, "Pause", 2.2f, 0.2f, App.TimeManager.PauseByCheatManager, (btn) =>
			{
				CheckboxControl j2_checkbox = (CheckboxControl) btn;
				App.TimeManager.SetPauseByCheatManager(j2_checkbox.isChecked());
			});
			AddButton(BaseObject.strButtonFont, "Open ErrorManager", (btn) =>
			{
				// Only the first click builds the panel, so sizing, positioning, drag handling and
				// window registration happen once.
				if (myErrorManagerPanel == null)
				{
					myErrorManagerPanel = BaseObject.createObject<EditorToolsPanel>(null);
					myErrorManagerPanel.setWindowWidth(2.4f);
					myErrorManagerPanel.setWindowHeight(7f);
					myErrorManagerPanel.layout();
					myErrorManagerPanel.name = "ErrorManagerPanel";
					myErrorManagerPanel.setWindowX(0f);
					myErrorManagerPanel.setWindowY(0f);
					myErrorManagerPanel.enableDD(true);
					// The saved X and Y positions are restored; by default its left edge is at the
					// screen's centre and it is centred vertically (from y 0 it reached above the screen).
					myErrorManagerPanel.TransformDataComponent.SetX(Animation2.LevelEditorConfig.GetFloat("ErrorManagerPanelPositionX", 0f));
					// With the height of 7 set above, the default Y is -7 / 2 = -3.5.
					myErrorManagerPanel.TransformDataComponent.SetY(Animation2.LevelEditorConfig.GetFloat("ErrorManagerPanelPositionY", -myErrorManagerPanel.getWindowHeight() / 2f));
					myErrorManagerPanel.TransformDataComponent.ApplyChanges();
					// The third drag listener writes the current X and Y to the config, so the
					// next time the panel is created it starts where it was left.
					myErrorManagerPanel.setDDListeners(null, null, () =>
					{
						Animation2.LevelEditorConfig.SetFloat("ErrorManagerPanelPositionX", myErrorManagerPanel.TransformDataComponent.GetX(), true);
						Animation2.LevelEditorConfig.SetFloat("ErrorManagerPanelPositionY", myErrorManagerPanel.TransformDataComponent.GetY(), true);
					});
					App.GameContext.windowManager.addWindow(myErrorManagerPanel, WindowType.SystemTopNoModal);
				}
				
				myErrorManagerPanel.setActive(true);
			});
			layout();
			// Any pause event re-reads the cheat pause flag, so the checkbox follows pauses set
			// from other places.
			IListenerHolder listenerHolder = App.GameContext.eventRouter.registerListener<GameplayPauseEvent>((pauseEvent) => { myPause.setChecked(App.TimeManager.PauseByCheatManager); });
			addDestroyHandler(() => { listenerHolder.unlisten(); }, null);
		}

		public ButtonControl AddButton(Str iconName, string label, ButtonBaseControl.onButtonPressed window)
		{
			return addButtonItem(iconName, label, 2.2f, 0.28f, window);
		}

		public NIContainer AddText(Str iconName, string label, out TextObjectTMP textControl)
		{
			return addTextItem(iconName, label, 2.2f, 0.28f, out textControl);
		}

		/// <summary>
		/// This field is static: all menus share it, and destroying a menu does not clear it.
		/// </summary>
		private static EditorToolsPanel myErrorManagerPanel;
		private CheckboxControl myPause;
	}
}
