namespace ni.db
{
    /// <summary>
    /// The order in which a query walks an index: ascending or descending keys.
    /// </summary>
    public enum SortOrder
    {
        Asc,
        Desc
    }
}
