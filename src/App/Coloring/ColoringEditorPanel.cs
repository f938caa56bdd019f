/*
 * Shows the hue changes of selected objects as a column of ColoringComponent rows and writes every
 * edit back to those objects' shaders. initEditorObject collects the objects and builds rows from
 * the first object's list, converted into UI units of degrees and percentages. myHueChangesForUI
 * and myColoringComponents stay index-aligned, and each row reports edits by its index through
 * updateHueChange. updateAnimatorsShader converts the UI list back into fractions of a hue turn
 * and assigns it to every collected object. A static clipboard lets rows copied in one panel be
 * pasted into another.
 */
using System.Collections.Generic;
using Core;
using Components;
using ni.ui.controls;
using ni.utils.str;
using ni.ui;
using ni.animation;
using UnityEngine;

namespace App.Coloring
{
	using Entity = Core.Entity;

	public class ColoringEditorPanel : FoldableComponent
	{
		private static readonly Str strEditorColoringPanelPath = Str.create("Data/Windows/EditorColoringPanel");

		private ButtonControl myAddColoringButton;
		private NIContainer myColoringContainer;
		private List<HueChange> myHueChangesForUI;

		#region Creating

		public override void onObjectCreated()
		{
			myComponentPanelName = "ColoringPanel";
			myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
			myPanel.loadFromFile(strEditorColoringPanelPath);
			addChild(myPanel, Vector3.zero, false);

			base.onObjectCreated();

			// The lookups come after loadFromFile because the button and container are found among
			// the loaded panel's children.
			myAddColoringButton = findChildByNameAndTypeDeep<ButtonControl>("AddColoringButton");
			myColoringContainer = findChildByNameAndTypeDeep<NIContainer>("ColoringContainer");

			myAddColoringButton.addListener(onAddColoringButtonPressed);
			
			// The copy and paste shortcuts run share and paste for this panel.
			RegisterShortcuts(share, paste);
		}
		
		private void onAddColoringButtonPressed(ButtonBaseControl button)
		{
			addColoringComponent();
		}

		#endregion

		#region Searching

		/// <summary>
		/// Rows are spaced 2.1 apart starting at -1.05, so row i sits at y = -1.05 - 2.1*i: row 0
		/// at -1.05, row 1 at -3.15, row 2 at -5.25.
		/// </summary>
		private const float componentHeight = 2.1f;

		private const float initialOffset = -1.05f;

		private float currentOffset = -1.05f;

		/** Creates new coloring component and adds it to the panel. */

		private ColoringComponent addColoringComponent()
		{
			// The default row in UI units has hue 0, width 10 and third value 5, with target hue
			// 300, width and colority changes of 0, and lightning 100. fromTransformToHue turns
			// this into the range (0.958, 0.042, 0.014), which wraps past zero, plus offset -60
			// and multipliers 1, 1, 1.
			HueChange newHueItem = new HueChange(new Vector4(0, 10, 5, 0), new Vector4(300, 0, 0, 100), true);

			if (myHueChangesForUI == null)
			{
				myHueChangesForUI = new List<HueChange>();
			}
			myHueChangesForUI.Add(newHueItem);

			// The index is the position in myHueChangesForUI, and it must match the row's position
			// in myColoringComponents for updateHueChange and RemoveColoringComponent to work.
			ColoringComponent coloringComponent = ColoringComponent.Create(newHueItem, myHueChangesForUI.Count - 1, this);

			myColoringComponents.Add(coloringComponent);
			myColoringContainer.addChild(coloringComponent, new Vector3(0, currentOffset), false);

			currentOffset -= componentHeight;

			updateAnimatorsShader();

			return coloringComponent;
		}

		private readonly List<ColoringComponent> myColoringComponents = new List<ColoringComponent>();
		private readonly List<ni.game.based.BaseObject> myCurrentMeshAnimators = new List<ni.game.based.BaseObject>();

		public override void reset()
		{
			base.reset();
			currentOffset = initialOffset;

			myCurrentMeshAnimators.Clear();
			for (int i = 0; i < myColoringComponents.Count; i++)
			{
				myColoringComponents[i].destroy();
			}
			myColoringComponents.Clear();

			if (myHueChangesForUI != null)
			{
				myHueChangesForUI.Clear();
			}
		}

		/** Collects the animated objects of the given entities and shows the hue changes of the first one. */

		public bool initEditorObject(List<Entity> staticObjectItems)
		{
			reset();

			for (int i = 0; i < staticObjectItems.Count; i++)
			{
				RendererComponent renderComponent = staticObjectItems[i].getComponent<RendererComponent>(RendererComponent.index);
				EntityTransform entityTransform = staticObjectItems[i].getComponent<EntityTransform>(EntityTransform.index);
				if (RendererComponent.IsValid(renderComponent) && EntityTransform.HasBaseObject(entityTransform))
				{
					myCurrentMeshAnimators.Add(entityTransform.GetBaseObject());
				}
			}

			// When ApplyFoldState returns true, no rows are built, but the objects collected above
			// remain targets for later edits.
			if (ApplyFoldState())
			{
				return true;
			}

			if (myCurrentMeshAnimators.Count > 0)
			{
				// Only the first object's list is shown. Because updateAnimatorsShader writes this
				// list to every collected object, the first edit gives all selected objects the
				// same list.
				myHueChangesForUI = convertToHueRangeUIClass(myCurrentMeshAnimators[0].HueChangeList);

				// A null list leaves no rows, and myHueChangesForUI stays null until
				// addColoringComponent creates one; the method still returns true because objects
				// were found.
				if (myHueChangesForUI != null)
				{
					for (int j = 0; j < myHueChangesForUI.Count; j++)
					{
						ColoringComponent coloringComponent = ColoringComponent.Create(myHueChangesForUI[j], j, this);
						myColoringComponents.Add(coloringComponent);

						myColoringContainer.addChild(coloringComponent, new Vector3(0, currentOffset), false);

						currentOffset -= componentHeight;
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Builds a separate list of new HueChange values in UI units, and returns null for a null
		/// input.
		/// </summary>
		private List<HueChange> convertToHueRangeUIClass(List<HueChange> HueChangeList)
		{
			if (HueChangeList == null)
			{
				return null;
			}

			List<HueChange> hueChangeList = new List<HueChange>();

			for (int i = 0; i < HueChangeList.Count; i++)
			{
				hueChangeList.Add(new HueChange(GUIToolset_GUIHueRange_to_transformHueRange(HueChangeList[i].myHueRange),
					GUIToolset_GUIHueRange_to_transformHueRange(HueChangeList[i].myHueRange, HueChangeList[i].myHueRangeColors),
					HueChangeList[i].myIsActive));
			}

			return hueChangeList;
		}

		#endregion
		#region Changing

		/// <summary>
		/// This is the inverse of convertToHueRangeUIClass. myHueRange.x is the centre hue in
		/// degrees and y + z is the half-extent, so l and r are centre minus and plus the extent as
		/// fractions of a turn, wrapped into 0..1. For example, centre 0, width 10 and z 5 give l =
		/// -0.042 + 1 = 0.958 and r = 0.042.
		/// </summary>
		private static List<HueChange> fromTransformToHue(List<HueChange> myHueChangesForUI)
		{
			if (myHueChangesForUI == null)
			{
				return null;
			}

			List<HueChange> HueChangeList = new List<HueChange>();

			for (int i = 0; i < myHueChangesForUI.Count; i++)
			{
				float min = myHueChangesForUI[i].myHueRange.x / 360;
				float max = (myHueChangesForUI[i].myHueRange.y + myHueChangesForUI[i].myHueRange.z) / 360;

				// The stored offset is the target hue minus the centre, shifted down by 360 when
				// above 180; target 300 with centre 0 gives -60.
				float offsetChange = myHueChangesForUI[i].myHueRangeColors.x - myHueChangesForUI[i].myHueRange.x;
				if (offsetChange > 180)
				{
					offsetChange -= 360;
				}
				float widthChange = fromWidthRangeChange_to_RGBPPPriority(myHueChangesForUI[i].myHueRangeColors.y);
				float colorityChange = fromWidthRangeChange_to_RGBPPPriority(myHueChangesForUI[i].myHueRangeColors.z);
				float lightningChange = myHueChangesForUI[i].myHueRangeColors.w / 100;

				float l = min - max;
				float r = min + max;
				if (l < 0)
				{
					l++;
				}
				if (r > 1)
				{
					r--;
				}

				HueChangeList.Add(new HueChange(new Vector4(l, r, myHueChangesForUI[i].myHueRange.z / 360),
					new Vector4(offsetChange, widthChange, colorityChange, lightningChange),
					myHueChangesForUI[i].myIsActive));
			}

			return HueChangeList;
		}

		/// <summary>
		/// Maps a UI percentage to a multiplier around 1. Negative values scale by 1/100 (-50 gives
		/// 0.5, -100 gives 0), and positive values rise four times as steeply (50 gives 3, 100
		/// gives 5).
		/// </summary>
		private static float fromWidthRangeChange_to_RGBPPPriority(float equalizerChange)
		{
			if (equalizerChange < 0)
			{
				return 1f + equalizerChange / 100f;
			}

			return 1f + equalizerChange / 100f * 4;
		}

		/// <summary>
		/// This is the inverse of fromWidthRangeChange_to_RGBPPPriority: 0.5 gives -50, 1 gives 0
		/// and 3 gives 50.
		/// </summary>
		private static float fromGUIRangeChange_to_WidthEqualizerValue(float x)
		{
			if (x < 1)
			{
				return (x - 1) * 100f;
			}

			return (x - 1) / 4 * 100f;
		}

		private static Vector4 GUIToolset_GUIHueRange_to_transformHueRange(Vector4 x)
		{
			float min = x.x;
			float max = x.y;
			// A stored range with max below min wraps past zero, and adding 1 makes it contiguous:
			// 0.958..0.042 becomes 0.958..1.042, whose centre 1.0 gives 360, which then wraps to
			// 0.
			if (max < min)
			{
				max++;
			}

			float hue = (min + max) / 2 * 360;
			// Half the span minus the third value, in degrees: (0.042 - 0.014) * 360 = 10, which
			// recovers the UI width.
			float width = ((max - min) / 2 - x.z) * 360;
			if (hue >= 360)
			{
				hue -= 360;
			}

			return new Vector4(hue, width, x.z * 360);
		}

		private static Vector4 GUIToolset_GUIHueRange_to_transformHueRange(Vector4 hueRange, Vector4 offsetRange)
		{
			float min = hueRange.x;
			float max = hueRange.y;
			if (max < min)
			{
				max++;
			}

			// The target hue is the centre plus the stored offset, wrapped once into 0..360;
			// centre 0 with offset -60 gives 300.
			float hueOffset = (min + max) / 2 * 360 + offsetRange.x;
			if (hueOffset < 0)
			{
				hueOffset += 360;
			}
			else if (hueOffset >= 360)
			{
				hueOffset -= 360;
			}
			float width = fromGUIRangeChange_to_WidthEqualizerValue(offsetRange.y);
			float colority = fromGUIRangeChange_to_WidthEqualizerValue(offsetRange.z);
			float lightning = offsetRange.w * 100;
			
			return new Vector4(hueOffset, width, colority, lightning);
		}

		/** Replaces the hue change at the index and updates the shaders. */

		public void updateHueChange(HueChange hueChange, int index)
		{
			myHueChangesForUI[index] = hueChange;
			updateAnimatorsShader();
		}

		public void updateAnimatorsShader()
		{
			for (int i = 0; i < myCurrentMeshAnimators.Count; i++)
			{
				// fromTransformToHue runs once per object, so each object gets its own converted
				// list; a null UI list assigns null.
				myCurrentMeshAnimators[i].HueChangeList = fromTransformToHue(myHueChangesForUI);

				myCurrentMeshAnimators[i].updateShader();
			}
		}

		/** Removes the coloring component at the index. */

		public void RemoveColoringComponent(int index)
		{
			// Both lists drop the same index so they stay aligned.
			myHueChangesForUI.RemoveAt(index);
			myColoringComponents[index].destroy();
			myColoringComponents.RemoveAt(index);

			// Rows after the removed one move up one slot and their index drops by one; removing
			// row 1 of 3 moves the old row 2 to y -3.15 with index 1.
			reloadColoringComponents();

			updateAnimatorsShader();
		}

		private void reloadColoringComponents()
		{
			currentOffset = initialOffset;
			for (int i = 0; i < myColoringComponents.Count; i++)
			{
				myColoringComponents[i].transform.localPosition = new Vector3(0, currentOffset);
				myColoringComponents[i].SetIndex(i);

				currentOffset -= componentHeight;
			}
		}

		#endregion
		#region Copying & Pasting

		private class ColoringClipboard
		{
			public readonly List<ColoringComponent.ClipboardData> myColoringObjects = new List<ColoringComponent.ClipboardData>();
		}

		/// <summary>
		/// Static, so rows copied in one panel instance can be pasted into any other.
		/// </summary>
		private static ColoringClipboard myClipboardObject = new ColoringClipboard();

		private void share()
		{
			List<ColoringComponent.ClipboardData> trackPoints = myClipboardObject.myColoringObjects;
			// Copying replaces the previous clipboard contents rather than appending to them.
			trackPoints.Clear();

			for (int i = 0; i < myColoringComponents.Count; i++)
			{
				ColoringComponent.ClipboardData obj = new ColoringComponent.ClipboardData();
				myColoringComponents[i].CopySettingsOut(obj);
				trackPoints.Add(obj);
			}
		}

		private void paste()
		{
			List<ColoringComponent.ClipboardData> trackPoints = myClipboardObject.myColoringObjects;

			for (int i = 0; i < trackPoints.Count; i++)
			{
				// Pasted rows are appended after the existing ones. Each is first added with the
				// default values, which already pushes them to the shaders, and then overwritten
				// with the copied settings.
				addColoringComponent().ApplySettings(trackPoints[i]);
			}
		}

		#endregion
	}
}
