/*
 * Loads the "profile.item" animator by overriding ItemName, which the base onObjectCreated reads.
 * It then treats that animator as a tab button and finds its checkbox, completion-percent text and
 * player-name text among its descendants by name. These are exposed as read-only properties.
 */
using ni.utils.str;
using ni.game.based.text;

namespace ni.ui.controls {
    public class ProfileItemControl : MultilineItemControl {
        private TabButtonControl myPlayerButton;
        private CheckboxControl myIsSelectedCheckbox;
        private TextObjectTMP myCompletingPercent;
        private TextObjectTMP myPlayerName;
            
        public TabButtonControl PlayerButton => myPlayerButton;
        public CheckboxControl IsSelectedCheckbox => myIsSelectedCheckbox;
        public TextObjectTMP CompletingPercent => myCompletingPercent;
        public TextObjectTMP PlayerName => myPlayerName;
        protected override Str ItemName { get; } = Str.create("profile.item");
        
        public override void onObjectCreated() {
            base.onObjectCreated();
            // A direct cast, so an animator that is not a TabButtonControl throws
            // InvalidCastException here.
            myPlayerButton = (TabButtonControl)myItem;
            myIsSelectedCheckbox = myPlayerButton.findChildByNameAndTypeDeep<CheckboxControl>("checkbox");
            // After this the checkbox keeps no collider of its own.
            myIsSelectedCheckbox.removeCollider();
            myCompletingPercent = myPlayerButton.findChildByNameAndTypeDeep<TextObjectTMP>("completingPercent");
            myPlayerName = myPlayerButton.findChildByNameAndTypeDeep<TextObjectTMP>("PlayerName");
        }
    }
}
