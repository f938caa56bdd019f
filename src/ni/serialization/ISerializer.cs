namespace ni.serialization
{
    /// <summary>
    /// Marks a serializer (JsonSerializer). Nothing is called through this interface.
    /// </summary>
    public interface ISerializer
    {
    }
}
