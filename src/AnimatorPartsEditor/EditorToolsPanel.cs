/*
 * Builds a tool panel with a tinted background and a close button in the top-right corner. It also
 * holds "Terrain" and "Pen tool" labels, a "Pen tool" button and, under a "Structure" label, a
 * scrolling one-column grid whose item type is a terrain polygon row. The grid starts with no
 * items and a binder that does nothing. AddButton and AddText add rows 2.2 wide and 0.28 high.
 * AddColorCheckbox adds a checkbox row with a small coloured button on its right.
 */
using UnityEngine;
using ni.game;
using ni.events;
using ni.ui.controls;
using ni.ui;
using ni.ui.controls.scroll;
using ni.ui.alignment;
using ni.serialization;
using ni.utils;
using ni.game.based;
using ni.game.based.text;
using ni.animation.mesh;
using ni.animation;
using Collections;
using Animation2;
using App;
using ni.utils.str;

namespace AnimatorPartsEditor
{
	public class EditorToolsPanel : VerticalLayoutPanel
	{
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			NeedRepack = false;
			MeshAnimator j2_background = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"), false, false, null, null, null, false, false);
			// Every channel of the tint is 0.5, giving a half-strength grey. updateShader applies
			// it.
			j2_background.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
			j2_background.updateShader();
			j2_background.setSequence(0, SequenceSwitchType.Normal);
			addBack(j2_background);
			ButtonControl j2_exitBtn = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"), false, false, null, null, null, false, false);
			// This close button only hides the panel and does not destroy it. MainMenuPanel keeps
			// a single instance and shows it again with setActive(true).
			j2_exitBtn.addListener((ButtonControl) => { this.setActive(false); });
			j2_exitBtn.initialize();
			addChild(j2_exitBtn, new Vector3(0, 0, -0.001f), false);
			addLayout(new RightTopLayout(j2_exitBtn, this, Anchor.RIGHT_TOP, 0, 0));
			AddText(BaseObject.strTitleFont, "Terrain", out _);
			AddText(BaseObject.strNormalFont, "Pen tool", out _);
		    myModeButton = AddButton(BaseObject.strButtonFont, "Pen tool", (ButtonBaseControl) => { });
		    var j2_structureContainer = AddText(global::ni.game.based.BaseObject.strNormalFont, "Structure", out _);

		    
		    SliderControl j2_sliderControl = SliderControlClass.build("slider", 2.2f, 3, false, new Vector3(2.14f, 3f, 0f));
		    addChild(j2_sliderControl, new Vector3(0, 0, -0.001f), false);
		    // The slider is anchored under the "Structure" label rather than placed in the
		    // vertical stack of rows.
		    addLayout(new CenterBottomLayout(j2_sliderControl, j2_structureContainer, Anchor.TOP, 0, 0));
		    myGridLayoutControl = j2_sliderControl.getContentContainer();
		    myGridLayoutControl.setGridItemType(typeof(global::App.Editor.Transform.TerrainPolygonItem));
		    myGridLayoutControl.setParameters(1, 0, 0.0f, 0.0f, new Vector2(0.0f, 0.0f));
		    // With a count of zero and an empty binder, the grid stays empty until it is set up
		    // again with a count.
		    myGridLayoutControl.setup(0, (_, __) => { }, null);
		}

		/// <summary>
		/// Adds a checkbox row, then places a 0.24 wide button tinted with color at the row's right
		/// edge, 0.1 inward. The button's left-click bubble listener does nothing. The method
		/// returns the checkbox, not the row container.
		/// </summary>
		private CheckboxControl AddColorCheckbox(string label, bool val, UnityEngine.Vector4 color, ButtonBaseControl.onButtonPressed window)
		{
			var j2_checkboxContainer = this.addCheckboxItem(BaseObject.strButtonFont, label, 2.2f, 0.28f, val, window, out CheckboxControl checkboxControl);
			
			ButtonControl j2_colorAssistBtn = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn1"), false, false, null, null, null, false, false);
			j2_colorAssistBtn.initialize();
			j2_colorAssistBtn.setWindowWidth(0.24f);
			j2_colorAssistBtn.RGBT = color;
			j2_colorAssistBtn.updateShader();
            j2_checkboxContainer.addChild(j2_colorAssistBtn, new Vector3(0, 0, -0.001f), false);
			j2_colorAssistBtn.setBubbleListener(EventDispatcher._leftClickEvent, (_) => { });
			j2_checkboxContainer.addLayout(new RightCenterLayout(j2_colorAssistBtn, j2_checkboxContainer, Anchor.RIGHT, -0.1f, 0));
			
			return checkboxControl;
		}

		public ButtonControl AddButton(Str iconName, string label, ButtonBaseControl.onButtonPressed window)
		{
			return addButtonItem(iconName, label, 2.2f, 0.28f, window);
		}

		public NIContainer AddText(Str iconName, string label, out TextObjectTMP textControl)
		{
			return addTextItem(iconName, label, 2.2f, 0.28f, out textControl);
		}

		private ButtonControl myModeButton;
		private IGridLayoutControl myGridLayoutControl;
	}
}
