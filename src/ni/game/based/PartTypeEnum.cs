namespace ni.game.based
{
    /// <summary>
    /// What a part of an animator is for. Data names the type by its member name ("partType"),
    /// so the names matter and the numbers do not. The types from hotzone on are tech parts
    /// (BaseObject.isTechPartType): hidden and left out of effects and bounds.
    /// </summary>
    public enum PartTypeEnum
    {
        /// <summary> No type; PartDefinition writes no "partType" for it. </summary>
        NONE,
        normal,
        /// <summary> An exported "Up" layer, placed in front of the animator. </summary>
        up,
        /// <summary> An exported "Fup" layer, placed just in front of the animator. </summary>
        fup,
        shadow,
        indicator,

        hotzone,
        bounds,
        blockerBounds,
        gameLogicBounds,
        buildingBlock,
        productionArea,
        genericTechPart
    }
}
