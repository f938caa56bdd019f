/*
 * Shows an entity's blackboard entries as a scrolling list of "key = value" rows. On creation it
 * copies every entry into myData as text, subscribes to the component's change events and sizes a
 * one-column grid to the entry count. BindVarItem then fills each row from myData by index. Each
 * later change updates myData and rebuilds the whole grid, and OnDestroyed drops the subscription
 * when the panel is destroyed.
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
using Events;
using Collections;

namespace AnimatorPartsEditor
{
	public class BlackboardPanel : PolygonInfoPanel
	{
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			myTitle.setTextAsIs("BlackBoard");
			// The used component keys are written to the Unity log at error level, one "index :
			// key" line each.
			EntityList<Core.ComponentKey> componentKeys = myEntity.getUsedComponents();
			for (int i = 0;i < componentKeys.GetCount();i++)
			{
				Debug.LogError(i.ToString() + " : " + componentKeys.get(i));
			}
			myComponent = myEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
			// myData is filled here, before the grid is set up at the end of this method, so the
			// grid's first row count covers every existing entry.
			myComponent.ForEachEntry(this.AddEntry);
			myComponent.AddListener(this.OnValueChanged);
			addDestroyHandler(this.OnDestroyed, null);
		    SliderControl j2_control = SliderControlClass.build("slider", 2.5f, 2.2f, false, new Vector3(2.14f, 3f, 0));
		    myBlackboardVars = j2_control.getContentContainer();
		    myBlackboardVars.setGridItemType(typeof(BlackboardVarItem));
			myBlackboardVars.setParameters(1, 0, 0.0f, 0.0f, new Vector2(0.0f, 0.0f));
			myBlackboardVars.setup((uint) myData.GetCount(), this.BindVarItem, null);
		    addContainerItem(j2_control);
		    layout();
		}

		/// <summary>
		/// Maps each key to its value's text. Grid row i reads the i-th key and item, so row order
		/// follows the registry's order.
		/// </summary>
		private readonly KeyedRegistry<Str, string> myData = new KeyedRegistry<Str, string>(false, "");
		private IGridLayoutControl myBlackboardVars;
		private BlackboardComponent myComponent;


		private void OnDestroyed()
		{
			myComponent.RemoveListener(this.OnValueChanged);
		}

		/// <summary>
		/// Keeps myData in step with the component. A removal drops the key, and anything else
		/// stores the value's ToString text. The grid is then cleared and set up again with the new
		/// count, so removing one of three keys leaves two rows.
		/// </summary>
		private void OnValueChanged(Str key, object value, bool removed)
		{
			if (removed)
			{
				myData.Remove(key);
			}
			else
			{
				myData.Put(key, value.ToString());
			}
			myBlackboardVars.resetContent();
			myBlackboardVars.setup((uint) myData.GetCount(), this.BindVarItem, null);
			ReleaseBreakLock();
		}
	
	    private void BindVarItem(int i, IWindowControl control)
	    {
	        BlackboardVarItem item = (BlackboardVarItem) control;

	        TextObjectTMP j2_txt = item.findChildByNameAndTypeDeep<TextObjectTMP>("txt");
	        
	        // A key "hp" with the value 10 is shown as "hp = 10".
	        Str key = myData.GetKey(i);
	        string value = myData.GetItem(i);
	        j2_txt.setTextAsIs(key.String + " = " + value);
            item.layoutPreservingPosition();
	    }
	    
		private void AddEntry(Str key, object value, bool removed)
		{
			myData.Put(key, value.ToString());
		}

		/// <summary>
		/// This is the row template. Its text child must keep the name "txt", because BindVarItem
		/// finds it by that name.
		/// </summary>
		private class BlackboardVarItem : ButtonItem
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
	}
}
