using ni.ui.alignment;

namespace ni.ui
{
    /// <summary>
    /// A control that is placed in a window or grid and that children are laid out in
    /// (BaseObject, grid layouts): its size and position in window units and its alignment.
    /// </summary>
    public interface IWindowControl
    {
        float getWindowWidth();

        float getWindowHeight();

        /// <summary> Left edge, measured from the parent's left edge. </summary>
        void setWindowX(float x);

        /// <summary> Top edge, measured downward from the parent's top edge. </summary>
        void setWindowY(float y);

        /// <summary> Absolute X relative to the parent's. </summary>
        void setControlX(float x);

        /// <summary> Absolute Y relative to the parent's. </summary>
        void setControlY(float y);

        AlignmentHolder getAlignmentHolder();
    }
}
