/*
 * Provides an editor for drawing and reshaping the terrain polygons and connectors held by one
 * TerrainPolygons container. OpenEditor builds the side panel on its first call, forces magnet
 * snapping on, and lays a large, nearly invisible fog object over the level; clicks that reach the
 * fog go to leftClickHandler, which acts according to myMode. In Pen mode each click adds a point
 * to myPolyPoints, with a handle and a preview line. Clicking the first handle (polygons) or the
 * last handle (connectors) passes the points to createPolygon or createConnector, which register
 * the new part through buildNewPolygon. SelectPolygon puts draggable handles on an existing part's
 * points, and Hide removes the editing objects and restores the previous magnet setting.
 */
using System.Collections.Generic;
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using ni.ui;
using ni.ui.controls;
using UnityEngine;
using ni.utils.str;
using ni.terrain;
using ni.leveleditor;
using ni.game.logic;
using ni.events;
using App;
using AnimatorPartsEditor;
using Animation2;
using Spots;

namespace Core
{
	public class TerrainPolygonEditor : IContextMenuHost
	{
		/// <summary>
		/// None makes leftClickHandler ignore fog clicks. Pen draws a new shape. AddPoint inserts
		/// into the part selected in the panel. RemovePoint is handled by clicks on existing-point
		/// handles, not by the fog.
		/// </summary>
		public enum Mode
		{
			None,
			Pen,
			AddPoint,
			RemovePoint
		}

		private TerrainEditorPanel myEditorPanel;

		/// <summary>
		/// Points of the shape being drawn, in level units (offset from the level object, divided
		/// by levelScale), until createPolygon or createConnector makes them container-relative and
		/// clears the list.
		/// </summary>
		private readonly List<PolyPoint> myPolyPoints = new List<PolyPoint>();
		/// <summary>
		/// Click catcher that covers the level while the editor is open. It is created by
		/// OpenEditor and destroyed by Hide.
		/// </summary>
		private MeshAnimator myFogObject;
		/// <summary>
		/// Every handle currently shown. Each handle's destroy handler removes it from this list,
		/// so the list holds only live handles.
		/// </summary>
		private readonly List<MeshAnimator> myRubberSquares = new List<MeshAnimator>();
		/// <summary>
		/// Finished segments of the shape in progress. myCurrentLine is the segment still attached
		/// to the mouse.
		/// </summary>
		private readonly List<Line> myLines = new List<Line>();
		private TerrainPolygons myTerrainPolygons;
		private bool myOpened;
		/// <summary>
		/// Magnet setting saved by OpenEditor before it forces magnet on; Hide puts it back.
		/// </summary>
		private bool myOldMagnet;
		private Mode myMode;

		private Line myCurrentLine;

		/// <summary>
		/// The highlighted handle's point, drawn white; selectPoint turns the previous one black.
		/// </summary>
		private PolyPoint mySelectedPoint;

		/// <summary>
		/// World position of a handle at drag start, used to roll back a drag that leaves the
		/// polygon invalid.
		/// </summary>
		private Vector2 myStartDDPoint;

		/// <summary>
		/// Creates a draggable handle for an existing point of meshPolygon. The first callback
		/// moves the point, the second records the start position, and the third undoes the drag if
		/// the shape ends up invalid.
		/// </summary>
		private void addRubberSquare(BaseObject meshPolygon, PolyPoint polyPoint, int number)
		{
			// Declared before assignment so the callbacks below can capture the handle itself.
			MeshAnimator rubberSquare = null;
			rubberSquare = MeshAnimator.createRubberSquare(LevelObject.getLevelObject(), (Vector3 startPosition, BaseObject baseObject) =>
			{
				// Locked or hidden parts ignore drags entirely.
				if (myTerrainPolygons.isLocked(meshPolygon) || myTerrainPolygons.isHidden(meshPolygon))
				{
					return;
				}
				baseObject.moveTo(startPosition);
				selectPoint(polyPoint);
				Vector3 newPolyPointPosition = baseObject.transform.position;
				// Converts the handle's world position into polygon-local units, e.g. handle at
				// (5,3), polygon at (1,1), levelScale 2 gives point (2,1).
				polyPoint.Position = (newPolyPointPosition - meshPolygon.transform.position) / LevelObject.levelScale;
				meshPolygon.applyModifications();
			}, () => { myStartDDPoint = rubberSquare.transform.position; }, () =>
			{
				// Only a TerrainPolygon can be invalid. In that case the point goes back to the
				// drag-start position and the handle is moved back to match.
				if (!this.isMeshPolygonValid(meshPolygon))
				{
					polyPoint.Position = (myStartDDPoint - (Vector2)meshPolygon.transform.position) / LevelObject.levelScale;
					meshPolygon.applyModifications();
					rubberSquare.TransformDataComponent.SetPosition(new Vector3(myStartDDPoint.x,
						myStartDDPoint.y, myFogObject.transform.localPosition.z - 0.1f));
					rubberSquare.TransformDataComponent.ApplyChanges();
				}
			});
			myRubberSquares.Add(rubberSquare);
			// Keeps myRubberSquares in step when a handle is destroyed elsewhere, for example
			// after a point is removed.
			rubberSquare.addDestroyHandler(() => { myRubberSquares.Remove(rubberSquare); }, null);
			polyPoint.RubberSquare = rubberSquare;
			rubberSquare.name = number.ToString();
			// Point local position plus the polygon's offset from the level object in level units,
			// e.g. point (2,1), polygon at (3,3), level at (1,1), scale 2 gives (3,2).
			Vector2 positionByMagnetPP = polyPoint.Position + (Vector2)(meshPolygon.transform.position - LevelObject.getLevelObject().transform.position) / LevelObject.levelScale;
			rubberSquare.TransformDataComponent.SetPosition(new Vector3(positionByMagnetPP.x, positionByMagnetPP.y, myFogObject.transform.localPosition.z - 0.1f));
			rubberSquare.TransformDataComponent.ApplyChanges();
			rubberSquare.setBubbleListener(EventDispatcher._leftClickEvent, evt =>
			{
				if (myTerrainPolygons.isLocked(meshPolygon) || myTerrainPolygons.isHidden(meshPolygon))
				{
					return;
				}
				selectPoint(polyPoint);
				// RemovePoint acts on the part selected in the panel, using the point that
				// selectPoint has just set. If that part's removePoint returns false, nothing is
				// destroyed.
				if (myMode == Mode.RemovePoint)
				{
					int polygonIndex = myEditorPanel.GetSelectedItem();
					IReadOnlyList<BaseObject> polygons = myTerrainPolygons.getPolygons();
					// A negative index means nothing is selected. The upper bound also guards
					// against a stale selection.
					if (polygonIndex >= 0 && polygons.Count > 0 && polygonIndex < polygons.Count)
					{
						BaseObject polygon = polygons[polygonIndex];
						if (myTerrainPolygons.isLocked(polygon))
						{
							return;
						}
						if (removePoint(polygon, getSelectedPolyPoint()))
						{
							// Drops the point's line, selection and handle before the part
							// rebuilds its mesh without the point.
							BaseObject.staticDestroy(getSelectedPolyPoint().LineRenderer, 0f);
							selectPoint(null);
							rubberSquare.destroy();
							polygon.applyModifications();
						}
					}
				}
			});
			rubberSquare.addBubbleListener(EventDispatcher._hoverEnterEvent, evt =>
			{
				// Hover tint is white while the shape is valid and red when a TerrainPolygon is
				// invalid.
				rubberSquare.setEffectRGBT(isMeshPolygonValid(meshPolygon) ? new Vector4(1f, 1f, 1f, 1f) : new Vector4(1f, 0f, 0f, 1f));
				rubberSquare.updateShader();
			});
			rubberSquare.addBubbleListener(EventDispatcher._hoverLeaveEvent, evt =>
			{
				rubberSquare.setEffectRGBT(RendererHolder.DefaultRGBT);
				rubberSquare.updateShader();
			});
		}

		private PolyPoint getSelectedPolyPoint() { return mySelectedPoint; }

		/// <summary>
		/// Selecting the current point again does nothing. Passing null just clears the highlight.
		/// Every selected point must have a RubberSquare.
		/// </summary>
		private void selectPoint(PolyPoint polyPoint)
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
				mySelectedPoint.RubberSquare.RGBT = new Vector4(1f, 1f, 1f, 1f);
				mySelectedPoint.RubberSquare.updateShader();
			}
		}

		/// <summary>
		/// Exact type comparison, so subclasses of TerrainPolygons are not accepted.
		/// </summary>
		public bool CanOpenFor(BaseObject baseObject)
		{
			return typeof(TerrainPolygons) == baseObject.GetType();
		}

		/// <summary>
		/// Toggles only the panel's visibility. Mode, handles and fog remain as they are.
		/// </summary>
		public void Dismiss()
		{
			myEditorPanel.setActive(!myEditorPanel.isActive());
		}

		/// <summary>
		/// The panel and the level-scale listener are created only on the first call, so later
		/// calls reuse them. Each call creates a new fog object, which Hide destroys.
		/// </summary>
		public void OpenEditor(TerrainPolygons clickedTerrainPolygons)
		{
			if (myEditorPanel == null)
			{
				myEditorPanel = BaseObject.createObject<TerrainEditorPanel>();
				myEditorPanel.SetEditor(this);
				WindowManager.park(myEditorPanel);
				myEditorPanel.setWindowWidth(2.4f);
				myEditorPanel.setWindowHeight(7f);
				myEditorPanel.layout();
				myEditorPanel.name = "TerrainPolygonsEditorPanel";
				myEditorPanel.setWindowX(0f);
				myEditorPanel.setWindowY(0f);
				myEditorPanel.enableDD(true);
				// Restores the panel position last stored by saveDDPosition, or 0 if none was
				// stored.
				myEditorPanel.TransformDataComponent.SetX(LevelEditorConfig.GetFloat("TerrainPolygonEditorPanelPositionX", 0f));
				myEditorPanel.TransformDataComponent.SetY(LevelEditorConfig.GetFloat("TerrainPolygonEditorPanelPositionY", 0f));
				myEditorPanel.TransformDataComponent.ApplyChanges();
				myEditorPanel.setDDListeners(null, null, () => { this.saveDDPosition(); });
				GameContext.eventRouter.registerListener<LevelObject.LevelScaleChangedEvent>((evt) => { onLevelScaleChange(evt); });
			}
			myEditorPanel.ClearSelection();
			myEditorPanel.setActive(true);
			// Reset without recoloring, since ClearRubberSquares or Hide is expected to have
			// removed the old handles.
			mySelectedPoint = null;
			myOpened = true;
			myOldMagnet = LevelObject.magnet;
			LevelObject.magnet = true;
			myTerrainPolygons = clickedTerrainPolygons;
			myEditorPanel.updateData(clickedTerrainPolygons);

			// The outer fog object has alpha 0. Its child, placed 60 deeper in z, is black at half
			// alpha and shades the level behind the editing layer.
			myFogObject = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.strsyswhitepixel);
			var fogWrapperObject = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.strsyswhitepixel);
			fogWrapperObject.HSBA = new Vector4(0, 0, 0, 0.5f);
			fogWrapperObject.RGBT = new Vector4(0, 0, 0, 1f);
			fogWrapperObject.updateShader();
			myFogObject.addChild(fogWrapperObject, new Vector3(0, 0, 60f));
			myFogObject.name = "FogObject";
			LevelObject.getLevelObject().addChild(myFogObject, Vector3.zero);
			myFogObject.IgnoredChildForResize = true;
			myFogObject.HSBA = new Vector4(0, 0, 0, 0f);
			myFogObject.updateShader();
			myFogObject.setSequence(0); //white pixel anim
			// Scaled 100 times so its collider catches clicks across the view that miss every
			// handle.
			myFogObject.TransformDataComponent.SetScale(100f, 100f);
			myFogObject.TransformDataComponent.SetZ(TerrainPolygons.Z_FOR_FOG);
			myFogObject.TransformDataComponent.ApplyChanges();
			myFogObject.registerForUpdates();
			myFogObject.registerHoverCollider(myFogObject.getCollider());
			
			// A set, not an add, so repeated registration cannot stack click handlers.
			myFogObject.setBubbleListener(EventDispatcher._leftClickEvent,leftClickHandler);
		}

		/// <summary>
		/// Iterates backwards because each destroy handler removes its handle from this list during
		/// the loop. The final Clear removes any remaining entries.
		/// </summary>
		public void ClearRubberSquares()
		{
			mySelectedPoint = null;
			for (int i = myRubberSquares.Count - 1; i >= 0; i--)
			{
				myRubberSquares[i].destroy();
			}
			myRubberSquares.Clear();
		}

		/// <summary>
		/// Dispatches on the concrete part type and returns null for any other type.
		/// </summary>
		private PolyPoint insertPoint(BaseObject baseObject, Vector2 position)
		{
			var polygon = baseObject as TerrainPolygon;
			if (polygon != null)
			{
				return polygon.insertPoint(position);
			}
			var connector = baseObject as TerrainConnector;
			if (connector != null)
			{
				return connector.insertPoint(position);
			}
			return null;
		}

		/// <summary>
		/// Returns false for objects that are neither a polygon nor a connector.
		/// </summary>
		private bool removePoint(BaseObject baseObject, PolyPoint polyPoint)
		{
			var polygon = baseObject as TerrainPolygon;

			if (polygon != null)
			{
				return polygon.removePoint(polyPoint);
			}
			var connector = baseObject as TerrainConnector;
			return connector != null && connector.removePoint(polyPoint);
		}

		/// <summary>
		/// One handle per point, named by the point's index.
		/// </summary>
		private void addRubberSquares(BaseObject baseObject)
		{
			var polygon = baseObject as TerrainPolygon;
			if (polygon != null)
			{
				for (int i = 0; i < polygon.getPointsCount(); i++)
				{
					var polyPoint = polygon.getPoint(i);
					this.addRubberSquare(polygon, polyPoint, i);
				}
				return;
			}
			var connector = baseObject as TerrainConnector;
			if (connector != null)
			{
				for (int i = 0; i < connector.getPointsCount(); i++)
				{
					var polyPoint = connector.getPoint(i);
					this.addRubberSquare(connector, polyPoint, i);
				}
			}
		}

		/// <summary>
		/// Delegates to the part's own removeRubberSquares rather than to myRubberSquares.
		/// </summary>
		public void RemoveRubberSquares(BaseObject baseObject)
		{
			var polygon = baseObject as TerrainPolygon;
			if (polygon != null)
			{
				polygon.removeRubberSquares();
				return;
			}
			var connector = baseObject as TerrainConnector;
			if (connector != null)
			{
				connector.removeRubberSquares();
			}
		}

		/// <summary>
		/// Only polygons have gizmo lines, so connectors are ignored.
		/// </summary>
		public void SetShowGizmo(BaseObject polygon, bool show)
		{
			var terrainPolygon = polygon as TerrainPolygon;
			if (terrainPolygon != null)
			{
				terrainPolygon.ShowGizmoLines = show;
			}
		}

		/// <summary>
		/// Anything other than a TerrainPolygon, including connectors, counts as valid.
		/// </summary>
		private bool isMeshPolygonValid(BaseObject baseObject)
		{
			var terrainPolygon = baseObject as TerrainPolygon;
			if (terrainPolygon == null)
			{
				return true;
			}
			return terrainPolygon.valid();
		}

		/// <summary>
		/// Creates the container on first use when the editor has none, labels it "terrain", and
		/// adds its entity to the current layer. It then adds the part with the panel's terrain
		/// type, refreshes the list, and selects the new last item.
		/// </summary>
		private void buildNewPolygon(BaseObject baseObject)
		{
			if (myTerrainPolygons == null)
			{
				myTerrainPolygons = TerrainPolygonsClass.build();
				myTerrainPolygons.getEntity().getComponent<BlackboardComponent>(BlackboardComponent.index).AddLabel(Str.create("terrain"));
				myTerrainPolygons.name = "terrain";
				myTerrainPolygons.IgnoredChildForResize = true;
				myTerrainPolygons.TransformDataComponent.SetAutoUpdate(true);
				myTerrainPolygons.registerForUpdates();
				((EELevelObject)(object)LevelObject.getLevelObject()).addEntity(LayerManager.GetCurrentLayer(), myTerrainPolygons.getEntity());
				myTerrainPolygons.TransformDataComponent.ApplyChanges();
				myTerrainPolygons.transform.localScale = new Vector3(1, 1, 1);
			}
			myTerrainPolygons.addPolygon(baseObject);
			myTerrainPolygons.setTerrainType(baseObject, myEditorPanel.GetTerrainMode());
			myEditorPanel.updateData(myTerrainPolygons);
			myEditorPanel.SelectItem(myTerrainPolygons.getPolygons().Count - 1);
			CheatManager.getLevelEditor().objectCreated(myTerrainPolygons.getEntity());
		}

		/// <summary>
		/// Preview lines are destroyed first, so each point's LineRenderer reference is cleared
		/// before the points are handed to the new polygon.
		/// </summary>
		private void createPolygon()
		{
			removeLines();
			var newPoly = AnimatorRegistry.createFromJson<TerrainPolygon>(SystemStrings.strsyswhitepixel);
			newPoly.setSequence(0); //white pixel anim
			// Container position, or zero when no container exists yet, because buildNewPolygon
			// will create one at the origin.
			Vector2 polyPosition = myTerrainPolygons != null ? myTerrainPolygons.TransformDataComponent.GetPosition2D() : Vector2.zero;
			for (int i = 0; i < myPolyPoints.Count; i++)
			{
				PolyPoint polyPoint = myPolyPoints[i];
				polyPoint.Position -= polyPosition;
				polyPoint.LineRenderer = null;
			}
			newPoly.addPoints(myPolyPoints);
			newPoly.setEditorMode(true, myEditorPanel.GetTerrainMode());
			newPoly.applyModifications();
			myPolyPoints.Clear();
			buildNewPolygon(newPoly);
			// Local z is the gizmo depth minus the container z, so the two add up to the gizmo
			// depth. For example, a gizmo depth of 2 and a container z of 0.5 give a local z of
			// 1.5.
			newPoly.TransformDataComponent.SetZ(TerrainPolygons.Z_FOR_GIZMO - myTerrainPolygons.TransformDataComponent.GetZ());
			newPoly.TransformDataComponent.ApplyChanges();
			myEditorPanel.SelectItem(myTerrainPolygons.getPolygons().Count - 1);
		}

		/// <summary>
		/// Makes the collected points container-relative the same way as createPolygon, then builds
		/// a connector from them.
		/// </summary>
		private void createConnector()
		{
			Vector2 polyPosition = myTerrainPolygons != null ? myTerrainPolygons.TransformDataComponent.GetPosition2D() : Vector2.zero;
			for (int i = 0; i < myPolyPoints.Count; i++)
			{
				myPolyPoints[i].Position -= polyPosition;
			}

			var terrainConnector = TerrainConnectorClass.build(myPolyPoints);
			myPolyPoints.Clear();
			myCurrentLine.getLineRenderer().SetPosition(1, new Vector3(0, 0, TerrainPolygons.Z_FOR_GIZMO));
			removeLines();
			buildNewPolygon(terrainConnector);
			terrainConnector.transform.localScale = Vector3.one;
			terrainConnector.TransformDataComponent.ApplyChanges();
			terrainConnector.applyModifications();
			myEditorPanel.SelectItem(myTerrainPolygons.getPolygons().Count - 1);
		}

		/// <summary>
		/// Mouse position in level units: world point minus the level position, divided by
		/// levelScale. For example, world (7,5), level at (1,1), scale 2 gives (3,2).
		/// </summary>
		private void leftClickHandler(IEvent e)
		{
			Vector2 gamePosition = (Vector2)GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());
			var levelObject = LevelObject.getLevelObject();
			var levelObjectPosition = (Vector2)levelObject.transform.localPosition;
			gamePosition -= levelObjectPosition;
			gamePosition = gamePosition / LevelObject.levelScale;
			int polygonsCount = 0;
			if (myTerrainPolygons != null)
			{
				polygonsCount = myTerrainPolygons.getPolygons().Count;
			}

			switch (myMode)
			{
				case Mode.Pen:
					// When a new shape starts, the selected part's handles are removed so they do
					// not overlap the new points.
					if (polygonsCount > 0 && myPolyPoints.Count == 0)
					{
						int polygonIndex = myEditorPanel.GetSelectedItem();
						if (polygonIndex >= 0 && polygonIndex < polygonsCount)
						{
							BaseObject polygon = myTerrainPolygons.getPolygons()[polygonIndex];
							RemoveRubberSquares(polygon);
						}
					}
					if (LevelObject.magnet)
					{
						gamePosition = BaseObject.positionByMagnet(gamePosition.x, gamePosition.y);
					}
					// Rejects a click whose new segment would cross an earlier segment, and a
					// click that repeats an existing point.
					if (!isLineIntersectsTheOldPolygon(gamePosition) || checkIsPointAlreadyExists(myPolyPoints, gamePosition))
					{
						return;
					}
					var polyPoint = new PolyPoint(gamePosition);
					// The line that followed the mouse from the previous point now ends at the new
					// point and becomes a finished segment.
					if (myPolyPoints.Count > 0)
					{
						myCurrentLine.getLineRenderer().SetPosition(1, new Vector3(polyPoint.Position.x, polyPoint.Position.y, TerrainPolygons.Z_FOR_GIZMO));
						myLines.Add(myCurrentLine);
					}
					myPolyPoints.Add(polyPoint);

					Vector3 positionByMagnet = new Vector3(polyPoint.Position.x, polyPoint.Position.y, TerrainPolygons.Z_FOR_GIZMO);
					
					// Size 0.2 matches the base size that onLevelScaleChange divides by
					// levelScale.
					var rubberSquare = MeshAnimator.createRubberSquare(levelObject, 0.2f);
					rubberSquare.addBubbleListener(EventDispatcher._hoverEnterEvent, evt =>
					{
						// The tint is white when a click here would close the shape. A polygon
						// needs at least 3 points and the first handle; a connector needs at least
						// 2 points and the last handle.
						bool terrainConnectorValid = myEditorPanel.GetTerrainMode() != TerrainType.Connector && myPolyPoints.Count >= 3 && myPolyPoints.IndexOf(polyPoint) == 0;
						bool connectorValid = myEditorPanel.GetTerrainMode() == TerrainType.Connector && myPolyPoints.Count >= 2 && myPolyPoints.IndexOf(polyPoint) == myPolyPoints.Count - 1;
						if (terrainConnectorValid || connectorValid)
						{
							rubberSquare.setEffectRGBT(new Vector4(1f, 1f, 1f, 1f));
						}
						else
						{
							rubberSquare.setEffectRGBT(new Vector4(1f, 0f, 0f, 1f));
						}
						rubberSquare.updateShader();
					});
					rubberSquare.addBubbleListener(EventDispatcher._hoverLeaveEvent, evt =>
					{
						rubberSquare.setEffectRGBT(RendererHolder.DefaultRGBT);
						rubberSquare.updateShader();
					});
					myRubberSquares.Add(rubberSquare);
					rubberSquare.addDestroyHandler(() => { myRubberSquares.Remove(rubberSquare); }, null);
					polyPoint.RubberSquare = rubberSquare;
					// The new current line starts and ends at the new point. update then stretches
					// its end toward the mouse.
					myCurrentLine = LineClass.build(Color.magenta, 1f, positionByMagnet,
						new Vector3(polyPoint.Position.x, polyPoint.Position.y), 0.02f);
					levelObject.addChild(myCurrentLine, Vector3.zero);
					myCurrentLine.transform.localScale = new Vector3(1, 1, 1);
					myCurrentLine.setColor(Color.red, 1f);
					polyPoint.LineRenderer = myCurrentLine.getLineRenderer();

					rubberSquare.setBubbleListener(EventDispatcher._leftClickEvent, evt =>
					{
						bool terrainConnectorValid = myEditorPanel.GetTerrainMode() != TerrainType.Connector && myPolyPoints.Count >= 3 && myPolyPoints.IndexOf(polyPoint) == 0;
						bool connectorValid = myEditorPanel.GetTerrainMode() == TerrainType.Connector && myPolyPoints.Count >= 2 && myPolyPoints.IndexOf(polyPoint) == myPolyPoints.Count - 1;
						// Stops the fog from also receiving this click and adding a point on top
						// of the handle.
						evt.setStopPropagation(true);
						if (terrainConnectorValid)
						{
							createPolygon();
							// Drops the click listener so this handle cannot finish the shape a
							// second time.
							rubberSquare.clearBubbleListeners(EventDispatcher._leftClickEvent);
						}
						else if (connectorValid)
						{
							createConnector();
							rubberSquare.clearBubbleListeners(EventDispatcher._leftClickEvent);
						}
					});
					rubberSquare.name = "rubber square";
					rubberSquare.TransformDataComponent.SetPosition(new Vector3(gamePosition.x, gamePosition.y, myFogObject.transform.localPosition.z - 0.1f));
					rubberSquare.TransformDataComponent.ApplyChanges();
					break;
				// Makes the click container-relative, snaps it when magnet is on, skips
				// duplicates, and then inserts the point through the part.
				case Mode.AddPoint:
					int polygonIndex2 = myEditorPanel.GetSelectedItem();
					if (polygonIndex2 >= 0 && polygonIndex2 < polygonsCount)
					{
						// The chosen item may be a TerrainPolygon or a TerrainConnector, both terrain parts.
						BaseObject terrainPolygon = myTerrainPolygons.getPolygons()[polygonIndex2];
						ITerrainPart terrainPart = terrainPolygon as ITerrainPart;
						if (myTerrainPolygons.isLocked(terrainPolygon) || myTerrainPolygons.isHidden(terrainPolygon))
						{
							return;
						}
						Vector2 pointPosition = gamePosition - myTerrainPolygons.TransformDataComponent.GetPosition2D();
						if (LevelObject.magnet)
						{
							pointPosition = BaseObject.positionByMagnet(pointPosition.x, pointPosition.y);
						}
						if (pointExistsIn(terrainPart, pointPosition))
						{
							return;
						}
						var insertedPoint = insertPoint(terrainPolygon, pointPosition);
						// The handle is named by the point count after insertion.
						addRubberSquare(terrainPolygon, insertedPoint, terrainPart.getPointsCount());
						terrainPolygon.applyModifications();
					}
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Unity's Vector2 equality tolerates tiny float differences, so snapped positions compare
		/// reliably.
		/// </summary>
		private bool pointExistsIn(ITerrainPart terrainPart, Vector2 position)
		{
			for (int i = terrainPart.getPointsCount() - 1; i >= 0; i--)
			{
				if (terrainPart.getPoint(i).Position == position)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The same duplicate check, applied to the shape still being drawn.
		/// </summary>
		private bool checkIsPointAlreadyExists(IReadOnlyList<PolyPoint> points, Vector2 position)
		{
			for (int i = points.Count - 1; i >= 0; i--)
			{
				if (points[i].Position == position)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// While editing, the menu offers only the item that exits the editor. Otherwise it offers
		/// the item that opens this container for editing.
		/// </summary>
		public void Show(BaseObject baseObject, ContextMenuControl contextMenu)
		{
			if (myOpened)
			{
				contextMenu.addButtonItem("Выйти из редактора", 4, 0.28f, button =>
				{
					Hide();
					contextMenu.destroy();
				});
				return;
			}
			contextMenu.addButtonItem("Редактировать террейн", 4, 0.28f, button =>
			{
				EditorController.EditTerrainPolygons((TerrainPolygons) baseObject);
				contextMenu.destroy();
			});
		}

		/// <summary>
		/// Must follow OpenEditor, since it uses the panel and fog. An empty container is
		/// destroyed; otherwise it gets a collider, and terrain collision is set from config,
		/// defaulting to enabled.
		/// </summary>
		public void Hide()
		{
			if (myTerrainPolygons != null)
			{
				if (myTerrainPolygons.getPolygons().Count == 0)
				{
					CheatManager.getLevelEditor().destroyObject(myTerrainPolygons.getEntity());
				}
				else
				{
					myTerrainPolygons.addCollider();
					LevelEditorContextMenu.SetTerrainColliderEnabled(LevelEditorConfig.GetBool("EnableTerrainCollider", true));
				}
			}
			StopEditing();
			myEditorPanel.setActive(false);
			EditorController.ReleaseEditor(this);
			myFogObject.destroy();
			myTerrainPolygons = null;
			myOpened = false;
			LevelObject.magnet = myOldMagnet;
		}

		/// <summary>
		/// Destroys finished segments and the live one, and nulls myCurrentLine so update stops
		/// moving it.
		/// </summary>
		private void removeLines()
		{
			for (int i = 0; i < myLines.Count; i++)
			{
				myLines[i].destroy();
			}
			myLines.Clear();
			if (myCurrentLine != null)
			{
				myCurrentLine.destroy();
				myCurrentLine = null;
			}
		}

		/// <summary>
		/// Returns to Mode None and discards the unfinished shape: its lines, all handles and the
		/// collected points.
		/// </summary>
		public void StopEditing()
		{
			this.SetMode(Mode.None);
			myEditorPanel.ResetModeButtons();
			this.removeLines();
			this.ClearRubberSquares();
			myPolyPoints.Clear();
			BaseObject.staticDestroy(myCurrentLine, 0f);
		}

		public void SetMode(Mode mode) {
			this.myMode = mode;
		}

		public Mode GetMode() { return this.myMode; }

		/// <summary>
		/// Keeps the preview line's loose end on the mouse, in the same level units as
		/// leftClickHandler. It uses the terrain type's color when a click would be accepted and
		/// red otherwise.
		/// </summary>
		public void update()
		{
			if (myCurrentLine != null)
			{
				Vector2 gamePosition = (Vector2)GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());
				var currentLevelObject = LevelObject.getLevelObject();
				gamePosition -= (Vector2)currentLevelObject.transform.localPosition;
				gamePosition /= LevelObject.levelScale;
				myCurrentLine.getLineRenderer().SetPosition(1, new Vector3(gamePosition.x, gamePosition.y, TerrainPolygons.Z_FOR_GIZMO));
				if (isEndPolygon(gamePosition))
				{
					myCurrentLine.setColor(TerrainManager.getColorByMode(myEditorPanel.GetTerrainMode()), 1f);
				}
				else
				{
					myCurrentLine.setColor(Color.red, 1f);
				}
			}
		}

		/// <summary>
		/// True when hovering the first handle with more than 2 points, or when hovering the fog
		/// where the next segment would cross nothing.
		/// </summary>
		private bool isEndPolygon(Vector2 position)
		{
			if (myPolyPoints.Count > 2 && GameContext.windowManager.HoveredObject == myPolyPoints[0].RubberSquare)
			{
				return true;
			}
			if (GameContext.windowManager.HoveredObject == myFogObject && isLineIntersectsTheOldPolygon(position))
			{
				return true;
			}
			return false; 
		}

		/// <summary>
		/// Returns true when the segment from the last point to gamePosition crosses no earlier
		/// segment. With 2 or fewer points it always returns true.
		/// </summary>
		private bool isLineIntersectsTheOldPolygon(Vector2 gamePosition)
		{
			if (myPolyPoints.Count <= 2)
			{
				return true;
			}
			if (!MeshPolygon.hasIntersectedSegments(myPolyPoints, myPolyPoints[myPolyPoints.Count - 1].Position, gamePosition))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Building and WaterBuilding share a color, and any unlisted type falls back to
		/// myNoneColor.
		/// </summary>
		public static Vector4 GetTypeColor(TerrainType terrainType)
		{
			switch (terrainType)
			{
				case TerrainType.Single:
					return mySingleColor;
				case TerrainType.Building:
				case TerrainType.WaterBuilding:
					return myBuildingColor;
				case TerrainType.DecorBuilding:
					return myDecorBuildingColor;
				case TerrainType.Exclude:
					return myExcludeColor;
				case TerrainType.Water:
					return myWaterColor;
				case TerrainType.Connector:
					return myConnectorColor;
				default:
					return myNoneColor;
			}
		}

		/// <summary>
		/// Handles are always cleared first, so an out-of-range index or a locked or hidden part
		/// leaves no handles shown.
		/// </summary>
		public void SelectPolygon(int index)
		{
			this.ClearRubberSquares();
			IReadOnlyList<BaseObject> polygons = myTerrainPolygons.getPolygons();
			if (polygons.Count == 0 || index < 0 || index >= polygons.Count)
			{
				return;
			}
			BaseObject polygon = polygons[index];
			if (myTerrainPolygons.isLocked(polygon) || myTerrainPolygons.isHidden(polygon))
			{
				return;
			}
			this.addRubberSquares(polygon);
		}

		/// <summary>
		/// Recolors only the lines of the shape being drawn, not those of existing parts.
		/// </summary>
		public void SetPointsColor(TerrainType terrainType)
		{
			for (int i = 0; i < myPolyPoints.Count; i++)
			{
				LineRenderer lineRenderer = myPolyPoints[i].LineRenderer;
				if (lineRenderer != null)
				{
					lineRenderer.material.color = TerrainManager.getColorByMode(terrainType);
				}
			}
		}

		private static readonly Vector4 mySingleColor = StringUtils.vector4FromColor(TerrainManager.mySingleColor);

		private static readonly Vector4 myBuildingColor = StringUtils.vector4FromColor(TerrainManager.myBuildingColor);

		private static readonly Vector4 myDecorBuildingColor = StringUtils.vector4FromColor(TerrainManager.myDecorBuildingColor);

		private static readonly Vector4 myExcludeColor = StringUtils.vector4FromColor(TerrainManager.myExcludeColor);

		private static readonly Vector4 myWaterColor = StringUtils.vector4FromColor(TerrainManager.myWaterColor);
		
		private static readonly Vector4 myConnectorColor = StringUtils.vector4FromColor(TerrainManager.myConnectorColor);

		private static readonly Vector4 myNoneColor = StringUtils.vector4ColorFromHex("");

		/// <summary>
		/// Stored on drag end and read back the first time OpenEditor builds the panel.
		/// </summary>
		private void saveDDPosition()
		{
			LevelEditorConfig.SetFloat("TerrainPolygonEditorPanelPositionX", myEditorPanel.TransformDataComponent.GetX(), true);
			LevelEditorConfig.SetFloat("TerrainPolygonEditorPanelPositionY", myEditorPanel.TransformDataComponent.GetY(), true);
		}
		
		/// <summary>
		/// Keeps handles the same size on screen: 0.2 divided by levelScale, e.g. scale 2 gives
		/// 0.1.
		/// </summary>
		private void onLevelScaleChange(LevelObject.LevelScaleChangedEvent messageData)
		{
			for (int i = myRubberSquares.Count - 1; i >= 0; i--)
			{
				MeshAnimator rectResizer = myRubberSquares[i];
				float newScale = 0.2f / LevelObject.levelScale;
				rectResizer.transform.localScale = new Vector3(newScale, newScale, 1f);
			}
		}
	}
}
