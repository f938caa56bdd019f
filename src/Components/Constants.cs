namespace Components
{
    /// <summary>
    /// Flags shared by the components.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Set once, in the editor, when a transform component first looks at a terrain polygon.
        /// </summary>
        public static bool processTerrainFlag;
    }
}
