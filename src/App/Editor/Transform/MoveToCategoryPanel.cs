/*
 * Runs a foldable editor panel whose drop-down shows and reassigns the animator-registry category
 * of every currently selected entity, keyed by each entity's base-object name. onObjectCreated
 * loads the layout and finds the drop-down. GetPanelWidth fills and presets it, then installs a
 * handler that writes the chosen category for each selected name. apply saves the registry, and
 * GetPanelHeight removes the selected names from the registry and saves.
 */
using App.Coloring;
using Components;
using Core;
using ni.animation;
using ni.game.based.ui;
using System.Collections.Generic;
using UnityEngine;

namespace App.Editor.Transform
{
using Entity = Core.Entity;

public
class MoveToCategoryPanel : FoldableComponent
{
	static readonly ni.utils.str.Str strEditorMeshAnimatorGlobalPropertiesPath = ni.utils.str.Str.create( "Data/Windows/EditorMultipleSelectedObjectsGlobalPanel" );
	NIDropDownList myMoveToCategoryDropDownList;

	public override
	void onObjectCreated()
	{
		myComponentPanelName = "MultipleSelectedPanel";

		// The layout is loaded and attached first because the deep lookup below searches this
		// component's children for the drop-down.
		myPanel = GameContext.windowManager.createAsControl<ni.ui.UIWindowBaseObject>( myComponentPanelName );
		myPanel.loadFromFile( strEditorMeshAnimatorGlobalPropertiesPath );
		addChild( myPanel );

		base.onObjectCreated();

		myMoveToCategoryDropDownList = findChildByNameAndTypeDeep<NIDropDownList>( "MoveToCategoryDropDownList" );
	}

	public
	void GetPanelWidth()
	{
		// Returns without touching the drop-down when ApplyFoldState reports true.
		if ( ApplyFoldState() ) {
			return;
		}

		myMoveToCategoryDropDownList.initialize( AnimatorRegistry.getCategories() );

		List<Entity> selectedEntities = SelectionManager.GetSelectedList();

		// The first entity's category is preselected only if every selected entity shares it; any
		// mismatch blanks the text instead. Index 0 is read directly, so at least one entity must
		// be selected.
		bool same = true;
		string categoryName = AnimatorRegistry.getCategory( selectedEntities[0].getComponent<EntityTransform>( EntityTransform.index ).GetBaseObject().getName() );

		for (int i = 0; i < selectedEntities.Count; i++) {
			if ( categoryName != AnimatorRegistry.getCategory( selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index ).GetBaseObject().getName() ) ) {
				same = false;
				break;
			}
		}

		if ( same ) {
			myMoveToCategoryDropDownList.setSelectedItem( ni.utils.str.Str.create( categoryName ) );
		} else {
			myMoveToCategoryDropDownList.setDropdownText( string.Empty );
		}

		// The handler captures the list fetched above rather than querying the selection again
		// when an item is picked.
		myMoveToCategoryDropDownList.setOnSelectItemDelegate( () =>
		{
			for (int i = 0; i < selectedEntities.Count; i++) {
				AnimatorRegistry.setObjectCategoryToRegistry(
					selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index ).GetBaseObject().getName().String,
					myMoveToCategoryDropDownList.getSelectedItem().String );
			}
		} );
	}

	public override
	void apply() => AnimatorRegistry.saveRegistry();


	public
	void GetPanelHeight()
	{
		List<Entity> selectedEntities = SelectionManager.GetSelectedList();

		for (int i = 0; i < selectedEntities.Count; i++) {
			AnimatorRegistry.removeObjectCategoryFromRegistry( selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index ).GetBaseObject().getName().String );
		}

		AnimatorRegistry.saveRegistry();
	}
}
}
