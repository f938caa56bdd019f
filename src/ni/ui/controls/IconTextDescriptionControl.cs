/*
 * Mirrors the icon-text control and adds a description label. After unserializing, it looks up the
 * text, description, background and icon container parts by name and caches them. Its setters
 * replace the icon, destroying any previous one, and update the title or description with an
 * optional font style.
 */
using ni.animation.mesh;
using ni.animation;
using ni.game.based;
using ni.game.logic;
using ni.game.units;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using ni.utils.ui;
using ni.game.based.text;
using ni.ui.alignment;

namespace ni.ui.controls
{
    public class IconTextDescriptionControl : MeshAnimator
    {
        private static readonly Str str_textPartName = Str.create("text");
        private static readonly Str str_description = Str.create("description");
        private static readonly Str str_back = Str.create("back");
        private static readonly Str str_iconContainerPartName = Str.create("iconcontainer");

        private TextObjectTMP myText;
        private TextObjectTMP myDescription;
        private BaseObject myContainer;
        private MeshAnimator myIcon;
        private MeshAnimator myBack;

        /// <summary>
        /// Runs after the base unserialize so the named parts exist. The explicit casts throw if a
        /// part is not the expected type.
        /// </summary>
        public override void unSerializeExtra(JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);

            myContainer = getPart(str_iconContainerPartName);
            myText = (TextObjectTMP)getPart(str_textPartName);
            myDescription = (TextObjectTMP)getPart(str_description);
            myBack = (MeshAnimator)getPart(str_back);
        }

        public TextObjectTMP getText()
        {
            return myText;
        }

        public MeshAnimator getBack()
        {
            return myBack;
        }

        private void removeOldIcon()
        {
            if (myIcon != null)
            {
                myIcon.destroy();
            }
        }

        public BaseObject getIconContainer()
        {
            return myContainer;
        }

        /// <summary>
        /// The container's layouts are cleared before the new icon is created by name and cached
        /// for later removal.
        /// </summary>
        public MeshAnimator setIcon(Str iconName, float iconScale = -1)
        {
            removeOldIcon();
            myContainer.clearLayouts();
            myIcon = myContainer.createIcon(iconName, false, iconScale);
            return myIcon;
        }

        /// <summary>
        /// Adopts an icon built elsewhere, destroying the previous icon first.
        /// </summary>
        public void setIcon(MeshAnimator icon)
        {
            removeOldIcon();
            myContainer.addIcon(icon);
            myIcon = icon;
        }

        public void setText(string text, Str fontStyle = null)
        {
            if (fontStyle != null)
            {
                myText.setFontStyle(fontStyle);
            }
            myText.setTextAsIs(text);
        }

        /// <summary>
        /// The description goes through setText, while the title uses setTextAsIs; a null fontStyle
        /// keeps the current style.
        /// </summary>
        public void setDescription(string text, Str fontStyle = null)
        {
            if (fontStyle != null)
            {
                myDescription.setFontStyle(fontStyle);
            }
            myDescription.setText(text);
        }
    }
}
