/*
 * A factory for InfoTooltip. build starts object creation with a null argument, then construct
 * runs the new object's onObjectCreated hook before it is returned.
 */
namespace ni.ui.tooltip {

  public abstract class InfoTooltipClass : InfoTooltip {
    public static InfoTooltip build() {
      InfoTooltip baseObject = game.based.BaseObject.startObjectCreation<InfoTooltip>(null);
      construct(baseObject);
      return baseObject;
    }

    public static void construct(InfoTooltip baseObject) {
      baseObject.onObjectCreated();
    }

    protected InfoTooltipClass() {
    }
  }
}
