/*
 * Fills the scene overlay menu with visibility checkboxes, tool buttons and an optional mesh
 * conversion. Each checkbox starts from a level editor config flag defaulting to false and writes
 * its new state back on press. "All" flags also switch editor-wide visibility through the level
 * editor controller, while "Selected" flags only refresh the current selection. Build must run on
 * a fresh menu, since it ends by laying out everything it added.
 */
using System.Collections.Generic;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using UnityEngine;
using Entity = Core.Entity;

namespace	AnimatorPartsEditor
{
	/// <summary>
	/// Overlay menu with a fixed set of items; it is filled once by Build.
	/// </summary>
	public class SceneOverlayMenu : ContextMenuControl
	{
		//-----------------------------------------------------------------------------------------
		public void Build(bool __)
		{
			// Toggles the info panel and saves the choice, so the next menu opens with the same
			// state.
			AddCheckbox(
						caption			:"Show Info Panel",
						value			:global::Animation2.LevelEditorConfig.GetBool("ShowInfoPanel", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							global::Animation2.LevelEditorConfig.SetBool("ShowInfoPanel", (_ as CheckboxControl).isChecked(), true);
							global::Core.LevelEditorController.levelEditorMainWindow.GetInfoPanel().setActive((_ as CheckboxControl).isChecked());
						});

			ni.game.based.text.TextObjectTMP							textObject;
			// A text label opens the group whose config keys start with "All"; the second label
			// opens the "Selected" group.
			AddTextLabel(BaseObject.strNormalFont, "Для всех объектов", out textObject);

			// Every checkbox handler casts the pressed control back to CheckboxControl to read its
			// new state.
			AddCheckbox(
						caption			:"Show hover hotzone",
						value			:global::Animation2.LevelEditorConfig.GetBool("AllShowHoverHotzone", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							bool												isChecked					= (_ as CheckboxControl).isChecked();
							global::Animation2.LevelEditorConfig.SetBool("AllShowHoverHotzone", isChecked, true);
							global::Core.LevelEditorController.SetHotzonesVisible(isChecked);
							// On uncheck the selection is refreshed, so selected entities fall
							// back to their own "Selected" flag rather than staying hidden.
							if (!isChecked)
								global::App.EntityHelpers.updateHotzoneVisibilityForSelected();
						});

			AddCheckbox(
						caption			:"Show Bounds",
						value			:global::Animation2.LevelEditorConfig.GetBool("AllShowBoundsCheckbox", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							bool												isChecked					= (_ as CheckboxControl).isChecked();
							global::Animation2.LevelEditorConfig.SetBool("AllShowBoundsCheckbox", isChecked, true);
							global::Core.LevelEditorController.SetBlockerBoundsVisible(isChecked);
							if (!isChecked)
								global::App.EntityHelpers.updateBoundsVisibilityForSelected();
						});

			AddCheckbox(
						caption			:"Show BlockerBounds",
						value			:global::Animation2.LevelEditorConfig.GetBool("AllShowBlockerBoundsCheckbox", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							bool												isChecked					= (_ as CheckboxControl).isChecked();
							global::Animation2.LevelEditorConfig.SetBool("AllShowBlockerBoundsCheckbox", isChecked, true);
							// This checkbox calls SetPartsVisible, while "Show Bounds" above calls
							// SetBlockerBoundsVisible.
							global::Core.LevelEditorController.SetPartsVisible(isChecked);
							if (!isChecked)
								global::App.EntityHelpers.updateBlockerBoundsVisibilityForSelected();
						});

			AddTextLabel(BaseObject.strNormalFont, "Для выбранных", out textObject);

			// Selectors and dots only store their flag; no refresh is called here.
			AddCheckbox(
						caption			:"Show Selectors",
						value			:global::Animation2.LevelEditorConfig.GetBool("ShowSelectorsCheckbox", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							global::Animation2.LevelEditorConfig.SetBool("ShowSelectorsCheckbox", (_ as CheckboxControl).isChecked(), true);
						});

			AddCheckbox(
						caption			:"Show dots",
						value			:global::Animation2.LevelEditorConfig.GetBool("ShowDotsCheckbox", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							global::Animation2.LevelEditorConfig.SetBool("ShowDotsCheckbox", (_ as CheckboxControl).isChecked(), true);
						});

			// "Selected" checkboxes save their flag, then reapply visibility to the selected
			// entities only.
			AddCheckbox(
						caption			:"Show hover hotzone",
						value			:global::Animation2.LevelEditorConfig.GetBool("SelectedShowHoverHotzone", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							bool												isChecked					= (_ as CheckboxControl).isChecked();
							global::Animation2.LevelEditorConfig.SetBool("SelectedShowHoverHotzone", isChecked, true);
							global::App.EntityHelpers.updateHotzoneVisibilityForSelected();
						});

			AddCheckbox(
						caption			:"Show Bounds",
						value			:global::Animation2.LevelEditorConfig.GetBool("SelectedShowBoundsCheckbox", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							bool												isChecked					= (_ as CheckboxControl).isChecked();
							global::Animation2.LevelEditorConfig.SetBool("SelectedShowBoundsCheckbox", isChecked, true);
							global::App.EntityHelpers.updateBoundsVisibilityForSelected();
						});

			AddCheckbox(
						caption			:"Show BlockerBounds",
						value			:global::Animation2.LevelEditorConfig.GetBool("SelectedShowBlockerBoundsCheckbox", false),
						pressed		:delegate(ButtonBaseControl _)
                        {
							bool												isChecked					= (_ as CheckboxControl).isChecked();
							global::Animation2.LevelEditorConfig.SetBool("SelectedShowBlockerBoundsCheckbox", isChecked, true);
							global::App.EntityHelpers.updateBlockerBoundsVisibilityForSelected();
						});

			if (!__)
			{
				AddButton("Создать террейн", _createTerrainButtonPressed);
				AddButton("Линейка", _createRulerCheckboxPressed);
				AddButton("Отчет баундсы", _boundsReportPressed);
			}

			// The conversion button is offered only when exactly one entity is selected and its
			// mesh animator is not composite and is in Normal mode.
			List<Core.Entity>											selectedObjects				= global::App.SelectionManager.GetSelectedList();
			if (selectedObjects.Count==1)
            {
				Components.MeshAnimatorComponent							go							= selectedObjects[0].getComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index);
				if (go!=null)
                {
					MeshAnimator																	ma							= go.GetMeshAnimator();
					if (!ma.isComposite())
	                    if (ma.getMode()==MeshAnimator.Mode.Normal)
		                {
							// Converts the animator and hides the menu in the same press.
							AddButton("Конвертировать в мультилайн",pressed: (_) => { ma.convertToMultiline(); setActive(false);});
            			}
                }
            }

			// Layout runs once, after every item exists.
			layout();
		}
		//-----------------------------------------------------------------------------------------
		public CheckboxControl AddCheckbox(string caption, bool value, ButtonBaseControl.onButtonPressed pressed=null)
		{
			// All items in this menu share the same two size arguments, 3 and 0.28.
			return addCheckboxItem(caption, 3f, 0.28f, value, pressed);
		}
		//-----------------------------------------------------------------------------------------
		public NIContainer AddTextLabel(ni.utils.str.Str textGameObjectPath, string caption, out TextObjectTMP textObject)
		{
			return addTextItem(textGameObjectPath, caption, 3f, 0.28f, out textObject);
		}
		//-----------------------------------------------------------------------------------------
		public ButtonControl AddButton(string caption, ButtonBaseControl.onButtonPressed pressed)
		{
			return addButtonItem(caption, 3f, 0.28f, pressed);
		}
		//-----------------------------------------------------------------------------------------
		void _createTerrainButtonPressed(ButtonBaseControl _)
		{
			// Opens terrain polygon editing with a null argument, then hides the menu.
			global::App.EditorController.EditTerrainPolygons(null);
			setActive(false);
		}
		//-----------------------------------------------------------------------------------------
		void _createRulerCheckboxPressed(ButtonBaseControl _)
		{
			global::App.EditorController.EditRuler();
			setActive(false);
		}
		//-----------------------------------------------------------------------------------------
		void _boundsReportPressed(ButtonBaseControl _)
		{
			// Opens a bounds report panel of fixed size at the position saved in config, 0,0 when
			// nothing was saved. Dropping the panel after a drag saves its new position, so it
			// reopens there. Data fills in only after layout.
			ReportPanel			reportPanel			= BaseObject.createObject<ReportPanel>();
			{
				reportPanel.setWindowWidth(2.4f);
                reportPanel.setWindowHeight(9.22f);
				reportPanel.name	= "BoundsReportPanel";
				reportPanel.enableDD(true);

				reportPanel.TransformDataComponent.SetX(global::Animation2.LevelEditorConfig.GetFloat("BoundsEditorPanelPositionX", 0f));
				reportPanel.TransformDataComponent.SetY(global::Animation2.LevelEditorConfig.GetFloat("BoundsEditorPanelPositionY", 0f));
				reportPanel.TransformDataComponent.ApplyChanges();

				reportPanel.setDDListeners(null, null,
												stopDD: delegate
													{
														global::Animation2.LevelEditorConfig.SetFloat("BoundsEditorPanelPositionX", reportPanel.TransformDataComponent.GetX(), true);
														global::Animation2.LevelEditorConfig.SetFloat("BoundsEditorPanelPositionY", reportPanel.TransformDataComponent.GetY(), true);
													});
				reportPanel.layout();
				reportPanel.updateData();
			}
			setActive(false);
		}
	}
}
