namespace ni.terrain
{
    /// <summary>
    /// The type number of a walkable spot that the terrain scan makes: Default plus the spot's
    /// layer index (connector spots use 1000 plus a layer index instead). A spot's type also picks
    /// the colour its marker is drawn with.
    /// </summary>
    public enum SpotType
    {
        Default = 0
    }
}
