/*
 * Static helpers that place UI parts relative to the camera's horizontal bounds. Logos and bottom
 * buttons keep their y and z and get an x rounded to two digits. The bottom panel helpers stretch
 * one part of a multiline background to fit the text or screen width. They then shift the
 * background left by half its width and move the text right by the same amount, which centers the
 * pair. The last two helpers find an icon holder and a text field inside a produce item.
 */
using App;
using ni.animation.mesh;
using ni.camera;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using ni.utils.math;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;

namespace rescueteam.ui
{
    public static class RescueTeamUIHelper
    {

        /// <summary>
        /// A null logo is ignored. The x becomes the camera's min X plus half the logo's frame
        /// width, so a frame centered on its origin sits against the left edge. For example, min X
        /// -10 and width 3 give -8.5.
        /// </summary>
        public static void setLogoPosition(MeshAnimator logo)
        {
            if (logo != null)
            {
                var position = logo.transform.localPosition;
                logo.transform.localPosition = new Vector3((NIMathUtils.roundXdigits(CameraUtils.getMinX() + logo.calculateFrameAABB().size.x / 2f, 2)), position.y, position.z);
            }
        }

        public static void setSmallLogoPosition(MeshAnimator logo)
        {
            if (logo != null)
            {
                var position = logo.transform.localPosition;
                logo.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMinX() + 2.38f, 2), position.y, position.z);
            }
        }

        /// <summary>
        /// Part 2 of the background gets the larger of the text width minus 5.6 and minPartWidth. A
        /// negative minPartWidth means "derive it", e.g. a 16:9 max X of 10 gives (10 - 8.32) * 2 =
        /// 3.36. With a text width of 12 the part becomes 6.4.
        /// </summary>
        public static void setBottomPanelPositionAndSize(Multiline backgroundMultiline, TextObjectTMP infoText, float minPartWidth = -1)
        {
            if (backgroundMultiline != null && infoText != null)
            {
                if (minPartWidth < 0)
                {
                    minPartWidth = ((CameraUtils.getMaxX16x9()-8.32f) * 2f);
                }
                var textWidth = System.Math.Max(infoText.getTextWidth() -5.6f, minPartWidth);
                backgroundMultiline.setPartWidth(2, textWidth);
                // The changes must be applied before getWindowWidth is read, or the centering
                // below would use the old width.
                backgroundMultiline.applyModifications();
                backgroundMultiline.transform.position = backgroundMultiline.transform.position.changeX(-backgroundMultiline.getWindowWidth() / 2f);
                infoText.transform.localPosition = infoText.transform.localPosition.changeX(backgroundMultiline.getWindowWidth() / 2f);
            }
        }


        public static void setLeftBottomButtonPosition(ButtonControl button)
        {
            if (button != null)
            {
                var position = button.transform.localPosition;
                // Both bottom buttons sit 1.6 units in from their camera edge, with x rounded to
                // two digits.
                button.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMinX() + 1.6f, 2), position.y, position.z);
            }
        }
        public static void setRightBottomButtonPosition(ButtonControl button)
        {
            if (button != null)
            {
                var position = button.transform.localPosition;
                button.transform.localPosition = new Vector3(NIMathUtils.roundXdigits(CameraUtils.getMaxX()-1.6f, 2), position.y, position.z);
            }
        }

        public static void setMapBottomPanelPositionAndSize(Multiline background, TextObjectTMP infoText)
        {
            if (background != null)
            {
                // The width ignores the text and uses the 16:9 max X less 6 units, doubled. For
                // example, a max X of 10 gives 8.
                var textWidth = (CameraUtils.getMaxX16x9()-1.5f-3f-1.5f) * 2f;
                background.setPartWidth(2, textWidth);
                background.applyModifications();
                background.transform.position = background.transform.position.changeX(-background.getWindowWidth() / 2f);
                // The same x offset is also written into TransformDataComponent, after switching
                // it to non-local positioning; the text offset below does the same.
                background.TransformDataComponent.SetLocalPosition(false);
                background.TransformDataComponent.SetX(-background.getWindowWidth() / 2f);
            }
            if (infoText != null && background != null)
            {
                infoText.transform.localPosition = infoText.transform.localPosition.changeX(background.getWindowWidth() / 2f);
                infoText.TransformDataComponent.SetX(background.getWindowWidth() / 2f);
            }
        }

        public static MeshAnimator addProduceIcon(MeshAnimator produceMA, Str icoName)
        {
            // The icon is placed in the produce item's "icoContainer"; the arguments true and -1
            // are passed to createIcon as they stand.
            return UIUtils.createIcon(produceMA.findChildByNameAndTypeDeep<NIContainer>("icoContainer"), icoName, true, -1);
        }

        public static TextObjectTMP getProduceText(MeshAnimator produceMA)
        {
            return produceMA.findChildByNameAndTypeDeep<TextObjectTMP>("text");
        }
    }
}
