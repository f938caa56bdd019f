/*
 * Builds an info popup with a messagebox1 background, fixed horizontal and vertical indents, and a
 * slight tilt.
 */
using ni.game.based;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui
{
    public abstract class LobbyInfoPopupClass : LobbyInfoPopup
    {
        public static LobbyInfoPopup build()
        {
            var container = BaseObject.startObjectCreation<LobbyInfoPopup>();
            construct(container);
            return container;
        }

        public static void construct(LobbyInfoPopup container)
        {
            container.name = "LobbyInfoPopup";

            // construct calls onObjectCreated itself after naming, so build returns a fully
            // created popup.
            container.onObjectCreated();
        }
    }

    public class LobbyInfoPopup : InfoPopupBase
    {
        private static readonly Str str_TitleTextStyle = Str.create("PopupTextWhenHoveringOverBonusButtonsOrPlay");
        protected override Str myBackTexture { get { return Str.create("messagebox1"); } }

        #region InfoPopupBase members

        protected override void createControls()
        {
            base.createControls();
        }

        public override void initialize(int showTimeout, int hideTimeout, float showTweenDuration)
        {
            // The indents are set before the base initialize runs with the given timeouts and
            // tween duration.
            setHorizontalIndent(0.36f);
            setVerticalIndent(0.40f);

            base.initialize(showTimeout, hideTimeout, showTweenDuration);
        }
        public override void layout()
        {
            // Layout runs with the rotation cleared, and the popup is then tilted 6 degrees about
            // Z, so sizes are computed on the unrotated popup.
            transform.localRotation = Quaternion.Euler(0,0,0);
            base.layout();
            transform.localRotation = Quaternion.Euler(0,0,6);

        }
        #endregion
    }
}
