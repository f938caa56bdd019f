/*
 * Shows one sprite full-screen as a modal window and closes it on a left click once the image is
 * ready. build creates the window and runs onObjectCreated, which sizes a box collider to the
 * camera view and subscribes to mouse clicks. showArt then loads the sprite, adds it as a child
 * and plays a popup tween. A shared flag makes clicks do nothing until showArt has finished,
 * either after the tween or at once when the sprite is missing. The flag is set again on close, so
 * a second click is ignored.
 */
using UnityEngine;

using App;
using App.Processing;
using ni.ui;
using ni.utils;
using ni.game.based;
using ni.tween;
using ni.utils.str;
using ni.events;
using ni.utils.colliders;

namespace rescueteam.ui
{
    public abstract class ArtViewWindowClass : BaseObject
    {
        public static ArtViewWindow build()
        {
            var res = startObjectCreation<ArtViewWindow>(null);
            res.onObjectCreated();
            return res;
        }
    }

    public class ArtViewWindow : NIContainer
    {

        /// <summary>
        /// Starts true so that clicks before showArt completes are ignored; only showArt's
        /// completion paths clear it.
        /// </summary>
        private bool myBlockDestroyWindow = true;
        private Vector2 myWindowSize;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // The top-right screen corner in world space; doubling it gives the full view width
            // and height when the view is centred on the origin.
            var screenPoint = GameContext.MainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height));
            setWindowSize(new Vector2(screenPoint.x * 2, screenPoint.y * 2));

            registerHoverCollider(myCollider, null);
            listenEvents<MouseClickEvent>((evt) =>
            {
                if (evt.isLeftButtonClick)
                {
                    if (myBlockDestroyWindow)
                        return;

                    // Set before removal so that a repeated click during destruction returns
                    // early.
                    myBlockDestroyWindow = true;

                    GameContext.windowManager.removeWindow(this);
                    destroy();
                }
            });
        }

        public void showArt(Str pathToFile, ActionHandler complete)
        {
            var spriteSource = GameContext.resourceManager.Load<Sprite>(pathToFile);
            // A missing sprite still unblocks the window and still runs the caller's callback, so
            // the caller is notified either way.
            if (spriteSource == null)
            {
                GameContext.GetLogger(null)?.Log("Нету ресурса по пути=" + pathToFile);
                myBlockDestroyWindow = false;
                complete();
                return;
            }

            var container = BaseObjectClass.build("image", true);
            var sprite = container.addComponent<SpriteRenderer>();
            sprite.sprite = spriteSource.Asset();
            addChild(container);

            // The jump starts from the container's current local position; the window becomes
            // closable and complete fires only when the tween ends.
            TweenFactory.standardPopupJump(container, container.transform.localPosition, () =>
            {
                myBlockDestroyWindow = false;
                complete();
            });
        }

        private void setWindowSize(Vector2 size)
        {
            myWindowSize = size;
            // A zero size leaves any existing collider untouched and registers nothing.
            if (myWindowSize != Vector2.zero)
            {
                var boxCollider = PositionUtils.GetOrAddComponent<BoxCollider>(this);

                boxCollider.size = new Vector3(myWindowSize.x, myWindowSize.y, 0);
                boxCollider.center = Vector3.zero;

                // The BaseCollider wrapper is created once and reused on later resizes, which only
                // update the box size.
                if (myCollider == null)
                {
                    myCollider = new BaseCollider(this, boxCollider);
                }

                registerHoverCollider(myCollider, null);
            }
        }

        protected override void onShowWindow()
        {
            // Adds the window to the window manager's system-modal windows, which the click
            // handler later removes it from.
            GameContext.windowManager.addWindow(this, WindowType.SystemModal);
            setActive(true);
        }
    }
}
