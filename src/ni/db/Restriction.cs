namespace ni.db
{
    /// <summary>
    /// How a query's value restricts the keys it returns; equality is the only one the cursors
    /// support.
    /// </summary>
    public enum Restriction
    {
        Equal
    }
}
