namespace Components
{
    /// <summary>
    /// Gives a speed or a speed coefficient when called, so the value is read at the time of use
    /// (see BaseBootManager.getSpeed and myJobSpeedCoeff).
    /// </summary>
    public delegate float SpeedProvider();
}
