/*
 * Edits the bounds polygons of one mesh animator. Open moves the level to the origin, hangs the
 * animator under a grey fog backdrop, clones its stored bounds registry and builds one PolygonPart
 * per registry item. Hide undoes this and calls AnimatorRegistry.loadRegistry. Clicks on the fog
 * reach createPolygon. In Pen mode each click stages a point in myPolyPoints with a preview line
 * and a rubber square, until the first point is clicked again with at least three points staged.
 * In AddPoint mode a click inserts a point into the selected polygon. myPolyPoints is a shared
 * staging buffer that BuildPolygon consumes and clears, and update must run every frame so the
 * open preview line follows the mouse.
 */
using System.Collections.Generic;
using ni.ui.controls;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using UnityEngine;
using ni.ui;
using ni.utils.str;
using ni.utils.mesh;
using ni.animation;
using App;
using AnimatorPartsEditor;
using Collections;
using Components;

namespace Core
{
    /// <summary>
    /// Implements IContextMenuHost so that Show can add enter and exit entries to an object's
    /// context menu.
    /// </summary>
    public class BoundsEditor : IContextMenuHost {
		/// <summary>
		/// Sequence name written into every registry item that makeNewItem creates.
		/// </summary>
		private static readonly Str str_sysSequenceName = Str.create("system_all");
		/// <summary>
		/// Depths from CalculateZ: the fog uses layer 50 and the axis and preview lines use layer
		/// 51.
		/// </summary>
		private static readonly float Z_FOR_FOG = EntityTransform.CalculateZ(50, 0f);
		private static readonly float Z_FOR_GIZMO = EntityTransform.CalculateZ(51, 0f);

		public enum Mode {
            None,
            Pen,
			AddPoint,
            RemovePoint
        }

        private AnimatorPartsPanel myEditorPanel;

        // серая заливка вокруг панелей
        private MeshAnimator myFogObject;
        private MeshAnimator myMeshAnimator;

        /// <summary>
        /// Staging buffer for points that are not yet part of a polygon. Pen clicks,
        /// AddCirclePolygon and the load and clone paths fill it, and BuildPolygon empties it.
        /// </summary>
        private readonly List<PolyPoint> myPolyPoints = new List<PolyPoint>();
        /// <summary>
        /// Every live handle, kept so ClearRubberSquares can destroy them all and the scale
        /// listener can resize them.
        /// </summary>
        private readonly List<MeshAnimator> myRubberSquares = new List<MeshAnimator>();
        /// <summary>
        /// Finished pen preview segments; myCurrentLine is the segment still following the mouse.
        /// </summary>
        private readonly List<Line> myLines = new List<Line>();

        private readonly AuxLayers myLayers = new AuxLayers();
        /// <summary>
        /// Order matches the editor panel's item indices, so GetSelectedItem indexes straight into
        /// this list.
        /// </summary>
        private readonly List<BaseObject> myPolygons = new List<BaseObject>();
        /// <summary>
        /// Part type for each polygon, read by GetPartType and replaced by SetPartType.
        /// </summary>
        private readonly HashMap<BaseObject, PartTypeEnum> myPartTypes = new HashMap<BaseObject, PartTypeEnum>(false, "");

        private bool myOpened;
        private Mode myMode = Mode.None;

        private Line myCurrentLine;
		private BoundsRegistry myBoundsRegistry;

		/// <summary>
		/// World position of a dragged handle when the drag began, used by the cancel callback to
		/// put the point back.
		/// </summary>
		private Vector2 myStartDDPoint;

        public BoundsRegistry GetBoundsRegistry() {
			return myBoundsRegistry;
		}

        public IReadOnlyList<BaseObject> GetPolygons() {
			return myPolygons;
		}

        /// <summary>
        /// Passes the item itself to BuildPolygon, so no new registry item is added.
        /// BuildPolygonForItemIndex and AddCirclePolygon add one through makeNewItem instead.
        /// </summary>
        public PolygonPart LoadPolygonFromItem(BoundsRegistryItem item){
			List<PolyPoint> points = item.getPoints();
			myPolyPoints.Clear();
			for (int i = 0; i < points.Count; i++) {
				myPolyPoints.Add(points[i]);
			}
			return BuildPolygon(item.getPartType(), item);
		}

		/// <summary>
		/// Creates the draggable handle for one point of an existing polygon and wires drag,
		/// cancel, click and hover handling to that point.
		/// </summary>
		private void setRubberSquare(PolygonPart meshPolygon, PolyPoint polyPoint) {
			MeshAnimator rubberSquare = null;
			rubberSquare = MeshAnimator.createRubberSquare(LevelObject.getLevelObject(),
				delegate(Vector3 loc, BaseObject baseObj) {
				// Handles of locked or hidden polygons ignore dragging.
				if(myLayers.isLocked(meshPolygon) || myLayers.isHidden(meshPolygon)){return ;}
				baseObj.moveTo((Vector2)loc);
					SetSelectedPoint(polyPoint);
					// Converts the handle's world offset from the polygon into polygon-local units
					// by dividing by the level scale.
					Vector2 meshPos = (Vector2)((baseObj.transform.position - meshPolygon.transform.position) /
					                            LevelObject.levelScale);
					// Auto polygons show their handles at half height (see the placement below),
					// so y is doubled on the way back. For example, a handle dragged to local y 3
					// stores point y 6.
					if (meshPolygon.isAuto()) {
						polyPoint.Position = new Vector2(meshPos.x, meshPos.y * 2);
					}
					else {
						polyPoint.Position = meshPos;
					}

					meshPolygon.applyModifications();
				},
				delegate {
					// onDragStartCallback
					myStartDDPoint = rubberSquare.transform.position;
				}, delegate {
					// onDragCancelCallback
					if (meshPolygon.valid() == false) {
						Vector2 meshPos = (myStartDDPoint - (Vector2)meshPolygon.transform.position) /
						                  LevelObject.levelScale;
						if (meshPolygon.isAuto()) {
							polyPoint.Position = new Vector2(meshPos.x, meshPos.y * 2);
						}
						else {
							polyPoint.Position = meshPos;
						}

						meshPolygon.applyModifications();
						// Handles sit 0.1 in z in front of the fog so they receive hover and
						// clicks before the backdrop.
						rubberSquare.TransformDataComponent.SetPosition(
							new Vector3(myStartDDPoint.x, myStartDDPoint.y,
								myFogObject.transform.localPosition.z - 0.1f));
						rubberSquare.TransformDataComponent.ApplyChanges();
					}
				});

			myRubberSquares.Add(rubberSquare);
			polyPoint.RubberSquare = rubberSquare;
			rubberSquare.name = "rubber square";
			// Point position plus the polygon's offset from the level object, divided by level
			// scale. For example, a point at (1,2), a polygon offset of (4,0) and scale 2 give
			// (3,2).
			Vector2 positionToUse = polyPoint.Position +
			                        ((Vector2)(meshPolygon.transform.position - LevelObject.getLevelObject().transform.position) /
			                        LevelObject.levelScale);
			// Auto polygons halve y, so the point (2,4) gets its handle at y 2. This is the
			// inverse of the doubling in the drag callback.
			if (meshPolygon.isAuto()) {
				rubberSquare.TransformDataComponent.SetPosition(new Vector3(positionToUse.x, positionToUse.y / 2f,
					myFogObject.transform.localPosition.z - 0.1f));
			}
			else {
				rubberSquare.TransformDataComponent.SetPosition(new Vector3(positionToUse.x, positionToUse.y,
					myFogObject.transform.localPosition.z - 0.1f));
			}

			rubberSquare.TransformDataComponent.ApplyChanges();
			// A left click selects the point. In RemovePoint mode it then removes the selected
			// point from the polygon chosen in the panel, unless that polygon is locked.
			rubberSquare.setBubbleListener(EventDispatcher._leftClickEvent, delegate {
				SetSelectedPoint(polyPoint);
				if (myMode == Mode.RemovePoint) {
					int partIndex = myEditorPanel.GetSelectedItem();
					List<BaseObject> polygons = myPolygons;
					if (partIndex >= 0 && polygons.Count > 0 && partIndex < polygons.Count) {
						BaseObject baseObject = polygons[partIndex];
						if (myLayers.isLocked(baseObject) == true) {
							return;
						}

						// The line renderer and handle are destroyed only when removePoint reports
						// success, so a refused removal leaves everything in place.
						if (userRemovePoint(baseObject, GetSelectedPoint())) {
							BaseObject.staticDestroy(GetSelectedPoint().LineRenderer, 0f);
							SetSelectedPoint(null);
							myRubberSquares.Remove(rubberSquare);
							rubberSquare.destroy();
							baseObject.applyModifications();
						}
					}
				}
			});

			// The hover tint shows polygon validity: white while the polygon is valid, red
			// otherwise. Leaving the handle restores the default tint.
			rubberSquare.addBubbleListener(EventDispatcher._hoverEnterEvent, delegate {
				if (isBoundsValid(meshPolygon)) {
					rubberSquare.setEffectRGBT(new Vector4(1, 1, 1, 1));
				}
				else {
					rubberSquare.setEffectRGBT(new Vector4(1f, 0, 0, 1));
				}

				rubberSquare.updateShader();
			});
			rubberSquare.addBubbleListener(EventDispatcher._hoverLeaveEvent, delegate {
				rubberSquare.setEffectRGBT(RendererHolder.DefaultRGBT);
				rubberSquare.updateShader();
			});
		}

		private PolyPoint mySelectedPoint;

		public PolyPoint GetSelectedPoint() {
			return mySelectedPoint;
		}

		/// <summary>
		/// Setting the point that is already selected does nothing. Otherwise the old handle turns
		/// black and the new one white. Any non-null point passed in needs a RubberSquare.
		/// </summary>
		public void SetSelectedPoint(PolyPoint value) {
			if (mySelectedPoint == value) {
				return;
			}

			if (mySelectedPoint != null) {
				mySelectedPoint.RubberSquare.RGBT = new Vector4(0f, 0f, 0f, 1f);
				mySelectedPoint.RubberSquare.updateShader();
			}

			mySelectedPoint = value;
			if (mySelectedPoint != null) {
				mySelectedPoint.RubberSquare.RGBT = new Vector4(1f, 1f, 1f, 1f);
				mySelectedPoint.RubberSquare.updateShader();
			}
		}

		/// <summary>
		/// Exact type comparison, so subclasses of MeshAnimator cannot open the editor.
		/// </summary>
		public bool CanOpenFor(BaseObject baseObject) {
			return baseObject.GetType() == (typeof(MeshAnimator));
		}

		/// <summary>
		/// Only toggles the panel's visibility; the editing session stays open.
		/// </summary>
		public void Dismiss() {
			myEditorPanel.setActive(!myEditorPanel.isActive());
		}

		private Line myLine0, myLine1;
		private Vector3 myLevelObjectPosition;

		/// <summary>
		/// Saves the level object's position for Hide and moves the level to the origin, keeping
		/// its z.
		/// </summary>
		public void Open(Str path, int animationID, int cameraIndex) {
			LevelObject levelObject = LevelObject.getLevelObject();
			
			
			myLevelObjectPosition = levelObject.transform.position;
			
			levelObject.transform.position = new Vector3(0, 0, myLevelObjectPosition.z);
			
			MeshAnimator meshAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(path, false);
			meshAnimator.setSequence(animationID, SequenceSwitchType.Normal);
			meshAnimator.setCameraIndex(cameraIndex);
			// The axis lines, the panel and the level-scale listener are created only on the first
			// Open and are reused afterwards.
			if (myEditorPanel == null) {
				myLine0 = LineClass.build(Color.white, 1f, new Vector3(-10000f, 0, Z_FOR_GIZMO),
					new Vector3(10000f, 0, Z_FOR_GIZMO), 0.01f,
					levelObject);
				myLine1 = LineClass.build(Color.white, 1f, new Vector3(0, -10000f, Z_FOR_GIZMO),
					new Vector3(0, 10000f, Z_FOR_GIZMO), 0.01f,
					levelObject);

				myEditorPanel = BoundsEditing.BoundsEditor.SetEditor(this);
				GameContext.eventRouter.registerListener<LevelObject.LevelScaleChangedEvent>(levelScaleChandedEvent);
			}

			myLine0.setActive(true);
			myLine1.setActive(true);

			myEditorPanel.ClearSelection();
			myEditorPanel.setActive(true);

			mySelectedPoint = null;
			myOpened = true;
			myMeshAnimator = meshAnimator;
			createBgr(LevelObject.getLevelObject());

			myFogObject.addChild(meshAnimator, new Vector3(0, 0, 2), false);

			// The stored registry is cloned so that edits stay local until SaveBoundsRegistry
			// writes them back.
			myBoundsRegistry = AnimatorRegistry.getBoundsRegistry(myMeshAnimator.getName().String);
			if (myBoundsRegistry == null) {
				myBoundsRegistry = new BoundsRegistry();
			}
			else {
				myBoundsRegistry = myBoundsRegistry.clone();
				// Each loaded item becomes a polygon; BuildPolygon selects each new one in turn,
				// so the last item ends up selected.
				for (int i = 0; i < myBoundsRegistry.itemsCount(); i++) {
					BoundsRegistryItem item = myBoundsRegistry.getItem(i);
					LoadPolygonFromItem(item);
				}
			}


			myEditorPanel.InitializeSequenceControls();
			myEditorPanel.updateData(myLayers, myBoundsRegistry);


			// The animator is scaled by the level scale and centred at x,y 0, matching the level's
			// move to the origin.
			Vector3 localScale = meshAnimator.transform.localScale;
			localScale *= LevelObject.levelScale;
			meshAnimator.transform.localScale = localScale;

			Vector3 position = meshAnimator.transform.position;
			position.x = 0;
			position.y = 0;
			meshAnimator.transform.position = position;

			// Clicks that reach the fog start or extend polygons through createPolygon.
			myFogObject.setBubbleListener(EventDispatcher._leftClickEvent, createPolygon);

			LevelEditorMainWindow.myMainPanel.GetSelectedCategory();
		}

		/// <summary>
		/// The fog is a white pixel scaled to 100 by 100 at Z_FOR_FOG, with a grey child at alpha
		/// 0.95. Its hover collider lets canPlaceRubber tell when the mouse is over empty backdrop.
		/// </summary>
		private void createBgr(LevelObject levelObject) {
			myFogObject = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.strsyswhitepixel, false);
			
			BaseObject background = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.strsyswhitepixel, false);
			background.HSBA = new Vector4(0, 0, 0, 0.95f);
			background.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 1);
			background.updateShader();
			myFogObject.addChild(background, new Vector3(0, 0, 3), false);
			myFogObject.name = "FogObject";
			levelObject.addChild(myFogObject);

			myFogObject.IgnoredChildForResize = true;
			myFogObject.HSBA = new Vector4(0, 0, 0, 0);
			myFogObject.updateShader();
			myFogObject.setSequence(0, SequenceSwitchType.Normal);
			myFogObject.TransformDataComponent.SetScale(100f, 100f);
			myFogObject.TransformDataComponent.SetZ(Z_FOR_FOG);
			myFogObject.TransformDataComponent.ApplyChanges();
			myFogObject.registerForUpdates();
			myFogObject.registerHoverCollider(myFogObject.getCollider());
		}

		/// <summary>
		///		Destroy Rubber Squares
		/// </summary>
		public void ClearRubberSquares() {
			// The selection is dropped without restoring its shader, because the handle carrying
			// it is about to be destroyed.
			mySelectedPoint = null;
			for (int i = 0; i < myRubberSquares.Count; i++) {
				myRubberSquares[i].destroy();
			}

			myRubberSquares.Clear();
		}

		/// <summary>
		/// Returns null when the object is not a PolygonPart.
		/// </summary>
		private PolyPoint userInsertPoint(BaseObject baseObject, Vector2 localPosition) {
			PolygonPart polygonPart = baseObject as PolygonPart;
			if (polygonPart != null) {
				return polygonPart.insertPoint(localPosition);
			}

			return null;
		}

		/// <summary>
		/// Returns false when the object is not a PolygonPart.
		/// </summary>
		private bool userRemovePoint(BaseObject baseObject, PolyPoint polyPoint) {
			PolygonPart polygonPart = baseObject as PolygonPart;
			return (polygonPart!=null)?polygonPart.removePoint(polyPoint):false;
		}

		/// <summary>
		/// Gives every point of the polygon its own draggable handle.
		/// </summary>
		private void updateSelection(BaseObject baseObject) {
			PolygonPart polygonPart = baseObject as PolygonPart;

			if (polygonPart != null) {
				for (int index = 0; index < polygonPart.getPointsCount(); index++) {
					PolyPoint polyPoint = polygonPart.getPoint(index);
					setRubberSquare(polygonPart, polyPoint);
				}
			}
		}

		public void RemoveRubberSquares(BaseObject baseObject) {
			PolygonPart polyPolygonPart = baseObject as PolygonPart;
			if (polyPolygonPart != null) {
				polyPolygonPart.removeRubberSquares();
			}
		}

		public void SetShowGizmoLines(BaseObject baseObject, bool visible) {
			PolygonPart polyPolygonPart = baseObject as PolygonPart;
			if (polyPolygonPart != null) {
				polyPolygonPart.ShowGizmoLines = visible;
			}
		}

		/// <summary>
		/// Objects that are not polygons count as valid.
		/// </summary>
		private bool isBoundsValid(BaseObject baseObject) {
			PolygonPart polygonPart = baseObject as PolygonPart;
			if (polygonPart != null) {
				return polygonPart.valid();
			}

			return true;
		}


		/// <summary>
		/// Parents the polygon to the animator one unit lower in z, records it with its part type,
		/// refreshes the panel and selects it as the last entry.
		/// </summary>
		private void createNewMesh(BaseObject baseObject, PartTypeEnum partType) {
			myMeshAnimator.addChild(baseObject, new Vector3(0, 0, -1));
			baseObject.TransformDataComponent.ApplyChanges();
			myPolygons.Add(baseObject);
			myPartTypes.Put(baseObject, partType);
			myEditorPanel.updateData(myLayers, myBoundsRegistry);
			myEditorPanel.SelectItem(myPolygons.Count - 1);
		}

		/// <summary>
		/// The item is added to the registry at once, before any polygon exists for it.
		/// </summary>
		private BoundsRegistryItem makeNewItem(int cameraIndex) {
			var item = new BoundsRegistryItem();
			item.setCameraIndexForAuto(cameraIndex);
			item.setSequence(str_sysSequenceName);
			item.setPartType(myEditorPanel.PartMode);
			myBoundsRegistry.addItem(item);

			return item;
		}

		public PolygonPart BuildPolygonForItemIndex(PartTypeEnum partType, List<PolyPoint> points, int cameraIndex) {
			myPolyPoints.Clear();
			for (int i = 0; i < points.Count; i++) {
				myPolyPoints.Add(points[i]);
			}

			return BuildPolygon(partType, makeNewItem(cameraIndex));
		}

		/// <summary>
		/// Pen preview lines are destroyed first. The staged points then lose their LineRenderer
		/// references, since those lines no longer exist.
		/// </summary>
		public PolygonPart BuildPolygon(PartTypeEnum partType, BoundsRegistryItem item) {
			
			destroyLines();
			PolygonPart meshPolygon =
				PolygonPartClass.build(SystemStrings.strsyswhitepixel, false);
			meshPolygon.setSequence(0, SequenceSwitchType.Normal);
			
			meshPolygon.addBoundsRegistryItem(item);
			meshPolygon.setAuto(item.isAuto());
			
			for (int i = 0; i < myPolyPoints.Count; i++) {
				myPolyPoints[i].LineRenderer = null;
			}
			
			// The staged points are copied into a fresh list that the item and the polygon share,
			// because myPolyPoints is cleared below.
			List<PolyPoint> polyPoints = new List<PolyPoint>();
			for (int i = 0; i < myPolyPoints.Count; i++) {
				polyPoints.Add(myPolyPoints[i]);
			}

			item.setPoints(polyPoints);
			
			meshPolygon.setPoints(polyPoints);
			meshPolygon.setEditorMode(true, BoundsPolygonUtils.getColorByMode(partType));

			meshPolygon.applyModifications();
			myPolyPoints.Clear();
			createNewMesh(meshPolygon, partType);
			myEditorPanel.SelectItem(myPolygons.Count - 1);
			
			return meshPolygon;
		}

		/// <summary>
		/// The cloned item is appended at the end of the registry, and its polygon becomes the last
		/// entry in the list.
		/// </summary>
		public PolygonPart CloneBoundsItemPolygon(int index) {
			BoundsRegistryItem source = myBoundsRegistry.getItem(index).clone();
			myBoundsRegistry.addItem(source);
			return LoadPolygonFromItem(source);
		}

		/// <summary>
		/// Stages 8 vertices of a radius-0.5 circle with y halved, giving an ellipse 1 wide and 0.5
		/// tall; for example, vertex (0, 0.5) becomes (0, 0.25). The argument is used as the camera
		/// index of the new item.
		/// </summary>
		public void AddCirclePolygon(int index) {
			List<Vector3> pointsList = new List<Vector3>(8);
			MeshUtils.createCircleMeshVertexes(8, 0.5f, pointsList);
			for (int i = 0; i < pointsList.Count; i++) {
				Vector3 vector3 = pointsList[i];
				myPolyPoints.Add(new PolyPoint(new Vector2(vector3.x, vector3.y / 2)));
			}

			BuildPolygon(myEditorPanel.PartMode, makeNewItem(index));
		}

		/// <summary>
		/// Mouse to level-local units: screen to world, minus the level position, divided by scale.
		/// For example, world (3,1) with the level at (1,1) and scale 2 gives (1,0).
		/// </summary>
		private void createPolygon(IEvent e) {
			Vector2 pos = GameContext.MainCamera.ScreenToWorldPoint((WindowManager.getMousePoint()));
			LevelObject levelObject = LevelObject.getLevelObject();
			Vector2 vector2 = levelObject.transform.localPosition;
			pos -= vector2;
			pos /= LevelObject.levelScale;

			int polygonsCount = 0;
			if (myMeshAnimator != null) {
				polygonsCount = myPolygons.Count;
			}

			switch (myMode) {
				case Mode.Pen: {
					// Starting a new pen outline hides the handles of the selected polygon.
					if (polygonsCount > 0 && myPolyPoints.Count == 0) {
						int selectedIndex = myEditorPanel.GetSelectedItem();
						if (selectedIndex >= 0 && selectedIndex < polygonsCount) {
							BaseObject meshP = myPolygons[selectedIndex];
							RemoveRubberSquares(meshP);
						}
					}

					if (LevelObject.magnet == true) {
						pos = BaseObject.positionByMagnet(pos.x, pos.y);;	
					}

					// Clicks are ignored when the segment from the last staged point would cross
					// an earlier segment.
					if (checkIntersection(pos) == false) {
						return;
					}

					PolyPoint polyPoint = new PolyPoint(pos);

					// The previous open line is pinned at the new point and kept as a finished
					// segment.
					if (myPolyPoints.Count > 0) {
						myCurrentLine.getLineRenderer().SetPosition(1, new Vector3(polyPoint.Position.x, polyPoint.Position.y, Z_FOR_GIZMO));
						myLines.Add(myCurrentLine);
					}

					myPolyPoints.Add(polyPoint);

					MeshAnimator rubberSpere = MeshAnimator.createRubberSquare(levelObject, 0.2f);
					rubberSpere.addBubbleListener(EventDispatcher._hoverEnterEvent, delegate(IEvent _) {
						// The hover hint is white only on the first point once three or more
						// points are staged, which is when a click closes the outline.
						if (myPolyPoints.Count >= 3 && myPolyPoints.IndexOf(polyPoint) == 0) {
							rubberSpere.setEffectRGBT(new Vector4(1, 1, 1, 1));
							rubberSpere.updateShader();
						}
						else {
							rubberSpere.setEffectRGBT(new Vector4(1f, 0, 0, 1));
							rubberSpere.updateShader();
						}
					});
					rubberSpere.addBubbleListener(EventDispatcher._hoverLeaveEvent, delegate(IEvent _) {
						rubberSpere.setEffectRGBT(RendererHolder.DefaultRGBT);
						rubberSpere.updateShader();
					});
					myRubberSquares.Add(rubberSpere);
					polyPoint.RubberSquare = rubberSpere;

					// The new open line starts at this point; update moves its far end with the
					// mouse.
					myCurrentLine = LineClass.build(Color.magenta, 1f, new Vector3(polyPoint.Position.x, polyPoint.Position.y, Z_FOR_GIZMO),
						new Vector3(polyPoint.Position.x, polyPoint.Position.y),
						0.02f, null);
					levelObject.addChild(myCurrentLine);
					myCurrentLine.transform.localScale = new Vector3(1f, 1f, 1f);
					myCurrentLine.setColor(Color.red, 1f);
					polyPoint.LineRenderer = myCurrentLine.getLineRenderer();
					// Stopping propagation keeps the fog from handling the same click as a new
					// point. Closing clears this click handler so the handle cannot build a second
					// polygon.
					rubberSpere.setBubbleListener(EventDispatcher._leftClickEvent, delegate(IEvent clickEvent) {
						clickEvent.setStopPropagation(true);
						if (myPolyPoints.Count >= 3 && myPolyPoints.IndexOf(polyPoint) == 0) {
							BuildPolygon(myEditorPanel.PartMode, makeNewItem(myMeshAnimator.getCameraIndex()));

							rubberSpere.clearBubbleListeners(EventDispatcher._leftClickEvent);
						}
					});
					rubberSpere.name = "rubber square";
					rubberSpere.TransformDataComponent.SetPosition
						(new Vector3(pos.x, pos.y, myFogObject.transform.localPosition.z - 0.1f));
					rubberSpere.TransformDataComponent.ApplyChanges();
				}
					break;

				// Positions are taken relative to the animator, and the magnet snaps after that
				// subtraction, whereas Pen mode snaps the level-local position.
				case Mode.AddPoint: {

					int partIndex = myEditorPanel.GetSelectedItem();

					if (partIndex >= 0 && partIndex < polygonsCount) {

						PolygonPart polygonPart = (PolygonPart)myPolygons[partIndex];
						if (myLayers.isLocked(polygonPart) || myLayers.isHidden(polygonPart)) {
							return;
						}
						Vector2 localPosToScale = (pos - myMeshAnimator.TransformDataComponent.GetPosition2D());
						if (LevelObject.magnet == true) {
							localPosToScale = BaseObject.positionByMagnet(localPosToScale.x, localPosToScale.y);
						}
						PolyPoint polyPoint = userInsertPoint(polygonPart, localPosToScale);
						setRubberSquare(polygonPart, polyPoint);
						polygonPart.applyModifications();
					}

				}
					break;
			}
		}

		/// <summary>
		/// While editing, the menu only offers to leave; otherwise it offers to edit the clicked
		/// animator's bounds for its current sequence and camera.
		/// </summary>
		public void Show(BaseObject baseObject, ContextMenuControl contextMenu) {
			if (myOpened) {
				contextMenu.addButtonItem("Выйти из редактора",
					4f, 0.28f, delegate { Hide(); contextMenu.destroy(); });
				return;
			}

			contextMenu.addButtonItem("Редактировать баундсы", 4f, 0.28f,
				delegate {
					MeshAnimator meshAnimator = (MeshAnimator) baseObject;
					EditorController.EditBounds(meshAnimator.getName(), meshAnimator.getCurrentSequenceIndex(),
						meshAnimator.getCameraIndex());
					contextMenu.destroy();
				});
		}

		public MeshAnimator GetMeshAnimator(){
			return myMeshAnimator;
		}

		/// <summary>
		/// With no polygons the animator's registry entry is removed instead of being saved empty.
		/// Either way the whole registry is then saved.
		/// </summary>
		public void SaveBoundsRegistry() {
			if (myMeshAnimator != null) {
				if (myPolygons.Count == 0)
				{
					AnimatorRegistry.removeBoundsRegistry(myMeshAnimator.getName().String);
				}
				else {
					AnimatorRegistry.addBoundsRegistry(myMeshAnimator.getName().String, myBoundsRegistry);
				}

				AnimatorRegistry.saveRegistry();
			}
		}

		/// <summary>
		/// Restores the level position saved by Open, clears staged state and polygons, destroys
		/// the fog and hands the editor back to EditorController.
		/// </summary>
		public void Hide() {
			myLine0.setActive(false);
			myLine1.setActive(false);
			
			LevelObject.getLevelObject().transform.position = myLevelObjectPosition;
			
			if (myMeshAnimator != null) {
				myMeshAnimator.addCollider(null);
			}

			Reset();
			
			myPolygons.Clear();

			myEditorPanel.setActive(false);
			EditorController.ReleaseEditor(this);
			myFogObject.destroy();
			myMeshAnimator = null;
			myOpened = false;
			
			// The registry is reloaded from storage, so only changes written by SaveBoundsRegistry
			// survive closing.
			AnimatorRegistry.loadRegistry();
			LevelEditorMainWindow.myMainPanel.RefreshObjectList();
		}

		/// <summary>
		/// Destroys finished segments and the open line, leaving no preview behind.
		/// </summary>
		private void destroyLines() {
			for (int i = 0; i < myLines.Count; i++) {
				myLines[i].destroy();
			}

			myLines.Clear();
			if (myCurrentLine != null) {
				myCurrentLine.destroy();
				myCurrentLine = null;
			}
		}

		/// <summary>
		/// Returns to Mode.None and discards any half-drawn outline, handles and staged points.
		/// </summary>
		public void Reset() {
			SetMode(Mode.None);
			myEditorPanel.RefreshModeButtons();
			destroyLines();
			ClearRubberSquares();
			myPolyPoints.Clear();

			BaseObject.staticDestroy(myCurrentLine, 0f);
		}

		public void SetMode(Mode mode) {
			myMode = mode;
		}

		public Mode GetMode() {
			return myMode;
		}

		/// <summary>
		/// While an outline is open, moves its loose end to the mouse and colours it by whether a
		/// click there would be accepted.
		/// </summary>
		public void update() {
			if (myCurrentLine != null) {
				Vector2 pos = GameContext.MainCamera.ScreenToWorldPoint((WindowManager.getMousePoint()));
				LevelObject levelObject = LevelObject.getLevelObject();
				Vector2 vector = levelObject.transform.localPosition;
				pos -= vector;
				pos /= LevelObject.levelScale;

				myCurrentLine.getLineRenderer().SetPosition(1, new Vector3(pos.x, pos.y, Z_FOR_GIZMO));

				if (canPlaceRubber(pos) == true) {
					myCurrentLine.setColor(BoundsPolygonUtils.getColorByMode(myEditorPanel.PartMode), 1f);
				}
				else {
					myCurrentLine.setColor(Color.red, 1f);
				}
			}
		}

		/// <summary>
		/// Hovering the first handle with more than two points staged allows closing. Hovering
		/// anything other than the fog is refused; on the fog, the crossing test decides.
		/// </summary>
		private bool canPlaceRubber(Vector2 pos) {
			BaseObject mouseOverObj = GameContext.windowManager.HoveredObject;

			if (myPolyPoints.Count > 2 && mouseOverObj == myPolyPoints[0].RubberSquare) {
				return true;
			}

			if (mouseOverObj != myFogObject) {
				GameContext.GetLogger(LogLevel.debug)
					?.Log("Cannot place rubber square due to object: " + mouseOverObj.name + " type: " +
					    mouseOverObj.GetType());

				return false;
			}

			return checkIntersection(pos);
		}

		/// <summary>
		/// With two or fewer points staged no crossing is possible. Otherwise the test checks the
		/// candidate segment from the last point to pos.
		/// </summary>
		private bool checkIntersection(Vector2 pos) {
			if (myPolyPoints.Count <= 2) {
				return true;
			}

			return !MeshPolygon.hasIntersectedSegments(myPolyPoints,
				myPolyPoints[myPolyPoints.Count - 1].Position, pos);
		}

		/// <summary>
		/// Handles are cleared even when the index is out of range, so an invalid index leaves
		/// nothing selected.
		/// </summary>
		public void SelectPolygon(int index) {
			ClearRubberSquares();

			List<BaseObject> BaseObjects = myPolygons;
			if (BaseObjects.Count == 0 || index >= BaseObjects.Count) {
				return;
			}

			// Locked or hidden polygons get no handles.
			PolygonPart meshPolygon = (PolygonPart)BaseObjects[index];

			if (myLayers.isLocked(meshPolygon) || myLayers.isHidden(meshPolygon)) {
				return;
			}

			updateSelection(meshPolygon);
		}

		/// <summary>
		/// Recolours only the preview lines of staged points; finished polygons keep their colour.
		/// </summary>
		public void SetPointsColor(PartTypeEnum mode) {
			for (int i = 0; i < myPolyPoints.Count; i++) {
				LineRenderer lineRenderer = myPolyPoints[i].LineRenderer;
				if (lineRenderer != null) {
					lineRenderer.material.color = BoundsPolygonUtils.getColorByMode(mode);
				}
			}
		}

		public PartTypeEnum GetPartType(BaseObject baseObject) {
			return myPartTypes[baseObject];
		}

		public void SetPartType(BaseObject baseObject, PartTypeEnum type) {
			myPartTypes.Put(baseObject, type);
		}

		/// <summary>
		/// The layer flags are reset before the polygon leaves the list and is destroyed.
		/// </summary>
		public void RemovePolygon(int index) {

			BaseObject meshPolygon = myPolygons[index];

			myLayers.setHidden(meshPolygon, false);
			myLayers.setLocked(meshPolygon, false);

			myPolygons.RemoveAt(index);

			meshPolygon.destroy();
		}

		/// <summary>
		/// Handle size is 0.2 divided by the level scale, so scale 2 gives 0.1. Destroyed handles
		/// still in the list are skipped.
		/// </summary>
		private void levelScaleChandedEvent(LevelObject.LevelScaleChangedEvent e) {
			float size = 0.2f / LevelObject.levelScale;
			for (int i = 0; i < myRubberSquares.Count; i++) {
				MeshAnimator rubberSquare = myRubberSquares[i];
				if (rubberSquare.isAlive()) {
					rubberSquare.transform.localScale = new Vector3(size, size, 1);
				}
			}
		}
    }
}
