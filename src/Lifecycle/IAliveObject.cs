namespace Lifecycle;

/// <summary>
/// An object that stays alive until it is destroyed (BaseObject, DestroyableHook).
/// </summary>
public interface IAliveObject
{
    bool isAlive();
}
