/*
 * Item in the art window's list; once created, it exposes its icon button, which opens the art
 * window, and its save button, both found by child name or path.
 */
using ni.ui.controls;
using ni.utils.str;
namespace rescueteam.ui.extra;

public class ArtItemControl: MultilineItemControl
{
    public ButtonControl OpenArtWindowButton { get; private set; }
    public ButtonControl SaveButton { get; private set; }
    protected override Str ItemName { get; } = Str.create("artwindow.item");

    public override void onObjectCreated()
    {
        base.onObjectCreated();
        OpenArtWindowButton = findChildByNameAndTypeDeep<ButtonControl>("iconButton");
        SaveButton = (ButtonControl)findChildByHierarchyPath("artwindow.item/saveItem/button");
    }
}
