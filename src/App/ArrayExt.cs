namespace App
{
    /// <summary>
    /// Shared arrays for calls that take an array and have nothing to pass.
    /// </summary>
    public static class ArrayExt
    {
        /// <summary>
        /// An empty array of arguments, shared so that no call allocates one.
        /// </summary>
        public static readonly object[] emptyObjectArray = new object[0];
    }
}
