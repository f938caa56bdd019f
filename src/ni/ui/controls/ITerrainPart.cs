namespace ni.ui.controls
{
    /// <summary>
    /// A piece of terrain drawn through polygon points (a terrain polygon or a connector between
    /// polygons); its points are relative to the terrain object.
    /// </summary>
    public interface ITerrainPart
    {
        int getPointsCount();

        PolyPoint getPoint(int index);
    }
}
