/*
 * Drives the editor panel for a multiple selection, applying flips and the decor and auto-position
 * flags to every selected entity at once. onObjectCreated loads the layout and wires two buttons
 * and two checkboxes to FlipX, FlipY, decor and autoPosition. Each handler re-reads the selection
 * from SelectionManager and edits each entity's EntityTransform. SetPanelVisible syncs the
 * checkboxes with the selection and shows a warning text for any flag the selected entities
 * disagree on.
 */
using App.Coloring;
using Components;
using Core;
using ni.animation;
using ni.game.based;
using ni.game.based.text;
using ni.ui.controls;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Editor.Transform
{
using Entity = Core.Entity;
public
class MultipleSelectionPanel : FoldableComponent
{
	static readonly ni.utils.str.Str strEditorMultipleSelectedObjectsPanelPath = ni.utils.str.Str.create( "Data/Windows/EditorMultipleSelectedObjectsPanel" );

	ButtonControl myFlipXButton;
	ButtonControl myFlipYButton;
	CheckboxControl myDecorCheckbox;
	TextObjectTMP myDecorWarningText;
	CheckboxControl myAutoPositionCheckbox;
	TextObjectTMP myAutoPositionWarningText;

	public override
	void onObjectCreated()
	{
		myComponentPanelName = "MultipleSelectedObjects";
		myPanel = GameContext.windowManager.createAsControl<ni.ui.UIWindowBaseObject>( myComponentPanelName );
		myPanel.loadFromFile( strEditorMultipleSelectedObjectsPanelPath );
		// Controls are looked up by name only after the loaded layout is attached, since the deep
		// search walks this component's children.
		addChild( myPanel );



		myFlipXButton = findChildByNameAndTypeDeep<ButtonControl>( "FlipXButton" );
		myFlipXButton.addListener(
			( baseControl ) =>
			{
				FlipX();
			} );

		myFlipYButton = findChildByNameAndTypeDeep<ButtonControl>( "FlipYButton" );
		myFlipYButton.addListener(
			( baseControl ) =>
			{
				FlipY();
			} );

		myDecorCheckbox = findChildByNameAndTypeDeep<CheckboxControl>( "MultipleDecorCheckbox" );
		myDecorCheckbox.addListener(
			( baseControl ) =>
			{
				decor();
			} );

		myDecorWarningText = findChildByNameAndTypeDeep<TextObjectTMP>( "DecorWarningText" );

		myAutoPositionCheckbox = findChildByNameAndTypeDeep<CheckboxControl>( "MultipleAutoPositionCheckbox" );
		myAutoPositionCheckbox.addListener(
			( baseControl ) =>
			{
				autoPosition();
			} );

		myAutoPositionWarningText = findChildByNameAndTypeDeep<TextObjectTMP>( "AutoPositionWarningText" );
	}

	public
	void SetPanelVisible( bool isActive )
	{
		// Warnings and checkbox states are recomputed only when the panel becomes active; hiding
		// it leaves them as they were.
		setActive( isActive );
		if ( isActive ) {
			myDecorWarningText.setActive( isDecorShowWarning() );
			myAutoPositionWarningText.setActive( isAutoPositionWarning() );
		}
	}

	/// <summary>
	/// Reports whether the selected entities disagree on the decor flag, and as a side effect sets
	/// the checkbox: unchecked on disagreement, otherwise the shared value. Each entity is compared
	/// with every later one, and the first mismatch returns true. When all match, entity 0 supplies
	/// the value, so the selection must not be empty.
	/// </summary>
	bool isDecorShowWarning()
	{
		var selectedEntities = SelectionManager.GetSelectedList();

		for (int i = 0; i < selectedEntities.Count; i++) {
			var entityTransform = selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index );
			bool isDecor = entityTransform.IsDecor();

			for (int i1 = i + 1; i1 < selectedEntities.Count; i1++) {
				entityTransform = selectedEntities[i1].getComponent<EntityTransform>( EntityTransform.index );

				if ( isDecor != entityTransform.IsDecor() ) {
					myDecorCheckbox.setChecked( false );
					return true;
				}
			}
		}

		myDecorCheckbox.setChecked( selectedEntities[0].getComponent<EntityTransform>( EntityTransform.index ).IsDecor() );

		return false;
	}

	/// <summary>
	/// Same check and checkbox side effect as isDecorShowWarning, applied to the auto-position
	/// flag.
	/// </summary>
	bool isAutoPositionWarning()
	{
		var selectedEntities = SelectionManager.GetSelectedList();

		for (int i = 0; i < selectedEntities.Count; i++) {
			var entityTransform = selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index );
			bool isAutoPosition = entityTransform.IsAutoPosition();

			for (int i1 = i + 1; i1 < selectedEntities.Count; i1++) {
				entityTransform = selectedEntities[i1].getComponent<EntityTransform>( EntityTransform.index );

				if ( isAutoPosition != entityTransform.IsAutoPosition() ) {
					myAutoPositionCheckbox.setChecked( false );
					return true;
				}
			}
		}

		myAutoPositionCheckbox.setChecked( selectedEntities[0].getComponent<EntityTransform>( EntityTransform.index ).IsAutoPosition() );
		return false;
	}

	/// <summary>
	/// Returns the centre of the axis-aligned box around the selected 2D positions, computed as max
	/// minus half the span. Example: x positions 2, 6 and 10 give minX 2, maxX 10, a half span of 4
	/// and a centre x of 6.
	/// </summary>
	Vector2 getMiddleOfSelected( List<Entity> selectedEntities )
	{
		Vector2 center;
		center = new Vector2();

		float minX = float.MaxValue;
		float minY = float.MaxValue;
		float maxX = float.MinValue;
		float maxY = float.MinValue;

		for (int i = 0; i < selectedEntities.Count; i++) {
			Vector2 pos = selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index ).GetPosition2D();
			float x = pos.x;
			float y = pos.y;
			if ( minX > x ) {
				minX = x;
			}

			if ( maxX < x ) {
				maxX = x;
			}

			if ( minY > y ) {
				minY = y;
			}

			if ( maxY < y ) {
				maxY = y;
			}
		}

		Vector2 temp = new Vector2( ( maxX - minX ) / 2, ( maxY - minY ) / 2 );
		center.x = maxX - temp.x;
		center.y = maxY - temp.y;

		return center;
	}

	/// <summary>
	/// Mirrors the selection horizontally about the shared centre. Each entity's X scale is
	/// negated, its XY angle becomes 360 minus the old angle, and its child spots are rebuilt
	/// against the level editor.
	/// </summary>
	void FlipX()
	{
		var selectedEntities = SelectionManager.GetSelectedList();

		Vector2 middlePoint = getMiddleOfSelected( selectedEntities );

		for (int i = 0; i < selectedEntities.Count; i++) {
			var entityTransform = selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index );
			float currentScale = entityTransform.GetScaleX();
			currentScale = -currentScale;
			entityTransform.SetScaleX( currentScale );
			entityTransform.SetXYAngle( 360 - entityTransform.GetXYAngle() );
			// Both branches reduce to x - 2 * distance, which is the reflection 2 * middle - x.
			// Example: with centre 6, x 10 gives distance 4 and a new x of 2, and x 2 gives
			// distance -4 and a new x of 10.
			float distance = entityTransform.GetX() - middlePoint.x;
			entityTransform.SetX( distance > 0 ? entityTransform.GetX() - ( 2 * Math.Abs( distance ) ) : entityTransform.GetX() + ( 2 * Math.Abs( distance ) ) );
			EntityHelpers.RebuildChildSpots( selectedEntities[i], (IDotSpotController) ni.leveleditor.CheatManager.getLevelEditor() );
		}
	}

	/// <summary>
	/// Vertical counterpart of FlipX: negates the Y scale and reflects Y about the centre, using
	/// the same angle rule and child-spot rebuild.
	/// </summary>
	void FlipY()
	{
		var selectedEntities = SelectionManager.GetSelectedList();

		Vector2 middlePoint = getMiddleOfSelected( selectedEntities );

		for (int i = 0; i < selectedEntities.Count; i++) {
			var entityTransform = selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index );
			float currentScale = entityTransform.GetScaleY();
			currentScale = -currentScale;
			entityTransform.SetScaleY( currentScale );
			entityTransform.SetXYAngle( 360 - entityTransform.GetXYAngle() );
			float distance = entityTransform.GetY() - middlePoint.y;
			entityTransform.SetY( distance > 0 ? entityTransform.GetY() - ( 2 * Math.Abs( distance ) ) : entityTransform.GetY() + ( 2 * Math.Abs( distance ) ) );
			EntityHelpers.RebuildChildSpots( selectedEntities[i], (IDotSpotController) ni.leveleditor.CheatManager.getLevelEditor() );
		}


	}

	/// <summary>
	/// Applies the checkbox state to every selected entity and uses the same flag for its bounds
	/// visibility; one layer-changed event is fired per entity, carrying that entity's layer.
	/// </summary>
	void decor()
	{
		var selectedEntities = SelectionManager.GetSelectedList();
		bool isDecor = myDecorCheckbox.isChecked();
		for (int i = 0; i < selectedEntities.Count; i++) {
			EntityTransform entityTransform = selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index );
			entityTransform.SetDecor( isDecor );
			EntityHelpers.SetBoundsVisibility( selectedEntities[i], isDecor );
			GameContext.eventRouter.fireEvent<LayerChangedEvent>( new LayerChangedEvent( null, -1, entityTransform.GetLayer() ) ); //fire refresh
		}
	}

	/// <summary>
	/// Works like decor but for the auto-position flag, and fires no layer event.
	/// </summary>
	void autoPosition()
	{
		var selectedEntities = SelectionManager.GetSelectedList();
		bool isAutoPosition = myAutoPositionCheckbox.isChecked();
		for (int i = 0; i < selectedEntities.Count; i++) {
			EntityTransform entityTransform = selectedEntities[i].getComponent<EntityTransform>( EntityTransform.index );
			entityTransform.SetAutoPosition( isAutoPosition );
			EntityHelpers.SetBoundsVisibility( selectedEntities[i], isAutoPosition );
		}
	}
}
}
