namespace ni.ui.alignment
{
    /// <summary>
    /// The names of the Anchor points: horizontal l(eft), c(entre) or r(ight), then vertical
    /// t(op), c(entre) or b(ottom). Saved anchors are these names; error is an unknown name.
    /// </summary>
    public enum AnchorType
    {
        error,
        lt,
        ct,
        rt,
        lc,
        cc,
        rc,
        lb,
        cb,
        rb
    }
}
