/*
 * Specializes the generic level info popup for this game. It supplies the cost and provide icons,
 * picks background sequences by resource state, wires its own control hierarchy and shows
 * production with a countdown. The other overrides use fields that findControls fills, such as
 * myBack, myTitleBack, myArrow and the item containers. When a role has no workers, a static table
 * maps the role name to the localization key of the building that supplies it.
 */
using System.Collections.Generic;
using Collections;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.features;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.levelui;
using ni.utils.math;
using ni.utils.str;
using ni.utils.ui;
using rescueteam.utils;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;


namespace rescueteam.ui
{
    public class RescueTeamLevelInfoPopup : LevelInfoPopup
    {
        private static readonly Str myCostIconName = Str.create("rtpopupico2");
        public static readonly Str myProvideIcon = Str.create("rtpopupico1");
        protected MeshAnimatorContainer myAllContentContainer;

        protected override Str CostIcon => myCostIconName;
        protected override Str ProvideIcon => myProvideIcon;
        protected override Str ProductionFeatureName => SystemStrings.str_productionOnAreaFeature;
        protected override Str Trader => Str.Empty;
        const float testDelta = 0.6f;
        /// <summary>
        /// The table is built once when the class is initialized. Several roles share a key:
        /// patrol, sapper, ranger and policecar all point to %build_policedepartment%.
        /// </summary>
        private static readonly HashMap<Str, Str> descriptionIfNoWorkersMap = createDescriptionIfNoWorkersMap();

        private static HashMap<Str, Str> createDescriptionIfNoWorkersMap()
        {
            HashMap<Str, Str> map = new HashMap<Str, Str>(false, "");
            map.Put(Str.create("doglifeguard"), Str.create("%build_veterinarianbase%"));
            map.Put(Str.create("veterinarian"), Str.create("%build_veterinarianbase%"));
            map.Put(Str.create("patrol"), Str.create("%build_policedepartment%"));
            map.Put(Str.create("sapper"), Str.create("%build_policedepartment%"));
            map.Put(Str.create("ranger"), Str.create("%build_policedepartment%"));
            map.Put(Str.create("policecar"), Str.create("%build_policedepartment%"));
            map.Put(Str.create("fireman"), Str.create("%build_firedepartment%"));
            map.Put(Str.create("firehotshot"), Str.create("%build_firedepartment%"));
            map.Put(Str.create("firemantrainee"), Str.create("%build_firedepartment%"));
            map.Put(Str.create("firemachine"), Str.create("%build_firedepartment%"));
            map.Put(Str.create("cranemachine"), Str.create("%build_garagecrane%"));
            map.Put(Str.create("buldozer"), Str.create("%build_garagebulldozer%"));
            map.Put(Str.create("therapist"), Str.create("%build_medicbase%"));
            map.Put(Str.create("mediccar"), Str.create("%build_medicbase%"));
            map.Put(Str.create("virologist"), Str.create("%build_medicbase%"));
            map.Put(Str.create("heli"), Str.create("%build_helipad%"));
            map.Put(Str.create("diver"), Str.create("%build_boatstation%"));
            map.Put(Str.create("boat"), Str.create("%build_boatstation%"));
            return map;
        }
        
        /// <summary>
        /// Sequence 0 marks needed resources that are short or carry a warning. Sequence 2 marks
        /// needed resources that are all present, and 1 marks a popup that needs none. For example,
        /// isNeedRes true, isEnoughRes true and hasWarning true gives 0. The title background
        /// always follows the main background, and both are forced after the base class has set its
        /// colors.
        /// </summary>
        protected override void setPopupColor(bool isEnoughRes = true, bool isNeedRes = true, bool hasWarning = false)
        {
            base.setPopupColor(isEnoughRes, isNeedRes, hasWarning);

            if (isNeedRes)
            {
                if (!isEnoughRes || hasWarning)
                {
                    myBack.setSequence(0, SequenceSwitchType.Force);
                    myTitleBack.setSequence(0, SequenceSwitchType.Force);

                }
                else
                {
                    myBack.setSequence(2, SequenceSwitchType.Force);
                    myTitleBack.setSequence(2, SequenceSwitchType.Force);
                }
            }
            else
            {
                myBack.setSequence(1, SequenceSwitchType.Force);
                myTitleBack.setSequence(1, SequenceSwitchType.Force);
            }
        }

        /// <summary>
        /// A single isEnoughRes flag drives every item, so the cost items are marked together
        /// rather than one by one.
        /// </summary>
        protected override void setCostItemView(IconTextContainer container, bool isEnoughRes)
        {
            IReadOnlyList<IconTextControl> items = container.getItems();
            for (int i = 0; i < items.Count; i++)
            {
                setCostBackSequence(items[i], isEnoughRes);
            }
        }

        /// <summary>
        /// Uses back sequence 1 for enough resources and 2 for not enough; these indices are
        /// separate from the popup background ones in setPopupColor.
        /// </summary>
        public override void setCostBackSequence(IconTextControl iconTextControl, bool isEnoughRes)
        {
            iconTextControl.getBack()
                .setSequence(isEnoughRes ? 1 : 2, SequenceSwitchType.Force);
        }

        protected override void findControls()
        {
            myBack = findChildByNameAndTypeDeep<MeshAnimator>("back");
            myArrow = findChildByNameAndTypeDeep<MeshAnimator>("arrow");

            myAllContentContainer = findChildByNameAndTypeDeep<MeshAnimatorContainer>("allContent");
            // Clearing before addItem leaves exactly one content entry, and every later lookup in
            // this method starts from it.
            myAllContentContainer.clear();

            var content = myAllContentContainer.addItem();

            MeshAnimator titleBackContainer = content.findChildByNameAndTypeDeep<MeshAnimator>("titleBackContainer");
            myTitleBack = titleBackContainer.findChildByNameAndTypeDeep<MeshAnimator>("titleBack");

            myTitle = titleBackContainer.findChildByNameAndTypeDeep<TextObjectTMP>("title");
            myTitle.setTextAsIs(string.Empty);

            var content2 = content.findChildByNameAndTypeDeep<MeshAnimator>("content");

            var anim = content2.findChildByNameAndTypeDeep<MeshAnimator>("description");
            myDescription = anim.findChildByNameAndTypeDeep<TextObjectTMP>("description");
            myDescription.setAlignment(descriptionTextAlignment);
            myDescription.setTextAsIs(string.Empty);

            myAttentionText = content2.findChildByNameAndTypeDeep<TextObjectTMP>("pathBlockedText");

            MeshAnimator mainCostProvideContainer = content2.findChildByNameAndTypeDeep<MeshAnimator>("costAndProduce");
            myCostLine = mainCostProvideContainer.findChildByNameAndTypeDeep<MeshAnimator>("cost");
            myProvideLine = mainCostProvideContainer.findChildByNameAndTypeDeep<MeshAnimator>("provide");

            // The timer text and progress bar are found by hierarchy path and cast, so they depend
            // on that exact path under the provide line.
            myTimerText = (TextObjectTMP)myProvideLine.findChildByHierarchyPath("progressbarContainer/text");
            myTimerContainer = myProvideLine.findChildByNameAndTypeDeep<BaseObject>("progressbarContainer");
            myTimerProgressBar =
                (ProgressBarCompositeAnimator)myProvideLine.findChildByHierarchyPath("progressbarContainer/progressBar");

            myCostItemContainer = myCostLine.findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
            myProvideItemContainer = myProvideLine.findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
            myCostLabelContainer = myCostLine.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
            myProvideLabelContainer = myProvideLine.findChildByNameAndTypeDeep<NIContainer>("iconContainer");

            // Both label icons are registered for max sizing before applyMaxWidthForAllContainers
            // runs, so that width pass includes them.
            UIUtils.addObjectForSetMaxSize(myCostLabelContainer,
                UIUtils.createIcon(myCostLabelContainer, CostIcon, false, -1f));
            UIUtils.addObjectForSetMaxSize(myProvideLabelContainer,
                UIUtils.createIcon(myProvideLabelContainer, ProvideIcon, false, -1f));

            UIUtils.applyMaxWidthForAllContainers();
        }

        protected override void setArrowPosition(float deltaCenter)
        {
            // A zero offset returns without realigning, which leaves the arrow where it was.
            if (NIMathUtils.zero(deltaCenter))
                return;
            // Clamps the offset to half of the trimmed back width minus half of the arrow width.
            // With back width 4.6 and arrow width 1, delta is 4.0 and deltaX is (-4.0 + 1) / 2 =
            // -1.5, so an offset of 2 becomes 1.5, -3 becomes -1.5, and 0.8 passes unchanged.
            // testDelta trims 0.6 off the back width first.
            float delta = myBack.getWindowWidth() - testDelta;
            float widthArrow = myArrow.getWindowWidth();
            float deltaX = (-delta + widthArrow) / 2;
            if (deltaX > deltaCenter)
            {
                deltaCenter = deltaX;
            }
            else if (-deltaX < deltaCenter)
            {
                deltaCenter = -deltaX;
            }

            Anchor.AlignCenterX(myArrow.getAlignmentHolder(), myBack.getAlignmentHolder(), deltaCenter, Anchor.CENTER);
        }

        public override Str getSpecialResIconName(SpecialResource resourceName)
        {
            return BuyItemUtil.getSpecialResourceIconName(resourceName);
        }

        protected override void fillResourcesProvidesLine(ProductionFeature productionFeature)
        {
            IconTextControl iconTextControl = myProvideItemContainer.addItem();
            // Adds one provide item that shows the resource icon and the income with a + prefix;
            // for example, income 5 shows +5.
            iconTextControl.setIcon(LogicHelper.getIconName(productionFeature.ResName), -1f);
            iconTextControl.setText("+" + productionFeature.Income, str_ProvideFontStyle);

            myTimerContainer.setActive(true);
            // The timer container is shown and no longer skipped when the line resizes, so its
            // size counts in the layout.
            myTimerContainer.IgnoredChildForResize = false;

            int secondsLeft;
            float relation;

            // The call returns the remaining seconds for myLastEntity and writes the fraction for
            // the progress bar through relation.
            secondsLeft = productionFeature.getRemainingSecondsToProduceItem(myLastEntity, out relation);

            myTimerText.setText(StringUtils.secondsToMMSSTimeString(secondsLeft), "");
            myTimerProgressBar.setValue(relation, false);
        }

        protected override Str getDescriptionIfNoWorkers(Str role)
        {
            // Looks the role up in the static table built above, so a new worker role needs an
            // entry there to get its building hint.
            return descriptionIfNoWorkersMap[role];
        }
    }
}
