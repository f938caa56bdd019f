/*
 * Static helpers that fill and update buy and shop item windows built from JSON templates. Each
 * one finds named child containers under a window, or under the item returned by getItem, creates
 * animators through AnimatorRegistry, attaches them with layouts, and sets their text, icons and
 * font styles. Cost displays turn green or red by comparing a required amount with a value. That
 * value is either a special resource stored in the user profile or a live logic variable; for a
 * logic variable, a listener is added and then removed when its row is destroyed. setBuyButton and
 * setInfoIcon reuse a child they find already in place, but most other helpers add new children on
 * every call. buyWorker is the only method that changes game state: it edits and saves the profile
 * and fires events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App;
using Collections;
using Components;
using Events;
using Spots;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.features;
using ni.ui.controls;
using rescueteam.ui;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls.scroll;
using ni.ui.levelui;
using ni.ui.windows.notification;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;


namespace rescueteam.utils
{
    public static class BuyItemUtil
    {
        /// <summary>
        /// Template for an icon-plus-count row. It is used for produce info, for the main base cost
        /// and as the item template of the research cost container;
        /// setupSpecialResourceCost(BaseObject, ...) searches block3 for a child with this same
        /// name.
        /// </summary>
        private static readonly Str producecontent = Str.create("statuspanel.component.rescount");
        private static readonly Str str_shopitem_count = Str.create("buyitem.shopitem.count");

        /// <summary>
        /// Template for the labelled requirement block that both setCost overloads put into block3.
        /// </summary>
        private static readonly Str str_costContainer = Str.create("generic.component.requirement");

        private static readonly Str str_buyButton = Str.create("generic.component.buttonbuy");

        private static readonly Str infoIco = Str.create("rtinfobtn");
        private static readonly Str str_starIcon = Str.create("rtuistars2");
        private static readonly Str str_workerscount = Str.create("buyworkers.component.workerscount");

        private static readonly Str str_incomeMAName = Str.create("buyitem.buildwindow.income");
        /// <summary>
        /// HSBA given to the big icon by setItemState when the item is inactive.
        /// </summary>
        public static readonly Vector4 disabledHSBA = ButtonBaseControl.defaultDisabledHSBA;
        private static readonly Str emptyItemBackName = Str.create("training.emptyback");
        /// <summary>
        /// Used by setBigIcon when a scale is given but no position. Assigning it to a Vector2
        /// drops its z, and the z used comes from BaseObject.defaultChildPosition instead.
        /// </summary>
        private static readonly Vector3 defaultPositionForBigIcon = new Vector3(1.11f, 1.05f, -0.001f);
        /// <summary>
        /// Template of the free/total status panel; getStatusText also uses it as the child name
        /// when looking the panel up again.
        /// </summary>
        private static readonly ni.utils.str.Str str_trainedCount = ni.utils.str.Str.create("trained.and.free");
        /// <summary>
        /// Font styles for special resource costs; setupSpecialResourceCost picks str_Red when the
        /// player holds less than the cost.
        /// </summary>
        public static readonly Str str_Green = Str.create("ResValueGreenBig");
        public static readonly Str str_Red = Str.create("ResValueRedBig");


        /// <summary>
        /// Adds one row per resource in the data model's resource order, each showing the resource
        /// icon and "+" followed by its total income. Returns a map from resource name to that
        /// row's text so the caller can refresh values later without searching the hierarchy.
        /// </summary>
        public static HashMap<Str, TextObjectTMP> initIncomeElements(BaseObject window)
        {
            HashMap<Str, TextObjectTMP> res = new HashMap<Str, TextObjectTMP>();
            NIContainer secondContainer = window.findChildByNameAndTypeDeep<NIContainer>("rightTopContainer");
            // Gives the right top container a minimum height of 0.4 before the rows and title are
            // added.
            secondContainer.getAlignmentHolder().getHeightCalcVar().setMinValue(0.4f);
            var incomeContainer = ItemContainer<MeshAnimator>.build<MeshAnimatorContainer>(str_incomeMAName, true, 0);
            var data = GameContext.GetBootManager().getGameDataModel();
            Str[] resOrder = data.getResourcesOrder();
            for (int i = 0; i < resOrder.Length; i++)
            {
                // The text is plain string concatenation, so a total income of 12 is shown as
                // "+12".
                TextObjectTMP incomeTMP =
                    setIconAndText(incomeContainer.addItem(), data.getResource(resOrder[i]).getIcon(),
                        "+" + ProductionFeature.getTotalIncome(resOrder[i]));
                res.Put(resOrder[i], incomeTMP);
            }

            // The title text is forced to upper case through myIsUpper before it is added.
            TextObjectTMP incomeTitle =
                TextObjectTMPClass.build("incomeTitle", "%income%", Str.create("WindowSubTitle"),
                    null, 1f);
            incomeTitle.myIsUpper = true;
            secondContainer.addChild(incomeTitle);
            // The income rows are left-centred in the container. The title is then placed relative
            // to the rows by a second layout, with a 0.1 offset.
            Layout layout = new LeftCenterLayout(incomeContainer, secondContainer, Anchor.LEFT);
            secondContainer.addLayout(layout);
            secondContainer.addChild(incomeContainer);
            // Marks the container for repacking so it resizes around the newly added title and
            // rows.
            secondContainer.NeedRepack = true;

            Layout incomeTitleLayout = new RightCenterLayout(incomeContainer, incomeTitle, Anchor.LEFT, 0.1f, 0);
            secondContainer.addLayout(incomeTitleLayout);
            return res;
        }

        /// <summary>
        /// Creates the two-tab animator and pins it to the left top of the window's right top
        /// container. It is returned so the caller can wire the tabs.
        /// </summary>
        public static MeshAnimator addTwoTabs(BaseObject window)
        {
            MeshAnimator twoTabsItem = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("two.tabs"));

            var right = window.findChildByNameAndTypeDeep<NIContainer>("rightTopContainer");

            right.addChild(twoTabsItem, BaseObject.defaultChildPosition);
            twoTabsItem.addLayout(new LeftTopLayout(twoTabsItem, right, Anchor.LEFT_TOP));

            return twoTabsItem;
        }

        /// <summary>
        /// Finds the item's block4. If block4 already has any child, it returns the existing button
        /// found by name, and in that case buttonTitle is not applied, so a new title needs a
        /// separate call. Otherwise it creates the button from its template, sets its title text
        /// and centres it at the top.
        /// </summary>
        public static ButtonControl setBuyButton(BaseObject parent, string buttonTitle)
        {
            BaseObject first = getItem(parent);
            NIContainer target = first.findChildByNameAndTypeDeep<NIContainer>("block4");
            if (target.getChildren().GetCount() > 0)
            {
                return target.findChildByNameAndTypeDeep<ButtonControl>(str_buyButton.String);
            }


            var btnItem = AnimatorRegistry.createFromJson<ButtonControl>(str_buyButton);
            btnItem.findChildByNameAndTypeDeep<TextObjectTMP>("title").setText(buttonTitle, "");
            target.addIcon(btnItem, new CenterTopLayout(btnItem, target, Anchor.TOP), true);

            return btnItem;
        }

        /// <summary>
        /// Replaces every label on the button's blackboard component with the single given label,
        /// so earlier labels no longer apply.
        /// </summary>
        public static void addLabelToButton(BaseObject button, Str newLabel)
        {
            BlackboardComponent comp = button.getEntity().get<BlackboardComponent>(BlackboardComponent.index);
            comp.ClearLabels();
            comp.AddLabel(newLabel);
        }

        /// <summary>
        /// Adds the placeholder back as a child of the item, pinned left top, and returns it. It is
        /// meant to be passed to showEmptyItem.
        /// </summary>
        public static MeshAnimator createEmptyBack(BaseObject parent)
        {
            var first = getItem(parent);
            var itemEmptyBack = AnimatorRegistry.createFromJson<MeshAnimator>(emptyItemBackName);

            first.addChild(itemEmptyBack, BaseObject.defaultChildPosition, true);
            first.addLayout(new LeftTopLayout(itemEmptyBack, first, Anchor.LEFT_TOP));
            return itemEmptyBack;
        }

        /// <summary>
        /// Sets every child of the item to the opposite of showEmpty, then sets emptyBack to
        /// showEmpty. The back made by createEmptyBack is itself a child of the item, so the loop
        /// also toggles it. The final line must therefore run after the loop to give it the right
        /// state.
        /// </summary>
        public static void showEmptyItem(BaseObject parent, BaseObject emptyBack, bool showEmpty)
        {
            getItem(parent).forEachChildren<BaseObject>(delegate(BaseObject child)
            {
                child.setActive(!showEmpty);
                return true;
            });

            emptyBack.setActive(showEmpty);
        }


        /// <summary>
        /// Raises the item back's minimum width to cover the gap from nameAndBack to itemBack, plus
        /// the widths of nameAndBack and the right container, plus a 0.4 margin. The first layout
        /// call makes the positions and widths it reads current.
        /// </summary>
        public static void recalculateMinWidthForItemBack(BaseObject window)
        {
            window.layout();
             
            NIContainer right = window.findChildByNameAndTypeDeep<NIContainer>("rightTopContainer");
            var nameAndBack = window.findChildByNameAndTypeDeep<MeshAnimator>("nameAndBack");
            var itemBack = window.findChildByNameAndTypeDeep<MeshAnimator>("itemBack");


            float xpos = nameAndBack.getControlX();
            // Example: itemBack at x 1.0, nameAndBack at x -2.0, nameAndBack width 3 and right
            // width 2 give 3 + 3 + 2 + 0.4 = 8.4.
            float needMinWidth = itemBack.getControlX() - xpos +
                                 nameAndBack.getWindowWidth() + right.getWindowWidth() + 0.4f;
            CalcVar width = itemBack.getAlignmentHolder().getWidthCalcVar();

            // The minimum only grows: a smaller required width leaves the current minimum and
            // layout as they are.
            if (width.getMinValue() < needMinWidth)
            {
                width.setMinValue(needMinWidth);
                //вызывает переупаковку окна 
                window.layout();
            }
        }

        /// <summary>
        /// Builds a horizontal scroll bar inside horizontalScrollContainer and binds its slider to
        /// the item container and the scroll mask.
        /// </summary>
        public static SliderControlNew createScrollButton(BaseObject parent)
        {
            var ownersContainer2 = parent.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            var mask = parent.findChildByNameAndTypeDeep<MeshAnimator>("ScrollMask");
            var back = parent.findChildByNameAndTypeDeep<MeshAnimator>("botDecorBack");

            var scrollContainer = parent.findChildByNameAndTypeDeep<NIContainer>("horizontalScrollContainer");
            MeshAnimator scrollItem = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("buildwindow.scroll"));
            scrollContainer.addChild(scrollItem, BaseObject.defaultChildPosition);
            scrollItem.addTailLayout(new LeftTopLayout(scrollItem, scrollContainer, Anchor.LEFT_TOP));

            // Min and value are both set to the container's width so the scroll item spans it. The
            // parent is then laid out before the slider is looked up and initialised.
            CalcVar width = scrollItem.getAlignmentHolder().getWidthCalcVar();
            width.setMinValue(scrollContainer.getWindowWidth());
            width.setValue(scrollContainer.getWindowWidth());
            parent.layout();
            var sliderButton = scrollItem.findChildByNameAndTypeDeep<SliderControlNew>("ScrollButton");
            // botDecorBack is optional. When present, the first delegate passed to the slider
            // deactivates it and the second reactivates it.
            if (back != null)
            {
                sliderButton.setShowHideDelegates(delegate
                {
                    back.setActive(false);
                }, delegate
                {
                    back.setActive(true);
                });
            }

            sliderButton.initScroll(ownersContainer2, mask);
            return sliderButton;
        }

        /// <summary>
        /// Vertical version of createScrollButton. It sizes the scroll item to the container's
        /// height, which is read before the item is added, and widens the window's back.
        /// </summary>
        public static SliderControlNew createVerticalSliderButton(BaseObject parent)
        {
            var ownersContainer2 = parent.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            var mask = parent.findChildByNameAndTypeDeep<MeshAnimator>("ScrollMask");

            var scrollContainer = parent.findChildByNameAndTypeDeep<NIContainer>("verticalScrollContainer");
            var height = scrollContainer.getWindowHeight();
            MeshAnimator scrollItem = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("buildwindow.vertical.scroll"));
            
            scrollContainer.addChild(scrollItem, BaseObject.defaultChildPosition);
            scrollItem.addLayout(new LeftTopLayout(scrollItem, scrollContainer, Anchor.LEFT_TOP));

            CalcVar heightCalc = scrollItem.getAlignmentHolder().getHeightCalcVar();
            heightCalc.setMinValue(height);
            heightCalc.setValue(height);

            CalcVar backWidth = parent.findChildByNameAndTypeDeep<MeshAnimator>("back").getAlignmentHolder().getWidthCalcVar();
            // The back width grows from its current value, for example 5.0 becomes 5.42. Min and
            // value are both set so layout cannot shrink it again. Each call adds another 0.42.
            float needBackWidth = backWidth.getValue() + 0.42f;
            backWidth.setMinValue(needBackWidth);
            backWidth.setValue(needBackWidth);
            parent.layout();

            var sliderButton = scrollItem.findChildByNameAndTypeDeep<SliderControlNew>("ScrollButton");
            sliderButton.initScroll(ownersContainer2, mask);
            return sliderButton;
        }

        public static void hideMask(BaseObject window)
        {
            window.findChildByNameAndTypeDeep<MeshAnimator>("ScrollMask").setActive(false);
        }

        /// <summary>
        /// Creates the worker count panel and adds it to the right top container at twice the
        /// default child position. Its layout is added to the window's tail layouts rather than to
        /// the container's.
        /// </summary>
        public static MeshAnimator addWorkersStatusContainer(BaseObject window)
        {
            NIContainer tabCont = window.findChildByNameAndTypeDeep<NIContainer>("rightTopContainer");
            MeshAnimator workerItem = AnimatorRegistry.createFromJson<MeshAnimator>(str_workerscount);

            tabCont.addChild(workerItem, 2 * BaseObject.defaultChildPosition);
            tabCont.NeedRepack = true;
            Layout lay = new LeftTopLayout(workerItem, tabCont, Anchor.LEFT_TOP);
            window.addTailLayout(lay);
            return workerItem;
        }

        /// <summary>
        /// Adds a star icon to block1's left top container and forces it to the given sequence
        /// immediately.
        /// </summary>
        public static void addStarIcon(BaseObject parent, Str sequenceName)
        {
            BaseObject first = getItem(parent);
            NIContainer cont = first.findChildByNameAndTypeDeep<MeshAnimator>("block1")
                .findChildByNameAndTypeDeep<NIContainer>("leftTopContainer");


            var itemStar = AnimatorRegistry.createFromJson<MeshAnimator>(str_starIcon);
            itemStar.setSequence(sequenceName, SequenceSwitchType.Force);
            cont.addIcon(itemStar, new LeftTopLayout(itemStar, cont, Anchor.LEFT_TOP));
        }

        /// <summary>
        /// Same as setBigIcon, with the target item resolved through getItem first.
        /// </summary>
        public static MeshAnimator setBigIconForItem(BaseObject parent, Str iconName, Str iconSequence = null,
            Vector2 position = new Vector2(), Vector2 scale = new Vector2())
        {
            var first = getItem(parent);
            return setBigIcon(first, iconName, iconSequence, position, scale);
        }

        /// <summary>
        /// Places an icon in block1's centre container. If the template cannot be created, it logs
        /// at debug level and uses an error animator, so a MeshAnimator is still returned.
        /// </summary>
        public static MeshAnimator setBigIcon(BaseObject item, Str iconName, Str iconSequence = null,
            Vector2 position = new Vector2(), Vector2 scale = new Vector2())
        {
            NIContainer target = item.findChildByNameAndTypeDeep<MeshAnimator>("block1").findChildByNameAndTypeDeep<NIContainer>("centerContainer");
            var iconItem = AnimatorRegistry.createFromJson<MeshAnimator>(iconName);
            if (iconItem == null)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("Нету иконки=" + iconName);
                iconItem = MeshAnimator.createErrorAnimator<MeshAnimator>(iconName);
            }


            // A sequence written as "name/N" sets sequence name and camera index N, for example
            // "idle/3" gives sequence idle and camera 3. A value with any other number of
            // slash-separated parts, such as "a/b/c", sets neither. A value with no slash uses
            // camera index 6.
            if (!Str.isNullOrEmpty(iconSequence))
            {
                if (iconSequence.String.Contains("/"))
                {
                    Str[] sequenceAndCamera = iconSequence.split('/');
                    if (sequenceAndCamera.Length == 2)
                    {
                        iconItem.setSequence(sequenceAndCamera[0], SequenceSwitchType.Force);
                        iconItem.setCameraIndex(NIMathUtils.ParseToInt(sequenceAndCamera[1].String));
                    }
                }
                else
                {
                    iconItem.setSequence(iconSequence, SequenceSwitchType.Force);
                    iconItem.setCameraIndex(6);
                }
            }


            // The zero vector is the default of both optional parameters, so it counts as not
            // given. Passing (0,0) explicitly behaves the same as omitting the argument.
            if (scale != new Vector2() || position != new Vector2())
            {
                if (position == new Vector2()) position = defaultPositionForBigIcon;
                // Manual placement first removes every existing child and layout of the container.
                // It then sets NeedRepack to false so the container does not repack around the
                // explicitly positioned icon.
                target.destroyAllChildAndClearLayouts();
                
                target.addChild(iconItem, new Vector3(position.x, position.y, BaseObject.defaultChildPosition.z), true);
                target.NeedRepack = false;
                // Scale is applied directly on the transform, and ApplyChanges commits it.
                if (scale != new Vector2())
                {
                    EntityTransform transform = iconItem.TransformDataComponent;
                    transform.SetScale(scale.x, scale.y);
                    transform.ApplyChanges();
                }
                    

            }
            else
            {
                // Without a position or scale, the icon is centred by a layout instead.
                target.addIcon(iconItem, new CenterLayout(iconItem, target, Anchor.CENTER));
            }

            // Turns off the icon's delta-time updater in both placement modes.
            iconItem.DeltaTimeUpdaterComponent.SetUpdateEnabled(false);

            return iconItem;
        }

        /// <summary>
        /// Returns the first child of block1's centre container. The explicit cast throws if that
        /// child is not a MeshAnimator.
        /// </summary>
        public static MeshAnimator getBigIcon(BaseObject parent)
        {
            return (MeshAnimator) (getItem(parent)
                .findChildByNameAndTypeDeep<MeshAnimator>("block1").findChildByNameAndTypeDeep<NIContainer>("centerContainer").getChildren().GetItem(0));
        }

        /// <summary>
        /// The item that the item helpers work on is the content of the LayoutContainer named
        /// "content", so they all depend on that structure in the parent.
        /// </summary>
        private static BaseObject getItem(BaseObject parent)
        {
            return parent.findChildByNameAndTypeDeep<LayoutContainer>("content").getContent();
        }

        /// <summary>
        /// Reuses the first child of block1's left bottom container as the info button when one
        /// exists, and creates it otherwise. The popup title, description and listeners are rebound
        /// on every call.
        /// </summary>
        public static ButtonControl setInfoIcon(BaseObject parent, Str title, Str description)
        {
            BaseObject first = getItem(parent);
            NIContainer target = first.findChildByNameAndTypeDeep<MeshAnimator>("block1")
                .findChildByNameAndTypeDeep<NIContainer>("leftBotContainer");

            IIndexedCollection<BaseObject> buttons = target.getChildren();

            ButtonControl infoBtn;
            if (buttons.GetCount() == 0)
            {
                infoBtn = AnimatorRegistry.createFromJson<ButtonControl>(infoIco);

                target.addIcon(infoBtn, new LeftBottomLayout(infoBtn,
                    target, Anchor.LEFT_BOTTOM));
            }
            else
            {
                infoBtn = (ButtonControl) buttons.GetItem(0);
            }

            showPopupOnClick(infoBtn, title, description);

            return infoBtn;
        }

        /// <summary>
        /// Clicking shows the shared level info popup at position, which is the zero vector unless
        /// given, but only while the popup is not already active. Leaving the button hides it. The
        /// popup instance is fetched once and captured by both delegates.
        /// </summary>
        public static void showPopupOnClick(ButtonControl button, Str title, Str description, Vector3 position = new Vector3())
        {
            RescueTeamLevelInfoPopup levelInfoPopup = LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
            button.setTitle(title);
            button.setListener(delegate(ButtonBaseControl btn)
            {
                if (!levelInfoPopup.isActive())
                {
                    levelInfoPopup.showPopupWithTitleAndDescription(button.getEntity(),
                        title, description, position);
                }
            });

            button.setHoverLeaveListener(delegate(ButtonBaseControl evt) { levelInfoPopup.hidePopup(); });
        }

        /// <summary>
        /// On hover enter, the popup appears 0.38 above positionObject's world position, or at the
        /// zero vector when positionObject is null. Hover leave hides it.
        /// </summary>
        public static void showPopupOnHover(BaseObject baseObject, Str title, Str description, BaseObject positionObject)
        {
            RescueTeamLevelInfoPopup levelInfoPopup = LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
            baseObject.setBubbleListener(EventDispatcher._hoverEnterEvent, delegate(IEvent btn)
            {
                Vector3 position = new Vector3();
                if (positionObject != null)
                {
                    position = positionObject.transform.position + new Vector3(0, 0.38f, 0);
                }
                levelInfoPopup.showPopupWithTitleAndDescription(baseObject.getEntity(),
                    title, description, position);
            });

            baseObject.setBubbleListener(EventDispatcher._hoverLeaveEvent, delegate(IEvent btn) { levelInfoPopup.hidePopup(); });
        }

        /// <summary>
        /// The popup is placed at the object's position moved right by half of its parent's width,
        /// which is read at hover time. The trailing false is passed through to the popup call.
        /// </summary>
        public static void showDifficultiesPopupOnHover(BaseObject baseObject, Str title, Str description)
        {
            RescueTeamLevelInfoPopup levelInfoPopup = LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
            baseObject.setBubbleListener(EventDispatcher._hoverEnterEvent, delegate(IEvent btn)
            {
                
                Vector3 position = baseObject.transform.position;
                position.x += baseObject.Parent.getWindowWidth() / 2;
                levelInfoPopup.showPopupWithTitleAndDescription(baseObject.getEntity(),
                    title, description, position, false);
            });

            baseObject.setBubbleListener(EventDispatcher._hoverLeaveEvent, delegate(IEvent btn) { levelInfoPopup.hidePopup(); });
        }

        /// <summary>
        /// Adds a "+count" row to block1's right bottom container with the resource icon scaled
        /// uniformly, 0.8 by default, and commits the scale with ApplyChanges.
        /// </summary>
        public static void setProduceInfo(BaseObject parent, Str iconName, int resCount, float scale = 0.8f)
        {
            BaseObject first = getItem(parent);
            NIContainer target = first.findChildByNameAndTypeDeep<MeshAnimator>("block1")
                .findChildByNameAndTypeDeep<NIContainer>("rightBotContainer");

            var content = AnimatorRegistry.createFromJson<MeshAnimator>(producecontent);
            content.findChildByNameAndTypeDeep<TextObjectTMP>("text").setText("+" + resCount,
                "");

            MeshAnimator icon = content.findChildByNameAndTypeDeep<NIContainer>("icoContainer")
                .createIcon(iconName, false, -1f);
            icon.TransformDataComponent.SetScale(scale, scale);
            icon.TransformDataComponent.ApplyChanges();

            target.addIcon(content, 
                new RightBottomLayout(content, target, Anchor.RIGHT_BOTTOM));
        }

       
        /// <summary>
        /// Sets how an item looks when it can or cannot be bought. Active items get the work0 back
        /// sequence and the default HSBA on the big icon. Inactive items get work1 and
        /// disabledHSBA.
        /// </summary>
        public static void setItemState(BaseObject parent, BaseObject bigIcon, bool isActive, string descText = null)
        {
            BaseObject first = getItem(parent);
            var text = first.findChildByNameAndTypeDeep<BaseObject>("block3");
            // requirement lies inside block3, so the loops below also toggle it. The hasText
            // branch after them sets its final state, which is why it must come last.
            var requirement = text.findChildByNameAndTypeDeep<TextObjectTMP>("requirement");
            var back = (MeshAnimator)first.getPart(Str.create("back"));
            bool hasText = descText != null;
            if (isActive)
            {
                // When active, block3's children stay visible only when there is no description.
                // With a description they are hidden and the requirement text is shown alone.
                text.forEachChildren<BaseObject>(delegate(BaseObject child)
                {
                    child.setActive(!hasText);

                    return true;
                });
                back.setSequence(SystemStrings.str_work0);
                bigIcon.HSBA = RendererHolder.DefaultHSBA;
                requirement.setActive(false);
            }
            else
            {
                // When inactive, all of block3 is hidden; the requirement is shown again below
                // only if a description was passed.
                text.forEachChildren<BaseObject>(delegate(BaseObject child)
                {
                    child.setActive(false);
                    return true;
                });
                back.setSequence(SystemStrings.str_work1);
                bigIcon.HSBA = disabledHSBA;
            }

            if (hasText)
            {
                requirement.setText(descText, "");
                requirement.setActive(true);
            }
            else
            {
                requirement.setActive(false);
            }

            // Pushes the new HSBA to the big icon's shader.
            bigIcon.updateShader();
        }

        /// <summary>
        /// Adds a count badge centred at the top of block1 and returns it. The count text is passed
        /// out so the caller can update the number later.
        /// </summary>
        public static MeshAnimator setCurrentShopResCount(BaseObject parent, int resCount, out TextObjectTMP countText)
        {
            BaseObject first = getItem(parent);
            NIContainer target = first.findChildByNameAndTypeDeep<MeshAnimator>("block1")
                .findChildByNameAndTypeDeep<NIContainer>("centerTopContainer");

            MeshAnimator count = AnimatorRegistry.createFromJson<MeshAnimator>(str_shopitem_count);
            MeshAnimator cntContainer = count.findChildByNameAndTypeDeep<MeshAnimator>("textContainer");
            countText = cntContainer.findChildByNameAndTypeDeep<TextObjectTMP>("count");
            countText.setText(resCount.ToString(), "");

            target.addIcon(count, new CenterLayout(count, target, Anchor.CENTER));
            return count;
        }

        public static void setResName(BaseObject parent, Str name)
        {
            BaseObject first = getItem(parent);
            first.findChildByNameAndTypeDeep<MeshAnimator>("block2").findChildByNameAndTypeDeep<TextObjectTMP>("title")
                .setText(name.String, "");
        }

        /// <summary>
        /// Adds a requirement block with one cost row to block3. resCount is the amount shown and
        /// compared; a negative value makes the row use the variable's current value instead.
        /// </summary>
        public static void setCost(BaseObject parent, string label, Str iconName, CalcVar foodVar, int resCount)
        {
            BaseObject first = getItem(parent);
            BaseObject foodContainer = first.findChildByNameAndTypeDeep<BaseObject>("block3");
            
            MeshAnimator cost = AnimatorRegistry.createFromJson<MeshAnimator>(str_costContainer);
            cost.findChildByNameAndTypeDeep<TextObjectTMP>("requirementText").setText(label, "");
            MeshAnimatorContainer costContainer = cost.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemsContainer");
            costContainer.clear();
            setCostIcoAndCount(costContainer.addItem(), iconName, foodVar, resCount);

            foodContainer.addIcon(cost, new CenterTopLayout(cost, foodContainer, Anchor.TOP), true);
        }

        /// <summary>
        /// Empties block3 and then adds the free/total status panel and a special resource cost row
        /// under it. The two are offset by 0.04 and -0.72 from the top.
        /// </summary>
        public static BaseObject setMainBaseMoneyCostAndStatusText(BaseObject item, int cost, SpecialResource specialResource, out TextObjectTMP firstCount, out TextObjectTMP secondCount, string freeLabelText, string totalCountText)
        {
            BaseObject foodContainer = item.findChildByNameAndTypeDeep<BaseObject>("block3");
            foodContainer.destroyAllChildAndClearLayouts();
            MeshAnimator costInfo = AnimatorRegistry.createFromJson<MeshAnimator>(str_trainedCount);

            BaseObject statusFree = costInfo.findChildByNameAndTypeDeep<BaseObject>("freeCount");
            BaseObject statusTotal = costInfo.findChildByNameAndTypeDeep<BaseObject>("totalCount");
            statusFree.setText("label", freeLabelText, "");
            statusTotal.setText("label", totalCountText, "");
                
            // as-casts give null when the child at this path is not a TextObjectTMP.
            firstCount = statusFree.findChildByHierarchyPath("countAndBack/count") as TextObjectTMP;
            secondCount = statusTotal.findChildByHierarchyPath("countAndBack/count") as TextObjectTMP;

            MeshAnimator costItem = AnimatorRegistry.createFromJson<MeshAnimator>(producecontent);
            setupSpecialResourceCost(costItem.findChildByNameAndTypeDeep<TextObjectTMP>("text"), specialResource, cost);
            costItem.findChildByNameAndTypeDeep<NIContainer>("icoContainer").createIcon(getSpecialResourceIconName(specialResource), false, -1f);

            foodContainer.addIcon(costInfo, new CenterTopLayout(costInfo, foodContainer, Anchor.TOP, 0, 0.04f), true, false, false);
            foodContainer.addIcon(costItem, new CenterTopLayout(costItem, foodContainer, Anchor.TOP, 0, -0.72f), true, false, false);
            foodContainer.layout();
            return foodContainer;
        }

        /// <summary>
        /// Finds the two count texts again inside an item already built by
        /// setMainBaseMoneyCostAndStatusText, using the status panel's template name.
        /// </summary>
        public static void getStatusText(BaseObject item, out TextObjectTMP firstCount, out TextObjectTMP secondCount)
        {
            BaseObject costInfo = item.findChildByNameAndTypeDeep<BaseObject>("block3").findChildByNameAndTypeDeep<BaseObject>(str_trainedCount);

            BaseObject statusFree = costInfo.findChildByNameAndTypeDeep<BaseObject>("freeCount");
            BaseObject statusTotal = costInfo.findChildByNameAndTypeDeep<BaseObject>("totalCount");
               
            firstCount = statusFree.findChildByHierarchyPath("countAndBack/count") as TextObjectTMP;
            secondCount = statusTotal.findChildByHierarchyPath("countAndBack/count") as TextObjectTMP;
        }

        /// <summary>
        /// The profile key is the enum member's name. The text turns red only when the cost is
        /// higher than the amount held: with 50 held, a cost of 50 is green and 51 is red.
        /// </summary>
        public static void setupSpecialResourceCost(TextObjectTMP countText, SpecialResource specialResource, int cost)
        {
            int playerMoney = GameContext.userProfile.GetInt(specialResource.ToString());
            if (cost > playerMoney)
            {
                countText.setFontStyle(str_Red);
            }
            else
            {
                countText.setFontStyle(str_Green);
            }
            countText.setText(cost.ToString(), "");
        }

        /// <summary>
        /// Finds the cost text of a row built by setMainBaseMoneyCostAndStatusText and recolours
        /// it.
        /// </summary>
        public static void setupSpecialResourceCost(BaseObject item, SpecialResource specialResource, int cost)
        {
            TextObjectTMP countText =
                item.findChildByNameAndTypeDeep<BaseObject>("block3").findChildByNameAndTypeDeep<BaseObject>("statuspanel.component.rescount").findChildByNameAndTypeDeep<TextObjectTMP>("text");
            setupSpecialResourceCost(countText, specialResource, cost);
        }

        /// <summary>
        /// Empties block3 and adds one cost row per map entry, in index order. The container is
        /// named "costContainer" so that updateCostColor can find it again.
        /// </summary>
        public static BaseObject setResearchCost(BaseObject item, IIndexedMap<SpecialResource, int> cost)
        {
            BaseObject foodContainer = item.findChildByNameAndTypeDeep<BaseObject>("block3");
            foodContainer.destroyAllChildAndClearLayouts();
            ItemContainer<MeshAnimator> costContainer = ItemContainer<MeshAnimator>.build<MeshAnimatorContainer>(producecontent, false, 0, -0.16f);
            costContainer.name = "costContainer";
            for (int i = 0; i < cost.GetCount(); i++)
            {
                MeshAnimator first = costContainer.addItem();
                setupSpecialResourceCost(first.findChildByNameAndTypeDeep<TextObjectTMP>("text"), cost.GetKey(i), cost.GetItem(i));
                first.findChildByNameAndTypeDeep<NIContainer>("icoContainer").createIcon(getSpecialResourceIconName(cost.GetKey(i)), false, -1f);
            }
            foodContainer.addIcon(costContainer, new CenterTopLayout(costContainer, foodContainer, Anchor.TOP), true, false, false);
            foodContainer.layout();
            return costContainer;
        }

        /// <summary>
        /// Pairs rows and map entries by index. The map must therefore have the same order as the
        /// one given to setResearchCost, and at least as many entries as there are rows.
        /// </summary>
        public static void updateCostColor(BaseObject item, IIndexedMap<SpecialResource, int> cost)
        {
            IReadOnlyList<MeshAnimator> costList =
                item.findChildByNameAndTypeDeep<BaseObject>("block3").findChildByNameAndTypeDeep<MeshAnimatorContainer>("costContainer").getItems();
            for (int i = 0; i < costList.Count; i++)
            {
                setupSpecialResourceCost(costList[i].findChildByNameAndTypeDeep<TextObjectTMP>("text"), cost.GetKey(i), cost.GetItem(i));
            }
        }

        public static Str getSpecialResourceIconName(SpecialResource resource)
        {
            return RescueTeamBaseLevelStatusPanel.shopIcons.GetEntry(resource);
        }

        public static void setProduceContentIco(BaseObject content, Str iconName)
        {
            content.findChildByNameAndTypeDeep<NIContainer>("icoContainer").createIcon(iconName, false, -1f);
        }

        /// <summary>
        /// Adds a requirement block with one row per variable. Each variable's name is also used as
        /// the resource id for the icon, and its current value is the amount shown.
        /// </summary>
        public static void setCost(BaseObject parent, string label, IReadOnlyList<CalcVar> calcVars)
        {
            BaseObject first = getItem(parent);
            BaseObject foodContainer = first.findChildByNameAndTypeDeep<BaseObject>("block3");

            MeshAnimator cost = AnimatorRegistry.createFromJson<MeshAnimator>(str_costContainer);
            cost.findChildByNameAndTypeDeep<TextObjectTMP>("requirementText").setText(label, "");
            MeshAnimatorContainer costContainer = cost.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemsContainer");
            costContainer.clear();
            DataModel data = GameContext.GetBootManager().getGameDataModel();



            for (int i = 0; i < calcVars.Count; i++)
            {
                setCostIcoAndCount(costContainer.addItem(), data.getResource(calcVars[i].getName()).getIcon(), calcVars[i]);
            }
            foodContainer.addIcon(cost, new CenterTopLayout(cost, foodContainer, Anchor.TOP), true);
        }

        /// <summary>
        /// A negative resCount, -1 by default, means the variable's current value is used as the
        /// needed amount. 0 shows and requires 0.
        /// </summary>
        private static void setCostIcoAndCount(BaseObject requireMA, Str icon, CalcVar realVariable, float resCount = -1)
        {
            var needRes = resCount < 0 ? realVariable.getValue() : resCount;
            TextObjectTMP requireText = setIconAndText(requireMA, icon, needRes.ToString());
            updateTextColor(requireMA, requireText, realVariable, needRes);
        }

        private static TextObjectTMP setIconAndText(BaseObject requireMA, Str icon, string value)
        {
            requireMA.findChildByNameAndTypeDeep<NIContainer>("icoContainer").createIcon(icon, false, -1f);
            TextObjectTMP requireText = requireMA.findChildByNameAndTypeDeep<TextObjectTMP>("text");
            requireText.setText(value, "");
            return requireText;
        }

        /// <summary>
        /// The parameter is replaced by the live variable of the same name from the logic manager.
        /// If none exists, the text keeps its style and no listener is added.
        /// </summary>
        private static void updateTextColor(BaseObject parent, TextObjectTMP text, CalcVar realVariable, float needRes)
        {
            realVariable = GameContext.logicManager.getVariable(realVariable.getName());
            if (realVariable != null)
            {
                // Each change of the variable recolours the text against the captured needRes. The
                // call after it colours the text once right away.
                ulong listenerId = realVariable.addValueListener(delegate(CalcVar calcVar, float oldValue,
                    float newValue)
                {
                    onCostUpdate(text, newValue, needRes);
                });
                onCostUpdate(text, realVariable.getValue(), needRes);

                // The listener is removed when the row is destroyed so it stops calling into a
                // text that no longer exists.
                parent.addDestroyHandler(new HookHandler(delegate { realVariable.removeValueListener(listenerId); }));
            }
        }

        /// <summary>
        /// The text is green when the current amount is at least the needed amount, so 5 of 5 is
        /// green and 4 of 5 is red.
        /// </summary>
        private static void onCostUpdate(TextObjectTMP text, float currentCount, float needRes)
        {
            text.setFontStyle(currentCount >= needRes ? InfoPopupUtils.str_Green : InfoPopupUtils.str_Red);
        }

        public static void setWindowName(BaseObject window, string name)
        {
            window.findChildByNameAndTypeDeep<BaseObject>("nameAndBack").findChildByNameAndTypeDeep<TextObjectTMP>("name")
                .setText(name, "");
        }

        /// <summary>
        /// Records one hire of the role under the key role + "_HIRED", for example "MEDIC_HIRED".
        /// It deducts costOfPoints from GLOBAL_COINS and saves the profile. It then fires a
        /// resource update so coin displays refresh, adds a notification indicator under the same
        /// key and increments the role's buy variable.
        /// </summary>
        public static void buyWorker(Str workerRole, int costOfPoints)
        {
            Str buyStr = Str.create(workerRole.String + "_HIRED");
            GameContext.userProfile.IncrementInt(buyStr.String, 1);
            GameContext.userProfile.IncrementInt(SpecialResource.GLOBAL_COINS.ToString(), -costOfPoints);
            GameContext.userProfile.SaveProfile(false);
            GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.GLOBAL_COINS));
            AddNotificationIndicatorEvent.fire(buyStr);
            TrainWorkersData.incBuyWorkerVariable(workerRole);
        }
    }
}
