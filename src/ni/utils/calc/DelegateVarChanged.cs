namespace ni.utils.calc
{
    /// <summary>
    /// Called with the condition whose variable has changed. An And or Or condition passes the
    /// child condition, not itself.
    /// </summary>
    public delegate void DelegateVarChanged(ICalcCondition condition);
}
