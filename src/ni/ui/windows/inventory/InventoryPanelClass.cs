/*
 * Keeps one InventoryPanel, created from JSON on the first call. Every call, the first included,
 * runs initialize, which adds the resource listeners again. Later calls ignore animatorName and
 * return the same panel.
 */
using ni.animation;
using ni.utils.str;

namespace ni.ui.windows.inventory {
  public abstract class InventoryPanelClass {
    private static InventoryPanel windowInstance;

    public static InventoryPanel getInstance(Str animatorName) {
      if (windowInstance == null) {
        windowInstance = AnimatorRegistry.createFromJson<InventoryPanel>(animatorName);
      }
      windowInstance.initialize();
      return windowInstance;
    }

    protected InventoryPanelClass() {
    }
  }
}
