namespace LandeRel.Tutorial
{
    /// <summary>
    /// Describes where the tooltip shall appear relative to the UI control it is assigned to.
    /// </summary>
    public enum ToolTipPlacement
    {
        /// <summary>
        /// Tooltip appears above or below its control.
        /// </summary>
        Top,
        Bottom
    }
}
