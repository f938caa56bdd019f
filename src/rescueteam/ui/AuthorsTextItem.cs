/*
 * Multiline list item, created under the item name authors.item, that exposes its nested text
 * object after creation.
 */
using ni.ui.controls;
using ni.utils.str;
using ni.game.based.text;

namespace rescueteam.ui
{
    public class AuthorsTextItem : MultilineItemControl
    {
        protected override Str ItemName { get; } = Str.create("authors.item");

        public TextObjectTMP Text { get; private set; }
        
        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // Searches the whole child tree for a text object named text.
            Text = findChildByNameAndTypeDeep<TextObjectTMP>(@"text");
        }
    }
}
