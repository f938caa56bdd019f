namespace ni.game.based
{
    /// <summary>
    /// Static factory for a plain BaseObject built from code, used as a holder that other objects
    /// are added to (a pool's parking place, a screen's layer ...). An inactive holder hides what
    /// is parked under it.
    /// </summary>
    public abstract class BaseObjectClass : BaseObject
    {
        public static BaseObject build(string objectName, bool isActive = true)
        {
            BaseObject baseObject = startObjectCreation<BaseObject>();
            baseObject.name = objectName;
            baseObject.setActive(isActive);
            baseObject.onObjectCreated();
            return baseObject;
        }
    }
}
