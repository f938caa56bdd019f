/*
 * Lists every completed level, with stars, a completion percent, an info popup and a replay button
 * on each row. onObjectCreated adds a vertical scroll graphic sized to its container, finds the
 * slider and its grid, lays out and then calls initialize. initialize rebuilds a static list of
 * completed level numbers and gives the grid a row count plus a callback that fills a row by
 * index. That static list is shared by all instances and is read again when a replay button is
 * clicked.
 */
using ni.ui.controls.scroll;
using ni.ui.window;
using UnityEngine;
using App;
using App.Processing;
using Collections;
using ni.ui;
using ni.game.based;
using ni.ui.controls;
using ni.serialization;
using ni.animation.mesh;
using ni.animation;
using ni.game.based.text;
using ni.game.logic;
using ni.ui.alignment;
using ni.utils.str;
using ni.ui.window.tasks;
using ni.utils.calc;
using rescueteam.utils;

namespace rescueteam.ui
{
    /**
     * Архив пройденных уровней
     */
    public class LevelArchiveWindow : MeshAnimator
    {
        private float myPlayerNameItemGap = 0.02f;
        private IGridLayoutControl myContent;
        private SliderControl mySliderControl;

        /// <summary>
        /// When CollectorsEdition() is true the extra levels are added to the range scanned: 20
        /// base levels plus 5 extra means levels 1 to 25 are checked.
        /// </summary>
        private static readonly int TotalLevelsCount = ConfigConstants.CollectorsEdition() ? ConfigConstants.LevelsNumber() + ConfigConstants.ExtraLevelsNumber() : ConfigConstants.LevelsNumber();
        /// <summary>
        /// Holds level numbers, not indexes; row id i refers to level completedLvls.get(i).
        /// </summary>
        private static readonly ItemList<int> completedLvls = new ItemList<int>(TotalLevelsCount);

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            var arrowContainer = findChildByNameAndTypeDeep<NIContainer>("verticalScrollContainer");
            float arrowHeight = arrowContainer.getWindowHeight();
            var arrow = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("vertical.scroll"));
            arrowContainer.addChild(arrow, BaseObject.defaultChildPosition, false);
            arrow.addLayout(new LeftTopLayout(arrow, arrowContainer, Anchor.LEFT_TOP));
            // The arrow's minimum and current height are both set to the container height, so it
            // fills the container and cannot shrink below it.
            var heightCalcVar = arrow.getAlignmentHolder().getHeightCalcVar();
            heightCalcVar.setMinValue(arrowHeight);
            heightCalcVar.setValue(arrowHeight);

            mySliderControl = findChildByNameAndTypeDeep<SliderControl>("sliderControl");
            myContent = mySliderControl.getContentContainer();

            layout();

            mySliderControl.findChildByNameAndTypeDeep<ScrollMeshControl>("Scroll").initButton();

            initialize();
        }

        public void initialize()
        {
            calculateCompletedLevelsCount();

            // Reset before setup so that rows from an earlier call are dropped.
            mySliderControl.resetContent();
            myContent.setParameters(1, 0, 0, myPlayerNameItemGap);
            myContent.setup((uint)completedLvls.size(), (id, control) =>
            {
                var item = (LevelItemControl)control;
                setupItem(item, id);
                BaseObject.setStencilMask(item, 255);
            });
        }

        private static void calculateCompletedLevelsCount()
        {
            completedLvls.clear();
            // Scans 1..TotalLevelsCount inclusive, so rows appear in ascending level order.
            for (int i = 1; TotalLevelsCount >= i; ++i)
            {
                if (LogicHelper.isLevelWasCompleted(i))
                {
                    completedLvls.add(i);
                }
            }
        }

        private void setupItem(LevelItemControl item, int id)
        {
            var userProfile = GameContext.userProfile;
            item.setStarsCount(userProfile.GetStarsOnLevel(completedLvls.get(id)));
            item.setPercent(userProfile.GetCompletionOnLevel(completedLvls.get(id)));

            var levelNameStr = StringUtils.createLevelKey(completedLvls.get(id));

            item.LevelName.setText(levelNameStr);

            BuyItemUtil.showPopupOnClick(item.InfoButton, Str.create(levelNameStr), Str.create(StringUtils.createLevelDescKey(completedLvls.get(id))));
            item.ReplayButton.setListener((btn) =>
            {
                // Clicks are ignored while a load is in progress.
                if (!GameContext.IsLoading())
                {

                    var levelObject = LevelObject.getLevelObject();
                    // Inside a base level the preloader is shown and a checkpoint is saved first,
                    // and the level starts only from the save callback; from any other level it
                    // starts at once.
                    if (levelObject is RescueTeamBaseLevel)
                    {
                        GameContext.GetBootManager().showPreloader(false);
                        LevelManager.InLevel = false;

                        levelObject.saveCheckPoint(() =>
                        {
                            GameContext.audioManager.StopAllSounds();
                            // The list is read when the click happens, so it reflects the most
                            // recent initialize; the level number is passed as its decimal string.
                            GameContext.GetBootManager().playLevel(completedLvls.get(id).ToString());
                        });
                    }
                    else
                    {
                        GameContext.audioManager.StopAllSounds();
                        LevelManager.InLevel = false;
                        GameContext.GetBootManager().playLevel(completedLvls.get(id).ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Toggles the window: hides it when active, shows it otherwise.
        /// </summary>
        public void openWindow()
        {
            if (isActive())
            {
                hideWindow();
            }
            else
            {
                showWindow();
            }
        }

        protected override void onShowWindow()
        {
            setActive(true);
        }

        protected override void onHideWindow()
        {
            setActive(false);
        }
    }
}
