/*
 * Research shop item button. Its science name, icon and title are read by unSerializeExtra, and
 * onObjectCreated needs them already set. updateStatus picks the state from the profile: bought
 * when "<name>_LEVEL" > 0, blocked when a "key=value" condition fails, otherwise ready or short of
 * research points. setState restyles the icon, lock, collider, checkbox, title and cost to match.
 * A click spends research points, marks the item bought, saves and fires events.
 */
using ni.game.based.text;
using ni.ui.controls;
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using ni.utils.str;
using ni.utils.ui;
using ni.game.gameresources.events;
using ni.ui.levelui;
using ni.serialization;

using rescueteam.utils;
using rescueteam.events;

using ni.utils;
using ni.game.logic;

using App;

using UnityEngine;
using ni.ui.windows.notification;

namespace rescueteam.ui.components {
    public class ScienceItemButton : MeshAnimator {
        
        /// <summary>
        /// None is returned when the shop item is missing. It is also myState's initial value, so
        /// the first setState with a real state always applies its visuals.
        /// </summary>
        public enum State {
            None,
            Bought,
            NotEnoughResources,
            ReadyToBuy,
            Blocked
        }

        #region Statics & Const
        /// <summary>
        /// Style names. The title uses white when bought, green when buyable and blue when blocked.
        /// </summary>
        private static readonly Str lockIconName = Str.create("rtilockbtn");
        private static readonly Str str_White = Str.create("WindowSubTitle");
        private static readonly Str str_Green = Str.create("ScienceTitleGreen");
        private static readonly Str str_Blue = Str.create("ScienceTitleBlue");
        #endregion

        #region controls
        private TextObjectTMP myTitleText;
        private TextObjectTMP myCostText;
        private BaseObject myCostContainer;
        private ButtonControl myButton;
        private CheckboxControl myDecorCheckbox;
        private BaseObject myIconContainer;
        private State myState;
        #endregion

        #region private fields
        private Str myTitle = Str.Empty;
        private Str myScienceName;
        private Str myIconName;
        private MeshAnimator myCircleBack;
        private MeshAnimator myIcon;
        private MeshAnimator myLockIcon;
        #endregion

        /// <summary>
        /// Uses myScienceName, myIconName and myTitle, so they must already be unserialized. Both
        /// the science icon and the lock icon are added, and setState decides which is visible.
        /// </summary>
        public override void onObjectCreated() {
            base.onObjectCreated();

            myButton = findChildByNameAndTypeDeep<ButtonControl>("button");
            BuyItemUtil.addLabelToButton(myButton, Str.create(myScienceName.String + "_buyButton"));

            myCostContainer = findChildByNameAndTypeDeep<BaseObject>("costItem");
            myCostText        = myCostContainer.findChildByNameAndTypeDeep<TextObjectTMP>("count");
            
            myCircleBack     = myButton.findChildByNameAndTypeDeep<MeshAnimator>("circle");
            myDecorCheckbox   = myButton.findChildByNameAndTypeDeep<CheckboxControl>("checkBox");
            myIconContainer   = myButton.findChildByNameAndTypeDeep<BaseObject>("iconContainer");

            myIcon = UIUtils.addIconToContainer(myIconContainer, myIconName, false);
            myLockIcon = UIUtils.addIconToContainer(myIconContainer, lockIconName, false);
            // The lock icon is darkened by lowering the third HSBA component by 0.2. The same
            // value is used for the blocked circle.
            myLockIcon.HSBA = new Vector4(0f, 0f, -0.2f, 1f);
            myLockIcon.updateShader();

            myDecorCheckbox.clearHoverCollider();

            myTitleText       = myButton.findChildByNameAndTypeDeep<TextObjectTMP>("title");
            myTitleText.setText(myTitle.String);
        }

        /// <summary>
        /// A missing shop item gives None with no listener or hover popup. Otherwise it sets the
        /// cost, hover description and click handler, then returns the computed status.
        /// </summary>
        public void initialize(out State status) {
            var shopItem = ShopManager.getShopItem(myScienceName);

            if(shopItem == null) {
                GameContext.GetLogger(LogLevel.debug) ?.Log("Нет данных на науку:" + myScienceName);
                status = State.None;
                return;
            }

            myCostText.setText(shopItem.myCost.ToString());
            BuyItemUtil.showPopupOnHover(myButton, myTitle, Str.create(StringUtils.createString(new string[] { "%", myScienceName.String, "_desc%" })), myIcon);
            
            // Checks research points again at click time instead of trusting the cached state. For
            // example, 30 points against a cost of 50 returns without buying. With 80 points it
            // stores 30, sets the level to 1 and saves. The button's state is not refreshed inside
            // this handler.
            myButton.setListener(click => {

                int resCount = GameContext.userProfile.GetInt(SpecialResource.RESEARCH_POINTS.ToString());
                if (resCount < shopItem.myCost)
                {
                    return;
                }

                Str tmpName = Str.create(myScienceName.String + "_LEVEL");
                GameContext.userProfile.SetInt(tmpName.String, 1);
                GameContext.userProfile.SetInt(SpecialResource.RESEARCH_POINTS.ToString(), resCount - shopItem.myCost);                
                GameContext.userProfile.SaveProfile(false);

                GameContext.eventRouter.fireEvent(new ActionEvent(myScienceName.String));
                GameContext.eventRouter.fireEvent(new ScienceCompletedEvent(myScienceName));
                GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.RESEARCH_POINTS));

                AddNotificationIndicatorEvent.fire(tmpName);
            });
            
            status = updateStatus();
        }

        /// <summary>
        /// Bought is checked first, so conditions and cost are ignored once the level is above 0.
        /// The shop item is used without a null check here.
        /// </summary>
        public State updateStatus() {
            var shopItem = ShopManager.getShopItem(myScienceName);

            if (GameContext.userProfile.GetInt(myScienceName.String + "_LEVEL") > 0) {
                setState(State.Bought);
                return State.Bought;
            }

            bool conditionPassed = true;
            if (!Str.isNullOrEmpty(shopItem.myConditions)) {
                // A condition "X=3" passes when profile int X is at least 3.
                Str[] conditions = shopItem.myConditions.split('=');
                conditionPassed = GameContext.userProfile.GetInt(conditions[0].String) >= int.Parse(conditions[1].String);
            }

            bool enoughRes = (shopItem.myCost <= GameContext.userProfile.GetInt(SpecialResource.RESEARCH_POINTS.ToString()));
            State state = conditionPassed ? (enoughRes ? State.ReadyToBuy : State.NotEnoughResources) : State.Blocked;

            // The cost colour shows whether points cover the cost, even for a blocked item whose
            // cost is hidden.
            if (enoughRes) {
                myCostText.setFontStyle(InfoPopupUtils.str_Green);
            } else {
                myCostText.setFontStyle(InfoPopupUtils.str_Red);
            }

            setState(state);
            return state;
        }

        private void setState(State state) {
            // Returns early when the state is unchanged, so visuals are only rebuilt on a change.
            if(myState == state) {
                return;
            }
            myState = state;

            switch (state)
            {
                case State.Bought:
                    myIcon.setActive(true);
                    myLockIcon.setActive(false);

                    // A bought item's collider is disabled, so it can't be clicked again.
                    myButton.getCollider().Enabled = false;

                    myDecorCheckbox.setChecked(true);
                    myDecorCheckbox.setActive(true);

                    myTitleText.setFontStyle(str_White);

                    myCostContainer.setActive(false);

                    myCircleBack.HSBA = RendererHolder.DefaultHSBA;
                    myCircleBack.updateShader();
                    break;
                // Both states share the same visuals. Only the cost colour, set in updateStatus,
                // tells them apart.
                case State.NotEnoughResources:
                case State.ReadyToBuy:
                    myIcon.setActive(true);
                    myLockIcon.setActive(false);

                    myButton.getCollider().Enabled = true;

                    myDecorCheckbox.setActive(false);

                    myTitleText.setFontStyle(str_Green);

                    myCostContainer.setActive(true);

                    myCircleBack.HSBA = RendererHolder.DefaultHSBA;
                    myCircleBack.updateShader();
                    break;
                case State.Blocked:
                    myLockIcon.setActive(true);
                    myIcon.setActive(false);
                    
                    myButton.getCollider().Enabled = false;

                    myDecorCheckbox.setActive(false);

                    myTitleText.setFontStyle(str_Blue);

                    myCostContainer.setActive(false);

                    myCircleBack.HSBA = new Vector4(0f, 0f, -0.2f, 1f);
                    myCircleBack.updateShader();
                    break;
                default:
                    GameContext.GetLogger(LogLevel.debug) ?.Log("red", "ScienceItemButton invalid/not implemented state: " + state);
                    break;
            }

            // Applied after every branch so the new title font style takes effect.
            myTitleText.applyModifications();
        }

        public State getState() {
            return myState;
        }

        #region Serialization
        /// <summary>
        /// Writes the same three keys that unSerializeExtra reads back.
        /// </summary>
        public override void serialize(JsonSerializer serializer) {
            base.serialize(serializer);
            serializer.add("scienceName", myScienceName);
            serializer.add("icon", myIconName);
            serializer.add("title", myTitle);
        }

        public override void unSerializeExtra(JsonSerializer serializer) {
            base._unSerializeImpl(serializer);
            myScienceName = serializer.getStr("scienceName");
            myIconName = serializer.getStr("icon");
            myTitle = serializer.getStr("title");
        }
        #endregion
    }
}
