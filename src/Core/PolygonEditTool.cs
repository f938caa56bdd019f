/*
 * Lets the user edit a MeshPolygon's points in the editor. BeginEditing hides the polygon fill and
 * covers the level with a large transparent overlay (myFogObject) that takes clicks and keys. It
 * also gives each point a draggable handle: clicking the overlay inserts a point, Delete removes
 * the selected one, and dragging moves one. Hide tears this down and destroys the polygon's entity
 * if it has fewer than three points.
 */
using App;
using Components;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.leveleditor;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace Core
{
	public class PolygonEditTool : IContextMenuHost
	{
		private MeshAnimator myFogObject;
		private MeshPolygon myMeshPolygon;
		private bool myOpened;
		private PolyPoint mySelectedPoint;
		private Vector2 myStartDDPoint;

		public bool CanOpenFor(BaseObject baseObject)
		{
			// Exact type match, so subclasses of MeshPolygon are not offered the editor.
			return typeof(MeshPolygon) == baseObject.GetType();
		}

		public void Dismiss()
		{
		}

		/// <summary>
		/// Point positions are local to the polygon: the handle's world position minus the
		/// polygon's 2D position. Example: a handle at (5, 3) on a polygon at (2, 1) gives point
		/// (3, 1).
		/// </summary>
		private DragDelegate CreateDragDelegate(MeshPolygon meshPolygon, PolyPoint polyPoint)
		{
			return delegate(Vector3 position, BaseObject draggedObject)
			{
				draggedObject.moveTo(position);
				SetSelectedPoint(polyPoint);
				polyPoint.Position = (Vector2)draggedObject.transform.position - meshPolygon.TransformDataComponent.GetPosition2D();
				meshPolygon.applyModifications();
			};
		}

		/// <summary>
		/// One delegate records the point's world position in myStartDDPoint. The other, when the
		/// polygon is no longer valid, moves the point and its handle back to that recorded
		/// position.
		/// </summary>
		private MeshAnimator CreateRubberSquare(MeshPolygon meshPolygon, PolyPoint polyPoint)
		{
			MeshAnimator rubberSquare = null;
			rubberSquare = MeshAnimator.createRubberSquare(myFogObject, CreateDragDelegate(meshPolygon, polyPoint), delegate
			{
				myStartDDPoint = polyPoint.Position + meshPolygon.TransformDataComponent.GetPosition2D();
			}, delegate
			{
				if (!meshPolygon.valid())
				{
					Vector2 position = meshPolygon.TransformDataComponent.GetPosition2D();
					polyPoint.Position = myStartDDPoint - position;
					meshPolygon.applyModifications();
					position = default(Vector2);
					rubberSquare.TransformDataComponent.SetPosition(new Vector3(myStartDDPoint.x + position.x, myStartDDPoint.y + position.y, myFogObject.transform.position.z - 0.1f));
					rubberSquare.TransformDataComponent.ApplyChanges();
				}
			});
			return rubberSquare;
		}

		public PolyPoint SelectedPoint()
		{
			return mySelectedPoint;
		}

		/// <summary>
		/// The previously selected handle is tinted black and the new one red; passing the selected
		/// point again does nothing, and null only clears the selection.
		/// </summary>
		public void SetSelectedPoint(PolyPoint polyPoint)
		{
			if (mySelectedPoint == polyPoint)
			{
				return;
			}
			if (mySelectedPoint != null)
			{
				mySelectedPoint.RubberSquare.RGBT = new Vector4(0f, 0f, 0f, 1f);
				mySelectedPoint.RubberSquare.updateShader();
			}
			mySelectedPoint = polyPoint;
			if (mySelectedPoint != null)
			{
				mySelectedPoint.RubberSquare.RGBT = new Vector4(1f, 0f, 0f, 1f);
				mySelectedPoint.RubberSquare.updateShader();
			}
		}

		public void BeginEditing(MeshPolygon meshPolygon)
		{
			// Selection is cleared because handles from an earlier session no longer exist.
			mySelectedPoint = null;
			myOpened = true;
			myMeshPolygon = meshPolygon;
			myMeshPolygon.ShowGizmoLines = true;
			myMeshPolygon.setAlpha(0f);
			myMeshPolygon.updateShader();
			myFogObject = AnimatorRegistry.createFromJson<MeshAnimator>(ni.game.logic.SystemStrings.strsyswhitepixel, false, false, null, null, null, false, false);
			ni.game.based.LevelObject.getLevelObject().addChild(myFogObject, default(Vector3));
			myFogObject.IgnoredChildForResize = true;
			myFogObject.HSBA = new Vector4(0f, 0f, 0f, 0f);
			myFogObject.updateShader();
			myFogObject.setSequence(0, SequenceSwitchType.Normal);
			// A 100 by 100 scale makes the overlay large enough to catch clicks anywhere on the
			// polygon's surroundings.
			myFogObject.TransformDataComponent.SetScale(100f, 100f);
			myFogObject.TransformDataComponent.SetZ(EntityTransform.CalculateZ(50, 0f));
			myFogObject.TransformDataComponent.ApplyChanges();
			myFogObject.registerForUpdates();
			// The hover collider is what lets the overlay receive the click and key listeners
			// below.
			myFogObject.registerHoverCollider(myFogObject.getCollider(), null);
			for (int i = 0; i < meshPolygon.getPointsCount(); i++)
			{
				PolyPoint polyPoint = meshPolygon.getPoint(i);
				AddPointHandle(meshPolygon, polyPoint);
			}
			myFogObject.setBubbleListener(ni.ui.EventDispatcher._leftClickEvent, delegate
			{
				Vector2 vector = GameContext.MainCamera.ScreenToWorldPoint(ni.ui.WindowManager.getMousePoint());
				// The mouse's world point is made local to the polygon before insertion, the same
				// way CreateDragDelegate computes positions.
				PolyPoint insertedPoint = meshPolygon.insertPoint(vector - meshPolygon.TransformDataComponent.GetPosition2D());
				AddPointHandle(meshPolygon, insertedPoint);
				meshPolygon.applyModifications();
				SetSelectedPoint(insertedPoint);
			});
			myFogObject.listenEvents(delegate(ni.ui.KeyDownEvent keyEvent)
			{
				// Handles are removed only if removePoint succeeds. The handle is kept before the
				// selection is cleared, because SetSelectedPoint(null) drops the only other path
				// to it.
				if (keyEvent.myKeyCode == KeyCode.Delete && SelectedPoint() != null && meshPolygon.removePoint(SelectedPoint()))
				{
					MeshAnimator rubberSquare = SelectedPoint().RubberSquare;
					BaseObject.staticDestroy(SelectedPoint().LineRenderer, 0f);
					SetSelectedPoint(null);
					rubberSquare.destroy();
					meshPolygon.applyModifications();
				}
			});
			meshPolygon.applyModifications();
		}

		private void AddPointHandle(MeshPolygon meshPolygon, PolyPoint polyPoint)
		{
			Vector2 vector = default(Vector2);
			// The polygon's world position is what turns local point positions into world handle
			// positions.
			vector = meshPolygon.transform.position;
			MeshAnimator rubberSquare = CreateRubberSquare(meshPolygon, polyPoint);
			polyPoint.RubberSquare = rubberSquare;
			rubberSquare.enableDD(true);
			rubberSquare.setBubbleListener(ni.ui.EventDispatcher._leftClickEvent, delegate
			{
				SetSelectedPoint(polyPoint);
			});
			ni.game.based.LevelObject.getLevelObject().addChild(rubberSquare, default(Vector3));
			rubberSquare.name = "rubber square";
			rubberSquare.TransformDataComponent.SetLocalPosition(false);
			Vector2 position = polyPoint.Position;
			// The handle is placed in world space, so it sits 0.1 before the overlay's world z (the
			// level's z added to the overlay's own) and is hit before it.
			rubberSquare.TransformDataComponent.SetPosition(new Vector3(position.x + vector.x, position.y + vector.y, myFogObject.transform.position.z - 0.1f));
			rubberSquare.TransformDataComponent.ApplyChanges();
		}

		/// <summary>
		/// While editing, the menu offers an item that calls Hide; otherwise it offers one that
		/// opens this polygon through EditorController. Either item destroys the menu after acting.
		/// </summary>
		public void Show(BaseObject baseObject, ContextMenuControl contextMenu)
		{
			if (myOpened)
			{
				contextMenu.addButtonItem("Выйти из редактора", 4f, 0.28f, delegate
				{
					Hide();
					contextMenu.destroy();
				});
			}
			else
			{
				contextMenu.addButtonItem("Редактировать полигон", 4f, 0.28f, delegate
				{
					EditorController.EditMeshPolygon((MeshPolygon)baseObject);
					contextMenu.destroy();
				});
			}
		}

		/// <summary>
		/// Restores the polygon's half-transparent fill and hides gizmo lines. Clearing myOpened
		/// makes Show offer the edit item again.
		/// </summary>
		public void Hide()
		{
			EditorController.ReleaseEditor(this);
			myFogObject.destroy();
			myMeshPolygon.removeRubberSquares();
			myMeshPolygon.setAlpha(0.5f);
			myMeshPolygon.updateShader();
			myMeshPolygon.ShowGizmoLines = false;
			// A polygon with fewer than three points has no area, so its entity is removed from
			// the level.
			if (myMeshPolygon.getPointsCount() < 3)
			{
				CheatManager.getLevelEditor().destroyObject(myMeshPolygon.getEntity());
			}
			myMeshPolygon = null;
			myOpened = false;
		}

		public void update()
		{
		}
	}
}
