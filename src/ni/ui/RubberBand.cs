/*
 * Lets the user drag out a selection rectangle with the left mouse button over the main app window
 * or the level object. Each frame Update checks for conflicting drags, UI mouse locks, suppressed
 * events and an active editor before starting or finishing a selection. When the button is
 * released it fires a RubberBandSelectionEvent with viewport bounds spanning the press point and
 * the release point. OnGUI draws the rectangle as long as the selection is in progress.
 */
using App;
using ni.camera;
using ni.game.based;
using ni.utils.draw;
using UnityEngine;

namespace ni.ui
{
    public class RubberBand : MonoBehaviour
    {
        bool isSelecting = false;

        Vector3 mousePosition1;

        public bool IsSelecting { get => isSelecting; set => isSelecting = value; }

        void Update()
        {
            // Dragging any other object cancels a selection in progress; dragging the main window
            // or the level object does not.
            if (GameContext.windowManager.DraggedObject != null && GameContext.windowManager.DraggedObject != GameContext.windowManager.MainVisibleAppWindow && GameContext.windowManager.DraggedObject != LevelObject.getLevelObject())
            {
                IsSelecting = false;
                return;
            }

            // These guards return without clearing IsSelecting, so a selection resumes once the UI
            // lock or the editor goes away.
            if (GameContext.windowManager.isMouseLockedByUI() || WindowManager.SuppressEvents)
            {
                return;
            }

            if (EditorController.HasActiveEditor())
            {
                return;
            }

            if (IsSelecting)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    IsSelecting = false;
                    // The bounds go from the press point to the release point, so the drag
                    // direction does not matter.
                    GameContext.eventRouter.fireEvent(new RubberBandSelectionEvent(CameraUtils.getViewportBounds(GameContext.MainCamera, mousePosition1, Input.mousePosition)));
                }
            }
            else
            {
                // A selection can start only while the pointer is over the main window or the
                // level object, not over some other UI.
                if (GameContext.windowManager.HoveredObject != GameContext.windowManager.MainVisibleAppWindow && GameContext.windowManager.HoveredObject != LevelObject.getLevelObject())
                {
                    return;
                }

                if (Input.GetMouseButtonDown(0))
                {
                    IsSelecting = true;
                    mousePosition1 = Input.mousePosition;
                }
            }
        }

        private void OnGUI()
        {
            // The rectangle follows the live mouse position every GUI pass: a translucent fill
            // with a 2-pixel border.
            if (IsSelecting)
            {
                var rect = DrawUtils.getScreenRect(mousePosition1, Input.mousePosition);
                DrawUtils.drawScreenRect(rect, new Color(0.8f, 0.8f, 0.95f, 0.25f));
                DrawUtils.drawScreenRectBorder(rect, 2.0f, new Color(0.8f, 0.8f, 0.95f));
            }
        }
    }
}
