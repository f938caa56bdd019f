namespace ni.utils.debug
{
    /// <summary>
    /// Checks that fail loudly: a null argument or a null value that code relies on throws at once,
    /// with the given name or message.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Throws ArgumentNullException naming the argument when value is null.
        /// </summary>
        public static void NullArgument(object value, string argumentName)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Throws NullReferenceException with the message (often the variable's name, or what to
        /// set up) when value is null.
        /// </summary>
        public static void NullLocalVariable(object value, string message)
        {
            if (value == null)
            {
                throw new System.NullReferenceException(message);
            }
        }
    }
}
