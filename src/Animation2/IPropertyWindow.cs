using ni.game.based;

namespace Animation2
{
    /// <summary>
    /// A property panel of the object window: when a node of the hierarchy tree is clicked, the
    /// tree window binds every registered panel to the clicked object, with the tree's root as the
    /// object that is re-laid out after an edit.
    /// </summary>
    public interface IPropertyWindow
    {
        void BindObject(BaseObject target, BaseObject rootParent);
    }
}
