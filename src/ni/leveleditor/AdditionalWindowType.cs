namespace ni.leveleditor
{
    /// <summary>
    /// Which window the level editor's toolbar shows beside it. The value is stored as a number in
    /// the editor config ("LastAdditionalWindowType").
    /// </summary>
    public enum AdditionalWindowType
    {
        NONE,
        PROPERTIES,
        LAYERS,
        GLOBALS
    }
}
