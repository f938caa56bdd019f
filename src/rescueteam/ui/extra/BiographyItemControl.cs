/*
 * Builds one entry of the biography grid: on creation it hides the lock icon and finds its button,
 * and initialize(id) loads that button's look from a resource named after id, opens biography id
 * in the guide window on left click, and adjusts the button's stencil settings.
 */
using UnityEngine;

using ni.utils.str;
using ni.game.based;
using ni.game;
using ni.ui.controls;
using ni.events;
using ni.utils;
using ni.ui;
using ni.ui.controls.scroll;
using ni.ui.levelui;
using rescueteam.ui.extra;

namespace rescueteam.ui.extra
{
  public class BiographyItemControl : MultilineItemControl
  {
    protected override Str ItemName { get; } = Str.create("guide.button.item");
    
    ButtonControl myOpenGuideWindowButton;
    

    public override void onObjectCreated()
    {
      base.onObjectCreated();
      findChildByNameAndTypeDeep<BaseObject>("lockIcon").setActive(false);
      myOpenGuideWindowButton = findChildByNameAndTypeDeep<ButtonControl>("button");
    }

    public void initialize(int id)
    {
      myOpenGuideWindowButton.reloadFromResource(Str.create("rtuismreport" + id.ToString()));

      setBubbleListener(EventDispatcher._leftClickEvent, click =>
      {
        GuideWindowClass.getInstance().initializeBiography(id);
      });
      
      correctStencilMask(myOpenGuideWindowButton);
    }
  }
}
