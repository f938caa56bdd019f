/*
 * Runs an in-level editor for multiline MeshAnimators, reached through context-menu items.
 * OpenEditor moves the level to the origin and lays a fog backdrop behind two fresh registry
 * copies of the edited animator: an unchanged original and a preview placed above it. It also adds
 * two draggable handles per axis. Dragging a handle moves a divider, shifts size between
 * neighbouring segments, updates the UVs and refreshes the preview. The apply item writes widths,
 * heights and UVs back to the edited animator and resizes its window; Hide, called by both exit
 * items, restores the saved level and panel state and destroys what OpenEditor created.
 */
using App;
using AnimatorPartsEditor;
using Components;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.ui;
using ni.ui.controls;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
/// <summary>
/// myRubberSquares holds every handle created while the editor is open; clear destroys and empties
/// it.
/// </summary>
public
class MultilineEditor : IContextMenuHost { private readonly List<MeshAnimator> myRubberSquares = new List<MeshAnimator>();

MeshAnimator myFogObject;
MeshAnimator myMeshAnimator;
MeshAnimator myOriginal;
MeshAnimator myPreview;
bool myOpened;
/// <summary>
/// Segment widths and heights taken from the preview in OpenEditor; each drag moves size from one
/// entry to the next.
/// </summary>
float[] myWidthsOnOriginals;
float[] myHeightsOnOriginals;
/// <summary>
/// Divider positions in level space, derived from the UVs in OpenEditor and used to clamp drags.
/// </summary>
float[] positionsX;
float[] positionsY;
float[] protoInputUVx;
float[] protoInputUVy;
Vector3 myLevelObjectPosition;
bool myOldPanelActive;


/// <summary>
/// Accepts only a MeshAnimator in Multiline mode; anything else, including null, yields false.
/// </summary>
public
bool CanOpenFor( BaseObject baseObject ) { MeshAnimator meshAnimator = baseObject as MeshAnimator; return meshAnimator != null && meshAnimator.getMode() == MeshAnimator.Mode.Multiline; }


public
void Dismiss(  ) {}


private readonly static float Z_FOR_FOG = EntityTransform.CalculateZ( 50, 0f );

void LevelScaleChanged( LevelObject.LevelScaleChangedEvent e )
{
	for (int i = 0; i < myRubberSquares.Count; i++) {
		MeshAnimator rubberSquare = myRubberSquares[i];
		// Handle size is 0.2 / levelScale, so it is 0.1 at level scale 2 and shrinks as the level
		// scale grows.
		float size = 0.2f / LevelObject.levelScale;
		rubberSquare.transform.localScale = new Vector3( size, size, myFogObject.transform.localPosition.z - 0.1f );
		rubberSquare.TransformDataComponent.SetScale( size, size );
		rubberSquare.TransformDataComponent.ApplyChanges();
	}
}

/// <summary>
/// The index is the divider index. A horizontal handle drags in Y and a vertical one drags in X.
/// Selecting a handle goes through the selectedPoint setter to recolour it, and hovering tints it
/// white until the pointer leaves. Handles sit 0.1 below the fog's z.
/// </summary>
MeshAnimator createRubberSquare( int index, bool isHorizontal )
{
	MeshAnimator rubberSquare = null;
	rubberSquare = MeshAnimator
		.createRubberSquare( LevelObject.getLevelObject(),
			                    isHorizontal
				                    ? createYDragDelegate( index ) 
				                    : createXDragDelegate( index ),
		                    () => { selectedPoint = rubberSquare; },
		                    () => {} );
	rubberSquare.name = "rubber square";
	rubberSquare.TransformDataComponent.SetPositionXYZ( 0, 0, myFogObject.transform.localPosition.z - 0.1f );
	rubberSquare.TransformDataComponent.ApplyChanges();
	rubberSquare.setBubbleListener( EventDispatcher._leftClickEvent, (IEvent l) => {} );
	rubberSquare.addBubbleListener( EventDispatcher._hoverEnterEvent, (IEvent e) => { rubberSquare.setEffectRGBT( new Vector4( 1, 1, 1, 1 ) ); rubberSquare.updateShader(); } );
	rubberSquare.addBubbleListener( EventDispatcher._hoverLeaveEvent, (IEvent e) => { rubberSquare.setEffectRGBT( RendererHolder.DefaultRGBT ); rubberSquare.updateShader(); } );

	rubberSquare.TransformDataComponent.ApplyChanges();
	myRubberSquares.Add( rubberSquare );
	return rubberSquare;
}

DragDelegate createXDragDelegate( int index )
{
	// Each drag clamps the step so that divider index stays between its neighbours. It then moves
	// the handle and shifts the same amount from segment next to segment index, keeping their sum.
	// Example: positions -4, -2, 1, 4 with a drag of +5 on index 1 give newPos 3, which clamps to
	// a step of 3 and lands at 1. Only indices 1 and 2 get handles, so prev and next stay within 0
	// to 3.
	return ( Vector3 modifyValueOn, BaseObject controlledBo ) => {
		int prev = index - 1;
		int next = index + 1;
		modifyValueOn.y = 0;
		float newPos = positionsX[index] + modifyValueOn.x;
		if ( newPos < positionsX[prev] ) {
			modifyValueOn.x = positionsX[prev] - positionsX[index];
		} else if ( newPos > positionsX[next] ) {
			modifyValueOn.x = positionsX[next] - positionsX[index];
		}

		positionsX[index] += modifyValueOn.x;

		controlledBo.moveTo( modifyValueOn );

		myWidthsOnOriginals[index] += modifyValueOn.x;
		myWidthsOnOriginals[next] -= modifyValueOn.x;

		myPreview._sys_setMultilineInfo( myWidthsOnOriginals, myHeightsOnOriginals );

		// The last divider's UV is measured from the far edge as 1 minus the last segment's share
		// of the original window width; other dividers use their own segment's share.
		if ( next == protoInputUVx.Length - 1 ) { //test for last
			protoInputUVx[index] = 1 - (myWidthsOnOriginals[next] / myOriginal.getWindowWidth());
		} else {
			protoInputUVx[index] = myWidthsOnOriginals[index] / myOriginal.getWindowWidth();
		}

		myPreview._sys_setMultilineUVs( protoInputUVx, protoInputUVy );

		myPreview.applyModifications();
	};
}

DragDelegate createYDragDelegate( int index )
{
	// Vertical counterpart of createXDragDelegate, working on positionsY, the heights and the
	// window height.
	return ( Vector3 modifyValueOn, BaseObject controlledBo ) => {
		int prev = index - 1;
		int next = index + 1;
		modifyValueOn.x = 0;

		float newPos = positionsY[index] + modifyValueOn.y;
		if ( newPos < positionsY[prev] ) {
			modifyValueOn.y = positionsY[prev] - positionsY[index];
		} else if ( newPos > positionsY[next] ) {
			modifyValueOn.y = positionsY[next] - positionsY[index];
		}

		positionsY[index] += modifyValueOn.y;

		controlledBo.moveTo( modifyValueOn );

		myHeightsOnOriginals[index] += modifyValueOn.y;
		myHeightsOnOriginals[next] -= modifyValueOn.y;

		myPreview._sys_setMultilineInfo( myWidthsOnOriginals, myHeightsOnOriginals );

		if ( next == protoInputUVy.Length - 1 ) { //test for last
			protoInputUVy[index] = 1 - (myHeightsOnOriginals[next] / myOriginal.getWindowHeight());
		} else {
			protoInputUVy[index] = myHeightsOnOriginals[index] / myOriginal.getWindowHeight();
		}
		myPreview._sys_setMultilineUVs( protoInputUVx, protoInputUVy );

		myPreview.applyModifications();
	};
}

/// <summary>
/// Assigning a different handle recolours the previous one black and the new one red; assigning the
/// same handle does nothing. OpenEditor and clear write mySelectedPoint directly, which skips this
/// recolouring.
/// </summary>
MeshAnimator selectedPoint { get { return mySelectedPoint; } set { if ( mySelectedPoint == value ) { return; } if ( mySelectedPoint != null ) { mySelectedPoint.RGBT = new Vector4( 0, 0, 0, 1 ); mySelectedPoint.updateShader(); } mySelectedPoint = value; if ( mySelectedPoint != null ) { mySelectedPoint.RGBT = new Vector4( 1, 0, 0, 1 ); mySelectedPoint.updateShader(); } } }
MeshAnimator mySelectedPoint;

public void OpenEditor( MeshAnimator meshAnimator )
{
	var sizePanel = SizePanel.GetInstance();
	// The size panel's visibility is saved here and restored by Hide.
	myOldPanelActive = sizePanel.isActive();
	sizePanel.setActive( true );
	mySelectedPoint = null;
	myOpened = true;
	myMeshAnimator = meshAnimator;
	var levelObject = LevelObject.getLevelObject();
	myLevelObjectPosition = levelObject.transform.position;
	// The level position is saved and the level is moved to x 0, y 0 with its z kept, so Hide can
	// put it back.
	levelObject.transform.position = new Vector3( 0, 0, myLevelObjectPosition.z );
	// Two separate copies are built from the registry under the edited animator's name, and only
	// the preview takes the edited multiline settings.
	myOriginal = AnimatorRegistry.createFromJson<MeshAnimator>( myMeshAnimator.getName() );
	myOriginal.setSequence( myMeshAnimator.getCurrentSequenceIndex() );
	myOriginal.addCollider( null );
	myOriginal.setCalcVars( null );
	myPreview = AnimatorRegistry.createFromJson<MeshAnimator>( myMeshAnimator.getName() );
	myPreview.setSequence( myMeshAnimator.getCurrentSequenceIndex() );
	myPreview.addCollider( null );
	myPreview.setCalcVars( null );
	myPreview._sys_setMultilineAs( myMeshAnimator );
	sizePanel.RefreshForSelection( myPreview.getEntity() );
	myWidthsOnOriginals = myPreview.myWidths;
	myHeightsOnOriginals = myPreview.myHeights;
	protoInputUVx = myPreview.InputUVx;
	protoInputUVy = myPreview.InputUVy;

	// Cloning leaves the UV arrays intact while positions are converted to level space as uv *
	// window size + AABB min. Example: uv 0.25, width 8 and minX -4 give -2.
	positionsX = (float[]) protoInputUVx.Clone();
	positionsY = (float[]) protoInputUVy.Clone();


	var aabb = myOriginal.calculateFrameAABB();
	float minX = aabb.min.x, minY = aabb.min.y;
	for (int i = 0; i < positionsX.Length; i++) {
		positionsX[i] = positionsX[i] * myOriginal.getWindowWidth() + minX;
	}
	for (int i = 0; i < positionsY.Length; i++) {
		positionsY[i] = positionsY[i] * myOriginal.getWindowHeight() + minY;
	}

	// The fog is a white pixel scaled 100 times, with a grey, nearly opaque background child
	// offset 3 in z, and it registers its collider for hover.
	myFogObject = AnimatorRegistry.createFromJson<MeshAnimator>( SystemStrings.strsyswhitepixel );
	var boBackground = AnimatorRegistry.createFromJson<MeshAnimator>( SystemStrings.strsyswhitepixel );
	boBackground.HSBA = new Vector4( 0, 0, 0, 0.95f );
	boBackground.RGBT = new Vector4( 0.5f, 0.5f, 0.5f, 1 );
	boBackground.updateShader();
	myFogObject.addChild( boBackground, new Vector3( 0, 0, 3 ) );
	myFogObject.name = "FogObject";
	levelObject.addChild( myFogObject );
	myFogObject.IgnoredChildForResize = true;
	myFogObject.HSBA = new Vector4( 0, 0, 0, 0 );
	myFogObject.updateShader();
	myFogObject.setSequence( 0 );
	myFogObject.TransformDataComponent.SetScale( 100.0f, 100.0f );
	myFogObject.TransformDataComponent.SetZ( Z_FOR_FOG );
	myFogObject.TransformDataComponent.ApplyChanges();
	myFogObject.registerForUpdates();
	myFogObject.registerHoverCollider( myFogObject.getCollider() );

	levelObject.addChild(
		myOriginal,
		new Vector3( 0, 0, myFogObject.transform.localPosition.z - 0.1f ),
		false );
	levelObject.addChild(
		myPreview,
		new Vector3( 0, 0, myFogObject.transform.localPosition.z - 0.1f ),
		false );

	Vector3 scale = myOriginal.transform.localScale;
	scale *= LevelObject.levelScale;
	myOriginal.transform.localScale = scale;
	myPreview.transform.localScale = scale;

	Vector3 pos = myOriginal.transform.position;
	pos.x = 0;
	pos.y = 0;
	myOriginal.transform.position = pos;

	// The preview sits 2.2 window heights above the original, and both use the level-scaled local
	// scale.
	pos.y = myOriginal.getWindowHeight() * 2.2f;
	myPreview.transform.position = pos;

	// Vertical handles for dividers 1 and 2 sit below the original's frame, 0.2 apart, each
	// trailing a red line along Y; the next loop places horizontal handles to the left with lines
	// along X.
	for (int i = 1; i <= 2; i++) {
		var handle = createRubberSquare( i, false );
		handle.TransformDataComponent.SetPositionXYZ( positionsX[i], aabb.min.y - ( 0.2f * i ), handle.transform.localPosition.z );
		handle.TransformDataComponent.ApplyChanges();

		var line = LineClass.build( Color.red, 1.0f, new Vector3( 0, 0, -10 ), new Vector3( 0, 10000, -10 ), 0.01f, levelObject );
		handle.addChild( line );
	}

	for (int i = 1; i <= 2; i++) {
		var handle = createRubberSquare( i, true );
		handle.TransformDataComponent.SetPositionXYZ( aabb.min.x - ( 0.2f * i ), positionsY[i], handle.transform.localPosition.z );
		handle.TransformDataComponent.ApplyChanges();

		var line = LineClass.build( Color.red, 1, new Vector3( 0, 0, -10 ), new Vector3( 10000, 0, -10 ), 0.01f, levelObject );
		handle.addChild( line );
	}

	// Keeps handle sizes in step with later level-scale changes.
	GameContext.eventRouter.registerListener<LevelObject.LevelScaleChangedEvent>(
		LevelScaleChanged );
}

void clear(  )
{
	mySelectedPoint = null;

	for (int i = 0; i < myRubberSquares.Count; i++) {
		myRubberSquares[i].destroy();
	}

	myRubberSquares.Clear();

	myOriginal.destroy();
	myOriginal = null;

	myPreview.destroy();
	myPreview = null;
}

public
void Show( BaseObject baseObject, ContextMenuControl contextMenu )
{
	if ( myOpened ) {
		contextMenu.addButtonItem(
			"Применить и Выйти из редактора",
			4.0f, 0.28f,
			cb => {
				myMeshAnimator._sys_setMultilineInfo( myWidthsOnOriginals, myHeightsOnOriginals );
				myMeshAnimator._sys_setMultilineUVs( protoInputUVx, protoInputUVy );
				// The new window size is the sum of all segments. Example: widths 1, 2, 3, 2 give
				// a window width of 8.
				float largestX = 0, largestY = 0;
				for (int i = 0; i < myWidthsOnOriginals.Length; i++) {
					largestX += myWidthsOnOriginals[i];
				}
				for (int i = 0; i < myHeightsOnOriginals.Length; i++) {
					largestY += myHeightsOnOriginals[i];
				}
				myMeshAnimator.setWindowWidth( largestX );
				myMeshAnimator.setWindowHeight( largestY );
				myMeshAnimator.applyModifications();
				Hide();
				contextMenu.destroy();
			} );

		contextMenu.addButtonItem(
			"Выйти из редактора",
			4.0f, 0.28f,
			cb => {
				Hide();
				contextMenu.destroy();
			} );
	} else {
		contextMenu.addButtonItem(
			"Редактировать мультилайн",
			4.0f, 0.28f,
			cb => {
				// Casts baseObject, so this item expects a MeshAnimator.
				EditorController.EditMeshAnimator( (MeshAnimator) baseObject );
				contextMenu.destroy();
			} );
	}
}

public
void Hide(  )
{
	// Undoes OpenEditor: it restores the panel and the level position, releases this editor, and
	// destroys the fog, handles, original and preview. The edited animator itself is left
	// unchanged.
	var sizePanel = SizePanel.GetInstance();
	sizePanel.setActive( myOldPanelActive );
	LevelObject.getLevelObject().transform.position = myLevelObjectPosition;
	EditorController.ReleaseEditor( this );
	myFogObject.destroy();
	clear();
	myMeshAnimator = null;
	myOpened = false;
	sizePanel.RefreshForSelection( null );
}

public
void update(  ) {}
}
}
