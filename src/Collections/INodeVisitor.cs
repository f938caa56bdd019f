namespace Collections
{
    /// <summary>
    /// Handed each node of an ObjectRedBlackTree by VisitAll, in preorder.
    /// </summary>
    public interface INodeVisitor
    {
        void Handle(TreeNode node);
    }
}
