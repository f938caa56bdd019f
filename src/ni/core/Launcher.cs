/*
 * Startup component. On Awake it destroys any existing object named BOOT_MANAGER_HOLDER and keeps
 * its own object across scene loads. It then creates a new holder as its child and adds a boot
 * manager component whose type name comes from configuration; getBootManager returns that
 * component.
 */
using App;
using ni.utils.str;
using UnityEngine;

namespace ni.core {
using static GameContext;
using static ni.game.based.BaseObject;

public class Launcher : MonoBehaviour {
    
    public static bool isRuntime() => myIsRuntime;

    private static bool myIsRuntime = true;

    private BaseBootManager myBootManager;

    private void Awake() {
        var boot = GameObject.Find("BOOT_MANAGER_HOLDER");
        if (boot != null) staticDestroy(boot);

        GetLogger(LogLevel.core)?.Log(getStartupMessage());
        DontDestroyOnLoad(gameObject);
        GetLogger(LogLevel.core)?.Log("blue", "Launcher.Awake");

        var go = new GameObject("BOOT_MANAGER_HOLDER");
        go.transform.SetParent(this.transform);

        var type = System.Type.GetType(ConfigConstants.BootManagerClass().String);
        if (type == null) {
            GetErrorLogger(LogLevel.core)?.Log("red", "BootManager class cannot be found");
        }
        
        myBootManager = (BaseBootManager) go.AddComponent(type);
    }

    public BaseBootManager getBootManager() => myBootManager;

}
}
