/*
 * Builds and drives a level-editor panel with one row per layer, each holding a current-layer
 * checkbox, freeze and hide checkboxes, a name label and a content indicator. On creation it
 * restores the chosen layer and stored layer states from per-level config keys, then builds the
 * rows, which read those states. Row clicks go through LayerRowActions objects, which carry their
 * row's layer and call back into SetLayerFreeze and SetLayerHidden; these update the checkbox,
 * LayerManager and config, and the caller then saves. A LayerChangedEvent refreshes the indicators
 * of the old and new layers, while SyncLayerState reloads all state from config and refreshes
 * every row.
 */
using Components;
using Core;
using App;
using Animation2;
using Collections;
using UnityEngine;
using ni.ui;
namespace BoundsEditing {
public class LayerListPanel : LevelEditorToolbarWindow {
	/// <summary>
	/// The four per-row arrays all have LayersNumber() entries and are indexed by layer; they stay
	/// null until BuildLayerRows fills them.
	/// </summary>
	private ni.ui.controls.CheckboxControl[] myFreezeLayerChecks = new ni.ui.controls.CheckboxControl[global::App.ConfigConstants.LayersNumber()];

	/// <summary>
	/// A checked hide box means the layer is hidden, the inverse of LayerManager's visible flag.
	/// </summary>
	private ni.ui.controls.CheckboxControl[] myHideLayerChecks = new ni.ui.controls.CheckboxControl[global::App.ConfigConstants.LayersNumber()];

	/// <summary>
	/// Radio-style current-layer selectors; their tint also shows whether the layer holds any
	/// entities.
	/// </summary>
	private ni.ui.controls.CheckboxControl[] myCurrentLayerCheckboxes = new ni.ui.controls.CheckboxControl[global::App.ConfigConstants.LayersNumber()];

	/// <summary>
	/// Per-layer text built by UpdateLayerIndicator from the kinds of entity found on that layer.
	/// </summary>
	private ni.game.based.text.TextObjectTMP[] myIndicators = new ni.game.based.text.TextObjectTMP[global::App.ConfigConstants.LayersNumber()];

	/// <summary>
	/// Tint for a current-layer checkbox whose layer holds at least one entity; myIndicatorOffColor
	/// is used for an empty layer.
	/// </summary>
	private static readonly global::UnityEngine.Color myIndicatorOnColor = ni.utils.str.StringUtils.fromHex("aacbea");

	private static readonly global::UnityEngine.Color myIndicatorOffColor = ni.utils.str.StringUtils.fromHex("aaaaaaaa");

	private global::ni.ui.controls.CheckboxControl myAutoSelectLayerCheckbox;

	public override void onObjectCreated()
	{
		base.onObjectCreated();
		base.listenEvents<global::Core.LayerChangedEvent>(new global::ni.events.EventCallback<global::Core.LayerChangedEvent>(this.OnLayerChanged));
		// The auto-select checkbox is optional here: it is looked up by name and wired only when
		// found, and its setting defaults to true.
		this.myAutoSelectLayerCheckbox = base.findChildByNameAndTypeDeep<global::ni.ui.controls.CheckboxControl>("AutoSelectLayerCheckbox");
		if (this.myAutoSelectLayerCheckbox != null)
		{
			this.myAutoSelectLayerCheckbox.setChecked(global::Animation2.LevelEditorConfig.GetBool("AutoSelectLayer", true));
			this.myAutoSelectLayerCheckbox.addListener(new global::ni.ui.controls.ButtonBaseControl.onButtonPressed(this.OnAutoSelectLayerPressed));
		}
		// The level number stays empty when the level object is not an EELevelObject; the chosen
		// layer is then not restored, but LoadLayerStates still runs.
		string levelNum = string.Empty;
		global::ni.game.based.EELevelObject eelevelObject = global::ni.game.based.LevelObject.getLevelObject() as global::ni.game.based.EELevelObject;
		if (eelevelObject != null)
		{
			levelNum = eelevelObject.getLevelNum().ToString();
		}
		if (!string.IsNullOrEmpty(levelNum))
		{
			// The chosen layer and the stored layer states are loaded before the rows are built,
			// because the rows read the frozen and visible states while they are created. The key
			// is "Level<levelNum>_ChosenLayer", and it defaults to layer 0.
			global::App.LayerManager.SetCurrentLayer(global::Animation2.LevelEditorConfig.GetInt("Level" + levelNum + "_ChosenLayer", 0), false);
		}
		global::App.LayerManager.LoadLayerStates();
		this.BuildLayerRows();
		// The bulk checkboxes apply one state to every layer; see OnFreezeAllPressed and
		// OnHideAllPressed.
		base.findChildByNameAndTypeDeep<global::ni.ui.controls.CheckboxControl>("FreezeAllCheck").addListener(new global::ni.ui.controls.ButtonBaseControl.onButtonPressed(this.OnFreezeAllPressed));
		base.findChildByNameAndTypeDeep<global::ni.ui.controls.CheckboxControl>("HideAllCheck").addListener(new global::ni.ui.controls.ButtonBaseControl.onButtonPressed(this.OnHideAllPressed));
	}

	/// <summary>
	/// Only the rows of the layer left and the layer entered are refreshed, not all rows.
	/// </summary>
	private void UpdateLayerIndicators(global::ni.game.based.EELevelObject levelObject, int oldLayer, int newLayer)
	{
		this.UpdateLayerIndicator(levelObject, oldLayer);
		this.UpdateLayerIndicator(levelObject, newLayer);
	}

	private void BuildLayerRows()
	{
		for (int i = 0; i < global::App.ConfigConstants.LayersNumber(); i++)
		{
			// Each row gets its own actions object, so its three handlers know which layer they
			// belong to.
			LayerListPanel.LayerRowActions rowActions = new LayerListPanel.LayerRowActions();
			rowActions.owner = this;
			global::ni.ui.NIContainer nicontainer = global::ni.ui.NIContainerClass.build("LayerContainer" + i.ToString(), 0f, 0f);
			this.myCurrentLayerCheckboxes[i] = global::ni.ui.controls.CheckboxControlClass.build(global::ni.utils.str.Str.create("rbtn0"), false);
			this.myCurrentLayerCheckboxes[i].initialize();
			this.myCurrentLayerCheckboxes[i].setWindowWidth(2.3f);
			this.myCurrentLayerCheckboxes[i].name = "currentLayerCheckbox" + i.ToString();
			rowActions.layer = i;
			this.myCurrentLayerCheckboxes[i].addListener(new global::ni.ui.controls.ButtonBaseControl.onButtonPressed(rowActions.OnCurrentLayerPressed));
			nicontainer.addChild(this.myCurrentLayerCheckboxes[i], new global::UnityEngine.Vector3(0f, 0f, -0.01f), false);
			this.myFreezeLayerChecks[i] = global::ni.ui.controls.CheckboxControlClass.build(global::ni.utils.str.Str.create("rsmallbtn8"), false);
			this.myFreezeLayerChecks[i].initialize();
			this.myFreezeLayerChecks[i].name = "layer" + i.ToString() + "FreezeCheck";
			this.myFreezeLayerChecks[i].setChecked(global::App.LayerManager.IsLayerFrozen(i));
			this.myFreezeLayerChecks[i].addListener(new global::ni.ui.controls.ButtonBaseControl.onButtonPressed(rowActions.OnFreezeLayerPressed));
			nicontainer.addChild(this.myFreezeLayerChecks[i], new global::UnityEngine.Vector3(0f, 0f, -0.1f), false);
			this.myHideLayerChecks[i] = global::ni.ui.controls.CheckboxControlClass.build(global::ni.utils.str.Str.create("rsmallbtn9"), false);
			this.myHideLayerChecks[i].name = "layer" + i.ToString() + "HideCheck";
			// Inverted because the checkbox means hidden while LayerManager reports visible.
			this.myHideLayerChecks[i].setChecked(!global::App.LayerManager.IsLayerVisible(i));
			this.myHideLayerChecks[i].addListener(new global::ni.ui.controls.ButtonBaseControl.onButtonPressed(rowActions.OnHideLayerPressed));
			nicontainer.addChild(this.myHideLayerChecks[i], new global::UnityEngine.Vector3(0.75f, 0f, -0.1f), false);
			// The name label is a fixed prefix followed by the layer index, pivoted at its left
			// edge.
			global::ni.game.based.text.TextObjectTMP textObjectTMP = global::ni.game.based.text.TextObjectTMPClass.build("layer" + i.ToString() + "Name", "Слой " + i.ToString(), global::ni.utils.str.Str.create("EditorFont"), null, 1f);
			textObjectTMP.setRectTransformPivot(new global::UnityEngine.Vector2(0f, 0.5f));
			nicontainer.addChild(textObjectTMP, new global::UnityEngine.Vector3(-1.1f, 0f, -0.1f), false);
			// The placeholder text stays until UpdateLayerIndicator runs for this layer.
			this.myIndicators[i] = global::ni.game.based.text.TextObjectTMPClass.build("text", "___", global::ni.utils.str.Str.create("EditorFont"), "Center", 1f);
			this.myIndicators[i].setAlignment(global::ni.game.based.text.NITextAlignmentOptions.Center);
			nicontainer.addChild(this.myIndicators[i], new global::UnityEngine.Vector3(0.36f, 0f, -0.1f), false);
			// Rows are stacked upward by index: layer 0 sits at y = -3.34 and layer 3 at -3.34 +
			// 0.75 = -2.59.
			base.addChild(nicontainer, new global::UnityEngine.Vector3(0f, -3.34f + 0.25f * i, -0.1f), false);
		}
	}

	private void UpdateLayerIndicator(global::ni.game.based.EELevelObject levelObject, int layer)
	{
		// Event layers of -1 or beyond the layer count are ignored, so a change from no layer
		// refreshes only the new row.
		if (layer != -1 && layer < global::App.ConfigConstants.LayersNumber())
		{
			global::Collections.LayerEntityList<global::Core.Entity> entities = levelObject.getEntities(layer);
			if (entities.GetCount() > 0)
			{
				bool hasDecor = false;
				bool hasObjects = false;
				bool hasSpots = false;
				bool hasTerrain = false;
				bool hasBounds = false;
				this.myCurrentLayerCheckboxes[layer].rendererHolder.setColor(LayerListPanel.myIndicatorOnColor);
				for (int i = 0; i < entities.GetCount(); i++)
				{
					// Each entity is counted in exactly one category, in priority order: level
					// bounds, then spot component, then decor, then terrain, else object; an
					// entity with both a spot component and a decor transform counts only as a
					// spot.
					global::Core.Entity entity = entities.GetItem(i);
					bool isDecor = false;
					bool isTerrain = false;
					bool isBounds = false;
					global::Components.EntityTransform entityTransform = entity.getComponent<global::Components.EntityTransform>(global::Components.EntityTransform.index);
					// Without an EntityTransform, all three flags stay false, so the entity falls
					// through to spot or object.
					if (entityTransform != null)
					{
						isDecor = entityTransform.IsDecor();
						isTerrain = entityTransform.GetBaseObject() is global::ni.ui.controls.TerrainPolygons;
						isBounds = entityTransform.GetBaseObject().name == global::ni.game.logic.SystemStrings.str_syslevelbounds.String;
					}
					if (isBounds)
					{
						hasBounds = true;
					}
					else
					{
						if (entity.getComponent<global::Components.SpotTypeComponent>(global::Components.SpotTypeComponent.index) != null)
						{
							hasSpots = true;
						}
						else
						{
							if (isDecor)
							{
								hasDecor = true;
							}
							else
							{
								if (isTerrain)
								{
									hasTerrain = true;
								}
								else
								{
									hasObjects = true;
								}
							}
						}
					}
					// Scanning stops once decor, objects and spots have all been seen.
					if (hasDecor && hasObjects && hasSpots)
					{
						break;
					}
				}
				// The code has one character per category in the fixed order d, o, s, t, w, with
				// "_" for an absent one; a layer with only decor and terrain shows "d__t_".
				string text = "";
				if (hasDecor)
				{
					text += "d";
				}
				else
				{
					text += "_";
				}
				if (hasObjects)
				{
					text += "o";
				}
				else
				{
					text += "_";
				}
				if (hasSpots)
				{
					text += "s";
				}
				else
				{
					text += "_";
				}
				if (hasTerrain)
				{
					text += "t";
				}
				else
				{
					text += "_";
				}
				if (hasBounds)
				{
					text += "w";
				}
				else
				{
					text += "_";
				}
				this.myIndicators[layer].setTextAsIs(text);
			}
			else
			{
				// A layer with no entities gets the off tint and an all-underscore indicator.
				this.myCurrentLayerCheckboxes[layer].rendererHolder.setColor(LayerListPanel.myIndicatorOffColor);
				this.myIndicators[layer].setTextAsIs("____");
			}
			// Runs in both branches after the tint has been set.
			this.myCurrentLayerCheckboxes[layer].updateShader();
		}
	}

	/// <summary>
	/// Re-reads the auto-select flag, chosen layer and layer states from config and pushes them
	/// into the existing rows, so BuildLayerRows must have run first; every row's indicator is then
	/// recomputed.
	/// </summary>
	public void SyncLayerState()
	{
		this.myAutoSelectLayerCheckbox.setChecked(global::Animation2.LevelEditorConfig.GetBool("AutoSelectLayer", true));
		string levelNum = string.Empty;
		global::ni.game.based.EELevelObject eelevelObject = global::ni.game.based.LevelObject.getLevelObject() as global::ni.game.based.EELevelObject;
		if (eelevelObject != null)
		{
			levelNum = eelevelObject.getLevelNum().ToString();
		}
		if (!string.IsNullOrEmpty(levelNum))
		{
			global::App.LayerManager.SetCurrentLayer(global::Animation2.LevelEditorConfig.GetInt("Level" + levelNum + "_ChosenLayer", 0), false);
		}
		global::App.LayerManager.LoadLayerStates();
		for (int i = 0; i < global::App.ConfigConstants.LayersNumber(); i++)
		{
			this.myFreezeLayerChecks[i].setChecked(global::App.LayerManager.IsLayerFrozen(i));
			this.myHideLayerChecks[i].setChecked(!global::App.LayerManager.IsLayerVisible(i));
			this.UpdateLayerIndicator(eelevelObject, i);
		}
	}

	/// <summary>
	/// Marks only the current layer's selector as pressed and checked and clears all the others;
	/// rows not yet built are skipped.
	/// </summary>
	public override void ResetProperties()
	{
		for (int i = 0; i < global::App.ConfigConstants.LayersNumber(); i++)
		{
			if (this.myCurrentLayerCheckboxes[i] != null)
			{
				if (i == global::App.LayerManager.GetCurrentLayer())
				{
					this.myCurrentLayerCheckboxes[i].setState(global::ni.ui.controls.NIButtonStates.down);
					this.myCurrentLayerCheckboxes[i].setChecked(true);
				}
				else
				{
					this.myCurrentLayerCheckboxes[i].setState(global::ni.ui.controls.NIButtonStates.none);
					this.myCurrentLayerCheckboxes[i].setChecked(false);
				}
			}
		}
	}

	/// <summary>
	/// Applies a hide state to the row checkbox and LayerManager, and writes it to the per-level
	/// key when a level number is known; the caller saves the config afterward.
	/// </summary>
	private void SetLayerHidden(int layer, bool hide, string levelNum)
	{
		this.myHideLayerChecks[layer].setChecked(hide);
		global::App.LayerManager.SetLayerVisible(layer, !hide);
		if (hide)
		{
			// Only hiding triggers this deselect call, with the layer index; showing a layer
			// leaves the selection as it is.
			global::App.SelectionManager.DeselectByTemplateId(layer, (global::App.IDotSpotController)global::ni.leveleditor.CheatManager.getLevelEditor(), true);
		}
		if (!string.IsNullOrEmpty(levelNum))
		{
			// The per-level key is "Level<levelNum>_HideLayer<layer>".
			global::Animation2.LevelEditorConfig.SetBool("Level" + levelNum + "_HideLayer" + layer.ToString(), hide, false);
		}
	}

	/// <summary>
	/// Same steps as SetLayerHidden, for the frozen flag and its own per-level key.
	/// </summary>
	private void SetLayerFreeze(int layer, bool freeze, string levelNum)
	{
		this.myFreezeLayerChecks[layer].setChecked(freeze);
		global::App.LayerManager.SetLayerFrozen(layer, freeze);
		if (freeze)
		{
			// Only freezing triggers the deselect call; unfreezing leaves the selection as it is.
			global::App.SelectionManager.DeselectByTemplateId(layer, (global::App.IDotSpotController)global::ni.leveleditor.CheatManager.getLevelEditor(), true);
		}
		if (!string.IsNullOrEmpty(levelNum))
		{
			// The per-level key is "Level<levelNum>_FreezeLayer<layer>".
			global::Animation2.LevelEditorConfig.SetBool("Level" + levelNum + "_FreezeLayer" + layer.ToString(), freeze, false);
		}
	}

	private void OnLayerChanged(global::Core.LayerChangedEvent layerChangedEvent)
	{
		this.UpdateLayerIndicators(global::ni.game.based.LevelObject.getLevelObject() as global::ni.game.based.EELevelObject, layerChangedEvent.myOldLayer, layerChangedEvent.myNewLayer);
	}

	/// <summary>
	/// Stores the checkbox's new state under the global AutoSelectLayer key that onObjectCreated
	/// and SyncLayerState read back.
	/// </summary>
	private void OnAutoSelectLayerPressed(global::ni.ui.controls.ButtonBaseControl button)
	{
		global::Animation2.LevelEditorConfig.SetBool("AutoSelectLayer", this.myAutoSelectLayerCheckbox.isChecked(), true);
	}

	private void OnFreezeAllPressed(global::ni.ui.controls.ButtonBaseControl button)
	{
		string levelNum = global::ni.game.based.LevelObject.getLevelObject().getLevelNum().ToString();
		for (int i = 0; i < this.myFreezeLayerChecks.Length; i++)
		{
			// Every layer takes the bulk checkbox's state, so checking it freezes all layers and
			// unchecking unfreezes all; the config is saved once after the loop.
			bool freeze = ((global::ni.ui.controls.CheckboxControl)button).isChecked();
			this.SetLayerFreeze(i, freeze, levelNum);
		}
		global::Animation2.LevelEditorConfig.Save();
	}

	private void OnHideAllPressed(global::ni.ui.controls.ButtonBaseControl button)
	{
		string levelNum = global::ni.game.based.LevelObject.getLevelObject().getLevelNum().ToString();
		for (int i = 0; i < this.myHideLayerChecks.Length; i++)
		{
			// Same as freeze-all: every layer's hide box and visibility follow the bulk checkbox,
			// and the config is saved once.
			bool hide = ((global::ni.ui.controls.CheckboxControl)button).isChecked();
			this.SetLayerHidden(i, hide, levelNum);
		}
		global::Animation2.LevelEditorConfig.Save();
	}

	/// <summary>
	/// One instance per row, holding that row's layer index and the panel, so row handlers can
	/// reach the panel's private arrays and setters.
	/// </summary>
	private sealed class LayerRowActions
	{
		public int layer;

		public LayerListPanel owner;

		internal void OnCurrentLayerPressed(global::ni.ui.controls.ButtonBaseControl button)
		{
			// Sets the current layer, then stores it under the per-level chosen-layer key that
			// onObjectCreated and SyncLayerState restore from.
			string value = global::ni.game.based.LevelObject.getLevelObject().getLevelNum().ToString();
			global::App.LayerManager.SetCurrentLayer(this.layer, true);
			global::Animation2.LevelEditorConfig.SetInt("Level" + value + "_ChosenLayer", this.layer, true);
			global::Animation2.LevelEditorConfig.Save();
		}

		internal void OnFreezeLayerPressed(global::ni.ui.controls.ButtonBaseControl button)
		{
			string levelNum = global::ni.game.based.LevelObject.getLevelObject().getLevelNum().ToString();
			// The row checkbox's checked state decides the new frozen state; LayerManager's
			// current value is not read.
			bool freeze = this.owner.myFreezeLayerChecks[this.layer].isChecked();
			this.owner.SetLayerFreeze(this.layer, freeze, levelNum);
			global::Animation2.LevelEditorConfig.Save();
		}

		internal void OnHideLayerPressed(global::ni.ui.controls.ButtonBaseControl button)
		{
			string levelNum = global::ni.game.based.LevelObject.getLevelObject().getLevelNum().ToString();
			// Likewise, the row's hide checkbox decides whether the layer is hidden.
			bool hide = this.owner.myHideLayerChecks[this.layer].isChecked();
			this.owner.SetLayerHidden(this.layer, hide, levelNum);
			global::Animation2.LevelEditorConfig.Save();
		}
	}
}
}
