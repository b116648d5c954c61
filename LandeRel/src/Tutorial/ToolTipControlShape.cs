namespace LandeRel.Tutorial
{
    /// <summary>
    /// The shape of the UI control that is being highlighted by the tooltip.
    /// </summary>
    public enum ToolTipControlShape
    {
        /// <summary>
        /// Circle or rectangle highlight around the target control.
        /// </summary>
        Circle,
        Rectangle
    }
}
