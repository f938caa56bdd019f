/*
 * Builds one editor list row: a button control with a color swatch and two cycling numeric
 * selectors laid out from the left edge, and hidden and lock checkboxes plus a duplicate button
 * laid out from the right edge. onObjectCreated creates each child, adds it at a small depth
 * offset and attaches a layout tied either to the row or to a sibling, so a sibling must exist
 * before any control placed against it. The row also keeps a list of sequence names, and a nested
 * type groups a sequence with a part type and its points.
 */
using ni.game.based;
using ni.utils.str;
using System.Collections.Generic;
using ni.ui.controls;
using Collections;
using UnityEngine;
using ni.animation;
using ni.ui.alignment;
using AnimatorPartsEditor;
using ni.ui;

namespace App.Editor.Transform
{
	public class SequenceButton : ButtonItem
	{
        private ButtonControl myButtonControl;
		public override void onObjectCreated()
		{
            // construct creates the row's own button control and returns it through the out
            // parameter; GetButtonControl later hands out this same instance.
            ButtonItemClass.construct(this, BaseObject.strButtonFont, "", AnimatorPartsPanel.DefaultItemHeight, 0.28f, delegate(ButtonBaseControl i) { },out myButtonControl);

			myButtonControl.layout();
			ButtonControl colorButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn1"), false, false, null, null, null, false, false);

			colorButton.initialize();
			colorButton.name = "color";
			colorButton.setWindowWidth(0.24f);
			colorButton.RGBT = StringUtils.vector4ColorFromHex("");
			colorButton.updateShader();

			// Each child gets the same -0.001 z offset, which separates it in depth from the row's
			// surface.
			this.addChild(colorButton, new Vector3(0f, 0f, -0.001f), false);

			colorButton.setBubbleListener(EventDispatcher._leftClickEvent, delegate(IEvent i) { });
			// The color button is the left anchor at a 0.02 gap; the sequences box and then the
			// cameras box chain rightward from it.
			this.addLayout(new LeftCenterLayout(colorButton, this, Anchor.LEFT, 0.02f, 0.0f));

			EditBoxControl sequencesBox = CreateSequencesControl();


			this.addChild(sequencesBox, new Vector3(0f, 0f, -0.001f), false);
			this.addLayout(new RightCenterLayout(sequencesBox, colorButton, Anchor.LEFT, 0.02f, 0.0f));

			EditBoxControl camerasBox = CreateCamerasControl();


			this.addChild(camerasBox, new Vector3(0f, 0f, -0.001f), false);
			this.addLayout(new RightCenterLayout(camerasBox, sequencesBox, Anchor.LEFT, 0.02f, 0.0f));

			CheckboxControl hiddenCheckbox = CheckboxControlClass.build(Str.create("rsmallbtn9"), false);

			hiddenCheckbox.initialize();
			hiddenCheckbox.name = "hiddenCheckbox";
			
			this.addChild(hiddenCheckbox, new Vector3(0f, 0f, -0.001f), false);
			// The right side chains leftward: hidden checkbox at the row's right edge, lock
			// checkbox left of it, duplicate button left of lock with a wider 0.05 gap.
			this.addLayout(new RightCenterLayout(hiddenCheckbox, this, Anchor.RIGHT, -0.02f, 0f));

			CheckboxControl lockCheckbox = CheckboxControlClass.build(Str.create("rsmallbtn8"), false);

			lockCheckbox.initialize();
			lockCheckbox.name = "lockCheckbox";

			this.addChild(lockCheckbox, new Vector3(0f, 0f, -0.001f), false);
			this.addLayout(new LeftCenterLayout(lockCheckbox, hiddenCheckbox, Anchor.RIGHT,-0.02f, 0.0f));

			ButtonControl duplicateButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn5"), false, false, null, null, null, false, false);

			duplicateButton.initialize();
			duplicateButton.name = "duplicateButton";
			
			this.addChild(duplicateButton, new Vector3(0f, 0f, -0.001f), false);
			this.addLayout(new LeftCenterLayout(duplicateButton, lockCheckbox, Anchor.RIGHT, -0.05f, 0f));


			// Layout runs only after every child and layout is registered; the base handler and
			// collider enabling follow it.
			this.layout();

			base.onObjectCreated();
			this.getCollider().Enabled = true;
		}

		private EditBoxControl CreateSequencesControl()
		{
			EditBoxControl editBoxControl = EditBoxControlClass.build("sequencesControl", 1.8f, 0.28f, true, true);
			editBoxControl.HasInputField = false;
			editBoxControl.IsWheelEnabled = false;
			// The sequences selector covers 0 to 5 with cycling on and starts at its minimum.
			editBoxControl.setMinValue(0f, true);
			editBoxControl.setMaxValue(5f, true);
			editBoxControl.IsCycled = true;
			editBoxControl.setValue(0f, true);
			return editBoxControl;
		}

		private EditBoxControl CreateCamerasControl()
		{
			EditBoxControl editBoxControl = EditBoxControlClass.build("camerasControl", 0.1f, 0.28f, false, true);
			editBoxControl.HasInputField = false;
			editBoxControl.IsWheelEnabled = false;
			// The cameras selector starts at 0, one step above its minimum of -1.
			editBoxControl.setMinValue(-1f, true);
			editBoxControl.setMaxValue(7f, true);
			editBoxControl.IsCycled = true;
			editBoxControl.setValue(0f, true);
			return editBoxControl;
		}

		public ButtonControl GetButtonControl()
		{
			return this.myButtonControl;
		}

		/// <summary>
		/// Created with an initial size argument of 8 and never reassigned because it is readonly.
		/// </summary>
		public readonly ItemList<Str> mySequences = new ItemList<Str>(8);

		public class SequenceData
		{
			public Str mySequence;
			public PartTypeEnum myPartTypeEnum;
			public readonly List<PolyPoint> myPoints = new List<PolyPoint>();
		}
	}
}
