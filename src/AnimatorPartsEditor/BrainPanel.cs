/*
 * Shows the behaviour-tree state of an entity's main thought. The panel has a checkbox that pauses
 * its AI, the name of the tree at its root task, a scrolling list of the call stack and a second
 * grid under a "variables" label. onObjectCreated reads the ThoughtComponent, builds these rows
 * and subscribes to the thought's change listeners and call-stack listeners, and OnDestroyed
 * removes both. A call-stack change rebuilds the stack grid and updates the tree name only when a
 * different name object comes back. A general change copies the thought's Pause flag back into the
 * checkbox.
 */
using System;
using ni.game.based;
using ni.game.based.text;
using ni.ui.alignment;
using ni.utils;
using ni.animation;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.ui;
using ni.game;
using App;
using ni.game.logic;
using ni.events;
using ni.animation.mesh;
using ni.ai.b3;
using UnityEngine;
using ni.utils.str;
using Spots;
using Collections;

namespace AnimatorPartsEditor
{
	public class BrainPanel : PolygonInfoPanel
	{
		/// <summary>
		/// Both grids use this row type. Its text child is named "txt", which is the name
		/// BindCallStackItem searches for.
		/// </summary>
		public class BrainRowItem : ButtonItem
		{
			public override void onObjectCreated()
			{
				// The button is built 2.2 wide, then narrowed to 2, and its press handler does
				// nothing. The text sits 0.001 in front of the button and is centred with a 0.1
				// offset.
				ButtonItemClass.construct(this, BaseObject.strButtonFont, "", 2.2f, 0.28f, (ButtonBaseControl) => {}, out myButtonControl);

				myButtonControl.setWindowWidth(2f);
				myButtonControl.layout();
				TextObjectTMP j2_txt = TextObjectTMPClass.build("txt", "Shape", BaseObject.strNormalFont, "Left", 1);
				j2_txt.setFontSize(1.2f);
				addChild(j2_txt, new Vector3(0, 0, -0.001f), false);
				addLayout(new CenterLayout(j2_txt, this, Anchor.CENTER, 0.1f, 0));
				layout();
				
				base.onObjectCreated();
			}

			public ButtonControl GetButtonControl()
			{
				return myButtonControl;
			}

			private ButtonControl	myButtonControl;
		}
		
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			myTitle.setTextAsIs("brain");
			ThoughtComponent j2_component = myEntity.getComponent<ThoughtComponent>(global::Spots.ThoughtComponent.index);
			// The main thought is cast to the b3 Thought type, because the pause flag, the
			// listeners and the stack info are read from that type.
			myBrain = (global::ni.ai.b3.Thought) j2_component.GetMainThought();
			myPause = addCheckboxItem(BaseObject.strNormalFont, "Pause AI", 2.2f, 0.2f, myBrain.Pause, this.OnPauseToggled);	
			myBrain.getListeners().AddListener(this.OnBrainChanged);
			myBrain.getCallStackListeners().AddListener(this.OnCallStackChanged);
			addDestroyHandler(this.OnDestroyed, null);
			Node j2_t = myBrain.getRootTask();
			// The tree name is looked up from the thought's role and root task. It is kept in
			// myCurrentNode so later call-stack changes can compare against it.
			Str j2_name = global::App.GameContext.aiEngine.getBTreeName(myBrain.getRole(), j2_t);
			myCurrentNode = j2_name;
			AddTextRow(BaseObject.strNormalFont, myCurrentNode.String, out myCurrentNodeName);
			SliderControl j3_callStackControl = SliderControlClass.build("sliderCallStack", 2.2f, 1.2f, false, new Vector3(2.14f, 3f, 0));
			myCallStackGrid = j3_callStackControl.getContentContainer();
			myCallStackGrid.setGridItemType(typeof(BrainRowItem));
			myCallStackGrid.setParameters(1, 0, 0.0f, 0.0f, new Vector2(0.0f, 0.0f));
			// The stack storage is fetched once. Later rebuilds re-read the count from this same
			// object and do not call getStackInfo again.
			myCallStackArray = myBrain.getStackInfo();
			myCallStackGrid.setup((uint) myCallStackArray.count(), this.BindCallStackItem, null);
			addContainerItem(j3_callStackControl);
			TextObjectTMP j4_varTextControl;
			AddTextRow(BaseObject.strNormalFont, "variables", out j4_varTextControl);
			SliderControl j4_varsControl = SliderControlClass.build("sliderVariables", 2.2f, 1.2f, false, new Vector3(2.14f, 3f, 0));
			myBrainVars = j4_varsControl.getContentContainer();
			myBrainVars.setGridItemType(typeof(BrainRowItem));
			myBrainVars.setParameters(1, 0, 0.0f, 0.0f, new Vector2(0.0f, 0.0f));
			addContainerItem(j4_varsControl);
			layout();
		}

		/// <summary>
		/// Rebuilds the call-stack grid on every change, then looks up the tree name again.
		/// ReferenceEquals compares instances, so the label and layout are refreshed only when a
		/// different Str object is returned.
		/// </summary>
		private void OnCallStackChanged()
		{
			myCallStackGrid.resetContent();
			myCallStackGrid.setup((uint) myCallStackArray.count(), this.BindCallStackItem, null);
			Str j2_name = global::App.GameContext.aiEngine.getBTreeName(myBrain.getRole(), myBrain.getRootTask());
			if (ReferenceEquals(myCurrentNode, j2_name) == false)
			{
				myCurrentNode = j2_name;
				myCurrentNodeName.setText(myCurrentNode.String, "");
				layoutPreservingPosition();
			}
		}
		
		private void BindCallStackItem(int i, IWindowControl control)
		{
			BrainRowItem j2_item = (BrainRowItem) control;

			// Each row shows the name of the node at stack position i.
			j2_item.findChildByNameAndTypeDeep<TextObjectTMP>("txt").setTextAsIs(myCallStackArray.get(i).Node.getName());
			j2_item.layoutPreservingPosition();
		}

		/// <summary>
		/// Writes the checkbox state straight into the thought's Pause flag.
		/// </summary>
		private void OnPauseToggled(ButtonBaseControl btn)
		{
			CheckboxControl j2_checkbox = (CheckboxControl) btn;
			myBrain.Pause = j2_checkbox.isChecked();
		}

		/// <summary>
		/// Copies the Pause flag back into the checkbox, so a pause set elsewhere shows up in the
		/// panel.
		/// </summary>
		private void OnBrainChanged()
		{
			myPause.setChecked(myBrain.Pause);
			layoutPreservingPosition();
			ReleaseBreakLock();
		}

		private void OnDestroyed()
		{
			myBrain.getListeners().RemoveListener(this.OnBrainChanged);
			myBrain.getCallStackListeners().RemoveListener(this.OnCallStackChanged);	
		}
		
		private global::ni.ai.b3.Thought myBrain;
		private CheckboxControl myPause;
		private Str myCurrentNode;
		private TextObjectTMP myCurrentNodeName;
		private IGridLayoutControl myCallStackGrid;
		private IGridLayoutControl myBrainVars;
		private StackStorage<global::ni.ai.b3.Thought.StackEntry> myCallStackArray;
	}
}
