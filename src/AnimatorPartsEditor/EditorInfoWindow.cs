/*
 * Builds a row of transparent info buttons showing the editor's zoom, grid step, grid height,
 * magnet and terrain-click state. Each Add method creates its button through AddInfoButton, which
 * chains it after the previous button, and keeps the button's "text" child so the label can be
 * rewritten later. Mouse-wheel delegates on the zoom and grid buttons step the level editor
 * controller, while clicks toggle shared static flags or config values. Labels are refreshed from
 * event handlers, or from UpdateZoomText when outside code calls it.
 */
using System.Collections.Generic;

namespace AnimatorPartsEditor
{
	public class EditorInfoWindow : global::ni.ui.UIWindowBase
	{
		private readonly List<global::ni.ui.NIContainer> items = new List<global::ni.ui.NIContainer>();
		private static readonly global::ni.utils.str.Str strEditorInfoFont = global::ni.utils.str.Str.create("editorInfoFont");
		
		private global::ni.game.based.text.TextObjectTMP myZoomValue;
        private global::ni.game.based.text.TextObjectTMP myGridValue;
        private global::ni.game.based.text.TextObjectTMP myGridUpValue;
        private global::ni.game.based.text.TextObjectTMP myMagnetValue;
        private global::ni.game.based.text.TextObjectTMP myTerrainValue;

        private bool myGridUp = false;
        
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			
			// Buttons must be added before layout() so their chained layouts exist. The call order
			// here is also the order the buttons are chained in.
			AddZoomButton();
			AddGridButtons();
			AddMagnetButton();
			AddTerrainButton();
			
			layout();

			// Clicking the magnet button only flips the flag. This handler is what rewrites the
			// label, and it reads the current static value rather than anything carried by the
			// event.
			global::App.GameContext.eventRouter.registerListener(delegate(global::ni.game.based.LevelObject.MagnetChangedEvent evt)
			{
				myMagnetValue.setTextAsIs("Magnet: " + (global::ni.game.based.LevelObject.magnet ? "On" : "Off"));
			});
			global::App.GameContext.eventRouter.registerListener(delegate(global::ni.game.based.LevelObject.EnableTerrainColliderEvent evt)
			{
				// Terrain clicking counts as on only when both config keys are true, each
				// defaulting to true when absent. The button's initial label reads only
				// EnableTerrainCollider.
				bool enable = global::Animation2.LevelEditorConfig.GetBool("EditorShowTerrain", true) && global::Animation2.LevelEditorConfig.GetBool("EnableTerrainCollider", true);
                myTerrainValue.setTextAsIs("ClickOnTerrain: " + (enable ? "On" : "Off"));
			});
		}
		
		void AddZoomButton()
		{
			var container = AddInfoButton(strEditorInfoFont, "Scale: 100%", delegate(global::ni.ui.controls.ButtonBaseControl _){}, out var button);
			// The click delegate is empty because this button reacts only to the mouse wheel.
			button.setAlpha(0f);
			button.setWindowWidth(1.1f);
			button.setOnMouseWheelDelegate(delegate(float val) {
				// A zero wheel delta does nothing; a positive delta zooms in one step and a
				// negative one zooms out one step.
				if (val > 0)
				{
					global::Core.LevelEditorController.ZoomInStep();
				}
				else if (val < 0)
				{
					global::Core.LevelEditorController.ZoomOutStep();
				}
			});
			myZoomValue = container.findChildByNameAndTypeDeep<global::ni.game.based.text.TextObjectTMP>("text");
		}

		void AddGridButtons()
		{
			AddGridButton();
			AddGridUpButton();
		}
		
		void AddGridButton()
		{
			// The label starts as "Grid: 1x" and is rewritten only when a GridStepChangedEvent
			// arrives.
			var container = AddInfoButton(strEditorInfoFont, "Grid: 1x", delegate(global::ni.ui.controls.ButtonBaseControl _){}, out var button);
			myGridValue = container.findChildByNameAndTypeDeep<global::ni.game.based.text.TextObjectTMP>("text");
            // Grid steps are seeded from the gizmo grid's current size so placement matches before
            // any step change. For example, a size of 100 gives gridStepX of about 1.414 and
            // gridStepY of half that, about 0.707.
            global::ni.game.based.LevelObject.gridStepX = (global::Core.LevelEditorController.myGizmoGrid.GetCurrentSize() / 100f) * global::ni.utils.math.NIMathUtils.SQRT2;
            global::ni.game.based.LevelObject.gridStepY = global::ni.game.based.LevelObject.gridStepX / 2f;
            button.setOnMouseWheelDelegate(delegate(float val)
            {
                if (val > 0)
                {
                    global::Core.LevelEditorController.myGizmoGrid.IncreaseStep();
                }
                else if (val < 0)
                {
                    global::Core.LevelEditorController.myGizmoGrid.DecreaseStep();
                }
            });
            listenEvents<global::Spots.GridObject.GridStepChangedEvent>(delegate(global::Spots.GridObject.GridStepChangedEvent evt)
            {
				// The label is 100 shifted right by the step index, divided by 100 and rounded to
				// two digits. Index 0 shows 1x, 1 shows 0.5x, 2 shows 0.25x, and 3 shows 0.12x
				// because the integer shift gives 12.
				myGridValue.setTextAsIs("Grid: " + (global::ni.utils.math.NIMathUtils.roundXdigits((100 >> global::Core.LevelEditorController.myGizmoGrid.GetStepIndex()) / 100f, 2)) + "x");
                global::ni.game.based.LevelObject.gridStepX = (global::Core.LevelEditorController.myGizmoGrid.GetCurrentSize() / 100f) * global::ni.utils.math.NIMathUtils.SQRT2;
                global::ni.game.based.LevelObject.gridStepY = global::ni.game.based.LevelObject.gridStepX / 2f;
            });
            button.setAlpha(0f);
			button.setWindowWidth(1.3f);
		}

		void AddGridUpButton()
		{
			var container = AddInfoButton(strEditorInfoFont, "Grid: " + (myGridUp ? "Up" : "Down"), delegate (global::ni.ui.controls.ButtonBaseControl _)
            {
                // Up places the gizmo grid at local z -900 and Down returns it to the local
                // origin; only this flag records which state is active.
                myGridUp = !myGridUp;
                myGridUpValue.setTextAsIs("Grid: " + (myGridUp ? "Up" : "Down"));
                if (myGridUp)
                {
                    global::Core.LevelEditorController.myGizmoGrid.transform.localPosition = new global::UnityEngine.Vector3(0f, 0f, -900f);
                }
                else
                {
                    global::Core.LevelEditorController.myGizmoGrid.transform.localPosition = global::UnityEngine.Vector3.zero;
                }
            }, out var button);
            myGridUpValue = container.findChildByNameAndTypeDeep<global::ni.game.based.text.TextObjectTMP>("text");
            button.setAlpha(0f);
			button.setWindowWidth(1.3f);
		}

		void AddMagnetButton()
		{
			var container = AddInfoButton(strEditorInfoFont, "Magnet: " + (global::ni.game.based.LevelObject.magnet ? "On" : "Off"), delegate(global::ni.ui.controls.ButtonBaseControl _){
				global::ni.game.based.LevelObject.magnet = !global::ni.game.based.LevelObject.magnet;
			}, out var button);
			myMagnetValue = container.findChildByNameAndTypeDeep<global::ni.game.based.text.TextObjectTMP>("text");
            button.setAlpha(0f);
			button.setWindowWidth(1.1f);
		}

		void AddTerrainButton()
		{
			var container = AddInfoButton(strEditorInfoFont, "ClickOnTerrain: " + (global::Animation2.LevelEditorConfig.GetBool("EnableTerrainCollider", true) ? "On" : "Off"), delegate (global::ni.ui.controls.ButtonBaseControl _)
            {
                // Passes the negation of the stored value. The label is updated by the
                // EnableTerrainColliderEvent handler, not here.
                global::AnimatorPartsEditor.LevelEditorContextMenu.SetTerrainColliderEnabled(!global::Animation2.LevelEditorConfig.GetBool("EnableTerrainCollider", true));
            }, out var button);
            myTerrainValue = container.findChildByNameAndTypeDeep<global::ni.game.based.text.TextObjectTMP>("text");
            button.setAlpha(0f);
			button.setWindowWidth(2.3f);
        }

		public global::ni.ui.NIContainer AddInfoButton(global::ni.utils.str.Str str, string text, global::ni.ui.controls.ButtonBaseControl.onButtonPressed _onButtonPressed, out global::ni.ui.controls.ButtonControl _button)
		{
			global::ni.ui.NIContainer niContainer = global::ni.ui.controls.ButtonItemClass.build(str, text, 2.2f, 0.28f, _onButtonPressed, out _button);
			addChild(niContainer, new global::UnityEngine.Vector3(0f, 0f, -0.0001f), false);
			// The first button is pinned to the window's left-top corner, and every later one is
			// laid out relative to the button added just before it. Removing or reordering items
			// therefore shifts every button that follows.
			if (items.Count == 0)
			{
				addLayout(new global::ni.ui.alignment.LeftTopLayout(niContainer, this, global::ni.ui.alignment.Anchor.LEFT_TOP, 0f, 0f));
			}
			else
			{
				addLayout(new global::ni.ui.alignment.RightTopLayout(niContainer, items[items.Count - 1], global::ni.ui.alignment.Anchor.LEFT_TOP, 0f, 0f));
			}
			items.Add(niContainer);
			return niContainer;
		}

        public void UpdateZoomText(float val)
        {
            // Rounds the scale to two digits before converting to percent, so 1.234 shows as 123%.
            myZoomValue.setTextAsIs("Scale: " + (global::ni.utils.math.NIMathUtils.roundXdigits(val, 2) * 100) + "%");
        }

        public void ResetPosition()
        {
            // Moves the window to a fixed world position that does not depend on camera bounds.
            transform.position = new global::UnityEngine.Vector3(-2.8f, 5.2f, 1f);
        }
	}
}
