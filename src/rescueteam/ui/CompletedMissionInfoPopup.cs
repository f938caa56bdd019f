/*
 * Shows the result of a finished automatic mission: a star rating, the workers line, scaled
 * rewards, and texts for the completion share and the reward reduction. findControls finds the
 * child controls in the loaded layout and fills in the fixed prompt. setData gets the win percent
 * from addWorkersToLine. It passes that value to setStars, to calculateResCount for each profit
 * entry, and into both description texts. calculateResCount is public and static, so it needs no
 * popup instance.
 */
using App;
using Events;
using ni.animation.mesh;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.ui;
using ni.ui.controls;
using ni.ui.levelui;
using ni.ui.windows;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;

namespace rescueteam.ui
{
  public class CompletedMissionInfoPopup : RunningAutoMissionInfoPopup
  {
    private static readonly Str str_completeText = Str.create("%completeText%");
    private static readonly Str str_reduceText = Str.create("%reduceText%");
    private static readonly Str str_getFullReward = Str.create("%getFullReward%");
    private static readonly Str str_missionClickToContinue = Str.create("%missionClickToContinue%");
    private TextObjectTMP myReduceDescription;
    private MeshAnimator myStars;

    /// <summary>
    /// Depends on named children in the layout: "allContent" holds "titleBackContainer" and
    /// "content", and most controls sit under "content".
    /// </summary>
    protected override void findControls()
    {
      this.myStars = this.findChildByNameAndTypeDeep<MeshAnimator>("stars");
      MeshAnimator childByNameAndTypeDeep1 = this.findChildByNameAndTypeDeep<MeshAnimator>("allContent");
      MeshAnimator childByNameAndTypeDeep2 = childByNameAndTypeDeep1.findChildByNameAndTypeDeep<MeshAnimator>("titleBackContainer");
      this.myBack = this.findChildByNameAndTypeDeep<MeshAnimator>("back");
      this.myArrow = this.findChildByNameAndTypeDeep<MeshAnimator>("arrow");
      this.myTitleBack = childByNameAndTypeDeep2.findChildByNameAndTypeDeep<MeshAnimator>("titleBack");
      this.setPopupColor(true);
      this.myTitle = childByNameAndTypeDeep2.findChildByNameAndTypeDeep<TextObjectTMP>("title");
      MeshAnimator childByNameAndTypeDeep3 = childByNameAndTypeDeep1.findChildByNameAndTypeDeep<MeshAnimator>("content");
      this.myWorkersContainer = childByNameAndTypeDeep3.findChildByNameAndTypeDeep<IconTextContainer>("workersContainer");
      this.myDescription = childByNameAndTypeDeep3.findChildByNameAndTypeDeep<MeshAnimator>("completeDescription").findChildByNameAndTypeDeep<TextObjectTMP>("description");
      this.myReduceDescription = childByNameAndTypeDeep3.findChildByNameAndTypeDeep<MeshAnimator>("reduceDescription").findChildByNameAndTypeDeep<TextObjectTMP>("description");
      TextObjectTMP childByNameAndTypeDeep4 = childByNameAndTypeDeep3.findChildByNameAndTypeDeep<MeshAnimator>("clickToContinueText").findChildByNameAndTypeDeep<TextObjectTMP>("description");
      // The click-to-continue text gets its style, has it applied, and then receives its localized
      // text once here; setData leaves it alone.
      childByNameAndTypeDeep4.setFontStyle(Str.create("PopupTextGreen"));
      childByNameAndTypeDeep4.applyModifications();
      childByNameAndTypeDeep4.setText(CompletedMissionInfoPopup.str_missionClickToContinue.String);
      this.myProvideLine = childByNameAndTypeDeep3.findChildByNameAndTypeDeep<MeshAnimator>("produce");
      this.myProvideItemContainer = this.myProvideLine.findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
      UIUtils.createIcon(this.myProvideLine.findChildByNameAndTypeDeep<NIContainer>("iconContainer"), RescueTeamLevelInfoPopup.myProvideIcon, true, -1f);
    }

    protected override void setData(int levelNum)
    {
      LevelData levelData = GameContext.GetBootManager().getGameDataModel().getLevelData(levelNum);
      this.myTitle.setText(SystemStrings.str_autoMissionTitle.String);
      int winPercent;
      // addWorkersToLine fills the workers line and returns the win percent through out; every
      // later step uses that value.
      this.addWorkersToLine(levelNum, out winPercent);
      this.setStars(winPercent);
      // Share of the reward lost to an incomplete win; a winPercent of 70 gives 30.
      int num = 100 - winPercent;
      KeyedRegistry<SpecialResource, int> profit = levelData.Profit;
      // A level with no profit registry shows no reward items.
      if (profit != null)
      {
        for (int index = 0; index < profit.Count(); ++index)
        {
          SpecialResource specialResource = profit.GetKey(index);
          int resCount = CompletedMissionInfoPopup.calculateResCount(levelNum, specialResource, profit.GetValue(index), winPercent);
          // Entries that compute to zero, such as research points on an already completed level,
          // are not added to the line.
          if (resCount != 0)
            InfoPopupUtils.addProfitToLine((LevelInfoPopup) this, this.myProvideItemContainer, specialResource, resCount, 0.7f);
        }
      }
      this.myDescription.setText(StringUtils.createLocaleString(CompletedMissionInfoPopup.str_completeText.String, " ", winPercent.ToString(), "%"));
      // A full win of 100 gives num 0, so the full-reward text replaces the reduction text.
      if (num > 0)
        this.myReduceDescription.setText(StringUtils.createLocaleString(CompletedMissionInfoPopup.str_reduceText.String, " ", num.ToString(), "%"));
      else
        this.myReduceDescription.setText(CompletedMissionInfoPopup.str_getFullReward.String);
    }

    /// <summary>
    /// Research points are all or nothing: full maxValue on the first completion, 0 afterwards.
    /// Other resources scale by winPercent, rounded, and are clamped to 1..maxValue. For maxValue
    /// 50, 45 percent gives RoundToInt(22.5) = 22, since Mathf rounds halves to even. At 1 percent,
    /// RoundToInt(0.5) = 0, which is then raised to 1.
    /// </summary>
    public static int calculateResCount(int levelNum, SpecialResource specialResource, int maxValue, int winPercent)
    {
      return specialResource == SpecialResource.RESEARCH_POINTS ? (!LogicHelper.isLevelWasCompleted(levelNum) ? maxValue : 0) : Mathf.Clamp(Mathf.RoundToInt((float) maxValue * ((float) winPercent / 100f)), 1, maxValue);
    }

    /// <summary>
    /// Picks one of six star sequences in 20-point bands: below 20 gives 0, 20 to 39 gives 1, and
    /// so on up to 80 to 99 giving 4; only 100 or more gives 5.
    /// </summary>
    private void setStars(int winPercent)
    {
      if (winPercent < 20)
        this.myStars.setSequence(0, SequenceSwitchType.Force);
      else if (winPercent < 40)
        this.myStars.setSequence(1, SequenceSwitchType.Force);
      else if (winPercent < 60)
        this.myStars.setSequence(2, SequenceSwitchType.Force);
      else if (winPercent < 80)
        this.myStars.setSequence(3, SequenceSwitchType.Force);
      else if (winPercent < 100)
        this.myStars.setSequence(4, SequenceSwitchType.Force);
      else
        this.myStars.setSequence(5, SequenceSwitchType.Force);
    }
  }
}
