/*
 * Wraps a mesh animator loaded from serialized data that has named parts for a text label, a
 * background and an icon container. After unserializing, it looks those parts up by name and
 * caches them. Its setters swap the icon and change the text, and ignoreIconPosition replaces the
 * default layouts so the background follows the text.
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
    public class IconTextControl : MeshAnimator
    {
        private static readonly Str str_textPartName = Str.create("text");
        private static readonly Str str_back = Str.create("back");
        private static readonly Str str_iconContainerPartName = Str.create("iconcontainer");

        private TextObjectTMP myText;
        private BaseObject myContainer;
        private MeshAnimator myIcon;
        private MeshAnimator myBack;

        /// <summary>
        /// Parts can only be found after the base unserialize has created them. The explicit casts
        /// throw if a part has a different type.
        /// </summary>
        public override void unSerializeExtra(JsonSerializer serializer)
        {
            base.unSerializeExtra(serializer);

            myContainer = getPart(str_iconContainerPartName);
            myText = (TextObjectTMP)getPart(str_textPartName);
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

        /// <summary>
        /// Destroys the current icon, if there is one, before a new one is placed.
        /// </summary>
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
        /// Clears the container's layouts before creating the icon by name. The new icon is kept so
        /// the next setIcon call can destroy it.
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

        /// <summary>
        /// A null fontStyle keeps the current style.
        /// </summary>
        public void setText(string text, Str fontStyle = null)
        {
            if (fontStyle != null)
            {
                myText.setFontStyle(fontStyle);
            }
            myText.setTextAsIs(text);
        }

        /// <summary>
        /// Rebuilds the layouts from scratch: background at the top-left, background width
        /// following the text plus the given offsets, and the text centered on the background as a
        /// tail layout.
        /// </summary>
        public void ignoreIconPosition(float sizeOffsetXForBack = 0, float sizeOffsetYForBack = 0)
        {
            this.clearLayouts();
            this.clearTailLayouts();
            this.addLayout(new LeftTopLayout(myBack, this, Anchor.LEFT_TOP, 0, 0));
            this.addLayout(new SameWidthAs(myBack, myText, Anchor.LEFT_TOP, sizeOffsetXForBack, sizeOffsetYForBack));
            this.addTailLayout(new CenterLayout(myText, myBack, Anchor.CENTER, 0, 0));
        }
    }
}
