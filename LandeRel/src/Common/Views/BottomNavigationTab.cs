/*
 * Names the five tabs of the bottom navigation bar.
 */
namespace LandeRel.Common.Views
{
    public enum BottomNavigationTab
    {
        HomeTab,
        MyStuffTab,
        SearchTab,
        ToolsTab,
        MoreTab
    }
}
