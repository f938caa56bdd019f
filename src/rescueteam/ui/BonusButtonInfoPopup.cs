/*
 * Builds an info popup for bonus buttons that differs from InfoPopupBase only in its background
 * texture key, messagebarbg2.
 */
using ni.game.based;
using ni.ui;
using ni.utils.str;

namespace rescueteam.ui
{
    public abstract class BonusButtonInfoPopupClass : BonusButtonInfoPopup
    {
        public static BonusButtonInfoPopup build()
        {
            var container = BaseObject.startObjectCreation<BonusButtonInfoPopup>();
            construct(container);
            return container;
        }

        public static void construct(BonusButtonInfoPopup container)
        {
            container.name = "BonusButtonInfoPopup";

            // construct calls onObjectCreated itself after naming, so build returns a fully
            // created popup.
            container.onObjectCreated();
        }
    }

    public class BonusButtonInfoPopup : InfoPopupBase
    {
        private static readonly Str str_TitleTextStyle = Str.create("InfoPopupTitleTextStyle");
        protected override Str myBackTexture { get { return Str.create("messagebarbg2"); } }
    }
}
