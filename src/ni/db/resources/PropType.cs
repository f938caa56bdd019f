namespace ni.db.resources
{
    /// <summary>
    /// The type of a resource property's values: a whole number, a text, or a link to another
    /// resource.
    /// </summary>
    public enum PropType
    {
        Int,
        String,
        Link
    }
}
