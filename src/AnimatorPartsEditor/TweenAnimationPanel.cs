/*
 * An editor panel that edits the two-pose tween animation of the single selected entity's
 * EntityTransform. RefreshFromSelection binds the panel to that transform (myTDC), shows or hides
 * the controls, fills them from its tween data container and wires every edit box and checkbox;
 * each later edit writes straight into that container and calls updateParameters. Three checkboxes
 * act as a radio group choosing whether the entity shows its original pose, pose A or pose B.
 * Play, Stop, Save and Undo drive the transform's tween, and ApplyTweenToInstances pushes the
 * edited data into the registry and onto matching entities. The panel's screen position is stored
 * in and restored from LevelEditorConfig, and one shared instance comes from GetInstance.
 */
using System;
using Animation2;
using App;
using Components;
using Events;
using JetBrains.Annotations;
using ni.animation;
using ni.animation.mesh;
using ni.camera;
using ni.game.based;
using ni.game.based.text;
using ni.tween;
using ni.tween.ease;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace AnimatorPartsEditor;

/// <summary>
/// Value delegates and click listeners are attached in RefreshFromSelection, not at construction,
/// so every handler acts on whichever transform myTDC held at the last refresh.
/// </summary>
public class TweenAnimationPanel : VerticalLayoutPanel
{
	/// <summary>
	/// Config keys for the panel's saved position; onObjectCreated reads them, and
	/// SavePanelPosition and UpdatePanelPosition write them.
	/// </summary>
	private static string xPositionConfigKey = "TweenAnimationPanelPositionX";

	private static string yPositionConfigKey = "TweenAnimationPanelPositionY";

	/// <summary>
	/// Entities that carry an EntityTransform, walked by ApplyTweenToInstances; the query runs once
	/// when the type is initialized, so GameContext.entityEngine must already exist by then.
	/// </summary>
	private static readonly IIndexedCollection<Core.Entity> allTransforms = GameContext.entityEngine.getEntitiesFor(GameContext.entityEngine.allOf(typeof(EntityTransform)).build());

	/// <summary>
	/// Edit boxes for pose A: position, scale and angle; each writes one field of myPointA.
	/// </summary>
	private EditBoxControl myPosAXControl;

	private EditBoxControl myPosAYControl;

	private EditBoxControl myPosAScaleXControl;

	private EditBoxControl myPosAScaleYControl;

	private EditBoxControl myPosAAngleControl;

	/// <summary>
	/// Edit boxes for pose B, mirroring the pose A set but writing myPointB.
	/// </summary>
	private EditBoxControl myPosBXControl;

	private EditBoxControl myPosBYControl;

	private EditBoxControl myPosBScaleXControl;

	private EditBoxControl myPosBScaleYControl;

	private EditBoxControl myPosBAngleControl;

	/// <summary>
	/// These three checkboxes form a radio group; their click handlers keep exactly one checked.
	/// </summary>
	private CheckboxControl myCheckboxOriginalPos;

	private CheckboxControl myCheckboxPosA;

	private CheckboxControl myCheckboxPosB;

	private EditBoxControl myTweenTypeControl;

	private EditBoxControl myTimeControl;

	private EditBoxControl myTimeRandom;

	private CheckboxControl myLoopCheckbox;

	private CheckboxControl myOnceCheckbox;

	private ButtonControl myPlayButton;

	private ButtonControl myStopButton;

	/// <summary>
	/// Transform of the selected entity; its tween anim and data container are read or written by
	/// every handler.
	/// </summary>
	private EntityTransform myTDC;

	private const float defaultItemWidth = 1f;

	private const float defaultItemHeight = 0.28f;

	private const float defaultOffsetY = -0.25f;

	private const float defaultSmallOffsetY = -0.05f;

	/// <summary>
	/// Name and data container captured at the last refresh for ApplyTweenToInstances; both are
	/// cleared at the start of each refresh and set only when the selection uses a tween anim.
	/// </summary>
	private static Str myAnimatorName;

	private static TweenAnimDataContainer myTweenAnimDataContainer;

	/// <summary>
	/// Single shared panel, created lazily by GetInstance.
	/// </summary>
	private static TweenAnimationPanel myPanelInstance;

	/// <summary>
	/// Passed as the third listener to setDDListeners in onObjectCreated; stores the panel's
	/// current transform x and y under the position keys.
	/// </summary>
	private void SavePanelPosition()
	{
		LevelEditorConfig.SetFloat(xPositionConfigKey, TransformDataComponent.GetX(), true);
		LevelEditorConfig.SetFloat(yPositionConfigKey, TransformDataComponent.GetY(), true);
	}

	/// <summary>
	/// Save button: calls apply on the selected transform's tween anim.
	/// </summary>
	private void OnSaveButtonPressed(ButtonBaseControl h)
	{
		myTDC.GetTweenAnim().apply();
	}

	/// <summary>
	/// Undo reverts the tween anim, then refreshes so the controls show the restored values rather
	/// than the stale edited ones.
	/// </summary>
	private void OnUndoButtonPressed(ButtonBaseControl h)
	{
		myTDC.GetTweenAnim().undo();
		RefreshFromSelection();
	}

	/// <summary>
	/// The value is truncated to an index, so 3.0 becomes ease function 3. The name is remembered
	/// in config so that an entity with no ease function gets it on the next refresh, and the
	/// returned label uses the same "index name" form as the dropdown rows.
	/// </summary>
	private string OnTweenTypeChanged(float h)
	{
		int i = (int)h;
		myTDC.GetTweenDataContainer().myTweenAnimFunc = EaseFunctions.getTweenEaseFunc(i);
		myTDC.GetTweenAnim().updateParameters();
		LevelEditorConfig.SetString("TweenAnimationPanelLastTweenFunc", EaseFunctions.getTweenEaseFuncString(i).String, true);
		return i + " " + EaseFunctions.getTweenEaseFuncString(i).String;
	}

	/// <summary>
	/// Stops any running tween and snaps the entity to pose A before playing, so each playback
	/// starts from A; the radio checkboxes are left as they were.
	/// </summary>
	private void OnPlayButtonPressed(ButtonBaseControl h)
	{
		myTDC.StopTween();
		myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointA);
		myTDC.PlayTween();
	}

	/// <summary>
	/// Stops the tween, resets the radio group to Original and puts the entity back on
	/// TweenAnim.DefaultPoint.
	/// </summary>
	private void OnStopButtonPressed(ButtonBaseControl h)
	{
		myTDC.StopTween();
		myCheckboxOriginalPos.setChecked(isChecked: true);
		myCheckboxPosA.setChecked(isChecked: false);
		myCheckboxPosB.setChecked(isChecked: false);
		myTDC.updateTDCFromPoint(myTDC, TweenAnim.DefaultPoint);
	}

	/// <summary>
	/// Hides the controls, records in config that the panel is closed, then deactivates the panel
	/// itself.
	/// </summary>
	private void OnCloseButtonPressed(ButtonBaseControl h)
	{
		HideAllControls();
		LevelEditorConfig.SetBool("ShowTweenAnimationPanel", false, true);
		setActive(isActive: false);
	}

	/// <summary>
	/// The checkbox state is read after the click. If the click unchecked it, it is re-checked so
	/// the group never has nothing selected; otherwise the other two are cleared and the entity
	/// shows DefaultPoint.
	/// </summary>
	private void OnOriginalPosClicked(IEvent h)
	{
		if (!myCheckboxOriginalPos.isChecked())
		{
			myCheckboxOriginalPos.setChecked(isChecked: true);
			return;
		}
		myCheckboxPosA.setChecked(isChecked: false);
		myCheckboxPosB.setChecked(isChecked: false);
		myTDC.updateTDCFromPoint(myTDC, TweenAnim.DefaultPoint);
	}

	/// <summary>
	/// Same radio rule as OnOriginalPosClicked, but selecting this box shows pose A on the entity.
	/// </summary>
	private void OnPosAClicked(IEvent h)
	{
		if (!myCheckboxPosA.isChecked())
		{
			myCheckboxPosA.setChecked(isChecked: true);
			return;
		}
		myCheckboxOriginalPos.setChecked(isChecked: false);
		myCheckboxPosB.setChecked(isChecked: false);
		myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointA);
	}

	/// <summary>
	/// Same radio rule, showing pose B when selected.
	/// </summary>
	private void OnPosBClicked(IEvent h)
	{
		if (!myCheckboxPosB.isChecked())
		{
			myCheckboxPosB.setChecked(isChecked: true);
			return;
		}
		myCheckboxOriginalPos.setChecked(isChecked: false);
		myCheckboxPosA.setChecked(isChecked: false);
		myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointB);
	}

	/// <summary>
	/// The value is rounded to two digits and stored in pose A. The entity is moved live only while
	/// Position A is the selected pose, and updateParameters always runs so a playing tween sees
	/// the change. The f2 return string means 1.5 shows as "1.50".
	/// </summary>
	private string OnPosAXChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointA.x = h;
		if (myCheckboxPosA.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointA);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// Same pattern as OnPosAXChanged, for pose A's y.
	/// </summary>
	private string OnPosAYChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointA.y = h;
		if (myCheckboxPosA.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointA);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// Same pattern, for pose A's horizontal scale.
	/// </summary>
	private string OnPosAScaleXChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointA.scaleX = h;
		if (myCheckboxPosA.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointA);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// Same pattern, for pose A's vertical scale.
	/// </summary>
	private string OnPosAScaleYChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointA.scaleY = h;
		if (myCheckboxPosA.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointA);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// The angle is stored with two digits but shown with f0, so 45.6 is kept as 45.6 and displayed
	/// as "46".
	/// </summary>
	private string OnPosAAngleChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointA.angle = h;
		if (myCheckboxPosA.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointA);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f0");
	}

	/// <summary>
	/// Mirror of OnPosAXChanged for pose B; live preview depends on the Position B checkbox.
	/// </summary>
	private string OnPosBXChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointB.x = h;
		if (myCheckboxPosB.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointB);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// Pose B y, same pattern.
	/// </summary>
	private string OnPosBYChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointB.y = h;
		if (myCheckboxPosB.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointB);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// Pose B horizontal scale, same pattern.
	/// </summary>
	private string OnPosBScaleXChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointB.scaleX = h;
		if (myCheckboxPosB.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointB);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// Pose B vertical scale, same pattern.
	/// </summary>
	private string OnPosBScaleYChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointB.scaleY = h;
		if (myCheckboxPosB.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointB);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// Pose B angle, stored with two digits and shown with f0, as for pose A.
	/// </summary>
	private string OnPosBAngleChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myPointB.angle = h;
		if (myCheckboxPosB.isChecked())
		{
			myTDC.updateTDCFromPoint(myTDC, myTDC.GetTweenDataContainer().myPointB);
		}
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f0");
	}

	/// <summary>
	/// Duration in seconds, rounded to two digits; the control's minimum of 0.01 is set in
	/// CreateControls.
	/// </summary>
	private string OnTimeChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 2);
		myTDC.GetTweenDataContainer().myTweenAnimTimeInSeconds = h;
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f2");
	}

	/// <summary>
	/// Rounded to zero digits, so 12.7 is stored and shown as a whole number; the control limits it
	/// to 0..100.
	/// </summary>
	private string OnTimeRandomChanged(float h)
	{
		h = NIMathUtils.roundXdigits(h, 0);
		myTDC.GetTweenDataContainer().myTweenAnimRandom = h;
		myTDC.GetTweenAnim().updateParameters();
		return h.ToString("f0");
	}

	/// <summary>
	/// Reads the checkbox state after the click and copies it into the loop flag.
	/// </summary>
	private void OnLoopClicked(IEvent h)
	{
		myTDC.GetTweenDataContainer().myTweenAnimLoop = myLoopCheckbox.isChecked();
		myTDC.GetTweenAnim().updateParameters();
	}

	/// <summary>
	/// Same as OnLoopClicked, for the once flag.
	/// </summary>
	private void OnOnceClicked(IEvent h)
	{
		myTDC.GetTweenDataContainer().myTweenAnimOnce = myOnceCheckbox.isChecked();
		myTDC.GetTweenAnim().updateParameters();
	}

	/// <summary>
	/// Build order matters: the undo button is anchored to the save button, so the save button must
	/// exist first. The window is sized to 2.4 by 9.22 and laid out, then placed at 0,0, and
	/// finally moved to the stored position, which defaults to 0 when nothing was saved.
	/// </summary>
	public override void onObjectCreated()
	{
		base.onObjectCreated();
		CreateBackground();
		ButtonControl buttonControl = CreateSaveButton();
		CreateUndoButton(buttonControl);
		addCloseButton();
		CreateControls();
		WindowManager.park(this, Vector3.zero);
		setWindowWidth(2.4f);
		setWindowHeight(9.22f);
		layout();
		name = "TweenAnimationPanel";
		setWindowX(0f);
		setWindowY(0f);
		enableDD(true);
		TransformDataComponent.SetX(LevelEditorConfig.GetFloat(xPositionConfigKey, 0f));
		TransformDataComponent.SetY(LevelEditorConfig.GetFloat(yPositionConfigKey, 0f));
		TransformDataComponent.ApplyChanges();
		setDDListeners(null, null, SavePanelPosition);
	}

	/// <summary>
	/// The button is anchored at the panel's top left, and the save icon is centred on it with a
	/// smaller z so the two don't share a depth. The icon's updater is paused and disabled, so it
	/// stays a static image.
	/// </summary>
	private ButtonControl CreateSaveButton()
	{
		ButtonControl buttonControl = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn2"));
		buttonControl.setWindowWidth(0.26f);
		buttonControl.setWindowHeight(0.26f);
		buttonControl.addListener(OnSaveButtonPressed);
		buttonControl.initialize();
		addChild(buttonControl, new Vector3(0f, 0f, -0.001f));
		addLayout(new LeftTopLayout(buttonControl, this, Anchor.LEFT_TOP, 0f, 0f));
		MeshAnimator meshAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("saveicon"));
		meshAnimator.setCalcVars(this);
		meshAnimator.DeltaTimeUpdaterComponent.SetPaused(true);
		meshAnimator.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);
		addChild(meshAnimator, new Vector3(0f, 0f, -0.002f));
		addLayout(new CenterLayout(meshAnimator, buttonControl, Anchor.CENTER, 0f, 0f));
		return buttonControl;
	}

	/// <summary>
	/// The undo button's layout is anchored to the save button passed in as h, not to the panel.
	/// </summary>
	private void CreateUndoButton(ButtonControl h)
	{
		ButtonControl buttonControl = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn6"));
		buttonControl.setWindowWidth(0.26f);
		buttonControl.setWindowHeight(0.26f);
		buttonControl.addListener(OnUndoButtonPressed);
		buttonControl.initialize();
		addChild(buttonControl, new Vector3(0f, 0f, -0.001f));
		addLayout(new RightTopLayout(buttonControl, h, Anchor.LEFT_TOP, 0f, 0f));
	}

	/// <summary>
	/// Builds the column from top to bottom. Each item is placed by LeftBottomLayout relative to
	/// the item built just before it, with gaps of -0.25 or -0.05, and Y fields sit 0.2 to the
	/// right of their X field via RightCenterLayout. Reordering lines breaks the anchors, because
	/// every layout references an earlier control.
	/// </summary>
	private void CreateControls()
	{
		CheckboxItem checkboxItem = CheckboxItemClass.build(BaseObject.strTitleFont, "Original", 2.2f, 0.28f, isChecked: false, null, out myCheckboxOriginalPos);
		addChild(checkboxItem, new Vector3(0f, 0f, -0.0001f));
		checkboxItem.setCalcVars(this);
		addLayout(new LeftTopLayout(checkboxItem, this, Anchor.LEFT_TOP, 0f, -0.25f));
		CheckboxItem checkboxItem2 = CheckboxItemClass.build(BaseObject.strTitleFont, "Position A", 2.2f, 0.28f, isChecked: false, null, out myCheckboxPosA);
		addChild(checkboxItem2, new Vector3(0f, 0f, -0.0001f));
		checkboxItem2.setCalcVars(this);
		addLayout(new LeftBottomLayout(checkboxItem2, checkboxItem, Anchor.LEFT_TOP, 0f, -0.25f));
		myPosAXControl = CreateEditBox(Str.create("X"), "myPosAXControl");
		addLayout(new LeftBottomLayout(myPosAXControl, myCheckboxPosA, Anchor.LEFT_TOP, 0f, -0.25f));
		myPosAYControl = CreateEditBox(Str.create("Y"), "myPosAYControl");
		addLayout(new RightCenterLayout(myPosAYControl, myPosAXControl, Anchor.LEFT, 0.2f, 0f));
		TextObjectTMP tmpComponent;
		NIContainer nIContainer = CreateTextItem(BaseObject.strTitleFont, "Scale", out tmpComponent);
		addLayout(new LeftBottomLayout(nIContainer, myPosAXControl, Anchor.LEFT_TOP, 0f, -0.05f));
		myPosAScaleXControl = CreateEditBox(Str.create("X"), "myPosAScaleXControl");
		addLayout(new LeftBottomLayout(myPosAScaleXControl, nIContainer, Anchor.LEFT_TOP, 0f, -0.25f));
		myPosAScaleYControl = CreateEditBox(Str.create("Y"), "myPosAScaleYControl");
		addLayout(new RightCenterLayout(myPosAScaleYControl, myPosAScaleXControl, Anchor.LEFT, 0.2f, 0f));
		myPosAAngleControl = CreateEditBox(Str.create("Angle"), "myPosAAngleControl");
		// Angle boxes step by 1, cycle and round to 1 digit, overriding the 0.01 step and
		// two-digit rounding from CreateEditBox.
		myPosAAngleControl.setStep(1f);
		myPosAAngleControl.IsCycled = true;
		myPosAAngleControl.setRoundValue(1);
		addLayout(new LeftBottomLayout(myPosAAngleControl, myPosAScaleXControl, Anchor.LEFT_TOP, 0f, -0.25f));
		CheckboxItem checkboxItem3 = CheckboxItemClass.build(BaseObject.strTitleFont, "Position B", 2.2f, 0.28f, isChecked: false, null, out myCheckboxPosB);
		addChild(checkboxItem3, new Vector3(0f, 0f, -0.0001f));
		checkboxItem3.setCalcVars(this);
		addLayout(new LeftBottomLayout(checkboxItem3, myPosAAngleControl, Anchor.LEFT_TOP, 0f, -0.25f));
		myPosBXControl = CreateEditBox(Str.create("X"), "myPosBXControl");
		addLayout(new LeftBottomLayout(myPosBXControl, myCheckboxPosB, Anchor.LEFT_TOP, 0f, -0.25f));
		myPosBYControl = CreateEditBox(Str.create("Y"), "myPosBYControl");
		addLayout(new RightCenterLayout(myPosBYControl, myPosBXControl, Anchor.LEFT, 0.2f, 0f));
		NIContainer nIContainer2 = CreateTextItem(BaseObject.strTitleFont, "Scale", out tmpComponent);
		addLayout(new LeftBottomLayout(nIContainer2, myPosBXControl, Anchor.LEFT_TOP, 0f, -0.05f));
		myPosBScaleXControl = CreateEditBox(Str.create("X"), "myPosBScaleXControl");
		addLayout(new LeftBottomLayout(myPosBScaleXControl, nIContainer2, Anchor.LEFT_TOP, 0f, -0.25f));
		myPosBScaleYControl = CreateEditBox(Str.create("Y"), "myPosBScaleYControl");
		addLayout(new RightCenterLayout(myPosBScaleYControl, myPosBScaleXControl, Anchor.LEFT, 0.2f, 0f));
		myPosBAngleControl = CreateEditBox(Str.create("Angle"), "myPosBAngleControl");
		myPosBAngleControl.setStep(1f);
		myPosBAngleControl.IsCycled = true;
		myPosBAngleControl.setRoundValue(1);
		addLayout(new LeftBottomLayout(myPosBAngleControl, myPosBScaleXControl, Anchor.LEFT_TOP, 0f, -0.25f));
		NIContainer nIContainer3 = CreateTextItem(BaseObject.strTitleFont, "Tween Type", out tmpComponent);
		addLayout(new LeftBottomLayout(nIContainer3, myPosBAngleControl, Anchor.LEFT_TOP, 0f, -0.25f));
		myTweenTypeControl = EditBoxControlClass.build("myTweenTypeControl", 2.2f, 0.28f, true, false);
		myTweenTypeControl.HasInputField = false;
		myTweenTypeControl.setEditBoxFondStyle(Str.create("EditorFont2Small"));
		myTweenTypeControl.dropdownMenuItemWidth = 2.2f;
		myTweenTypeControl.HasInputField = false;
		// The range 0..count-1 matches the ease function indices, so with 10 functions the values
		// run from 0 to 9. Cycling lets stepping past either end wrap around.
		myTweenTypeControl.setMinValue(0f, true);
		myTweenTypeControl.setMaxValue(EaseFunctions.getTweenEaseFuncCount() - 1, true);
		myTweenTypeControl.IsCycled = true;
		myTweenTypeControl.NeedRepack = false;
		addChild(myTweenTypeControl, new Vector3(0f, 0f, -0.0001f));
		myTweenTypeControl.setCalcVars(this);
		// Dropdown rows are produced on demand for getTweenEaseFuncCount entries, each labelled
		// "index name" like the value returned by OnTweenTypeChanged.
		myTweenTypeControl.setOnProvideDropdownMenuItemView(EaseFunctions.getTweenEaseFuncCount, (int index, IWindowControl control) => ((EditBoxControl.DropdownMenuItem)control).setText("text", index + " " + EaseFunctions.getTweenEaseFuncString(index).String, ""));
		myTweenTypeControl.setOnValueUpdateDelegate(OnTweenTypeChanged);
		addLayout(new LeftBottomLayout(myTweenTypeControl, nIContainer3, Anchor.LEFT_TOP, 0f, -0.05f));
		myTimeControl = CreateEditBox(Str.create("Time"), "TimeControl");
		myTimeControl.IsCycled = false;
		// Time has no upper bound but a floor of 0.01 with 0.01 steps; Random is an integer from 0
		// to 100.
		myTimeControl.setMinValue(0.01f, true);
		myTimeControl.setRoundValue(2);
		myTimeControl.setStep(0.01f);
		myTimeControl.NeedRepack = false;
		addChild(myTimeControl, new Vector3(0f, 0f, -0.0001f));
		myTimeControl.setCalcVars(this);
		addLayout(new LeftBottomLayout(myTimeControl, myTweenTypeControl, Anchor.LEFT_TOP, 0f, -0.25f));
		myTimeRandom = CreateEditBox(Str.create("Random"), "TimeRandomControl");
		myTimeRandom.IsCycled = false;
		myTimeRandom.setMinValue(0f, true);
		myTimeRandom.setMaxValue(100f, true);
		myTimeRandom.setRoundValue(0);
		myTimeRandom.setStep(1f);
		myTimeRandom.NeedRepack = false;
		addChild(myTimeRandom, new Vector3(0f, 0f, -0.0001f));
		myTimeRandom.setCalcVars(this);
		addLayout(new RightCenterLayout(myTimeRandom, myTimeControl, Anchor.LEFT, 0.2f, 0f));
		CheckboxItem checkboxItem4 = CheckboxItemClass.build(BaseObject.strButtonFont, "Loop", 1f, 0.28f, isChecked: false, null, out myLoopCheckbox);
		addChild(checkboxItem4, new Vector3(0f, 0f, -0.0001f));
		checkboxItem4.setCalcVars(this);
		addLayout(new LeftBottomLayout(checkboxItem4, myTimeControl, Anchor.LEFT_TOP, 0f, -0.05f));
		CheckboxItem checkboxItem5 = CheckboxItemClass.build(BaseObject.strButtonFont, "Once", 1f, 0.28f, isChecked: false, null, out myOnceCheckbox);
		addChild(checkboxItem5, new Vector3(0f, 0f, -0.0001f));
		checkboxItem5.setCalcVars(this);
		addLayout(new RightCenterLayout(checkboxItem5, checkboxItem4, Anchor.LEFT, 0.2f, 0f));
		ButtonItem buttonItem = ButtonItemClass.build(BaseObject.strTitleFont, "Play", 2.2f, 0.28f, null, out myPlayButton);
		addChild(buttonItem, new Vector3(0f, 0f, -0.0001f));
		buttonItem.setCalcVars(this);
		addLayout(new LeftBottomLayout(buttonItem, checkboxItem4, Anchor.LEFT_TOP, 0f, -0.05f));
		ButtonItem buttonItem2 = ButtonItemClass.build(BaseObject.strTitleFont, "Stop", 2.2f, 0.28f, null, out myStopButton);
		addChild(buttonItem2, new Vector3(0f, 0f, -0.0001f));
		buttonItem2.setCalcVars(this);
		addLayout(new LeftBottomLayout(buttonItem2, buttonItem, Anchor.LEFT_TOP, 0f, -0.05f));
		// Play and Stop get their listeners here, unlike the other controls, which are wired in
		// RefreshFromSelection.
		myPlayButton.addListener(OnPlayButtonPressed);
		myStopButton.addListener(OnStopButtonPressed);
	}

	/// <summary>
	/// Convenience overload that discards the label text object.
	/// </summary>
	private EditBoxControl CreateEditBox(Str title, [CanBeNull] string containerName)
	{
		TextObjectTMP tmpComponent;
		return CreateEditBox(title, containerName, out tmpComponent);
	}

	/// <summary>
	/// Every edit box is 1 wide and 0.28 tall, with a default step of 0.01 and two-digit rounding,
	/// and is added to the panel here. Its title is placed above the box by a CenterTopLayout
	/// anchored at the bottom with a 0.05 gap.
	/// </summary>
	private EditBoxControl CreateEditBox(Str title, [CanBeNull] string containerName, out TextObjectTMP tmpComponent)
	{
		EditBoxControl editBoxControl = EditBoxControlClass.build(containerName, 1f, 0.28f, false, true);
		editBoxControl.IsCycled = false;
		editBoxControl.setStep(0.01f);
		editBoxControl.setRoundValue(2);
		tmpComponent = TextObjectTMPClass.build("text", title.String, BaseObject.strNormalFont, "Left", 1f);
		editBoxControl.addChild(tmpComponent, BaseObject.defaultChildPosition);
		addChild(editBoxControl, BaseObject.defaultChildPosition);
		editBoxControl.addLayout(new CenterTopLayout(tmpComponent, editBoxControl, Anchor.BOTTOM, 0f, 0.05f));
		return editBoxControl;
	}

	/// <summary>
	/// Replaces the base close button with one anchored at the panel's top right that runs
	/// OnCloseButtonPressed.
	/// </summary>
	protected override void addCloseButton()
	{
		ButtonControl buttonControl = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"));
		buttonControl.addListener(OnCloseButtonPressed);
		buttonControl.initialize();
		addChild(buttonControl, new Vector3(0f, 0f, -0.001f));
		addLayout(new RightTopLayout(buttonControl, this, Anchor.RIGHT_TOP, 0f, 0f));
	}

	/// <summary>
	/// Background mesh with RGBT set to 0.5 in every component; updateShader is called so the new
	/// value takes effect, and sequence 0 is selected.
	/// </summary>
	private void CreateBackground()
	{
		MeshAnimator meshAnimator = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"));
		meshAnimator.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
		meshAnimator.updateShader();
		meshAnimator.setSequence(0, SequenceSwitchType.Normal);
		addBack(meshAnimator);
	}

	/// <summary>
	/// Label row 2.2 wide and 0.28 tall, added to the panel and sized against it through
	/// setCalcVars.
	/// </summary>
	public NIContainer CreateTextItem(Str prefix, string text, out TextObjectTMP tmpComponent)
	{
		TextItem textItem = TextItemClass.build(prefix, text, 2.2f, 0.28f, out tmpComponent);
		addChild(textItem, new Vector3(0f, 0f, -0.0001f));
		textItem.setCalcVars(this);
		return textItem;
	}

	/// <summary>
	/// Deactivates all twenty controls; RefreshFromSelection ends with the same list when there is
	/// nothing to edit.
	/// </summary>
	public void HideAllControls()
	{
		myPosAXControl.setActive(isActive: false);
		myPosAYControl.setActive(isActive: false);
		myPosAScaleXControl.setActive(isActive: false);
		myPosAScaleYControl.setActive(isActive: false);
		myPosAAngleControl.setActive(isActive: false);
		myPosBXControl.setActive(isActive: false);
		myPosBYControl.setActive(isActive: false);
		myPosBScaleXControl.setActive(isActive: false);
		myPosBScaleYControl.setActive(isActive: false);
		myPosBAngleControl.setActive(isActive: false);
		myCheckboxOriginalPos.setActive(isActive: false);
		myCheckboxPosA.setActive(isActive: false);
		myCheckboxPosB.setActive(isActive: false);
		myTweenTypeControl.setActive(isActive: false);
		myTimeControl.setActive(isActive: false);
		myTimeRandom.setActive(isActive: false);
		myLoopCheckbox.setActive(isActive: false);
		myOnceCheckbox.setActive(isActive: false);
		myPlayButton.setActive(isActive: false);
		myStopButton.setActive(isActive: false);
	}

	/// <summary>
	/// Does nothing unless the last refresh captured a name and container. The old registry entry
	/// is read before a new container, filled by setAs from the edited data, replaces it, so the
	/// registry never holds the selected entity's own container object. Only entities whose name is
	/// the same Str instance and whose tween data is identical to the old entry are updated and
	/// re-applied. If there was no old entry, the new one is still registered, but no entity is
	/// touched.
	/// </summary>
	public static void ApplyTweenToInstances()
	{
		if (!Str.isNullOrEmpty(myAnimatorName) && myTweenAnimDataContainer != null)
		{
			TweenAnimDataContainer tweenAnimRegistry = AnimatorRegistry.getTweenAnimRegistry(myAnimatorName.String);
			TweenAnimDataContainer tweenAnimDataContainer = new TweenAnimDataContainer();
			tweenAnimDataContainer.setAs(myTweenAnimDataContainer);
			AnimatorRegistry.addTweenAnimRegistry(myAnimatorName.String, tweenAnimDataContainer);
			for (int num = allTransforms.GetCount() - 1; num >= 0; num--)
			{
				EntityTransform entityTransform = allTransforms.GetItem(num).getComponent<EntityTransform>(EntityTransform.index);
				BaseObject baseObject = entityTransform.GetBaseObject();
				if (baseObject != null && object.ReferenceEquals(baseObject.getName(), myAnimatorName) && tweenAnimRegistry != null && TweenAnimDataContainer.isIdenticalTweenDatas(entityTransform.GetTweenAnim().dataContainer, tweenAnimRegistry))
				{
					entityTransform.GetTweenAnim().dataContainer.setAs(tweenAnimDataContainer);
					entityTransform.GetTweenAnim().apply();
				}
			}
		}
	}

	/// <summary>
	/// The static name and container are cleared first, so ApplyTweenToInstances stays inert unless
	/// this refresh finds a single selected entity that uses a tween anim.
	/// </summary>
	public void RefreshFromSelection()
	{
		myAnimatorName = null;
		myTweenAnimDataContainer = null;
		Core.Entity selected = SelectionManager.GetSingleSelected();
		if (selected != null)
		{
			myTDC = selected.getComponent<EntityTransform>(EntityTransform.index);
			if (myTDC.IsUseTweenAnim())
			{
				myPosAXControl.setActive(isActive: true);
				myPosAYControl.setActive(isActive: true);
				myPosAScaleXControl.setActive(isActive: true);
				myPosAScaleYControl.setActive(isActive: true);
				myPosAAngleControl.setActive(isActive: true);
				myPosBXControl.setActive(isActive: true);
				myPosBYControl.setActive(isActive: true);
				myPosBScaleXControl.setActive(isActive: true);
				myPosBScaleYControl.setActive(isActive: true);
				myPosBAngleControl.setActive(isActive: true);
				myCheckboxOriginalPos.setActive(isActive: true);
				myCheckboxPosA.setActive(isActive: true);
				myCheckboxPosB.setActive(isActive: true);
				myTweenTypeControl.setActive(isActive: true);
				myTimeControl.setActive(isActive: true);
				myTimeRandom.setActive(isActive: true);
				myLoopCheckbox.setActive(isActive: true);
				myOnceCheckbox.setActive(isActive: true);
				myPlayButton.setActive(isActive: true);
				myStopButton.setActive(isActive: true);
				myAnimatorName = myTDC.GetBaseObject().getName();
				myTweenAnimDataContainer = myTDC.GetTweenDataContainer();
				myCheckboxOriginalPos.setBubbleListener(EventDispatcher._leftClickEvent, OnOriginalPosClicked);
				myCheckboxPosA.setBubbleListener(EventDispatcher._leftClickEvent, OnPosAClicked);
				myCheckboxPosB.setBubbleListener(EventDispatcher._leftClickEvent, OnPosBClicked);
				// The radio group is reset to Original on every refresh, without moving the entity
				// to DefaultPoint.
				myCheckboxOriginalPos.setChecked(isChecked: true);
				myCheckboxPosA.setChecked(isChecked: false);
				myCheckboxPosB.setChecked(isChecked: false);
				myPosAXControl.setOnValueUpdateDelegate(OnPosAXChanged);
				myPosAYControl.setOnValueUpdateDelegate(OnPosAYChanged);
				myPosAScaleXControl.setOnValueUpdateDelegate(OnPosAScaleXChanged);
				myPosAScaleYControl.setOnValueUpdateDelegate(OnPosAScaleYChanged);
				myPosAAngleControl.setOnValueUpdateDelegate(OnPosAAngleChanged);
				myPosBXControl.setOnValueUpdateDelegate(OnPosBXChanged);
				myPosBYControl.setOnValueUpdateDelegate(OnPosBYChanged);
				myPosBScaleXControl.setOnValueUpdateDelegate(OnPosBScaleXChanged);
				myPosBScaleYControl.setOnValueUpdateDelegate(OnPosBScaleYChanged);
				myPosBAngleControl.setOnValueUpdateDelegate(OnPosBAngleChanged);
				UpdatePointControls();
				myTimeControl.setOnValueUpdateDelegate(OnTimeChanged);
				myTimeRandom.setOnValueUpdateDelegate(OnTimeRandomChanged);
				// An entity with no ease function gets the last one chosen in the panel, taken
				// from config, or EaseLinear.easeNone when none is stored; the choice is written
				// into the entity's container.
				if (myTDC.GetTweenDataContainer().myTweenAnimFunc == null)
				{
					Str str = LevelEditorConfig.GetString("TweenAnimationPanelLastTweenFunc");
					TweenEaseFunc myTweenAnimFunc = EaseLinear.easeNone;
					if (!Str.isNullOrEmpty(str))
					{
						myTweenAnimFunc = EaseFunctions.getTweenEaseFuncFromString(str);
					}
					myTDC.GetTweenDataContainer().myTweenAnimFunc = myTweenAnimFunc;
				}
				// The tween type box holds the index of the function, not the function itself.
				myTweenTypeControl.setValue(EaseFunctions.getTweenEaseFuncIndex(myTDC.GetTweenDataContainer().myTweenAnimFunc), true);
				myTimeControl.setValue(myTDC.GetTweenDataContainer().myTweenAnimTimeInSeconds, true);
				myTimeRandom.setValue(myTDC.GetTweenDataContainer().myTweenAnimRandom, true);
				myLoopCheckbox.setBubbleListener(EventDispatcher._leftClickEvent, OnLoopClicked);
				myLoopCheckbox.setChecked(myTDC.GetTweenDataContainer().myTweenAnimLoop);
				myOnceCheckbox.setBubbleListener(EventDispatcher._leftClickEvent, OnOnceClicked);
				myOnceCheckbox.setChecked(myTDC.GetTweenDataContainer().myTweenAnimOnce);
				return;
			}
		}
		// Reached when nothing is singly selected or the selection has no tween anim.
		myPosAXControl.setActive(isActive: false);
		myPosAYControl.setActive(isActive: false);
		myPosAScaleXControl.setActive(isActive: false);
		myPosAScaleYControl.setActive(isActive: false);
		myPosAAngleControl.setActive(isActive: false);
		myPosBXControl.setActive(isActive: false);
		myPosBYControl.setActive(isActive: false);
		myPosBScaleXControl.setActive(isActive: false);
		myPosBScaleYControl.setActive(isActive: false);
		myPosBAngleControl.setActive(isActive: false);
		myCheckboxOriginalPos.setActive(isActive: false);
		myCheckboxPosA.setActive(isActive: false);
		myCheckboxPosB.setActive(isActive: false);
		myTweenTypeControl.setActive(isActive: false);
		myTimeControl.setActive(isActive: false);
		myTimeRandom.setActive(isActive: false);
		myLoopCheckbox.setActive(isActive: false);
		myOnceCheckbox.setActive(isActive: false);
		myPlayButton.setActive(isActive: false);
		myStopButton.setActive(isActive: false);
	}

	/// <summary>
	/// Copies both poses from the container into the ten edit boxes.
	/// </summary>
	private void UpdatePointControls()
	{
		TweenAnimDataContainer tweenAnimDataContainer = myTDC.GetTweenDataContainer();
		myPosAXControl.setValue(tweenAnimDataContainer.myPointA.x, true);
		myPosAYControl.setValue(tweenAnimDataContainer.myPointA.y, true);
		myPosAScaleXControl.setValue(tweenAnimDataContainer.myPointA.scaleX, true);
		myPosAScaleYControl.setValue(tweenAnimDataContainer.myPointA.scaleY, true);
		myPosAAngleControl.setValue(tweenAnimDataContainer.myPointA.angle, true);
		myPosBXControl.setValue(tweenAnimDataContainer.myPointB.x, true);
		myPosBYControl.setValue(tweenAnimDataContainer.myPointB.y, true);
		myPosBScaleXControl.setValue(tweenAnimDataContainer.myPointB.scaleX, true);
		myPosBScaleYControl.setValue(tweenAnimDataContainer.myPointB.scaleY, true);
		myPosBAngleControl.setValue(tweenAnimDataContainer.myPointB.angle, true);
	}

	/// <summary>
	/// Puts the panel two window widths right of the camera's left-top point and half a window
	/// height below it. With that point at (-8, 5) and a window of 2.4 by 9.22, x = -8 + 4.8 = -3.2
	/// and y = 5 - 4.61 = 0.39; the result is also saved to config.
	/// </summary>
	public void UpdatePanelPosition()
	{
		float x = CameraUtils.getLeftTopPoint().x + getWindowWidth() * 2f;
		float y = CameraUtils.getLeftTopPoint().y - getWindowHeight() / 2f;
		transform.position = new Vector3(x, y, transform.position.z);
		LevelEditorConfig.SetFloat(xPositionConfigKey, x, true);
		LevelEditorConfig.SetFloat(yPositionConfigKey, y, true);
	}

	/// <summary>
	/// Creates the panel on first call and returns the same object afterwards.
	/// </summary>
	public static TweenAnimationPanel GetInstance()
	{
		if (myPanelInstance == null)
		{
			myPanelInstance = BaseObject.createObject<TweenAnimationPanel>(null);
		}
		return myPanelInstance;
	}
}
