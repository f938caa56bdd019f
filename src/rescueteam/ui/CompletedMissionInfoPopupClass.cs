/*
 * Creates the completed-mission popup from its layout resource the first time it is needed. It
 * parks the popup at the origin with the window manager and hides it. Later calls return that same
 * instance.
 */
using ni.animation;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using UnityEngine;

namespace rescueteam.ui
{
  public class CompletedMissionInfoPopupClass : CompletedMissionInfoPopup
  {
    private static readonly Str str_name = Str.create(nameof (CompletedMissionInfoPopup));
    private static readonly Str str_resname = Str.create("completed.mission.window");
    private static CompletedMissionInfoPopup windowInstance;

    public static CompletedMissionInfoPopup getInstance()
    {
      // Unity's Object comparison treats a destroyed instance as null, so a destroyed popup is
      // rebuilt.
      if ((Object) CompletedMissionInfoPopupClass.windowInstance == (Object) null)
      {
        CompletedMissionInfoPopupClass.windowInstance = CompletedMissionInfoPopupClass.build();
        WindowManager.park(CompletedMissionInfoPopupClass.windowInstance, Vector3.zero);
        CompletedMissionInfoPopupClass.windowInstance.hideNow();
      }
      return CompletedMissionInfoPopupClass.windowInstance;
    }

    private static CompletedMissionInfoPopup build()
    {
      CompletedMissionInfoPopup fromJson = AnimatorRegistry.createFromJson<CompletedMissionInfoPopup>(CompletedMissionInfoPopupClass.str_resname);
      CompletedMissionInfoPopupClass.construct(fromJson);
      return fromJson;
    }

    private static void construct(CompletedMissionInfoPopup levelInfoPopup)
    {
      // The game object takes the name of the base popup type, not of this subclass.
      levelInfoPopup.name = CompletedMissionInfoPopupClass.str_name.String;
    }
  }
}
