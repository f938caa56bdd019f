/*
 * Shows debug information for an entity. It has four fixed text rows taken from the entity's
 * BlackboardComponent, a scrolling list of the messages held by its LogComponent, and buttons to
 * clear those messages or copy them. On creation it also writes the game object descriptor's
 * binding key and feature names to the Unity log. The list is read through myData, the list
 * returned by GetLogs. A log-change event from the component rebuilds the grid from the list's
 * current count, and the subscription is removed when the panel is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Text;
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
using ni.game.logic.features;
using UnityEngine;
using Spots;
using Components;
using Collections;

namespace AnimatorPartsEditor
{
	public class DebugPanel : PolygonInfoPanel
	{
		/// <summary>
		/// This is the row template for log lines. BindLogItem finds its text child by the name
		/// "txt".
		/// </summary>
		private class DebugLogItem : ButtonItem
		{
			public override void onObjectCreated()
			{
				ButtonItemClass.construct(this, BaseObject.strButtonFont, "", 2.5f, 0.28f, (ButtonBaseControl) => {}, out myButtonControl);

				myButtonControl.setWindowWidth(2.4f);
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
			myTitle.setTextAsIs("debug");
			GameObjectDescriptorComponent j2_component = myEntity.getComponent<GameObjectDescriptorComponent>(global::Components.GameObjectDescriptorComponent.index);
			IReadOnlyList<FeatureBase> j3_features = j2_component.GetGameObjectDescriptor().getAllFeatures();
			// These lines go to the Unity log at error level: the binding key once, then one line
			// per feature name.
			Debug.LogError("*********** " + j2_component.GetGameObjectDescriptor().getBindingKey());
			for (int i = 0;i < j3_features.Count;i++)
			{
				Debug.LogError("feature: " + j3_features[i].getName());
			}
			
			myComponent = myEntity.getComponent<LogComponent>(global::Spots.LogComponent.index);
			myComponent.AddListener(this.OnLogsChanged);
			
			BlackboardComponent j2_nameComponent = myEntity.getComponent<BlackboardComponent>(global::Spots.BlackboardComponent.index);
			// These four rows are filled once here, and no listener in this panel refreshes them.
			AddTextRow(BaseObject.strNormalFont, "Name = " + j2_nameComponent.GetName(), out myNameField);
			AddTextRow(BaseObject.strNormalFont, "LocName = " + j2_nameComponent.GetNameLocale(), out myNameLocaleField);
			AddTextRow(BaseObject.strNormalFont, "GOType = " + j2_nameComponent.GetGameObjectType(), out myGameObjectTypeField);
			AddTextRow(BaseObject.strNormalFont, "NameData = " + j2_nameComponent.GetNameComponentData(), out myNameComponentDataField);
			
			addDestroyHandler(this.OnDestroyed, null);
			// The grid reads its counts and lines directly from this list.
			myData = myComponent.GetLogs();
		    SliderControl j4_logsControl = SliderControlClass.build("slider", 2.5f, 2.2f, false, new Vector3(2.14f, 3f, 0));
		    myLogsControl = j4_logsControl.getContentContainer();
		    myLogsControl.setGridItemType(typeof(DebugLogItem));
			myLogsControl.setParameters(1, 0, 0.0f, 0.0f, new Vector2(0.0f, 0.0f));
			myLogsControl.setup((uint) myData.GetCount(), this.BindLogItem, null);
		    addContainerItem(j4_logsControl);
		    addButtonItem(BaseObject.strButtonFont, "clear", 2.5f, 0.2f, this.OnClearClicked);
		    addButtonItem(BaseObject.strButtonFont, "to clipboard", 2.5f, 0.2f, this.OnCopyClicked);
		    layout();
		}

		/// <summary>
		/// Clears the grid and sets it up again with the list's current count each time the
		/// component reports a log change.
		/// </summary>
		private void OnLogsChanged()
		{
			myLogsControl.resetContent();
			myLogsControl.setup((uint) myData.GetCount(), this.BindLogItem, null);
			ReleaseBreakLock();
		}
	
	    private void BindLogItem(int i, IWindowControl control)
	    {
	        DebugLogItem item = (DebugLogItem) control;
	        TextObjectTMP j2_txt = item.findChildByNameAndTypeDeep<TextObjectTMP>("txt");

	        string log = myData.get(i);
	        j2_txt.setTextAsIs(log);
            item.layoutPreservingPosition();
	    }

		private void OnDestroyed()
		{
			myComponent.RemoveListener(this.OnLogsChanged);
		}
		
		/// <summary>
		/// Empties the component's logs, then sets the grid up again with the count left
		/// afterwards.
		/// </summary>
		private void OnClearClicked(ButtonBaseControl btn)
		{
			myComponent.ClearLogs();
			myLogsControl.setup((uint) myData.GetCount(), this.BindLogItem, null);
		}

		/// <summary>
		/// Appends CRLF after every line, so the lines "a" and "b" become "a\r\nb\r\n", and puts
		/// the joined text in Clipboard.String.
		/// </summary>
		private void OnCopyClicked(ButtonBaseControl btn)
		{
			StringBuilder j2_sb = new StringBuilder();
			for (int i = 0;i < myData.GetCount();i++)
			{
				j2_sb.Append(myData.get(i)).Append("\r\n");
			}
			Clipboard.String = j2_sb.ToString();
		}

		/// <summary>
		/// This is the list taken from the LogComponent in onObjectCreated.
		/// </summary>
		private EntityList<string> myData;
		private IGridLayoutControl myLogsControl;
		private LogComponent myComponent;
		private TextObjectTMP		myNameField;
		private TextObjectTMP		myNameLocaleField;
		private TextObjectTMP		myGameObjectTypeField;
		private TextObjectTMP		myNameComponentDataField;
	}
}
