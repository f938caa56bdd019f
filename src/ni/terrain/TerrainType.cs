namespace ni.terrain
{
    /// <summary>
    /// Kind of a terrain polygon. Level data stores it by name ("mode"). None, the default, means
    /// no terrain (a path follower's ground before it has one; "any" in IfTerrainTypeChangedNode).
    /// </summary>
    public enum TerrainType
    {
        None,
        Single,
        Building,
        DecorBuilding,
        WaterBuilding,
        Exclude,
        Water,
        Connector,
        ProductionArea
    }
}
