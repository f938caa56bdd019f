/*
 * Creates the bounds editor panel, sizes and names it, and makes it draggable. The panel's saved
 * position is read back from editor config on setup and written again by a drag listener, so it
 * reopens where it was left.
 */
using Collections;
using ni.utils.str;
using ni.ui;
using ni.animation;
using UnityEngine;
using ni.game.based;
using AnimatorPartsEditor;
using ni.ui.controls;
using App;
using Animation2;

namespace BoundsEditing
{
	public class BoundsEditor : AnimatorPartsPanel
	{
		public static AnimatorPartsPanel SetEditor(Core.BoundsEditor editor)
		{
			AnimatorPartsPanel panel = BaseObject.createObject<AnimatorPartsPanel>(null);
			panel.SetEditor(editor);
			BoundsEditor.ConfigurePanel(panel);
			return panel;
		}

		public static void ConfigurePanel(AnimatorPartsPanel panel)
		{
			WindowManager.park(panel, default(Vector3));
			panel.setWindowWidth(5f);
			panel.setWindowHeight(9.22f);
			panel.layout();
			panel.name = "BoundsEditorPanel";
			panel.setWindowX(0f);
			panel.setWindowY(0f);
			panel.enableDD(true);
			// The saved X and Y default to 0 when no value is stored, and ApplyChanges commits
			// both coordinates together.
			panel.TransformDataComponent.SetX(LevelEditorConfig.GetFloat("BoundsEditorPanelPositionX", 0.0f));
			panel.TransformDataComponent.SetY(LevelEditorConfig.GetFloat("BoundsEditorPanelPositionY", 0.0f));
			panel.TransformDataComponent.ApplyChanges();
			// SavePanelPosition captures this panel and stores its current X and Y under the same
			// keys read above.
			panel.setDDListeners(null, null, SavePanelPosition);

			void SavePanelPosition() 
			{
				LevelEditorConfig.SetFloat("BoundsEditorPanelPositionX", panel.TransformDataComponent.GetX(), true);
				LevelEditorConfig.SetFloat("BoundsEditorPanelPositionY", panel.TransformDataComponent.GetY(), true);
			}
		}
	}
}
