/*
 * A level button that differs from its base only by the lock icon name it supplies.
 */
using ni.utils.str;

namespace rescueteam.ui.components {
    public class RescueTeamLevelButtonControl : StartLevelButtonControl {
        
        private static readonly Str myLockIconName = Str.create("rtgamemapselectorico1");
        protected override Str LockIconName => myLockIconName;
    }
}
