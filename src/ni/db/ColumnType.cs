namespace ni.db
{
    /// <summary>
    /// The type of the values a table column holds.
    /// </summary>
    public enum ColumnType
    {
        Integer,
        Double,
        String,
        DateTime,
        BLOB
    }
}
