/*
 * Pairs a cancel and an accept ButtonControl found among the serialized children and routes left
 * clicks to given callbacks. Disabling the accept button also removes its click listeners, and
 * enabling it restores the stored accept callback.
 */
using Collections;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.ui.alignment;
using ni.ui.controls;
using UnityEngine;

namespace ni.ui.controls
{
    public class CancelAndAcceptButtonControls : MeshAnimator
    {
        private ButtonControl cancelButton;
        private ButtonControl acceptButton;

        private ValueCallback<IEvent> acceptDelegate;
        private ValueCallback<IEvent> cancelDelegate;
        public override void unSerializeExtra(ni.serialization.JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);
            // The children are looked up only here, so the setters and enableAcceptButton need
            // unSerializeExtra to have run first.
            cancelButton = findChildByNameAndTypeDeep<ButtonControl>("cancelButton");
            acceptButton = findChildByNameAndTypeDeep<ButtonControl>("acceptButton");
        }

        public void enableAcceptButton(bool isEnabled)
        {
            acceptButton.setButtonEnabled(isEnabled);
            if (isEnabled)
            {
                // The callback is restored only if setAcceptDelegate was called earlier.
                if (acceptDelegate != null)
                {
                    acceptButton.setBubbleListener(EventDispatcher._leftClickEvent, acceptDelegate);
                }
            }
            else
            {
                // Clears every left-click bubble listener on the accept button, not just the
                // stored callback.
                acceptButton.clearBubbleListeners(EventDispatcher._leftClickEvent);
            }
        }

        public void setCancelDelegate(ValueCallback<IEvent> voidDelegate)
        {
            cancelButton.setBubbleListener(EventDispatcher._leftClickEvent, voidDelegate);
            cancelDelegate = voidDelegate;
        }

        public void setAcceptDelegate(ValueCallback<IEvent> voidDelegate)
        {
            acceptButton.setBubbleListener(EventDispatcher._leftClickEvent, voidDelegate);
            acceptDelegate = voidDelegate;
        }

        protected override void onHideWindow()
        {
            // Hiding only deactivates the object; the base hide step is not called.
            setActive(false);
        }
    }
}
