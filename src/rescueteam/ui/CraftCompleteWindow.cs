/*
 * Pops up a craft-result window on a CheckCraftActionEvent, showing up to three cost icons, a
 * result icon and text keys built from the result. While it is open, time is paused and script
 * execution is blocked. A static flag prevents a second show until cancelShow runs; the OK button
 * and a levelCompleted action both call it. cancelShow hides the window and lifts the pause and
 * the script block. onShow plays a scale pop, a slide-up and a repeating alpha tween on the
 * prompt; onHide removes them.
 */
using App;
using Collections;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based.text;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.tutorial;
using ni.manuscript;
using ni.tween;
using ni.tween.ease;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui
{
  public class CraftCompleteWindow : UIWindowBaseObject
  {
    public Vector3 myPositionOffset = Vector3.zero;
    /// <summary>
    /// Static, so every instance shares it; it is set after showNow, cleared in cancelShow, and
    /// while set new craft events are ignored.
    /// </summary>
    private static bool isWindowShown;
    private MeshAnimator myIcon0;
    private MeshAnimator myIcon1;
    private MeshAnimator myIcon2;
    private MeshAnimator myIcon3;
    private TextObjectTMP myTitleText;
    private TextObjectTMP myDescriptionText;
    private TextObjectTMP myClickToContinueText;
    private ITween myTween1;
    private ITween myTween2;
    private ButtonControl myOkButton;
    private IListenerHolder myActionEventListenerHolder;
    private IListenerHolder myCheckCraftActionEventListenerHolder;
    private ITween myClickToContinueTextTween;

    public override void onObjectCreated()
    {
      base.onObjectCreated();
      this.myTitleText = this.findChildByNameAndTypeDeep<TextObjectTMP>("TitleText");
      this.myDescriptionText = this.findChildByNameAndTypeDeep<TextObjectTMP>("DescriptionText");
      this.myIcon0 = this.findChildByNameAndTypeDeep<MeshAnimator>("Icon0");
      this.myIcon1 = this.findChildByNameAndTypeDeep<MeshAnimator>("Icon1");
      this.myIcon2 = this.findChildByNameAndTypeDeep<MeshAnimator>("Icon2");
      this.myIcon3 = this.findChildByNameAndTypeDeep<MeshAnimator>("Icon3");
      this.myClickToContinueText = this.findChildByNameAndTypeDeep<TextObjectTMP>("ClickToContinueText");
      this.myOkButton = this.findChildByNameAndTypeDeep<ButtonControl>("OkButton");
      // The OK button may be absent from the layout, so it is only wired when found.
      if ((Object) this.myOkButton != (Object) null)
        this.myOkButton.addListener((ButtonBaseControl.onButtonPressed) (btn => this.cancelShow()));
      this.myActionEventListenerHolder = GameContext.eventRouter.registerListener<ActionEvent>((EventCallback<ActionEvent>) (evt =>
      {
        string action = evt.ACTION;
        // Only the "levelCompleted" action closes the window; a null or different action is
        // ignored.
        if (action == null || !(action == "levelCompleted"))
          return;
        // The hide is scheduled as a job with zero delay instead of running inside the event
        // callback.
        GameContext.jobProcessor.Schedule(0L, (JobCallback) (() => this.cancelShow()), "CancelShowCraftCompleteWindowJob", false, 0, null);
      }));
      this.myCheckCraftActionEventListenerHolder = GameContext.eventRouter.registerListener<CheckCraftActionEvent>((EventCallback<CheckCraftActionEvent>) (evt =>
      {
        // No show while another one is up, while time is already paused or while a tutorial is
        // active.
        if (CraftCompleteWindow.isWindowShown || TimeManager.IsPaused || TutorialManager.isTutorialActive())
          return;
        // Scripts are blocked and time is paused before showing; cancelShow undoes both in the
        // reverse order.
        ManuscriptEngine.allowExecution(false);
        TimeManager.SetPauseBySystemTopWindow(true);
        // Icons 0 to 2 show the first three cost entries; extra entries are not shown, and an icon
        // keeps its previous image when fewer costs arrive.
        if ((Object) this.myIcon0 != (Object) null && evt.cost.Count > 0)
        {
          Str icon2Name = LogicHelper.getIcon2Name(evt.cost[0].getFirst());
          AnimatorRegistry.reloadFromResource(this.myIcon0, icon2Name);
        }
        if ((Object) this.myIcon1 != (Object) null && evt.cost.Count > 1)
        {
          Str icon2Name = LogicHelper.getIcon2Name(evt.cost[1].getFirst());
          AnimatorRegistry.reloadFromResource(this.myIcon1, icon2Name);
        }
        if ((Object) this.myIcon2 != (Object) null && evt.cost.Count > 2)
        {
          Str icon2Name = LogicHelper.getIcon2Name(evt.cost[2].getFirst());
          AnimatorRegistry.reloadFromResource(this.myIcon2, icon2Name);
        }
        if ((Object) this.myIcon3 != (Object) null && evt.result.Count > 0)
        {
          Str icon2Name = LogicHelper.getIcon2Name(evt.result[0].getFirst());
          AnimatorRegistry.reloadFromResource(this.myIcon3, icon2Name);
          // Both keys are built from the result's name, so a result named X gives
          // "%X_crafted_label%" and "%X_crafted_desc%"; the texts are set only when a result
          // exists.
          this.myTitleText.setText("%" + evt.result[0].getFirst()?.ToString() + "_crafted_label%");
          this.myDescriptionText.setText("%" + evt.result[0].getFirst()?.ToString() + "_crafted_desc%");
        }
        this.showNow();
        CraftCompleteWindow.isWindowShown = true;
      }));
      // Destroys the two tweens and removes both event listeners, so the event router no longer
      // calls into a destroyed window.
      this.addDestroyHandler((HookHandler) (() =>
      {
        if (this.myTween1 != null)
          this.myTween1.destroy();
        if (this.myTween2 != null)
          this.myTween2.destroy();
        this.myActionEventListenerHolder.unlisten();
        this.myCheckCraftActionEventListenerHolder.unlisten();
      }));
    }

    protected override void onShow()
    {
      // Starts at 60 percent scale and y -0.3, the values the tweens then animate from.
      this.transform.localScale = new Vector3(0.6f, 0.6f, this.transform.localScale.z);
      this.transform.setPositionY(-0.3f);
      if (this.myTween1 == null)
      {
        // Built once and rewound on each show: the scale rises from 0.6 to 1.06 over 0.5 with
        // exponential ease-out, then settles to 1 over 0.1.
        ITween[] tweens = new ITween[2]
        {
          (ITween) new Tween(0.5f, 0.6f, 1.06f, new TweenEaseFunc(EaseExponential.easeOut), (TweenSetter) (value =>
          {
            float num = (float) value;
            this.transform.localScale = new Vector3(num, num, this.transform.localScale.z);
          })),
          (ITween) new Tween(0.1f, 1.06f, 1f, new TweenEaseFunc(EaseLinear.easeNone), (TweenSetter) (value =>
          {
            float num = (float) value;
            this.transform.localScale = new Vector3(num, num, this.transform.localScale.z);
          }))
        };
        this.myTween1 = (ITween) new TweenChain(tweens);
      }
      this.myTween1.rewind();
      TweenEngine.addTween(this.myTween1);
      if (this.myTween2 == null)
        this.myTween2 = (ITween) new Tween(0.5f, -0.3f, 0.0f, null, (TweenSetter) (value =>
        {
          this.transform.localPosition = new Vector3(this.myPositionOffset.x, this.myPositionOffset.y + (float) value, this.myPositionOffset.z);
        }));
      this.myTween2.rewind();
      TweenEngine.addTween(this.myTween2);
      if (this.myClickToContinueTextTween == null)
        this.myClickToContinueTextTween = (ITween) new TweenChain(TweenEffects.alphaEffect(this.myClickToContinueText, false, 1f, 0.0f, 1f, null)).repeatable(true);
      TweenEngine.addTween(this.myClickToContinueTextTween);
    }

    protected override void onHide()
    {
      // The tweens are removed from the engine but kept in their fields for reuse on the next
      // show; the OK button is then re-enabled.
      if (this.myTween1 != null)
        TweenEngine.removeTween(this.myTween1);
      if (this.myTween2 != null)
        TweenEngine.removeTween(this.myTween2);
      if (this.myClickToContinueTextTween != null)
        TweenEngine.removeTween(this.myClickToContinueTextTween);
      if (!((Object) this.myOkButton != (Object) null))
        return;
      this.myOkButton.setButtonEnabled(true, true);
    }

    public void cancelShow()
    {
      // Returns early when the flag is clear, so the button and the level-completed job together
      // unpause only once.
      if (!CraftCompleteWindow.isWindowShown)
        return;
      this.hideNow();
      CraftCompleteWindow.isWindowShown = false;
      TimeManager.SetPauseBySystemTopWindow(false);
      ManuscriptEngine.allowExecution(true);
    }
  }
}
