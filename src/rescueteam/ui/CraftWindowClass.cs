/*
 * Builds a single CraftWindow from the layout named by ConfigConstants.BaseWindowName on first
 * request and reuses it afterwards; the Unity null check also rebuilds it after it is destroyed.
 */
using App;
using ni.animation;
using ni.core;
using ni.tween;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui
{
  public abstract class CraftWindowClass : CraftWindow
  {
    private static CraftWindow windowInstance;

    public static CraftWindow getInstance()
    {
      if ((Object) CraftWindowClass.windowInstance == (Object) null)
        CraftWindowClass.windowInstance = CraftWindowClass.build();
      return CraftWindowClass.windowInstance;
    }

    private static CraftWindow build()
    {
      return AnimatorRegistry.createFromJson<CraftWindow>(ConfigConstants.BaseWindowName());
    }
  }
}
