using System.Collections.Generic;
using LandeRel.Common.Infrastructure;
using Xamarin.Forms;

namespace LandeRel.Common.Extensions
{
    /// <summary>
    /// Puts a view model's menu entries into a page's toolbar.
    /// </summary>
    public static class ToolbarItemExtensions
    {
        /// <summary>
        /// Adds one secondary (overflow) toolbar item per menu entry of the view model. After an
        /// entry runs, the entries are rebuilt, since running one (e.g. save bookmark) changes them.
        /// </summary>
        public static void AddMenuItems(this IList<ToolbarItem> toolbarItems, BaseViewModel viewModel)
        {
            var addedToolbarItems = new List<ToolbarItem>();
            foreach (var menuItem in viewModel.GetMenuItems())
            {
                var toolbarItem = new ToolbarItem { Text = menuItem.Text, Order = ToolbarItemOrder.Secondary, Priority = menuItem.Priority };
                toolbarItem.Clicked += (sender, args) =>
                {
                    menuItem.Execute();
                    addedToolbarItems.ForEach(item => toolbarItems.Remove(item));
                    toolbarItems.AddMenuItems(viewModel);
                };
                addedToolbarItems.Add(toolbarItem);
                toolbarItems.Add(toolbarItem);
            }
        }
    }
}
