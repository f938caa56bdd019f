/*
 * Shows a vertical popup menu of buttons and checkboxes with a half-transparent grey background.
 * While it is active, a mouse press anywhere in the main window, or a level unload, deactivates
 * it, and with AutoDestroy set also destroys it. The press listener is removed again on destroy.
 * setPositionUnderMouse places it near the cursor and keeps it within the window.
 */
using App;
using Collections;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.ui.alignment;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.controls
{
    public abstract class ContextMenuControlClass : ContextMenuControl
    {
        public static ContextMenuControl build()
        {
            ContextMenuControl panel = startObjectCreation<ContextMenuControl>();
            construct(panel);
            return panel;
        }

        public static void construct(ContextMenuControl panel)
        {
            panel.onObjectCreated();
        }
    }
    public class ContextMenuControl : VerticalLayoutPanel
    {
        /// <summary>
        /// When false, closing only deactivates the menu, so it can be shown again later.
        /// </summary>
        private bool myAutoDestroy = true;

        public bool AutoDestroy
        {
            get => myAutoDestroy;
            set => myAutoDestroy = value;
        }

        /// <summary>
        /// While the menu is shown, any mouse press caught at the main window is stopped from
        /// propagating and closes the menu. With AutoDestroy set it also destroys the menu, and
        /// likewise on level unload. The menu's destroy takes its listener off the main window.
        /// </summary>
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            registerForUpdates();
            DispatchChildren = true;
            registerHoverCollider(getCollider());

            // The background is a single white pixel tinted to 0.5 on all four channels.
            MeshAnimator back = AnimatorRegistry.createFromJson<MeshAnimator>(SystemStrings.strsyswhitepixel);
            back.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
            back.updateShader();
            back.setSequence(0);
            addBack(back);
            ValueCallback<IEvent> pressListener = (evt) =>
            {
                // A deactivated menu that was not destroyed ignores presses and leaves them to
                // propagate.
                if (!isActive())
                {
                    return;
                }
                evt.setStopPropagation(true);
                setActive(false);
                if (myAutoDestroy)
                {
                    destroy();
                }
            };
            // Listens in the capture phase on the main window, so the press is caught before it
            // reaches whatever lies under it.
            GameContext.windowManager.MainVisibleAppWindow.addCaptureListener(EventDispatcher._mousePressEvent, pressListener);
            addDestroyHandler(() =>
            {
                GameContext.windowManager.MainVisibleAppWindow.removeCaptureListener(EventDispatcher._mousePressEvent, pressListener);
            });

            this.listenEvents((ni.game.based.BeforeLevelUnLoadedEvent evt) =>
            {
                setActive(false);
                if (myAutoDestroy)
                {
                    destroy();
                }
            });
        }
        public CheckboxControl addCheckboxItem(string text, float width, float height, bool isChecked,
            ButtonBaseControl.onButtonPressed listener = null)
        {
            // Uses the "EditorFont2" font for the label.
            return addCheckboxItem(Str.create("EditorFont2"), text, width, height, isChecked, listener);
        }

        public ButtonControl addButtonItem(string text, float width, float height,
            ButtonBaseControl.onButtonPressed listener = null)
        {
            // Uses the "EditorFont2" font for the label.
            return addButtonItem(Str.create("EditorFont2"), text, width, height, listener);
        }

        public void setPositionUnderMouse()
        {
            Vector3 pos = transform.position;
            
            // Aligning to the window's bottom-right corner gives the farthest right and lowest
            // position the menu may take; that position is read next as the limit.
            Anchor.AlignRightBottom(getAlignmentHolder(), GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder(),0,0, Anchor.RIGHT_BOTTOM);
           
            Vector3 popupPos = transform.position;
            Vector3 mousePos = GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());
            // Offsets the target 0.1 left and 0.1 up from the cursor.
            mousePos.x -= 100f * 0.001f;
            mousePos.y += 100f * 0.001f;

            // make sure its not go off the screen to right
            if (popupPos.x < mousePos.x)
            {
                mousePos.x = popupPos.x;
            }

            // Stops the menu from going below the bottom edge: a target under the bottom-aligned y
            // is raised to it.
            if (popupPos.y > mousePos.y)
            {
                mousePos.y = popupPos.y;
            }

            // set the popup position with mouse constraint
            transform.position = new Vector3(mousePos.x, mousePos.y, pos.z);
            // Keeps the stored transform data in step with the new local position.
            TransformDataComponent.SetPosition(transform.localPosition);
        }
    }
}
