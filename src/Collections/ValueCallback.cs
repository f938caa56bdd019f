namespace Collections
{
    /// <summary>
    /// A callback that is handed one value.
    /// </summary>
    public delegate void ValueCallback<T>(T value);
}
