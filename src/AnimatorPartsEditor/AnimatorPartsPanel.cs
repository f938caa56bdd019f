/*
 * A side panel for editing the polygon parts of a mesh animator: hot zones, bounds, lock areas and
 * logic bounds. Each part is tied to an animator sequence and camera, and the panel drives a
 * BoundsEditor as it does this. onObjectCreated builds the fixed controls. SetEditor must then be
 * called before anything that touches myEditor. updateData supplies the layer and registry objects
 * and rebuilds one grid row per polygon through SetupItemView. InitializeSequenceControls binds
 * the panel-wide sequence, camera and FPS spinners to the current animator. Row index, polygon
 * index in GetPolygons() and registry item index are treated as the same number throughout. The
 * copy/paste clipboard is static, so every panel instance shares it.
 */
using System;
using System.Collections.Generic;
using App;
using App.Editor.Transform;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;
using SequenceData = App.Editor.Transform.SequenceButton.SequenceData;

namespace AnimatorPartsEditor
{
	public class AnimatorPartsPanel : VerticalLayoutPanel
	{
		/// <summary>
		/// Row height passed to every text, button, checkbox and spinner helper in this panel,
		/// paired with the fixed 0.28 width argument.
		/// </summary>
		public static float DefaultItemHeight
		{
			get
			{
				return 4.8f;
			}
		}

		public PartTypeEnum PartMode
		{
			get
			{
				return this.myPartMode;
			}
		}

		/// <summary>
		/// Stores the mode and recolours the editor's points only. ApplyPartType calls this and
		/// then also syncs the four type checkboxes and the selected polygon.
		/// </summary>
		public void SetPartMode(PartTypeEnum partType)
		{
			this.myPartMode = partType;
			this.myEditor.SetPointsColor(this.myPartMode);
		}

		/// <summary>
		/// Builds the fixed layout once: backgrounds, save, icon and close buttons, mode buttons,
		/// type checkboxes, spinners and the structure header. Last comes the scrollable grid whose
		/// rows are filled later by updateData.
		/// </summary>
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			this.NeedRepack = false;
			MeshAnimator background = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"), false, false, null, null, null, false, false);
			background.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
			background.updateShader();
			background.setSequence(0, SequenceSwitchType.Normal);
			this.addBack(background);
			ButtonControl saveButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn2"), false, false, null, null, null, false, false);
			saveButton.setWindowWidth(0.26f);
			saveButton.setWindowHeight(0.26f);
			saveButton.addListener(new ButtonBaseControl.onButtonPressed(this.OnSaveClicked));
			saveButton.initialize();
			// The z offsets order the layers: buttons at -0.001, the icon at -0.002 over its
			// button, and the structure background at +0.1 behind the rest.
			this.addChild(saveButton, new Vector3(0f, 0f, -0.001f), false);
			this.addLayout(new LeftTopLayout(saveButton, this, Anchor.LEFT_TOP, 0f, 0f));
			MeshAnimator saveIcon = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("saveicon"), false, false, null, null, null, false, false);
			saveIcon.setCalcVars(this);
			saveIcon.DeltaTimeUpdaterComponent.SetPaused(true);
			saveIcon.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
			this.addChild(saveIcon, new Vector3(0f, 0f, -0.002f), false);
			this.addLayout(new CenterLayout(saveIcon, saveButton, Anchor.CENTER, 0f, 0f));
			ButtonControl closeButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"), false, false, null, null, null, false, false);
			closeButton.addListener(new ButtonBaseControl.onButtonPressed(this.OnHideClicked));
			closeButton.initialize();
			this.addChild(closeButton, new Vector3(0f, 0f, -0.001f), false);
			this.addLayout(new RightTopLayout(closeButton, this, Anchor.RIGHT_TOP, 0f, 0f));
			TextObjectTMP unusedText;
			this.AddTextItem(BaseObject.strTitleFont, "Animator parts", out unusedText);
			this.AddTextItem(BaseObject.strNormalFont, "Pen tool", out unusedText);
			this.myPenModeButton = this.AddButtonItem(BaseObject.strButtonFont, "Pen tool", new ButtonBaseControl.onButtonPressed(this.OnPenModeClicked));
			this.myAddModeButton = this.AddButtonItem(BaseObject.strButtonFont, "Add anchor point", new ButtonBaseControl.onButtonPressed(this.OnAddPointClicked));
			this.myRemoveModeButton = this.AddButtonItem(BaseObject.strButtonFont, "Remove anchor point", new ButtonBaseControl.onButtonPressed(this.OnRemovePointClicked));
			this.AddTextItem(BaseObject.strNormalFont, "Converter", out unusedText);
			// Hot zone starts checked, which matches the hotzone default of myPartMode, so the
			// checkbox and the stored mode agree before any click.
			this.myHotZoneCheckbox = this.AddColorCheckbox("Hot zone", true, (Vector4)BoundsPolygonUtils.getColorByMode(PartTypeEnum.hotzone), new ButtonBaseControl.onButtonPressed(this.OnHotZoneClicked));
			this.myBoundsCheckbox = this.AddColorCheckbox("Bounds", false, (Vector4)BoundsPolygonUtils.getColorByMode(PartTypeEnum.bounds), new ButtonBaseControl.onButtonPressed(this.OnBoundsClicked));
			this.myLockAreaCheckbox = this.AddColorCheckbox("Lock area", false, (Vector4)BoundsPolygonUtils.getColorByMode(PartTypeEnum.blockerBounds), new ButtonBaseControl.onButtonPressed(this.OnLockAreaClicked));
			this.myLogicBoundsCheckbox = this.AddColorCheckbox("Logic Bounds", false, (Vector4)BoundsPolygonUtils.getColorByMode(PartTypeEnum.gameLogicBounds), new ButtonBaseControl.onButtonPressed(this.OnLogicBoundsClicked));
			this.myCircleButton = this.AddButtonItem(BaseObject.strButtonFont, "Circle", new ButtonBaseControl.onButtonPressed(this.OnCircleClicked));
			this.AddTextItem(BaseObject.strNormalFont, "Select sequence", out unusedText);
			// The range starts at 0..0. InitializeSequenceControls later sets the maximum to the
			// filtered sequence count minus one and installs the value delegate.
			this.mySpinSequencesControl = EditBoxControlClass.build("mySpinSequencesControl", AnimatorPartsPanel.DefaultItemHeight, 0.28f, true, true);
			this.mySpinSequencesControl.HasInputField = false;
			this.mySpinSequencesControl.setMinValue(0f, true);
			this.mySpinSequencesControl.setMaxValue(0f, true);
			this.mySpinSequencesControl.IsCycled = true;
			this.mySpinSequencesControl.setValue(0f, true);
			this.addContainerItem(this.mySpinSequencesControl);
			this.AddTextItem(BaseObject.strNormalFont, "Camera", out unusedText);
			// The initial range 0..7 and value 6 hold only until InitializeSequenceControls
			// replaces both from the current animator.
			this.mySpinCamerasControl = EditBoxControlClass.build("mySpinCamerasControl", AnimatorPartsPanel.DefaultItemHeight, 0.28f, false, true);
			this.mySpinCamerasControl.HasInputField = false;
			this.mySpinCamerasControl.setMinValue(0f, true);
			this.mySpinCamerasControl.setMaxValue(7f, true);
			this.mySpinCamerasControl.IsCycled = true;
			this.mySpinCamerasControl.setValue(6f, true);
			this.addContainerItem(this.mySpinCamerasControl);
			this.AddTextItem(BaseObject.strNormalFont, "FPS", out unusedText);
			this.mySpinFPSControl = EditBoxControlClass.build("mySpinFPSControl", AnimatorPartsPanel.DefaultItemHeight, 0.28f, false, true);
			this.mySpinFPSControl.HasInputField = false;
			this.mySpinFPSControl.setMinValue(0f, true);
			this.mySpinFPSControl.setMaxValue(100000f, true);
			this.mySpinFPSControl.IsCycled = false;
			this.addContainerItem(this.mySpinFPSControl);
			TextObjectTMP structureText;
			// The "Structure" header row is kept, because the global checkboxes and the clipboard
			// shortcuts are attached to it.
			NIContainer structureContainer = this.AddTextItem(BaseObject.strNormalFont, "Structure", out structureText);
			this.addTailLayout(new RightTopLayout(structureContainer, background, Anchor.LEFT_TOP, 0.12f, 0f));
			MeshAnimator structureBackground = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"), false, false, null, null, null, false, false);
			structureBackground.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
			structureBackground.updateShader();
			structureBackground.setSequence(0, SequenceSwitchType.Normal);
			this.addChild(structureBackground, new Vector3(0f, 0f, 0.1f), false);
			structureBackground.IgnoredChildForResize = true;
			this.addTailLayout(new SameSizeAs(structureBackground, background, Anchor.LEFT_TOP, 0f, 0f));
			this.addTailLayout(new RightTopLayout(structureBackground, background, Anchor.LEFT_TOP, 0f, 0f));
			structureText.setTextColor(Clipboard.CLIPBOARD_ACTIVE);
			// The header's collider is registered for hover and enabled. This gives the copy-all
			// and paste-all shortcuts below an object to attach to.
			structureContainer.registerHoverCollider(structureContainer.getCollider(), null);
			structureContainer.getCollider().Enabled = true;
			structureContainer.addShortcutDelegate(Clipboard.CLIPBOARD_COPY, new ActionHandler(this.CopyAllToClipboard));
			structureContainer.addShortcutDelegate(Clipboard.CLIPBOARD_INSERT, new ActionHandler(this.PasteFromClipboard));
			this.myGlobalHiddenCheckbox = CheckboxControlClass.build(Str.create("rsmallbtn9"), false);
			this.myGlobalHiddenCheckbox.initialize();
			this.myGlobalHiddenCheckbox.name = "globalHiddenCheckbox";
			structureContainer.addChild(this.myGlobalHiddenCheckbox, new Vector3(0f, 0f, -0.1f), false);
			this.addLayout(new RightCenterLayout(this.myGlobalHiddenCheckbox, structureContainer, Anchor.RIGHT, -0.02f, 0f));
			this.myGlobalLockCheckbox = CheckboxControlClass.build(Str.create("rsmallbtn8"), false);
			this.myGlobalLockCheckbox.initialize();
			this.myGlobalLockCheckbox.name = "globalLockCheckbox";
			structureContainer.addChild(this.myGlobalLockCheckbox, new Vector3(0f, 0f, -0.1f), false);
			this.addLayout(new LeftCenterLayout(this.myGlobalLockCheckbox, this.myGlobalHiddenCheckbox, Anchor.RIGHT, -0.02f, 0f));
			// Clicking either global checkbox pushes its new state onto every polygon. updateData
			// then re-derives the checkbox state from all polygons.
			this.myGlobalLockCheckbox.setBubbleListener(EventDispatcher._leftClickEvent, new ValueCallback<IEvent>(this.OnGlobalLockClicked));
			this.myGlobalHiddenCheckbox.setBubbleListener(EventDispatcher._leftClickEvent, new ValueCallback<IEvent>(this.OnGlobalHiddenClicked));
			SliderControl slider = SliderControlClass.build("slider", AnimatorPartsPanel.DefaultItemHeight, 8f, false, new Vector3(2.14f, 3f, 0f));
			slider.findChildByNameAndTypeDeep<BaseObject>("ScrollButton").setActive(false);
			this.addChild(slider, new Vector3(0f, 0f, -0.001f), false);
			this.addTailLayout(new CenterBottomLayout(slider, structureContainer, Anchor.TOP, 0f, 0f));
			// The slider's content container is the grid that lists one SequenceButton row per
			// polygon.
			this.myGridLayoutControl = slider.getContentContainer();
			this.myGridLayoutControl.setGridItemType(typeof(SequenceButton));
			this.myGridLayoutControl.setParameters(1u, 0u, 0f, 0f, default(Vector2));
			this.myGridLayoutControl.resetContent();
			// The grid starts with zero rows. updateData calls setup again with the real polygon
			// count and SetupItemView as the row builder.
			this.myGridLayoutControl.setup(0u, delegate(int index, IWindowControl view)
			{
			}, null);
			// The key listener is registered on the global router, so it runs whether or not the
			// panel is shown. OnKeyDown branches on that.
			GameContext.eventRouter.registerListener<KeyDownEvent>(new EventCallback<KeyDownEvent>(this.OnKeyDown));
		}

		private void OnSaveClicked(ButtonBaseControl button)
		{
			this.myEditor.SaveBoundsRegistry();
		}

		private void OnHideClicked(ButtonBaseControl button)
		{
			this.myEditor.Hide();
		}

		private void OnPenModeClicked(ButtonBaseControl button)
		{
			this.ToggleMode(BoundsEditor.Mode.Pen, button);
		}

		private void OnAddPointClicked(ButtonBaseControl button)
		{
			this.ToggleMode(BoundsEditor.Mode.AddPoint, button);
		}

		private void OnRemovePointClicked(ButtonBaseControl button)
		{
			this.ToggleMode(BoundsEditor.Mode.RemovePoint, button);
		}

		private void OnCircleClicked(ButtonBaseControl button)
		{
			// The new circle polygon is created for the camera the animator is currently showing.
			this.myEditor.AddCirclePolygon(this.myEditor.GetMeshAnimator().getCameraIndex());
		}

		private void OnGlobalLockClicked(IEvent e)
		{
			// The loop index is passed as the polygon index, so SetItemLocked can skip its
			// reference search.
			IReadOnlyList<BaseObject> array = this.myEditor.GetPolygons();
			for (int i = 0; i < array.Count; i++)
			{
				this.SetItemLocked(array[i], i, this.myGlobalLockCheckbox.isChecked());
			}
			this.updateData();
		}

		private void OnGlobalHiddenClicked(IEvent e)
		{
			IReadOnlyList<BaseObject> array = this.myEditor.GetPolygons();
			for (int i = 0; i < array.Count; i++)
			{
				this.SetItemHidden(array[i], i, this.myGlobalHiddenCheckbox.isChecked());
			}
			this.updateData();
		}

		/// <summary>
		/// While the panel is active, Delete removes the selected row; RemoveItem ignores -1. While
		/// the panel is not active, P opens terrain polygon editing instead.
		/// </summary>
		private void OnKeyDown(KeyDownEvent keyEvent)
		{
			if (base.isActiveDeeply())
			{
				if (keyEvent.myKeyCode == KeyCode.Delete)
				{
					this.RemoveItem(this.myCurrentSelectedItem);
					return;
				}
			}
			else if (keyEvent.myKeyCode == KeyCode.P)
			{
				// The TerrainPolygons object is taken only when exactly one entity is selected and
				// its transform's base object is of that type. Otherwise null is passed.
				TerrainPolygons terrainPolygons = null;
				List<Entity> list = SelectionManager.GetSelectedList();
				if (list.Count == 1)
				{
					terrainPolygons = (list[0].getComponent<EntityTransform>(EntityTransform.index).GetBaseObject() as TerrainPolygons);
				}
				EditorController.EditTerrainPolygons(terrainPolygons);
			}
		}

		private void PasteFromClipboard()
		{
			// A single copied item takes priority over the copied list. The two are filled by
			// different copy shortcuts, and each copy clears the other.
			if (AnimatorPartsPanel.myBoundsItemClipboardObject != null)
			{
				this.myEditor.BuildPolygonForItemIndex(AnimatorPartsPanel.myBoundsItemClipboardObject.myPartTypeEnum, AnimatorPartsPanel.myBoundsItemClipboardObject.myPoints, this.myEditor.GetMeshAnimator().getCameraIndex());
				// The registry item at the last polygon index is treated as the one for the
				// polygon just built. It receives the copied sequence name, which may include a
				// "/camera" suffix.
				this.myBoundsRegistry.getItem(this.myEditor.GetPolygons().Count - 1).setSequence(AnimatorPartsPanel.myBoundsItemClipboardObject.mySequence);
			}
			else
			{
				for (int i = 0; i < AnimatorPartsPanel.myBoundsItemClipboardObjects.Count; i++)
				{
					SequenceData data = AnimatorPartsPanel.myBoundsItemClipboardObjects[i];
					this.myEditor.BuildPolygonForItemIndex(data.myPartTypeEnum, data.myPoints, this.myEditor.GetMeshAnimator().getCameraIndex());
					this.myBoundsRegistry.getItem(this.myEditor.GetPolygons().Count - 1).setSequence(data.mySequence);
				}
			}
			// Selects the last polygon, which after pasting is the newest one. SelectItem returns
			// without doing anything if the list is empty.
			this.SelectItem(this.myEditor.GetPolygons().Count - 1);
		}

		private void CopyAllToClipboard()
		{
			// The single-item clipboard is cleared so that PasteFromClipboard falls through to the
			// list branch.
			AnimatorPartsPanel.myBoundsItemClipboardObject = null;
			IReadOnlyList<BaseObject> array = this.myEditor.GetPolygons();
			if (array.Count > 0)
			{
				AnimatorPartsPanel.myBoundsItemClipboardObjects.Clear();
			}
			for (int i = 0; i < array.Count; i++)
			{
				SequenceData data = new SequenceData();
				// Points are copied into new PolyPoint objects, so later edits to the polygons do
				// not change the clipboard.
				this.CopyPolygonData(data, (PolygonPart)array[i], i);
				AnimatorPartsPanel.myBoundsItemClipboardObjects.Add(data);
			}
		}

		private void OnHotZoneClicked(ButtonBaseControl button)
		{
			// While one type change is running, the other three checkbox handlers return at once.
			// A handler fired during ApplyPartType's setChecked calls therefore cannot start a
			// second change.
			if (this.mySetModeLock)
			{
				return;
			}
			this.mySetModeLock = true;
			this.ApplyPartType(PartTypeEnum.hotzone);
			this.mySetModeLock = false;
		}

		private void OnBoundsClicked(ButtonBaseControl button)
		{
			if (this.mySetModeLock)
			{
				return;
			}
			this.mySetModeLock = true;
			this.ApplyPartType(PartTypeEnum.bounds);
			this.mySetModeLock = false;
		}

		private void OnLockAreaClicked(ButtonBaseControl button)
		{
			if (this.mySetModeLock)
			{
				return;
			}
			this.mySetModeLock = true;
			this.ApplyPartType(PartTypeEnum.blockerBounds);
			this.mySetModeLock = false;
		}

		private void OnLogicBoundsClicked(ButtonBaseControl button)
		{
			if (this.mySetModeLock)
			{
				return;
			}
			this.mySetModeLock = true;
			this.ApplyPartType(PartTypeEnum.gameLogicBounds);
			this.mySetModeLock = false;
		}

		/// <summary>
		/// Sets the editing mode and checks exactly one of the four type checkboxes. If a row is
		/// selected, it also rewrites that polygon's type in the registry and in the editor, then
		/// recolours and rebuilds the rows.
		/// </summary>
		private void ApplyPartType(PartTypeEnum partType)
		{
			this.SetPartMode(partType);
			switch (partType)
			{
			case PartTypeEnum.hotzone:
				this.myHotZoneCheckbox.setChecked(true);
				this.myBoundsCheckbox.setChecked(false);
				this.myLockAreaCheckbox.setChecked(false);
				this.myLogicBoundsCheckbox.setChecked(false);
				break;
			case PartTypeEnum.bounds:
				this.myHotZoneCheckbox.setChecked(false);
				this.myBoundsCheckbox.setChecked(true);
				this.myLockAreaCheckbox.setChecked(false);
				this.myLogicBoundsCheckbox.setChecked(false);
				break;
			case PartTypeEnum.blockerBounds:
				this.myHotZoneCheckbox.setChecked(false);
				this.myBoundsCheckbox.setChecked(false);
				this.myLockAreaCheckbox.setChecked(true);
				this.myLogicBoundsCheckbox.setChecked(false);
				break;
			case PartTypeEnum.gameLogicBounds:
				this.myHotZoneCheckbox.setChecked(false);
				this.myBoundsCheckbox.setChecked(false);
				this.myLockAreaCheckbox.setChecked(false);
				this.myLogicBoundsCheckbox.setChecked(true);
				break;
			}
			if (this.myCurrentSelectedItem != -1)
			{
				PolygonPart polygonPart = (PolygonPart)this.myEditor.GetPolygons()[this.myCurrentSelectedItem];
				this.myEditor.GetBoundsRegistry().getItem(this.myCurrentSelectedItem).setPartType(partType);
				this.myEditor.SetPartType(polygonPart, partType);
				polygonPart.setEditorMode(true, BoundsPolygonUtils.getColorByMode(partType));
				polygonPart.applyModifications();
				this.updateData();
			}
		}

		/// <summary>
		/// Writes a row's sequence choice into its registry item. sequenceIndex is a position in
		/// the row's own list, where 0 means "All". cameraIndex is -2 for auto, -1 for all cameras,
		/// or a real camera number.
		/// </summary>
		private void ApplyItemSequence(SequenceButton item, int index, int sequenceIndex, int cameraIndex)
		{
			Str str = item.mySequences.get(sequenceIndex);
			// Position 0 is the "All" entry in the UI. It is stored under the system name
			// "system_all".
			if (sequenceIndex == 0)
			{
				str = AnimatorPartsPanel.str_sysSequenceName;
			}
			BoundsRegistryItem registryItem = this.myBoundsRegistry.getItem(index);
			// A real camera is encoded into the name. For example, "walk" with camera 2 is stored
			// as "walk/2". With -1 or -2 no suffix is added, and the auto flag alone tells the two
			// apart.
			if (cameraIndex >= 0)
			{
				str = Str.create(str.String + "/" + cameraIndex.ToString());
			}
			int num = (int)this.mySpinCamerasControl.getValue();
			bool flag = registryItem.isAuto();
			registryItem.setAuto(cameraIndex == -2);
			registryItem.setSequence(str);
			PolygonPart polygonPart = (PolygonPart)this.myEditor.GetPolygons()[index];
			// Points are rescaled only when the auto flag actually flips. Switching to auto
			// doubles each y, and switching back halves it. For example, y=3 becomes 6 and then
			// returns to 3. This undoes the 0.5 y-scale that AlignAutoPolygon applies to auto
			// polygons.
			if (flag != registryItem.isAuto())
			{
				IReadOnlyList<PolyPoint> polyPoints = polygonPart.getPolyPoints();
				for (int j = 0; j < polyPoints.Count; j++)
				{
					PolyPoint polyPoint = polyPoints[j];
					float y = registryItem.isAuto() ? (polyPoint.Position.y * 2f) : (polyPoint.Position.y / 2f);
					polyPoint.Position = new Vector2(polyPoint.Position.x, y);
				}
			}
			MeshAnimator mA = this.myEditor.GetMeshAnimator();
			// For a named sequence the animator looks it up by name. For "All" it uses the
			// animator's sequence at index 0.
			Sequence sequence = (sequenceIndex > 0) ? mA.getSequence(item.mySequences.get(sequenceIndex)) : mA.getSequence(sequenceIndex);
			// The camera passed here is the panel-wide camera spinner value, not the row's own
			// camera choice.
			polygonPart.setBoundsRegistryItem(str, sequence, num, mA.getCamerasCount());
		}

		/// <summary>
		/// Adds a checkbox row with a colour swatch button on its right. The checkbox is returned,
		/// and the row container itself is not kept.
		/// </summary>
		private CheckboxControl AddColorCheckbox(string text, bool isChecked, Vector4 color, ButtonBaseControl.onButtonPressed onPressed)
		{
			CheckboxControl component;
			NIContainer nIContainer = this.addCheckboxItem(BaseObject.strButtonFont, text, AnimatorPartsPanel.DefaultItemHeight, 0.28f, isChecked, onPressed, out component);
			ButtonControl colorButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn1"), false, false, null, null, null, false, false);
			colorButton.initialize();
			colorButton.setWindowWidth(0.24f);
			colorButton.RGBT = color;
			colorButton.updateShader();
			nIContainer.addChild(colorButton, new Vector3(0f, 0f, -0.001f), false);
			colorButton.setBubbleListener(EventDispatcher._leftClickEvent, delegate(IEvent e)
			{
			});
			nIContainer.addLayout(new RightCenterLayout(colorButton, nIContainer, Anchor.RIGHT, -0.1f, 0f));
			return component;
		}

		/// <summary>
		/// While S is held, the scroll wheel scales the selected polygon's points about the origin
		/// of their coordinates.
		/// </summary>
		protected override void onUpdateEvent()
		{
			base.onUpdateEvent();
			if (GameContext.windowManager.isKeyPressed(KeyCode.S))
			{
				float scrollWheelInput = GameContext.windowManager.getScrollWheelInput();
				// The selected index is also range-checked here, because polygons may have been
				// removed since it was set.
				if (this.myCurrentSelectedItem != -1 && this.myCurrentSelectedItem < this.myEditor.GetPolygons().Count && NIMathUtils.notZero(scrollWheelInput))
				{
					PolygonPart polygonPart = (PolygonPart)this.myEditor.GetPolygons()[this.myCurrentSelectedItem];
					for (int i = 0; i < polygonPart.getPointsCount(); i++)
					{
						PolyPoint point = polygonPart.getPoint(i);
						// Scrolling up divides by (1 - w) and scrolling down multiplies by (1 +
						// w). For example, w=0.1 grows a point at (2,0) to about (2.22,0), and
						// w=-0.1 shrinks it to (1.8,0).
						if (scrollWheelInput > 0f)
						{
							point.Position /= 1f - scrollWheelInput;
						}
						else
						{
							point.Position *= 1f + scrollWheelInput;
						}
					}
					polygonPart.applyModifications();
					// Reselecting refreshes the rows and the editor's selection handles after the
					// points move.
					this.SelectItem(this.myCurrentSelectedItem);
				}
			}
		}

		public void SetEditor(BoundsEditor editor)
		{
			this.myEditor = editor;
		}

		/// <summary>
		/// Uses the panel's sequence spinner value as the animator's sequence index. If that
		/// sequence has no camera list, the index is returned unchanged.
		/// </summary>
		private int GetRealCameraIndex(MeshAnimator meshAnimator, int cameraIndex, bool forward = true)
		{
			Sequence sequence = meshAnimator.getSequence((int)this.mySpinSequencesControl.getValue());
			if (sequence == null || sequence.myCameras == null)
			{
				return cameraIndex;
			}
			cameraIndex = this.GetRealCameraIndex(sequence, cameraIndex, forward);
			return cameraIndex;
		}

		/// <summary>
		/// Walks the camera list cyclically, forwards or backwards, from cameraIndex until it finds
		/// a camera marked original or flipped. An empty list or an out-of-range index logs an
		/// error and returns -1. For example, with 4 cameras, a start of 1 and only camera 3
		/// original, forward returns 3, and backward wraps 1→0→3 and also returns 3.
		/// </summary>
		private int GetRealCameraIndex(Sequence sequence, int cameraIndex, bool forward)
		{
			if (sequence.myCameras == null || sequence.myCameras.isEmpty() || cameraIndex < 0 || cameraIndex >= sequence.myCameras.GetCount())
			{
				Debug.LogError("Impossible to get real Camera, index: " + cameraIndex.ToString());
				return -1;
			}
			Sequence camera = sequence.myCameras.get(cameraIndex);
			int startIndex = cameraIndex;
			while (!camera.isOriginalSequence && !camera.isFlippedSequence)
			{
				if (forward)
				{
					cameraIndex++;
					if (cameraIndex == sequence.myCameras.GetCount())
					{
						cameraIndex = 0;
					}
				}
				else
				{
					cameraIndex--;
					if (cameraIndex < 0)
					{
						cameraIndex = sequence.myCameras.GetCount() - 1;
					}
				}
				// A full lap with no original or flipped camera logs an error and stops the walk.
				// The last index visited is then the starting one.
				if (cameraIndex == startIndex)
				{
					Debug.LogError("No original/flipped sequences found, probably error in composite: " + this.myEditor.GetMeshAnimator().name);
					break;
				}
				camera = sequence.myCameras.get(cameraIndex);
			}
			return cameraIndex;
		}

		private PartTypeEnum myPartMode = PartTypeEnum.hotzone;

		/// <summary>
		/// -1 means nothing is selected. Otherwise it is an index into GetPolygons() and the
		/// registry.
		/// </summary>
		private int myCurrentSelectedItem = -1;

		/// <summary>
		/// Editable sequence names for the panel-wide spinner. A position here is not an animator
		/// sequence index, because non-editable names are skipped.
		/// </summary>
		private readonly ItemList<Str> mySequences = new ItemList<Str>(8);

		/// <summary>
		/// Configures one row's sequence and camera spinners. Each row gets its own list: "All" at
		/// position 0, then every editable animator sequence. The row's current choice is restored
		/// by parsing the registry item's stored sequence name.
		/// </summary>
		private void SetupSequenceControls(SequenceButton item, int id)
		{
			EditBoxControl sequencesControl = item.findChildByNameAndTypeDeep<EditBoxControl>("sequencesControl");
			EditBoxControl camerasControl = item.findChildByNameAndTypeDeep<EditBoxControl>("camerasControl");
			PolygonPart polygonPart = (PolygonPart)this.myEditor.GetPolygons()[id];
			// Mouse-wheel changes are disabled on a locked polygon's spinners.
			sequencesControl.IsWheelEnabled = !this.myLayers.isLocked(polygonPart);
			camerasControl.IsWheelEnabled = !this.myLayers.isLocked(polygonPart);
			item.mySequences.clear();
			item.mySequences.add(AnimatorPartsPanel.str_sysSequenceNameForUI);
			MeshAnimator meshAnimator = this.myEditor.GetMeshAnimator();
			ItemList<Str> sequences = meshAnimator.getSequences();
			for (int i = 0; i < sequences.GetCount(); i++)
			{
				Str str = sequences.get(i);
				if (this.IsEditableSequence(str))
				{
					item.mySequences.add(str);
				}
			}
			// Picking a sequence first refits the camera range to that sequence and then writes
			// the choice to the registry. The returned string is the text the spinner shows.
			sequencesControl.setOnValueUpdateDelegate(delegate(float value)
			{
				Str selectedName = item.mySequences.get((int)value);
				this.UpdateCameraRange(camerasControl, selectedName);
				this.ApplyItemSequence(item, id, (int)sequencesControl.getValue(), (int)camerasControl.getValue());
				return selectedName.String;
			});
			// The camera range starts at -2, because -2 is shown as "auto" and -1 as "All". Real
			// cameras start at 0.
			camerasControl.setMinValue(-2f, true);
			camerasControl.setMaxValue((float)(meshAnimator.getCamerasCount() - 1), true);
			camerasControl.setOnValueUpdateDelegate(delegate(float value)
			{
				int cameraValue = (int)value;
				if (cameraValue == -1)
				{
					return AnimatorPartsPanel.str_sysSequenceNameForUI.String;
				}
				if (cameraValue == -2)
				{
					return "auto";
				}
				return cameraValue.ToString();
			});
			// Stepping onto a real camera is corrected to the nearest original or flipped camera
			// in the step direction. If the search wraps around, the value becomes -2 (forward) or
			// -1 (backward). For example, with 4 cameras and value 3, a forward step that lands on
			// real camera 0 gives 0 < 3, so the value becomes -2 ("auto").
			camerasControl.setOnSpinValueChanged(delegate(bool forward)
			{
				int cameraValue = (int)camerasControl.getValue();
				int sequenceValue = (int)sequencesControl.getValue();
				if (cameraValue >= 0 && sequenceValue > 0)
				{
					Str spinSequenceName = item.mySequences.get(sequenceValue);
					int realIndex = this.GetRealCameraIndex(meshAnimator.getSequence(spinSequenceName), cameraValue, forward);
					if (forward)
					{
						if (realIndex >= cameraValue)
						{
							cameraValue = realIndex;
						}
						else
						{
							cameraValue = -2;
						}
					}
					else if (realIndex <= cameraValue)
					{
						cameraValue = realIndex;
					}
					else
					{
						cameraValue = -1;
					}
				}
				camerasControl.setValue((float)cameraValue, true);
				this.ApplyItemSequence(item, id, sequenceValue, cameraValue);
			});
			// Reverses ApplyItemSequence's encoding. "walk/2" splits into the name "walk" and
			// camera 2. A name without exactly one '/' keeps num at -1 and is matched whole.
			Str sequence = this.myBoundsRegistry.getItem(id).getSequence();
			string[] array = sequence.String.Split(new char[] { '/' });
			bool flag = array.Length == 2;
			int num = -1;
			if (flag)
			{
				sequence = Str.create(array[0]);
				num = NIMathUtils.ParseToInt(array[1]);
			}
			// The stored system name is shown under its UI label, so it can match position 0 of
			// the row list.
			if (sequence == AnimatorPartsPanel.str_sysSequenceName)
			{
				sequence = AnimatorPartsPanel.str_sysSequenceNameForUI;
			}
			// If the stored name is not in the row list, both spinners keep their current values.
			for (int j = 0; j < item.mySequences.GetCount(); j++)
			{
				if (item.mySequences.get(j) == sequence)
				{
					sequencesControl.setValue((float)j, false);
					if (flag)
					{
						camerasControl.setValue((float)num, true);
						break;
					}
					// Without a camera suffix, the auto flag decides between -2 ("auto") and -1
					// ("All").
					if (this.myBoundsRegistry.getItem(id).isAuto())
					{
						camerasControl.setValue(-2f, true);
						break;
					}
					camerasControl.setValue(-1f, true);
					break;
				}
			}
			sequencesControl.setMaxValue((float)(item.mySequences.GetCount() - 1), true);
			sequencesControl.setOnProvideDropdownMenuItemView(() => item.mySequences.GetCount(), delegate(int index, IWindowControl view)
			{
				EditBoxControl.DropdownMenuItem dropdownMenuItem = (EditBoxControl.DropdownMenuItem)view;
				string newText = item.mySequences.get(index).String;
				dropdownMenuItem.setText("text", newText, "");
			});
		}

		/// <summary>
		/// An index of -1 makes this find the polygon's position by reference. Locking the selected
		/// polygon clears its editing handles, and unlocking it reselects it in the editor.
		/// </summary>
		private void SetItemLocked(BaseObject polygon, int index, bool isLocked)
		{
			if (index == -1)
			{
				IReadOnlyList<BaseObject> polygons = this.myEditor.GetPolygons();
				for (int i = 0; i < polygons.Count; i++)
				{
					if (polygons[i] == polygon)
					{
						index = i;
						break;
					}
				}
			}
			this.myLayers.setLocked(polygon, isLocked);
			if (this.myCurrentSelectedItem == index)
			{
				if (this.myLayers.isLocked(polygon))
				{
					this.myEditor.ClearRubberSquares();
					return;
				}
				this.myEditor.SelectPolygon(index);
			}
		}

		/// <summary>
		/// Hiding deactivates the polygon, removes its handles and turns off its gizmo lines.
		/// Unhiding the selected polygon reselects it in the editor. applyModifications is called
		/// last, so all of these changes take effect together.
		/// </summary>
		private void SetItemHidden(BaseObject polygon, int index, bool isHidden)
		{
			if (index == -1)
			{
				IReadOnlyList<BaseObject> polygons = this.myEditor.GetPolygons();
				for (int i = 0; i < polygons.Count; i++)
				{
					if (polygons[i] == polygon)
					{
						index = i;
						break;
					}
				}
			}
			this.myLayers.setHidden(polygon, isHidden);
			polygon.setActive(!this.myLayers.isHidden(polygon));
			if (this.myLayers.isHidden(polygon))
			{
				this.myEditor.RemoveRubberSquares(polygon);
			}
			else if (this.myCurrentSelectedItem == index)
			{
				this.myEditor.SelectPolygon(index);
			}
			this.myEditor.SetShowGizmoLines(polygon, !this.myLayers.isHidden(polygon));
			polygon.applyModifications();
		}

		/// <summary>
		/// Locked polygons are not removed. After removal the rows are rebuilt. An empty list
		/// clears the selection.
		/// </summary>
		private void RemoveItem(int index)
		{
			if (index != -1)
			{
				IReadOnlyList<BaseObject> polygons = this.myEditor.GetPolygons();
				BaseObject polygon = polygons[index];
				if (this.myLayers.isLocked(polygon))
				{
					return;
				}
				this.myEditor.RemovePolygon(index);
				this.myBoundsRegistry.removeItem(this.myBoundsRegistry.getItem(index));
				this.updateData(this.myLayers, this.myBoundsRegistry);
				if (polygons.Count == 0)
				{
					this.myCurrentSelectedItem = -1;
					return;
				}
				// When the selected index now equals the count, it points one past the last
				// polygon, so the last one is selected instead.
				if (polygons.Count == this.myCurrentSelectedItem)
				{
					this.SelectItem(polygons.Count - 1);
				}
			}
		}

		public ButtonControl AddButtonItem(Str font, string text, ButtonBaseControl.onButtonPressed onPressed)
		{
			return this.addButtonItem(font, text, AnimatorPartsPanel.DefaultItemHeight, 0.28f, onPressed);
		}

		public NIContainer AddTextItem(Str font, string text, out TextObjectTMP textObject)
		{
			return this.addTextItem(font, text, AnimatorPartsPanel.DefaultItemHeight, 0.28f, out textObject);
		}

		/// <summary>
		/// Temporary GameObjects come from a static stack pool, so AlignAutoPolygon does not create
		/// new ones on each call once the pool is filled.
		/// </summary>
		private static GameObject TakePointObject()
		{
			if (AnimatorPartsPanel.myPointCache.Count == 0)
			{
				return new GameObject();
			}
			return AnimatorPartsPanel.myPointCache.Pop();
		}

		private static void ReleasePointObject(GameObject pointObject)
		{
			AnimatorPartsPanel.myPointCache.Push(pointObject);
		}

		/// <summary>
		/// Out-of-range indices are ignored. Selecting pushes the polygon's type onto the
		/// checkboxes and registry and rebuilds the rows, so the highlight follows. Auto polygons
		/// are then re-aligned to the current camera before the editor selects the polygon.
		/// </summary>
		public void SelectItem(int index)
		{
			IReadOnlyList<BaseObject> polygons = this.myEditor.GetPolygons();
			if (index < 0 || index >= polygons.Count)
			{
				return;
			}
			this.myCurrentSelectedItem = index;
			PolygonPart polygonPart = (PolygonPart)polygons[this.myCurrentSelectedItem];
			this.ApplyPartType(this.myEditor.GetPartType(polygonPart));
			this.updateData(this.myLayers, this.myBoundsRegistry);
			if (polygonPart.isAuto())
			{
				this.AlignAutoPolygon(polygonPart);
			}
			this.myEditor.SelectPolygon(index);
		}

		/// <summary>
		/// Runs only when the animator's camera differs from the one the auto polygon was last
		/// aligned to. Rotation and scale are cleared, and helper objects are placed at each point
		/// under the view object. The rotation is then restored and the rotated positions read
		/// back, which turns the points by the view's z angle. For example, at 90 degrees a point
		/// at (1,0) about the pivot ends at (0,1).
		/// </summary>
		private void AlignAutoPolygon(PolygonPart polygon)
		{
			int cameraIndex = this.myEditor.GetMeshAnimator().getCameraIndex();
			int autoCameraIndex = polygon.getAnyRegistryItem().getCameraIndexForAuto();
			if (cameraIndex != autoCameraIndex)
			{
				float angle = polygon._sys_getViewObject().transform.localEulerAngles.z;
				polygon._sys_getViewObject().transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				polygon.transform.localScale = Vector3.one;
				List<GameObject> pointObjects = new List<GameObject>();
				IReadOnlyList<PolyPoint> points = polygon.getPolyPoints();
				for (int i = 0; i < points.Count; i++)
				{
					GameObject newPointObject = AnimatorPartsPanel.TakePointObject();
					pointObjects.Add(newPointObject);
					newPointObject.transform.parent = polygon._sys_getViewObject().transform;
					newPointObject.transform.position = (Vector3)points[i].Position;
				}
				polygon._sys_getViewObject().transform.localRotation = Quaternion.Euler(0f, 0f, angle);
				for (int j = 0; j < pointObjects.Count; j++)
				{
					GameObject pointObject = pointObjects[j];
					points[j].Position = (Vector2)pointObject.transform.position;
					// Helpers are unparented before they go back to the pool, so pooled objects
					// never stay attached to a polygon.
					pointObject.transform.parent = null;
					AnimatorPartsPanel.ReleasePointObject(pointObject);
				}
				polygon.getAnyRegistryItem().setCameraIndexForAuto(cameraIndex);
				polygon.applyModifications();
				// The y scale of 0.5 is restored after alignment. This is the squash that
				// ApplyItemSequence compensates for with its ×2 and ÷2.
				polygon.transform.localScale = new Vector3(1f, 0.5f, 1f);
			}
		}

		public void ClearSelection()
		{
			this.myCurrentSelectedItem = -1;
		}

		public int GetSelectedItem()
		{
			return this.myCurrentSelectedItem;
		}

		/// <summary>
		/// Captures the registry sequence name, the part type and a point-by-point copy of the
		/// polygon.
		/// </summary>
		private void CopyPolygonData(SequenceData data, PolygonPart polygon, int index)
		{
			data.mySequence = this.myBoundsRegistry.getItem(index).getSequence();
			data.myPartTypeEnum = this.myEditor.GetPartType(polygon);
			data.myPoints.Clear();
			for (int i = 0; i < polygon.getPointsCount(); i++)
			{
				data.myPoints.Add(new PolyPoint(polygon.getPoint(i).Position));
			}
		}

		public void updateData()
		{
			this.updateData(this.myLayers, this.myBoundsRegistry);
		}

		/// <summary>
		/// Stores the layers and registry for later calls, then recomputes the two global
		/// checkboxes and rebuilds every row. The count stays 0 when no layers object is given.
		/// </summary>
		public void updateData(AuxLayers layers, BoundsRegistry boundsRegistry)
		{
			uint count = 0u;
			this.myLayers = layers;
			this.myBoundsRegistry = boundsRegistry;
			if (this.myLayers != null)
			{
				count = (uint)this.myEditor.GetPolygons().Count;
			}
			IReadOnlyList<BaseObject> polygons = this.myEditor.GetPolygons();
			// Both flags start true, so with no polygons both global checkboxes show as checked. A
			// single visible or unlocked polygon clears the matching flag.
			bool allLocked = true;
			bool allHidden = true;
			for (int i = 0; i < polygons.Count; i++)
			{
				if (!this.myLayers.isHidden(polygons[i]))
				{
					allHidden = false;
				}
				if (!this.myLayers.isLocked(polygons[i]))
				{
					allLocked = false;
				}
			}
			this.myGlobalLockCheckbox.setChecked(allLocked);
			this.myGlobalHiddenCheckbox.setChecked(allHidden);
			this.myGridLayoutControl.resetContent();
			this.myGridLayoutControl.setup(count, new OnProvideViewDelegate(this.SetupItemView), null);
			// After the rows are rebuilt, every polygon is re-bound to the animator's current
			// sequence and camera.
			this.UpdatePolygonsSequence();
		}

		/// <summary>
		/// Filters by name with case-sensitive substring tests. For example, "fadeIn", "Intro" and
		/// "NewA" are excluded, while "inside" is kept.
		/// </summary>
		private bool IsEditableSequence(Str sequenceName)
		{
			return sequenceName.String != "new" && sequenceName.String != "del" && !sequenceName.String.Contains("Del") && !sequenceName.String.Contains("New") && !sequenceName.String.Contains("In") && !sequenceName.String.Contains("Out");
		}

		/// <summary>
		/// The "All" entry uses the largest camera count found across all sequences. A named
		/// sequence uses its own camera count, and its current real camera is moved to an original
		/// or flipped one, or to -2 if the search wraps.
		/// </summary>
		private void UpdateCameraRange(EditBoxControl control, Str sequenceName)
		{
			MeshAnimator meshAnimator = this.myEditor.GetMeshAnimator();
			if (sequenceName == AnimatorPartsPanel.str_sysSequenceNameForUI)
			{
				control.setMaxValue((float)(this.myCurrentMAMaxCameraCount - 1), true);
				return;
			}
			if (meshAnimator.getSequence(sequenceName).myCameras != null)
			{
				control.setMaxValue((float)(meshAnimator.getSequence(sequenceName).myCameras.GetCount() - 1), true);
				int cameraIndex = (int)control.getValue();
				if (cameraIndex >= 0)
				{
					int realIndex = this.GetRealCameraIndex(meshAnimator.getSequence(sequenceName), cameraIndex, true);
					if (realIndex >= cameraIndex)
					{
						cameraIndex = realIndex;
					}
					else
					{
						cameraIndex = -2;
					}
					control.setValue((float)cameraIndex, true);
				}
			}
			else
			{
				// A sequence without a camera list allows only -2 and -1, and is set to -2
				// ("auto").
				control.setMaxValue(-1f, true);
				control.setValue(-2f, true);
			}
		}

		/// <summary>
		/// This close button hides the editor, just like the one added in onObjectCreated.
		/// </summary>
		protected override void addCloseButton()
		{
			ButtonControl closeButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"), false, false, null, null, null, false, false);
			closeButton.addListener(new ButtonBaseControl.onButtonPressed(this.OnCloseButtonPressed));
			closeButton.initialize();
			this.addChild(closeButton, new Vector3(0f, 0f, -0.001f), false);
			this.addLayout(new RightTopLayout(closeButton, this, Anchor.RIGHT_TOP, 0f, 0f));
		}

		private void OnCloseButtonPressed(ButtonBaseControl button)
		{
			this.myEditor.Hide();
		}

		/// <summary>
		/// Resets all three mode buttons to the default tint. ToggleMode then highlights at most
		/// one of them.
		/// </summary>
		public void RefreshModeButtons()
		{
			this.myPenModeButton.RGBT = RendererHolder.DefaultRGBT;
			this.myPenModeButton.updateShader();
			this.myAddModeButton.RGBT = RendererHolder.DefaultRGBT;
			this.myAddModeButton.updateShader();
			this.myRemoveModeButton.RGBT = RendererHolder.DefaultRGBT;
			this.myRemoveModeButton.updateShader();
		}

		/// <summary>
		/// Clicking the active mode's button resets the editor and leaves every button untinted.
		/// Any other mode is highlighted and set on the editor.
		/// </summary>
		private void ToggleMode(BoundsEditor.Mode mode, ButtonBaseControl button)
		{
			this.RefreshModeButtons();
			if (this.myEditor.GetMode() == mode)
			{
				this.myEditor.Reset();
				return;
			}
			button.RGBT = AnimatorPartsPanel.myModeColor;
			button.updateShader();
			this.myEditor.SetMode(mode);
		}

		/// <summary>
		/// Re-binds every polygon to the animator's current sequence name and camera.
		/// </summary>
		private void UpdatePolygonsSequence()
		{
			MeshAnimator meshAnimator = this.myEditor.GetMeshAnimator();
			Sequence sequence = this.myEditor.GetMeshAnimator().getSequence(this.myEditor.GetMeshAnimator().getCurrentSequenceIndex());
			IReadOnlyList<BaseObject> polygons = this.myEditor.GetPolygons();
			Str sequenceName = this.myEditor.GetMeshAnimator().getCurrentSequenceName(false);
			for (int i = 0; i < polygons.Count; i++)
			{
				((PolygonPart)polygons[i]).setBoundsRegistryItem(sequenceName, sequence, meshAnimator.getCameraIndex(), meshAnimator.getCamerasCount());
			}
		}

		/// <summary>
		/// Rebuilds the panel-wide spinners from the current animator. It fills the filtered
		/// sequence list and finds the current sequence's position in it. It also finds the largest
		/// camera count and snaps the camera to an original or flipped one.
		/// </summary>
		public void InitializeSequenceControls()
		{
			this.mySequences.clear();
			MeshAnimator meshAnimator = this.myEditor.GetMeshAnimator();
			int currentSequenceIndex = meshAnimator.getCurrentSequenceIndex();
			this.myCurrentMAMaxCameraCount = 0;
			int currentSequenceValue = 0;
			ItemList<Str> sequences = meshAnimator.getSequences();
			for (int i = 0; i < sequences.GetCount(); i++)
			{
				Str sequenceName = sequences.get(i);
				if (this.IsEditableSequence(sequenceName))
				{
					this.mySequences.add(sequenceName);
					// This translates the animator's sequence index into a position in the
					// filtered list. If the current sequence is not editable, the position stays
					// 0.
					if (i == currentSequenceIndex)
					{
						currentSequenceValue = this.mySequences.GetCount() - 1;
					}
				}
				// Camera counts are read for every sequence, including the filtered-out ones.
				ItemList<Sequence> cameras = meshAnimator.getSequence(sequenceName).myCameras;
				if (cameras != null && cameras.GetCount() > this.myCurrentMAMaxCameraCount)
				{
					this.myCurrentMAMaxCameraCount = cameras.GetCount();
				}
			}
			// Choosing a sequence switches the animator to it and loads that sequence's FPS into
			// the FPS spinner.
			this.mySpinSequencesControl.setOnValueUpdateDelegate(delegate(float value)
			{
				Str selectedName = this.mySequences.get((int)value);
				meshAnimator.setSequence(selectedName, SequenceSwitchType.Normal);
				this.mySpinFPSControl.setValue(meshAnimator.getSequenceFPS(meshAnimator.getCurrentSequenceName(false)), true);
				return selectedName.String;
			});
			this.mySpinSequencesControl.setMaxValue((float)(this.mySequences.GetCount() - 1), true);
			this.mySpinSequencesControl.setValue((float)currentSequenceValue, true);
			this.mySpinSequencesControl.setOnProvideDropdownMenuItemView(() => this.mySequences.GetCount(), delegate(int index, IWindowControl view)
			{
				((EditBoxControl.DropdownMenuItem)view).setText("text", this.mySequences.get(index).String, "");
			});
			// The spinner is set to the real camera first, and the animator is then moved to that
			// same value.
			this.mySpinCamerasControl.setValue((float)this.GetRealCameraIndex(meshAnimator, meshAnimator.getCameraIndex(), true), true);
			meshAnimator.setCameraIndex((int)this.mySpinCamerasControl.getValue());
			this.mySpinCamerasControl.setMaxValue((float)(meshAnimator.getCamerasCount() - 1), true);
			this.mySpinCamerasControl.setOnValueUpdateDelegate(delegate(float value)
			{
				return ((int)value).ToString();
			});
			// Each camera step is snapped to an original or flipped camera and applied to the
			// animator and all polygons. With a row selected, auto polygons are re-aligned by
			// selecting them, and the saved selection is then restored.
			this.mySpinCamerasControl.setOnSpinValueChanged(delegate(bool forward)
			{
				int cameraIndex = (int)this.mySpinCamerasControl.getValue();
				cameraIndex = this.GetRealCameraIndex(meshAnimator, cameraIndex, forward);
				meshAnimator.setCameraIndex(cameraIndex);
				this.mySpinCamerasControl.setValue((float)cameraIndex, true);
				this.UpdatePolygonsSequence();
				int selectedItem = this.myCurrentSelectedItem;
				if (selectedItem < 0)
				{
					return;
				}
				IReadOnlyList<BaseObject> polygons = this.myEditor.GetPolygons();
				for (int j = 0; j < polygons.Count; j++)
				{
					if (((PolygonPart)polygons[j]).isAuto())
					{
						this.SelectItem(j);
						this.SelectItem(j);
					}
				}
				if (selectedItem >= 0)
				{
					this.SelectItem(selectedItem);
				}
			});
			// The FPS spinner shows the current sequence's rate, and edits write back to that
			// sequence.
			this.mySpinFPSControl.setValue(meshAnimator.getSequenceFPS(meshAnimator.getCurrentSequenceName(false)), true);
			this.mySpinFPSControl.setOnValueUpdateDelegate(delegate(float value)
			{
				meshAnimator.setCurrentSequenceFPS(value);
				return value.ToString();
			});
		}

		/// <summary>
		/// Grid row builder for row id. The closures capture id and polygon, so rows must be
		/// rebuilt with updateData whenever polygon order or count changes.
		/// </summary>
		private void SetupItemView(int id, IWindowControl view)
		{
			PolygonPart polygon = (PolygonPart)this.myEditor.GetPolygons()[id];
			SequenceButton item = (SequenceButton)view;
			// Existing copy/paste delegates are removed first, so setting up the same view again
			// does not stack them.
			item.removeShortcutDelegates(Clipboard.CLIPBOARD_COPY);
			item.removeShortcutDelegates(Clipboard.CLIPBOARD_INSERT);
			// Copying one row clears the list clipboard, so PasteFromClipboard takes the
			// single-item branch.
			item.addShortcutDelegate(Clipboard.CLIPBOARD_COPY, delegate
			{
				AnimatorPartsPanel.myBoundsItemClipboardObjects.Clear();
				AnimatorPartsPanel.myBoundsItemClipboardObject = new SequenceData();
				this.CopyPolygonData(AnimatorPartsPanel.myBoundsItemClipboardObject, polygon, id);
			});
			// Pasting onto a row replaces that polygon's type, sequence and points in place, then
			// reselects it. Gizmo lines are off while the points are rebuilt.
			item.addShortcutDelegate(Clipboard.CLIPBOARD_INSERT, delegate
			{
				if (AnimatorPartsPanel.myBoundsItemClipboardObject == null)
				{
					return;
				}
				this.myEditor.SetPartType(polygon, AnimatorPartsPanel.myBoundsItemClipboardObject.myPartTypeEnum);
				this.myBoundsRegistry.getItem(id).setSequence(AnimatorPartsPanel.myBoundsItemClipboardObject.mySequence);
				polygon.ShowGizmoLines = false;
				polygon.applyModifications();
				polygon.removePoints();
				for (int i = 0; i < AnimatorPartsPanel.myBoundsItemClipboardObject.myPoints.Count; i++)
				{
					polygon.addPoint(new PolyPoint(AnimatorPartsPanel.myBoundsItemClipboardObject.myPoints[i].Position));
				}
				polygon.setEditorMode(true, BoundsPolygonUtils.getColorByMode(AnimatorPartsPanel.myBoundsItemClipboardObject.myPartTypeEnum));
				polygon.ShowGizmoLines = true;
				polygon.applyModifications();
				this.SelectItem(id);
			});
			CheckboxControl lockCheckbox = item.findChildByNameAndTypeDeep<CheckboxControl>("lockCheckbox");
			lockCheckbox.setChecked(this.myLayers.isLocked(polygon));
			lockCheckbox.setBubbleListener(EventDispatcher._leftClickEvent, delegate(IEvent e)
			{
				this.SetItemLocked(polygon, id, lockCheckbox.isChecked());
				this.updateData();
			});
			CheckboxControl hiddenCheckbox = item.findChildByNameAndTypeDeep<CheckboxControl>("hiddenCheckbox");
			hiddenCheckbox.setChecked(this.myLayers.isHidden(polygon));
			hiddenCheckbox.setBubbleListener(EventDispatcher._leftClickEvent, delegate(IEvent e)
			{
				this.SetItemHidden(polygon, id, hiddenCheckbox.isChecked());
				this.updateData();
			});
			// The clone gets the same lock and hidden state as its source. -1 makes SetItemLocked
			// and SetItemHidden find its index by reference.
			item.findChildByNameAndTypeDeep<ButtonControl>("duplicateButton").setBubbleListener(EventDispatcher._leftClickEvent, delegate(IEvent e)
			{
				BaseObject clone = this.myEditor.CloneBoundsItemPolygon(id);
				this.SetItemLocked(clone, -1, this.myLayers.isLocked(polygon));
				this.SetItemHidden(clone, -1, this.myLayers.isHidden(polygon));
				this.updateData();
			});
			this.SetupSequenceControls(item, id);
			ButtonControl colorButton = item.findChildByNameAndTypeDeep<ButtonControl>("color");
			PartTypeEnum partType = this.myEditor.GetPartType(polygon);
			colorButton.RGBT = (Vector4)BoundsPolygonUtils.getColorByMode(partType);
			colorButton.updateShader();
			ButtonControl destroyButton = item.findChildByNameAndTypeDeep<ButtonControl>("destroyButton");
			if (destroyButton != null)
			{
				// The row's lock checkbox blocks deletion. After removal, the selection index is
				// adjusted so it keeps pointing at the same polygon.
				destroyButton.setBubbleListener(EventDispatcher._leftClickEvent, delegate(IEvent e)
				{
					if (lockCheckbox.isChecked())
					{
						return;
					}
					this.myEditor.RemovePolygon(id);
					this.myBoundsRegistry.removeItem(this.myBoundsRegistry.getItem(id));
					// Rows after the removed one shift down. For example, with 3 selected and row
					// 1 deleted, the selection becomes 2.
					if (this.myCurrentSelectedItem == id)
					{
						this.myCurrentSelectedItem = -1;
					}
					else if (this.myCurrentSelectedItem > id)
					{
						this.myCurrentSelectedItem--;
					}
					this.updateData(this.myLayers, this.myBoundsRegistry);
				});
			}
			ButtonControl selectButton = item.GetButtonControl();
			selectButton.setBubbleListener(EventDispatcher._leftClickEvent, delegate(IEvent e)
			{
				this.SelectItem(id);
			});
			// The selected row's button gets the mode highlight colour, and all other rows get the
			// default tint.
			if (this.myCurrentSelectedItem == id)
			{
				selectButton.RGBT = AnimatorPartsPanel.myModeColor;
			}
			else
			{
				selectButton.RGBT = RendererHolder.DefaultRGBT;
			}
			selectButton.updateShader();
		}

		private BoundsEditor myEditor;

		private AuxLayers myLayers;

		private BoundsRegistry myBoundsRegistry;

		/// <summary>
		/// Single copied item. When it is not null, it takes priority over the list clipboard on
		/// paste.
		/// </summary>
		private static SequenceData myBoundsItemClipboardObject;

		private bool mySetModeLock;

		/// <summary>
		/// Largest camera count over all of the animator's sequences. The "All" entry uses it as
		/// its camera range.
		/// </summary>
		private int myCurrentMAMaxCameraCount;

		public const float PANEL_WIDTH = 5f;

		public const float PANEL_PADDING = 0.2f;

		private ButtonControl myPenModeButton;

		private ButtonControl myAddModeButton;

		private ButtonControl myRemoveModeButton;

		private ButtonControl myCircleButton;

		private CheckboxControl myGlobalLockCheckbox;

		private CheckboxControl myGlobalHiddenCheckbox;

		private CheckboxControl myHotZoneCheckbox;

		private CheckboxControl myBoundsCheckbox;

		private CheckboxControl myLockAreaCheckbox;

		private CheckboxControl myLogicBoundsCheckbox;

		private IGridLayoutControl myGridLayoutControl;

		private EditBoxControl mySpinSequencesControl;

		private EditBoxControl mySpinCamerasControl;

		private EditBoxControl mySpinFPSControl;

		/// <summary>
		/// The registry stores the "All" choice under this name, and SetupSequenceControls maps it
		/// back to the UI label below.
		/// </summary>
		private static readonly Str str_sysSequenceName = Str.create("system_all");

		private static readonly Str str_sysSequenceNameForUI = Str.create("All");

		private static readonly Vector4 myModeColor = StringUtils.vector4ColorFromHex("598FBF");

		/// <summary>
		/// Copy-all clipboard. It is static, so it is shared by every panel instance.
		/// </summary>
		private static readonly List<SequenceData> myBoundsItemClipboardObjects = new List<SequenceData>();

		private static readonly Stack<GameObject> myPointCache = new Stack<GameObject>();
	}
}
