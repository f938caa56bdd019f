/*
 * Defines a row that shows one special resource's icon and count, plus an event type that carries
 * an icon and a variable name. All rows share one static MapInfoPopup, which the first row created
 * builds, initializes and parks at the origin. Each row hides that popup when created and when
 * destroyed. setIcon loads and prepares the icon; when hoverable, it adds hover handlers that tint
 * the icon and background and show the popup above the icon. The hover handler reads the stored
 * name only when it fires, so setVarName may follow setIcon.
 */
using ni.animation;
using ni.animation.mesh;
using UnityEngine;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.ui.alignment;
using ni.utils.str;
using ni.serialization;
using Spots;

namespace ni.ui.windows
{

    public class SpecialResourceIconClickEvent : AbstractEvent
    {
        public MeshAnimator icon;
        public Str varName;

        public SpecialResourceIconClickEvent(MeshAnimator icon, Str varName) 
        {
            this.icon = icon;
            this.varName = varName;
        }
    }

    /// <summary>
    /// Компонент, отображающий инфомацию об активном специальном ресурсе (текущее количество и иконку ресурса)
    /// </summary>
    public class SpecialResourceComponent : UIWindowBase
    {
        private TextObjectTMP mySpecialResourceCount = null;
        private NIContainer myIconContainer;
        private MeshAnimator mySpecialResourceBack;
        private static readonly Vector4 hoverHSBA = new Vector4(0, 0, 0.3f, 1);
        /// <summary>
        /// Static, so one popup serves every row. No row destroys it; rows only hide it.
        /// </summary>
        private static MapInfoPopup mySpecialResourceInfoPopup = null;

        private Str myVarName = null;

        public override void onObjectCreated()
        {
            mySpecialResourceCount = findChildByNameAndTypeDeep<TextObjectTMP>("SpecialResourceCount");
            myIconContainer = findChildByNameAndTypeDeep<NIContainer>("IconContainer");
            mySpecialResourceBack = findChildByNameAndTypeDeep<MeshAnimator>("SpecialResourceBack");
            if (mySpecialResourceInfoPopup == null)
            {
                mySpecialResourceInfoPopup = MapInfoPopupClass.build();
                mySpecialResourceInfoPopup.initialize();
                WindowManager.park(mySpecialResourceInfoPopup, Vector3.zero);
            }
            // Hidden on every creation, so a popup left open for another row is closed.
            mySpecialResourceInfoPopup.hidePopup(true);
            addDestroyHandler(new HookHandler(() =>
            {
                mySpecialResourceInfoPopup.hidePopup(true);
            }));
        }

        public void setVarName(Str varName)
        {
            myVarName = varName;
        }

        public void setIcon(Str resName, bool isHoverable = false)
        {
            // Each call adds a new icon to the container. Its animation is stopped and any shadow
            // is hidden, so it shows as a still image.
            MeshAnimator icon = AnimatorRegistry.createFromJson<MeshAnimator>(resName);
            myIconContainer.addChild(icon, Vector3.zero, false);
            icon.getEntity().getComponent<AnimationComponent>(AnimationComponent.index).Stop(null, SequenceSwitchType.Normal);
            BaseObject shadow = icon.getShadow();
            if (shadow != null) shadow.setActive(false);

            if (isHoverable)
            {
                icon.addCollider();
                // Clearing the existing hover listeners first means the icon carries only the
                // handlers added here.
                icon.clearBubbleListeners(EventDispatcher._hoverEnterEvent);
                icon.addBubbleListener(EventDispatcher._hoverEnterEvent, evt =>
                {
                    if (icon != null)
                    {
                        // Tints both the icon and the background with hoverHSBA; the leave handler
                        // restores RendererHolder.DefaultHSBA.
                        icon.HSBA = hoverHSBA;
                        icon.updateShader();
                    }
                    if (mySpecialResourceBack != null)
                    {
                        mySpecialResourceBack.HSBA = hoverHSBA;
                        mySpecialResourceBack.updateShader();
                    }
 
                    // Hides the shared popup first, since it may still be showing for another
                    // icon. Its text is then set to the variable name wrapped in percent signs,
                    // e.g. wood gives "%wood%", the key form used for localized strings elsewhere.
                    mySpecialResourceInfoPopup.hidePopup(true);
                    mySpecialResourceInfoPopup.setTexts("%" + myVarName + "%");

                    AlignmentHolder holder = icon.getAlignmentHolder();
                    // Places the popup at the icon's absolute position, raised by 0.2 on y, with z
                    // set to 100.
                    mySpecialResourceInfoPopup.showPopup(new Vector3(holder.getAbsoluteX().asFloat(), holder.getAbsoluteY().asFloat() + 0.2f, 100));
                }
                );
                icon.clearBubbleListeners(EventDispatcher._hoverLeaveEvent);
                icon.addBubbleListener(EventDispatcher._hoverLeaveEvent, evt =>
                {
                    if (icon != null)
                    {
                        icon.HSBA = RendererHolder.DefaultHSBA;
                        icon.updateShader();
                    }
                    if (mySpecialResourceBack != null)
                    {
                        mySpecialResourceBack.HSBA = RendererHolder.DefaultHSBA;
                        mySpecialResourceBack.updateShader();
                    }
                    mySpecialResourceInfoPopup.hidePopup(false);
                }
                );
            }
            else
            {
                // Non-hoverable icons have their hover collider cleared instead.
                icon.clearHoverCollider();
            }
        }

        public void setValue(int value)
        {
            // Does nothing if the layout has no SpecialResourceCount text.
            if (mySpecialResourceCount != null)
            {
                mySpecialResourceCount.setText(StringUtils.formatInt(value));
            }
        }
    }
}
