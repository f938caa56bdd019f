namespace Collections
{
    /// <summary>
    /// Handed each node of a RankedSet by VisitAll, in preorder.
    /// </summary>
    public interface IRankedNodeVisitor
    {
        void Handle(RankNode node);
    }
}
