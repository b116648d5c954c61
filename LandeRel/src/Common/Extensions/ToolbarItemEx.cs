using Xamarin.Forms;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// A toolbar item with its on-screen rectangle, as the platform renderer measured it (X and Y
    /// are the centre).
    /// </summary>
    public class ToolbarItemEx
    {
        public ToolbarItemEx(ToolbarItem toolbarItem, Rectangle positionRectangle)
        {
            ToolbarItem = toolbarItem;
            PositionRectangle = positionRectangle;
        }

        public ToolbarItem ToolbarItem { get; }

        public Rectangle PositionRectangle { get; }
    }
}
