namespace ni.ui
{
    /// <summary>
    /// The window layers of WindowManager, bottom first. The value is the layer's index: the
    /// manager builds its layers and its Z bases in this order and picks a layer by the value.
    /// </summary>
    public enum WindowType
    {
        Main,
        HUD,
        Form,
        PopupModal,
        Tooltip,
        SystemModal,
        SystemTopModal,
        SystemTopNoModal
    }
}
