/*
 * Keeps a registry of minimap pins, one per entity, and places each pin's icon inside the minimap
 * by scaling the entity's position against the level bounds. Highlighted targets can also get an
 * arrow and shadow placed near the screen frame that point from the view center toward the entity.
 * Game events add, replace and remove pins, and a level unload destroys all of them. Clicking or
 * dragging on the map area turns the mouse position into an offset from the area's center and
 * passes it to the level object. The level object's clamp callback recomputes the frame, arrow
 * rectangle and active-area size, then moves every pin.
 */
using UnityEngine;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.ui;
using ni.ui.alignment;
using ni.ui.windows.notification;
using ni.utils;
using ni.utils.str;
using ni.utils.math;
using ni.tween;
using ni.ai.steering;
using App;
using Core;
using Components;
using Spots;
using Events;
using Entity = Core.Entity;

namespace rescueteam.ui
{
	public class RescueTeamMiniMap : ni.animation.mesh.MeshAnimator
	{
		/// <summary>
		/// Child named "activeArea", resized and shifted in onLevelClampPosition to show which part
		/// of the level is in view.
		/// </summary>
		private ni.game.based.BaseObject myActiveArea;

		/// <summary>
		/// X_OFFSET and Y_OFFSET inset the map area and pin icons from the window's left-top
		/// corner. INDENT insets the arrow rectangle from the screen frame and keeps arrows that
		/// distance back from their target.
		/// </summary>
		private const float X_OFFSET = 0.5f;
		private const float Y_OFFSET = 0.2f;
		private const float INDENT = 2.5f;

		/// <summary>
		/// World-space corners of the main visible window frame, refreshed by onLevelClampPosition
		/// and read by pins to test whether a target is on screen.
		/// </summary>
		private Vector2 myMin;
		private Vector2 myMax;
		/// <summary>
		/// Corners of the frame rectangle inset by INDENT, in the order min-min, max-min, max-max,
		/// min-max, so P0→P1→P2→P3→P0 walks its four edges for getArrowPoint.
		/// </summary>
		private Vector2 myArrowBoundsP0;
		private Vector2 myArrowBoundsP1;
		private Vector2 myArrowBoundsP2;
		private Vector2 myArrowBoundsP3;
		private Vector2 myViewCenter;

		private NIContainer myMapArea;

		/// <summary>
		/// Static and set in onObjectCreated; setClickedPosition uses them to find the map area's
		/// center.
		/// </summary>
		private static float mapAreaHalfWidth;
		private static float mapAreaHalfHeight;

		/// <summary>
		/// Minimap units per view unit, used to shift the active area by the view position; they
		/// stay 1 until the first clamp callback.
		/// </summary>
		private float myRatioX = 1f;
		private float myRatioY = 1f;

		/// <summary>
		/// myPins holds every pin, base pins included, and myBasePins holds the base pins again.
		/// Both are static, so every minimap instance shares them.
		/// </summary>
		private static readonly KeyedRegistry<Entity, Pin> myPins = new KeyedRegistry<Entity, Pin>(true, "RescueTeamMiniMap.myPins");
		private static readonly KeyedRegistry<Entity, Pin> myBasePins = new KeyedRegistry<Entity, Pin>(true, "RescueTeamMiniMap.myBasePins");

		public override void onObjectCreated()
		{
			base.onObjectCreated();

			// The amounts subtracted equal twice X_OFFSET and twice Y_OFFSET. The same formula
			// appears in onLevelClampPosition and Pin.setPinPosition, so all three must change
			// together.
			float width = getWindowWidth() - 1;
			float height = getWindowHeight() - 0.4f;

			mapAreaHalfWidth = width / 2;
			mapAreaHalfHeight = height / 2;

			myMapArea = NIContainerClass.build("test", width, height);
			myMapArea.applyModifications();
			// The collider is registered for hover so that the area receives pointer input.
			myMapArea.addCollider(null);
			myMapArea.registerHoverCollider(myMapArea.getCollider());
			// Just in front of the minimap's own window collider, so clicks reach the map area.
			addChild(myMapArea, new Vector3(0, 0, -0.001f));

			addMoveLevelByClick();
			// Runs after myMapArea exists, so layout aligns the map area as well as the active
			// area.
			layout();

			listenEvents<ni.game.based.LevelUnLoadedEvent>(evt => 
			{
				setActive(false);

				// Pins are destroyed at once, with no fade. Base pins are also stored in myPins,
				// so this loop destroys them too before both registries are cleared.
				for (int i = myPins.Count - 1; i >= 0; i--)
				{
					myPins[i].destroy(true);
				}
				myPins.Clear();
				myBasePins.Clear();
			});

			listenEvents<ni.game.based.LevelLoadedEvent>(evt => 
			{
				// In editor mode no clamp listener or base pins are added. The clamp listener is
				// registered again on each level load.
				if (!GameContext.EditorMode)
				{
					LevelObject.getLevelObject().addOnLevelClampPositionListener(onLevelClampPosition);
					setActive(true);

					var bases = BlackboardComponent.GetLabeledEntities(RescueTeamStrings.str_baseForPin);
					for (int i = 0; i < bases.Count; i++)
					{
						Entity baseEntity = bases[i];

						MeshAnimatorComponent fileComponent = baseEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
						if (fileComponent != null)
						{
							// The icon name is the base's mesh animator name with "ico" appended.
							// Entities without a MeshAnimatorComponent get no pin.
							addBasePin(baseEntity, Str.create(fileComponent.GetMeshAnimator().getName() + "ico"));
						}
					}
				}
			});

			listenEvents<WorkerBaseAddedEvent>(evt => 
			{
				// Only a main base whose role is the worker role gets a pin, using icon index 0
				// and no arrow.
				if (evt.workerBase.IsMainBase && evt.workerBase.WorkerRole == SystemStrings.str_worker)
				{
					addPin(evt.workerBase.Entity, 0, false);
				}
			});

			listenEvents<AddLabelActionEvent>(evt =>
			{
				if (evt.label == RescueTeamStrings.str_baseForPin)
				{
					Entity baseEntity = evt.entity;

					MeshAnimatorComponent fileComponent = baseEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
					if (fileComponent != null)
					{
						addBasePin(baseEntity, Str.create(fileComponent.GetMeshAnimator().getName() + "ico"));
					}
				}
			});

			listenEvents<HighlightManager.AddTimedHighlightEntityEvent>(evt =>
			{
				addPin(evt.myEntity, 1, true);
			});

			listenEvents<HighlightManager.RemoveTimedHighlightEntityEvent>(evt =>
			{
				// Replaces the timed pin with an index-1 pin that has no arrow, rather than
				// removing it.
				addPin(evt.myEntity, 1, false);
			});

			listenEvents<HighlightManager.HighlightEntityEvent>(evt =>
			{
				addPin(evt.myEntity, 1, evt.myIsTimed);
			});

			listenEvents<HighlightManager.UnHighlightEntityEvent>(evt =>
			{
				removePin(evt.myEntity);
			});

			listenEvents<RemovePinEvent>(evt =>
			{
				removePin(evt.myEntity);
			});

			listenEvents<AddPinEvent>(evt =>
			{
				// Pin builds arrows only for an index above 0, so the flag passed here never
				// yields an arrow.
				addPin(evt.myEntity, evt.myIndex, evt.myIndex == 0);
			});

			listenEvents<UpdatePinsPositionEvent>(evt =>
			{
				setPinsPositions();
			});
		}

		private void addMoveLevelByClick()
		{
			// Click and drag both call setClickedPosition, so dragging across the map pans
			// continuously.
			myMapArea.setBubbleListener(EventDispatcher._leftClickEvent, evt => 
			{
				setClickedPosition();
			});

			myMapArea.setDDListeners(null, (delta, baseObject) => 
			{
				setClickedPosition();
			}, null);

			myMapArea.enableDD(true);
		}

		private void setClickedPosition()
		{
			Vector2 mousePoint = (Vector2)GameContext.MainCamera.ScreenToWorldPoint(ni.ui.WindowManager.getMousePoint());

			Vector2 containerCenter = (Vector2)myMapArea.transform.position;
			// The transform position plus half width and half height is taken as the area's
			// center. The offset is center minus mouse: for center (10,5) and mouse (12,4) it is
			// (-2,1).
			containerCenter.x += mapAreaHalfWidth;
			containerCenter.y += mapAreaHalfHeight;

			Vector2 offset = containerCenter - mousePoint;

			LevelObject.getLevelObject().setLevelPositionFromMiniMap(offset, mapAreaHalfWidth, mapAreaHalfHeight);
		}

		private void removePin(Entity entity)
		{
			Pin pin = myPins.get(entity);
			// Base pins are ignored here and are removed only by the level unload handler.
			if (pin != null && !myBasePins.has(entity))
			{
				myPins.remove(entity);
				pin.destroy(false);
			}
		}

		private void addPin(Entity entity, int index, bool isWithArrow)
		{
			// A base pin takes priority, so highlight events cannot replace it. An existing
			// ordinary pin is destroyed at once, without fading, before its replacement is built.
			if (myBasePins.has(entity))
			{
				return;
			}

			Pin pin = myPins.get(entity);
			if (pin != null)
			{
				pin.destroy(true);
			}

			pin = new Pin(this, entity, index, isWithArrow);
			myPins.put(entity, pin);
		}

		private void addBasePin(Entity entity, Str iconName)
		{
			Pin pin = myPins.get(entity);
			// A second base pin for the same entity is skipped, while an ordinary pin is replaced
			// by the base pin.
			if (pin != null)
			{
				if (myBasePins.has(entity))
				{
					return;
				}
				pin.destroy(true);
			}

			pin = new Pin(this, entity, iconName);
			myPins.put(entity, pin);
			myBasePins.put(entity, pin);
		}

		private void setPinsPositions()
		{
			EELevelObject eeLevelObject = (EELevelObject)LevelObject.getLevelObject();

			if (eeLevelObject != null)
			{
				var levelBounds = eeLevelObject.sysLevelBounds;

				// Pins are not moved until the level-bounds entity exists and is alive.
				if (levelBounds == null || !levelBounds.isAlive())
				{
					return;
				}

				var bounds = eeLevelObject.getLevelBounds();
				Vector2 levelBoundsPos = levelBounds.TransformDataComponent.GetPosition2D();

				// Walks backwards so indices stay valid if a dead entity's pin is removed from
				// myPins during setPinPosition.
				for (int i = myPins.Count - 1; i >= 0; i--)
				{
					Pin pin = myPins[i];
					Entity entity = myPins.getKeyAt(i);

					pin.setPinPosition(bounds, levelBoundsPos, entity);
				}
			}
		}

		public override void layout()
		{
			base.layout();

			// Resets the active area to the base offsets; onLevelClampPosition later adds the view
			// offset.
			myActiveArea = getChildByName("activeArea");
			Anchor.AlignLeftTop(myActiveArea.getAlignmentHolder(), getAlignmentHolder(), X_OFFSET, -Y_OFFSET, Anchor.LEFT_TOP);

			if (myMapArea != null)
			{
				Anchor.AlignLeftTop(myMapArea.getAlignmentHolder(), getAlignmentHolder(), X_OFFSET, -Y_OFFSET, Anchor.LEFT_TOP);
			}
		}

		private void onLevelClampPosition(float levelWidth, float levelHeight, Vector2 levelPosition, float viewWidth, float viewHeight, float posX, float posY)
		{
			NIContainer mainWindow = GameContext.windowManager.MainVisibleAppWindow;
			Bounds frameBounds = mainWindow.calculateFrameAABB();
			Vector3 windowPosition = mainWindow.transform.position;

			myMin.x = windowPosition.x + frameBounds.min.x;
			myMin.y = windowPosition.y + frameBounds.min.y;
			myMax.x = windowPosition.x + frameBounds.max.x;
			myMax.y = windowPosition.y + frameBounds.max.y;

			myViewCenter = (Vector2)GameContext.windowManager.CenterPlaceHolder.transform.position;

			myArrowBoundsP0 = new Vector2(myMin.x + INDENT, myMin.y + INDENT);
			myArrowBoundsP1 = new Vector2(myMax.x - INDENT, myMin.y + INDENT);
			myArrowBoundsP2 = new Vector2(myMax.x - INDENT, myMax.y - INDENT);
			myArrowBoundsP3 = new Vector2(myMin.x + INDENT, myMax.y - INDENT);

			float width = getWindowWidth() - 1;
			float height = getWindowHeight() - 0.4f;

			// Example: a level 100 wide seen through a 25-wide view gives ratio 4, so a 20-wide
			// map shows a 5-wide active area and myRatioX is 5/25 = 0.2. With posX 10 the area
			// then starts at 0.5 + 10 × 0.2 = 2.5. A level smaller than the view gives a ratio
			// below 1, which is why the width is capped.
			float levelToViewRatioX = levelWidth / viewWidth;
			float levelToViewRatioY = levelHeight / viewHeight;

			float activeAreaWidth = width / levelToViewRatioX;
			if (activeAreaWidth > width)
			{
				activeAreaWidth = width;
			}

			float activeAreaHeight = height / levelToViewRatioY;
			if (activeAreaHeight > height)
			{
				activeAreaHeight = height;
			}

			myRatioX = activeAreaWidth / viewWidth;
			myRatioY = activeAreaHeight / viewHeight;

			myActiveArea.setWindowWidth(activeAreaWidth);
			myActiveArea.setWindowHeight(activeAreaHeight);

			Anchor.AlignLeftTop(myActiveArea.getAlignmentHolder(), getAlignmentHolder(), X_OFFSET + posX * myRatioX, -Y_OFFSET - posY * myRatioY, Anchor.LEFT_TOP);

			setPinsPositions();
		}

		/// <summary>
		/// One marker on the minimap. The icon is a child of the minimap; pins built with an index
		/// above 0 and an arrow flag also get a world-space arrow and shadow, which are not added
		/// as minimap children.
		/// </summary>
		private class Pin
		{
			private readonly RescueTeamMiniMap myMinimap;
			private readonly MeshAnimator myIcon;
			private readonly MeshAnimator myArrow;
			private readonly MeshAnimator myArrowShadow;

			/// <summary>
			/// Base-pin form: a named icon scaled to 0.6, with no pulse and no arrow.
			/// </summary>
			public Pin(RescueTeamMiniMap minimap, Entity entity, Str pinName)
			{
				myMinimap = minimap;

				myIcon = MeshAnimatorClass.build(pinName);
				myIcon.transform.localScale = new Vector3(0.6f, 0.6f, 1);

				addShowTween(myIcon);

				minimap.addChild(myIcon, new Vector3(0, 0, -0.002f));
				setPinPosition(entity);
			}

			public Pin(RescueTeamMiniMap minimap, Entity entity, int index, bool isWithArrow)
			{
				myMinimap = minimap;

				myIcon = MeshAnimatorClass.build(Str.create("rtminimapico" + index));

				addShowTween(myIcon);

				// Icons with an index above 0 pulse in brightness to stand out from the index-0
				// worker-base icon.
				if (index > 0)
				{
					addPulseBrightnessHighlight(myIcon);
				}

				minimap.addChild(myIcon, new Vector3(0, 0, -0.002f));

				if (index > 0 && isWithArrow)
				{
					myArrow = MeshAnimatorClass.build(Str.create("rttaskcursor" + index));
					myArrow.TransformDataComponent.SetScale(1.5f, 0.375f);
					myArrow.TransformDataComponent.SetUseViewDeform(true);
					myArrow.TransformDataComponent.ApplyChanges();
					addShowTween(myArrow);

					myArrowShadow = MeshAnimatorClass.build(Str.create("rttaskcursor" + index + "shadow"));
					myArrowShadow.TransformDataComponent.SetScale(1.5f, 0.375f);
					// The shadow sits one unit below the arrow, matching the -1 y used in
					// checkVisibleArea.
					myArrowShadow.TransformDataComponent.SetPositionXY(0, -1);
					myArrowShadow.TransformDataComponent.SetUseViewDeform(true);
					myArrowShadow.TransformDataComponent.ApplyChanges();
					addShowTween(myArrowShadow);
				}

				setPinPosition(entity);
			}

			/// <summary>
			/// Tests the segment from the target to the view center against the four inset edges in
			/// turn, returning the first crossing. It is false when the segment crosses no edge,
			/// for example when the target lies inside the inset rectangle.
			/// </summary>
			private bool getArrowPoint(Vector2 position, out Vector2 result)
			{
				if (SegmentsMath.haveIntersectionPoint(myMinimap.myArrowBoundsP0, myMinimap.myArrowBoundsP1, position, myMinimap.myViewCenter, out result))
				{
					return true;
				}
				if (SegmentsMath.haveIntersectionPoint(myMinimap.myArrowBoundsP1, myMinimap.myArrowBoundsP2, position, myMinimap.myViewCenter, out result))
				{
					return true;
				}
				if (SegmentsMath.haveIntersectionPoint(myMinimap.myArrowBoundsP2, myMinimap.myArrowBoundsP3, position, myMinimap.myViewCenter, out result))
				{
					return true;
				}
				if (SegmentsMath.haveIntersectionPoint(myMinimap.myArrowBoundsP3, myMinimap.myArrowBoundsP0, position, myMinimap.myViewCenter, out result))
				{
					return true;
				}
				return false;
			}

			private void checkVisibleArea(EntityTransform tdc)
			{
				// Only pins with arrows do anything here.
				if (myArrow != null)
				{
					Vector2 position = (Vector2)tdc.GetBaseObject().transform.position;

					bool isWithinBounds = (myMinimap.myMin.x < position.x && myMinimap.myMax.x > position.x && myMinimap.myMin.y < position.y && myMinimap.myMax.y > position.y);
					
					Vector2 offset = position - myMinimap.myViewCenter;
					// The orientation is converted to degrees and turned by -90 to set the arrow
					// sprite's angle.
					float angle = SteeringUtils.vectorToOrientation(offset) * Mathf.Rad2Deg - 90;

					bool isWithArrowAtTarget = false;
					Vector2 arrowPoint;

					if (getArrowPoint(position, out arrowPoint))
					{
						if ((position - arrowPoint).magnitude < INDENT)
						{
							isWithArrowAtTarget = true;
						}
					}

					// When the target is on screen, or the edge crossing lies within INDENT of it,
					// the arrow is pulled back INDENT units from the target along the
					// center-to-target line. For center (0,0) and target (10,0) that gives
					// (7.5,0). Otherwise the arrow sits on the edge crossing.
					if (isWithinBounds || isWithArrowAtTarget)
					{
						offset = offset.normalized * INDENT;
						arrowPoint = position - offset;
					}

					// z 500 together with view deform places the arrow in the world view rather
					// than on the minimap.
					myArrow.TransformDataComponent.SetPositionXYZ(arrowPoint.x, arrowPoint.y, 500);
					myArrow.TransformDataComponent.SetViewAngle(angle);

					myArrowShadow.TransformDataComponent.SetPositionXYZ(arrowPoint.x, arrowPoint.y - 1, 500);
					myArrowShadow.TransformDataComponent.SetViewAngle(angle);

					myArrow.TransformDataComponent.ApplyChanges();
					myArrowShadow.TransformDataComponent.ApplyChanges();
				}
			}

			private void setPinPosition(Entity entity)
			{
				// Used by the constructors; it does nothing while level bounds are missing or
				// still the default value.
				EELevelObject eeLevelObject = (EELevelObject)LevelObject.getLevelObject();
				var bounds = eeLevelObject.getLevelBounds();

				if (eeLevelObject.sysLevelBounds != null)
				{
					if (bounds != default(Bounds))
					{
						Vector2 levelBoundsPos = eeLevelObject.sysLevelBounds.TransformDataComponent.GetPosition2D();
						setPinPosition(bounds, levelBoundsPos, entity);
					}
				}
			}

			public void setPinPosition(Bounds levelBounds, Vector2 levelBoundsPos, Entity entity)
			{
				// A dead entity fires RemovePinEvent and leaves the icon where it is until that
				// event is handled.
				if (!entity.isAlive())
				{
					RemovePinEvent.fire(entity);
					return;
				}

				EntityTransform tdc = entity.getComponent<EntityTransform>(EntityTransform.index);

				// dX is measured from the level's left edge and dY from its top edge, so dY is
				// zero or negative inside the level. Example: bounds x 0..100, bounds position 0,
				// entity x 50, map width 20 gives ratio 0.2 and icon x 0.5 + 10 = 10.5.
				float dX = tdc.GetX() - levelBounds.min.x - levelBoundsPos.x;
				float dY = tdc.GetY() - levelBounds.max.y - levelBoundsPos.y;

				float width = myMinimap.getWindowWidth() - 1;
				float height = myMinimap.getWindowHeight() - 0.4f;

				float windowToLevelRatioX = width / (levelBounds.max.x - levelBounds.min.x);
				float windowToLevelRatioY = height / (levelBounds.max.y - levelBounds.min.y);

				Transform transform = myIcon.transform;
				transform.setPositionX(X_OFFSET + dX * windowToLevelRatioX);
				transform.setPositionY(-Y_OFFSET + dY * windowToLevelRatioY);

				checkVisibleArea(tdc);
			}

			/// <summary>
			/// Immediate destruction skips the fade. Otherwise the running tweens are removed first
			/// so they do not fight the hide fade.
			/// </summary>
			public void destroy(bool isImmediate)
			{
				if (isImmediate)
				{
					myIcon.destroy();
					if (myArrow != null)
					{
						myArrow.destroy();
					}
					if (myArrowShadow != null)
					{
						myArrowShadow.destroy();
					}
				}
				else
				{
					removeTweensFromPin();

					destroyWithHideTween(myIcon);
					if (myArrow != null)
					{
						destroyWithHideTween(myArrow);
					}
					if (myArrowShadow != null)
					{
						destroyWithHideTween(myArrowShadow);
					}
				}
			}

			private static void addPulseBrightnessHighlight(BaseObject baseObject)
			{
				ITween pulseBrightness = TweenEffects.pulseBrightnessForSelectedMAEffect(baseObject, false, 0.5f);
				// Stored under str_highlight so removeTweensFromPin can stop it.
				EntityUtils.addTweenToTweenComponent(baseObject.getEntity(), SystemStrings.str_highlight, pulseBrightness, false);
				pulseBrightness.rewind();
				TweenEngine.addTween(pulseBrightness);
			}

			private void addShowTween(BaseObject baseObject)
			{
				// Fades in from alpha 0 to 1 over 0.25.
				baseObject.setAlpha(0.0f);
				ITween showTween = TweenEffects.alphaEffect(baseObject, false, 0, 1, 0.25f);
				EntityUtils.addTweenToTweenComponent(baseObject.getEntity(), SystemStrings.str_alphaTweenShow, showTween, true);
				showTween.rewind();
				TweenEngine.addTween(showTween);
			}

			private void destroyWithHideTween(BaseObject baseObject)
			{
				ITween alphaTween = TweenEffects.alphaEffect(baseObject, false, baseObject.getAlpha(), 0, 0.25f);
				EntityUtils.addTweenToTweenComponent(baseObject.getEntity(), SystemStrings.str_alphaTweenHide, alphaTween, true);
				// Fades from the current alpha to 0 over 0.25, and the object is destroyed only
				// when the tween completes.
				alphaTween.setTweenCompletedDelegate(() => baseObject.destroy());
				alphaTween.rewind();
				TweenEngine.addTween(alphaTween);
			}

			private void removeTweensFromPin()
			{
				EntityUtils.removeTweenFromTweenComponent(myIcon.getEntity(), SystemStrings.str_highlight, false);
				EntityUtils.removeTweenFromTweenComponent(myIcon.getEntity(), SystemStrings.str_alphaTweenShow, false);
				EntityUtils.removeTweenFromTweenComponent(myIcon.getEntity(), SystemStrings.str_alphaTweenHide, false);
				// Arrows never get a highlight tween, so only their show and hide tweens are
				// removed.
				if (myArrow != null)
				{
					EntityUtils.removeTweenFromTweenComponent(myArrow.getEntity(), SystemStrings.str_alphaTweenShow, false);
					EntityUtils.removeTweenFromTweenComponent(myArrow.getEntity(), SystemStrings.str_alphaTweenHide, false);
				}
				if (myArrowShadow != null)
				{
					EntityUtils.removeTweenFromTweenComponent(myArrowShadow.getEntity(), SystemStrings.str_alphaTweenShow, false);
					EntityUtils.removeTweenFromTweenComponent(myArrowShadow.getEntity(), SystemStrings.str_alphaTweenHide, false);
				}
			}
		}
	}
}
