/*
 * Acts as the root window of the level editor: on creation it opens the main panel and its
 * companion windows, parks each at zero, parents them to itself and sets their visibility from
 * LevelEditorConfig flags. The main panel hosts one additional window at a time, chosen by
 * SetAdditionalWindowType and remembered under LastAdditionalWindowType. Event listeners turn a
 * left click into placing the object picked in the main panel, and refresh panels on name, fold
 * and editor events. Each update pans the level on a Space drag and moves hover outlines. The
 * child windows live in static fields, so they are shared by every instance.
 */
using System;
using Animation2;
using App;
using BoundsEditing;
using Components;
using Core;
using Events;
using LevelEditorPropertyPanels;
using ni.camera;
using ni.game.based;
using ni.leveleditor;
using ni.ui;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace AnimatorPartsEditor
{
	public partial class LevelEditorMainWindow : UIWindowBase
	{
		/// <summary>
		/// A child window is created only while its static field is null, so a later call reuses
		/// the existing windows and only reapplies visibility. Each new window is opened, parked at
		/// zero and added as a child, so it moves with this window. Any visibility flag missing
		/// from the config counts as false.
		/// </summary>
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			if (myMainPanel == null)
			{
				myMainPanel = GameContext.windowManager.openWindow<LevelEditorWindow>(Str.create("Data/Windows/EditorMainPanel"), WindowType.SystemTopNoModal, null, false);
				ni.ui.WindowManager.park(myMainPanel, Vector3.zero);
				this.addChild(myMainPanel, Vector3.zero, false);
				myMainPanel.SetMainWindow(this);
				myMainPanel.ClampToScreen();
			}
			myMainPanel.showNow();
			if (myPropertiesWindow == null)
			{
				myPropertiesWindow = GameContext.windowManager.openWindow<SelectionPropertiesWindow>(Str.create("Data/Windows/EditorPropertiesWindow"), WindowType.SystemTopNoModal, null, false);
				ni.ui.WindowManager.park(myPropertiesWindow, Vector3.zero);
				this.addChild(myPropertiesWindow, Vector3.zero, false);
			}
			myPropertiesWindow.hideNow();
			if (myRenderingWindow == null)
			{
				myRenderingWindow = GameContext.windowManager.openWindow<RenderingPositionWindow>(Str.create("Data/Windows/EditorRenderingWindow"), WindowType.SystemTopNoModal, null, false);
				ni.ui.WindowManager.park(myRenderingWindow, Vector3.zero);
				this.addChild(myRenderingWindow, Vector3.zero, false);
				myRenderingWindow.ResetPosition();
			}
			myRenderingWindow.setActive(LevelEditorConfig.GetBool("ShowRenderingWindow", false));
			ViewDeformPanel.getInstance().setActive(LevelEditorConfig.GetBool("ShowViewDeformPanel", false));
			TweenAnimationPanel.GetInstance().setActive(LevelEditorConfig.GetBool("ShowTweenAnimationPanel", false));
			SizePanel.GetInstance().setActive(LevelEditorConfig.GetBool("ShowSizePanel", false));
			if (myFOWWindow == null)
			{
				myFOWWindow = GameContext.windowManager.openWindow<FowPropertiesWindow>(Str.create("Data/Windows/EditorFOWWindow"), WindowType.SystemTopNoModal, null, false);
				ni.ui.WindowManager.park(myFOWWindow, Vector3.zero);
				this.addChild(myFOWWindow, Vector3.zero, false);
			}
			myFOWWindow.setActive(LevelEditorConfig.GetBool("ShowFOWWindow", false));
			if (myLayersWindow == null)
			{
				myLayersWindow = GameContext.windowManager.openWindow<LayerListPanel>(Str.create("Data/Windows/EditorLayersWindow"), WindowType.SystemTopNoModal, null, false);
				ni.ui.WindowManager.park(myLayersWindow, Vector3.zero);
				this.addChild(myLayersWindow, Vector3.zero, false);
			}
			myLayersWindow.hideNow();
			if (myGlobalsWindow == null)
			{
				myGlobalsWindow = GameContext.windowManager.openWindow<ObjectPropertiesWindow>(Str.create("Data/Windows/EditorGlobalsWindow"), WindowType.SystemTopNoModal, null, false);
				ni.ui.WindowManager.park(myGlobalsWindow, Vector3.zero);
				this.addChild(myGlobalsWindow, Vector3.zero, false);
			}
			myGlobalsWindow.hideNow();
			if (myInfoPanel == null)
			{
				myInfoPanel = BaseObject.createObject<EditorInfoWindow>(null);
				GameContext.windowManager.addWindow(myInfoPanel, WindowType.SystemTopNoModal);
				ni.ui.WindowManager.park(myInfoPanel, Vector3.zero);
				this.addChild(myInfoPanel, Vector3.zero, false);
				myInfoPanel.ResetPosition();
			}
			myInfoPanel.setActive(LevelEditorConfig.GetBool("ShowInfoPanel", false));
			// The default of -1 means a first run with nothing stored shows the properties window.
			// A stored non-negative value is cast straight to the enum, and a value outside the
			// three handled members ends up as NONE.
			int @int = LevelEditorConfig.GetInt("LastAdditionalWindowType", -1);
			if (@int < 0)
			{
				this.SetAdditionalWindowType(AdditionalWindowType.PROPERTIES);
			}
			else
			{
				this.SetAdditionalWindowType((AdditionalWindowType)@int);
			}
			if (myObjectInfoPopup == null)
			{
				myObjectInfoPopup = GameContext.windowManager.openWindow<ObjectInfoPopup>(Str.create("Data/Windows/EditorObjectInfoPopup"), WindowType.Tooltip, null, false);
				ni.ui.WindowManager.park(myObjectInfoPopup, Vector3.zero);
				this.addChild(myObjectInfoPopup, Vector3.zero, false);
			}
			myObjectInfoPopup.hideNow();
			// Placement needs a left click away from the main panel while isAnyControlPressed is
			// true, and a selectable current layer. The entity's name comes from the main panel's
			// selection.
			this.listenEvents<MouseClickEvent>(delegate(MouseClickEvent e)
			{
				if (e.isLeftButtonClick && !GameContext.windowManager.isHovered(myMainPanel) && GameContext.windowManager.isAnyControlPressed())
				{
					if (LayerManager.IsCurrentLayerSelectable())
					{
						Str text = this.GetSelectedObjectName();
						if (!Str.isNullOrEmpty(text))
						{
							// In the composite animator editor the object becomes a part of the composite.
							Entity entity = GameContext.isMeshAnimatorEditor() ? CheatManager.addMeshAnimatorPart(text) : CheatManager.getLevelEditor().createEntity(text);
							CheatManager.getLevelEditor().createOrUpdateEntityPositionDots(entity);
							CheatManager.getLevelEditor().MarkDirty(true);
							// When the placed name is one of the spot type names, the graph
							// rebuild is queued as a job with zero delay instead of running inside
							// the click handler.
							if (EELevelObject.getSpotTypeNames().IndexOf(text) != -1)
							{
								GameContext.jobProcessor.Schedule(0L, () => ((EELevelObject)LevelObject.getLevelObject()).buildGraph(), "BuildGraphJob", false, 0, null);
							}
						}
						else
						{
							GameContext.PostStatusMessage("Нужно выбрать объект в списке");
						}
					}
					else
					{
						GameContext.PostStatusMessage("Не выбран разрешенный слой");
						// The null-conditional call skips logging when no debug logger is
						// returned.
						GameContext.GetLogger(LogLevel.debug)?.Log("Cannot place object due to no enabled layers", Array.Empty<object>());
					}
				}
			});
			this.listenEvents<NameEvent>(delegate(NameEvent e)
			{
				this.RefreshAllPanels();
			});
			this.listenEvents<PanelFoldedEvent>(delegate(PanelFoldedEvent e)
			{
				this.RefreshAllPanels();
			});
			// Editor events only update the descriptor indicators, and those do work only while
			// the properties window is the visible additional window.
			this.listenEvents<EditorEvent>(delegate(EditorEvent e)
			{
				this.updateDescriptorIndicators();
			});
			// The editors' status messages show in the red status line at the screen's bottom.
			this.listenEvents<GameContext.StatusMessageEvent>(delegate(GameContext.StatusMessageEvent e)
			{
				CheatManager.showErrorText(e.myMessage);
			});
		}

		/// <summary>
		/// Reapplies the same visibility as onObjectCreated without creating anything, so
		/// onObjectCreated must have run first, because every field is dereferenced directly. Each
		/// window is shown before setActive, so the config flag decides the final state. Rendering
		/// and FOW properties are cleared, panel controls are hidden and the layer state is synced.
		/// </summary>
		public void RefreshWindows()
		{
			showNow();
			myMainPanel.showNow();
			myPropertiesWindow.hideNow();
			myRenderingWindow.ClearProperties();
			myRenderingWindow.showNow();
			myRenderingWindow.setActive(LevelEditorConfig.GetBool("ShowRenderingWindow", false));
			myFOWWindow.ClearProperties();
			myFOWWindow.showNow();
			myFOWWindow.setActive(LevelEditorConfig.GetBool("ShowFOWWindow", false));
			myLayersWindow.hideNow();
			myLayersWindow.SyncLayerState();
			myGlobalsWindow.hideNow();
			myInfoPanel.setActive(LevelEditorConfig.GetBool("ShowInfoPanel", false));
			ViewDeformPanel.getInstance().hideSpinControls();
			ViewDeformPanel.getInstance().setActive(LevelEditorConfig.GetBool("ShowViewDeformPanel", false));
			TweenAnimationPanel.GetInstance().HideAllControls();
			TweenAnimationPanel.GetInstance().setActive(LevelEditorConfig.GetBool("ShowTweenAnimationPanel", false));
			SizePanel.GetInstance().HideControls();
			SizePanel.GetInstance().setActive(LevelEditorConfig.GetBool("ShowSizePanel", false));
			int @int = LevelEditorConfig.GetInt("LastAdditionalWindowType", -1);
			if (@int < 0)
			{
				this.SetAdditionalWindowType(AdditionalWindowType.PROPERTIES);
			}
			else
			{
				this.SetAdditionalWindowType((AdditionalWindowType)@int);
			}
			myObjectInfoPopup.hideNow();
		}

		/// <summary>
		/// Panning runs while the left button and Space are both held. BaseObject.isMoving is
		/// static, so other objects can read it. The first frame of a drag only records the mouse
		/// point, which keeps the level from jumping. Later frames add the mouse delta: from a
		/// previous point (2,3) to (2.5,2) the level moves by (0.5,-1) and keeps its z. Releasing
		/// either input re-enables the rubber band and resets the flag.
		/// </summary>
		private void handleDragSystemMove()
		{
			BaseObject.isMoving = (GameContext.windowManager.isLBPressed() && GameContext.windowManager.isKeyPressed(KeyCode.Space));
			if (BaseObject.isMoving)
			{
				LevelEditorController.myRubberBand.enabled = false;
				// Assigning to Vector2 drops the world point's z, so only x and y feed the delta.
				Vector2 vector = GameContext.MainCamera.ScreenToWorldPoint(ni.ui.WindowManager.getMousePoint());
				if (this.myWasMovingLevel)
				{
					LevelObject levelObject = LevelObject.getLevelObject();
					if (levelObject != null)
					{
						Vector3 localPosition = levelObject.transform.localPosition;
						Vector2 vector2 = vector - this.myPrevMousePoint;
						levelObject.transform.localPosition = new Vector3(localPosition.x + vector2.x, localPosition.y + vector2.y, localPosition.z);
					}
				}
				else
				{
					this.myWasMovingLevel = true;
				}
				this.myPrevMousePoint = vector;
				return;
			}
			LevelEditorController.myRubberBand.enabled = true;
			this.myWasMovingLevel = false;
		}

		/// <summary>
		/// Hover outlines are updated only when the SelectedShowHoverHotzone option is on and the
		/// hovered object has changed. The old object loses its outline and the new one gains it,
		/// except for selected entities and objects without a rendererHolder. An entity with a
		/// GroupsComponent outlines every member of its group from EntityGroups.myGroups.
		/// myLastHoveredObject is updated even when neither object qualified.
		/// </summary>
		protected override void onUpdateEvent()
		{
			this.handleDragSystemMove();
			if (LevelEditorConfig.GetBool("SelectedShowHoverHotzone", false))
			{
				BaseObject hoveredObject = GameContext.windowManager.HoveredObject;
				if (this.myLastHoveredObject != hoveredObject)
				{
					if (this.myLastHoveredObject != null && !SelectionManager.IsSelected(this.myLastHoveredObject.getEntity()) && this.myLastHoveredObject.rendererHolder != null)
					{
						GroupsComponent component = this.myLastHoveredObject.getEntity().getComponent<GroupsComponent>(GroupsComponent.index);
						if (component != null)
						{
							PooledList<Entity> myList = EntityGroups.myGroups.get(component.PopGroup());
							for (int i = 0; i < myList.count(); i++)
							{
								SelectionManager.SetHoverOutline(myList.get(i), false, default(Color));
							}
						}
						else
						{
							SelectionManager.SetHoverOutline(this.myLastHoveredObject.getEntity(), false, default(Color));
						}
					}
					if (hoveredObject != null && !SelectionManager.IsSelected(hoveredObject.getEntity()) && hoveredObject.rendererHolder != null)
					{
						GroupsComponent component2 = hoveredObject.getEntity().getComponent<GroupsComponent>(GroupsComponent.index);
						if (component2 != null)
						{
							PooledList<Entity> myList2 = EntityGroups.myGroups.get(component2.PopGroup());
							for (int j = 0; j < myList2.count(); j++)
							{
								SelectionManager.SetHoverOutline(myList2.get(j), true, LevelEditorMainWindow.myHoveredColor);
							}
						}
						else
						{
							SelectionManager.SetHoverOutline(hoveredObject.getEntity(), true, LevelEditorMainWindow.myHoveredColor);
						}
					}
					this.myLastHoveredObject = hoveredObject;
				}
			}
		}

		/// <summary>
		/// Sets the active state and then calls the onShow hook directly; hideNow mirrors this with
		/// onHide.
		/// </summary>
		public override void showNow()
		{
			this.setActive(true);
			this.onShow();
		}

		public override void hideNow()
		{
			this.setActive(false);
			this.onHide();
		}

		/// <summary>
		/// The name is the main panel's selected category, and click placement treats an empty
		/// value as no selection.
		/// </summary>
		public Str GetSelectedObjectName()
		{
			return myMainPanel.GetSelectedCategory();
		}

		/// <summary>
		/// Runs only while the popup exists, the left button is up and ShowObjectsInfo is on. The
		/// popup is hidden first, so a null entity just leaves it hidden. x = panel x + panel width
		/// + half popup width, so panel x 1, width 4 and popup width 3 give 6.5. y is the camera's
		/// top edge minus the popup height. Showing is delayed by scheduling a job with 100 as its
		/// first argument. Any pending job is cancelled first, so only one is queued. A job id of 0
		/// means none is pending.
		/// </summary>
		public void ShowObjectInfoPopup(Entity entity)
		{
			if (myObjectInfoPopup != null && !GameContext.windowManager.isLBPressed() && LevelEditorConfig.GetBool("ShowObjectsInfo", false))
			{
				myObjectInfoPopup.hideNow();
				if (entity != null)
				{
					myObjectInfoPopup.SetInfoText(EntityUtils.getEntityInfo(entity));
					PositionUtils.setLocalPositionXImmediately(myObjectInfoPopup.transform, myMainPanel.transform.position.x + myMainPanel.getWindowSize().x + myObjectInfoPopup.getWindowSize().x / 2f);
					PositionUtils.setLocalPositionYImmediately(myObjectInfoPopup.transform, CameraUtils.getLeftTopPoint().y - myObjectInfoPopup.GetPopupHeight());
					if (this.myShowObjectInfoPopupJob > 0)
					{
						GameContext.jobProcessor.Cancel(this.myShowObjectInfoPopupJob);
						this.myShowObjectInfoPopupJob = 0;
					}
					this.myShowObjectInfoPopupJob = GameContext.jobProcessor.Schedule(100L, delegate
					{
						if (myObjectInfoPopup != null)
						{
							myObjectInfoPopup.showNow();
						}
					}, "ShowObjectInfoPopupJob", false, 0, null);
				}
			}
		}

		/// <summary>
		/// Cancelling the pending job first stops a queued show from reopening the popup after this
		/// hide.
		/// </summary>
		public void HideObjectInfoPopup()
		{
			if (this.myShowObjectInfoPopupJob > 0)
			{
				GameContext.jobProcessor.Cancel(this.myShowObjectInfoPopupJob);
				this.myShowObjectInfoPopupJob = 0;
			}
			if (myObjectInfoPopup != null && myObjectInfoPopup.isActiveDeeply())
			{
				myObjectInfoPopup.hideNow();
			}
		}

		public AdditionalWindowType GetCurrentAdditionalWindowType()
		{
			return this.myCurrentAdditionalWindowType;
		}

		public void RefreshAllPanels()
		{
			myMainPanel.RefreshAdditionalWindow();
			myRenderingWindow.ResetProperties();
			myFOWWindow.ResetProperties();
			ViewDeformPanel.getInstance().refreshFromSelection();
			TweenAnimationPanel.GetInstance().RefreshFromSelection();
			SizePanel.GetInstance().RefreshForSelection(null);
		}

		public EditorInfoWindow GetInfoPanel()
		{
			return myInfoPanel;
		}

		/// <summary>
		/// Each of the three types attaches its window to the main panel. Any other value, NONE
		/// included, detaches the additional window. The config stores the argument as passed, not
		/// the resolved type.
		/// </summary>
		public void SetAdditionalWindowType(AdditionalWindowType windowType)
		{
			switch (windowType)
			{
			case AdditionalWindowType.PROPERTIES:
				myMainPanel.SetAdditionalWindow(myPropertiesWindow);
				this.myCurrentAdditionalWindowType = AdditionalWindowType.PROPERTIES;
				break;
			case AdditionalWindowType.LAYERS:
				myMainPanel.SetAdditionalWindow(myLayersWindow);
				this.myCurrentAdditionalWindowType = AdditionalWindowType.LAYERS;
				break;
			case AdditionalWindowType.GLOBALS:
				myMainPanel.SetAdditionalWindow(myGlobalsWindow);
				this.myCurrentAdditionalWindowType = AdditionalWindowType.GLOBALS;
				break;
			default:
				myMainPanel.SetAdditionalWindow(null);
				this.myCurrentAdditionalWindowType = AdditionalWindowType.NONE;
				break;
			}
			LevelEditorConfig.SetInt("LastAdditionalWindowType", (int)windowType, true);
		}

		/// <summary>
		/// Clears panel contents and hides controls, but leaves the visibility flags in the config
		/// unchanged.
		/// </summary>
		public void SuspendPanels()
		{
			myMainPanel.ResetAdditionalWindow();
			myRenderingWindow.ClearProperties();
			ViewDeformPanel.getInstance().hideSpinControls();
			TweenAnimationPanel.GetInstance().HideAllControls();
			SizePanel.GetInstance().HideControls();
			myFOWWindow.ClearProperties();
		}

		/// <summary>
		/// Forwards the call only while the properties window is both the current type and visible.
		/// </summary>
		public void updateTransformProperty()
		{
			if (myMainPanel.isAdditionalWindowVisible && this.myCurrentAdditionalWindowType == AdditionalWindowType.PROPERTIES)
			{
				myPropertiesWindow.updateTransformProperty();
			}
		}

		public void updateDescriptorIndicators()
		{
			if (myMainPanel.isAdditionalWindowVisible && this.myCurrentAdditionalWindowType == AdditionalWindowType.PROPERTIES)
			{
				myPropertiesWindow.updateDescriptorIndicators();
			}
		}

		/// <summary>
		/// Writing the flag means the next onObjectCreated or RefreshWindows restores the same
		/// state; SetFowWindowActive does the same for FOW.
		/// </summary>
		public void SetRenderingWindowActive(bool value)
		{
			myRenderingWindow.setActive(value);
			LevelEditorConfig.SetBool("ShowRenderingWindow", value, true);
		}

		public void SetFowWindowActive(bool value)
		{
			myFOWWindow.setActive(value);
			LevelEditorConfig.SetBool("ShowFOWWindow", value, true);
		}

		/// <summary>
		/// Each additional window gets x = camera right edge minus half its width, so its right
		/// side meets the screen edge. For example, an edge of 10 and a width of 4 give 8. The
		/// stored AdditionalWindowPositionX uses the properties window's width.
		/// </summary>
		public void PositionWindowsToRightEdge()
		{
			myRenderingWindow.ResetPosition();
			ViewDeformPanel.getInstance().positionWindow();
			TweenAnimationPanel.GetInstance().UpdatePanelPosition();
			SizePanel.GetInstance().PlaceAtTopLeft();
			myFOWWindow.ResetPosition();
			myPropertiesWindow.transform.position = PositionUtils.getLocalPositionWithX(myPropertiesWindow.transform.position, CameraUtils.getRightTopPoint().x - myPropertiesWindow.getWindowSize().x / 2f);
			myLayersWindow.transform.position = PositionUtils.getLocalPositionWithX(myLayersWindow.transform.position, CameraUtils.getRightTopPoint().x - myLayersWindow.getWindowSize().x / 2f);
			myGlobalsWindow.transform.position = PositionUtils.getLocalPositionWithX(myGlobalsWindow.transform.position, CameraUtils.getRightTopPoint().x - myGlobalsWindow.getWindowSize().x / 2f);
			LevelEditorConfig.SetFloat("AdditionalWindowPositionX", CameraUtils.getRightTopPoint().x - myPropertiesWindow.getWindowSize().x / 2f, true);
		}

		/// <summary>
		/// Owned windows are hidden, while the three singleton panels are deactivated through
		/// setActive(false).
		/// </summary>
		public void HideAllWindows()
		{
			this.hide();
			myMainPanel.hide();
			myObjectInfoPopup.hide();
			myPropertiesWindow.hide();
			myRenderingWindow.hide();
			myFOWWindow.hide();
			myLayersWindow.hide();
			myGlobalsWindow.hide();
			myInfoPanel.hide();
			ViewDeformPanel.getInstance().setActive(false);
			TweenAnimationPanel.GetInstance().setActive(false);
			SizePanel.GetInstance().setActive(false);
		}

		public void updateSelectedDotPosition()
		{
			myPropertiesWindow.updateSelectedDotPosition();
		}

		public void updateObjectsDropDownList()
		{
			myMainPanel.RefreshObjectList();
		}

		public void ClearMeshAnimatorPanel()
		{
			myPropertiesWindow.myMeshAnimatorComponentPanel.GetPanelHeight();
		}

		public void RebuildMeshAnimatorPanel()
		{
			myPropertiesWindow.myMeshAnimatorComponentPanel.DecrementCamera();
		}

		public void RefreshMeshAnimatorPanel()
		{
			myPropertiesWindow.myMeshAnimatorComponentPanel.PreviousSequence();
		}

		public void ShowMeshAnimatorPanel()
		{
			myPropertiesWindow.myMeshAnimatorComponentPanel.NextSequence();
		}

		/// <summary>
		/// The outline color for hovered entities, parsed once from a hex string.
		/// </summary>
		private static readonly Color myHoveredColor = StringUtils.fromHex("33ffff");

		/// <summary>
		/// Public and static, so other code can reach the main panel without an instance of this
		/// window.
		/// </summary>
		public static LevelEditorWindow myMainPanel;

		private AdditionalWindowType myCurrentAdditionalWindowType;

		private static ObjectInfoPopup myObjectInfoPopup;

		private static SelectionPropertiesWindow myPropertiesWindow;

		private static RenderingPositionWindow myRenderingWindow;

		private static FowPropertiesWindow myFOWWindow;

		private static LayerListPanel myLayersWindow;

		private static ObjectPropertiesWindow myGlobalsWindow;

		private static EditorInfoWindow myInfoPanel;

		/// <summary>
		/// Compared each update to detect a change of hovered object.
		/// </summary>
		private BaseObject myLastHoveredObject;

		/// <summary>
		/// Id of the pending popup-show job; 0 means no job is pending.
		/// </summary>
		private int myShowObjectInfoPopupJob;
	}
}
