/*
 * Toolbar item with a bindable visible flag: setting IsVisible adds the item to, or removes it
 * from, its parent page's ToolbarItems list. Changes made before the item has a parent leave the
 * list untouched. The list edit is posted to the main thread.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(
            propertyName: nameof(IsVisible),
            returnType: typeof(bool),
            declaringType: typeof(BindableToolbarItem),
            defaultBindingMode: BindingMode.TwoWay,
            defaultValue: true,
            propertyChanged: OnIsVisibleChanged);

        public bool IsVisible {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var toolbarItem = bindable as BindableToolbarItem;

            // With no parent there is no page list to edit; the new value is still stored.
            if (toolbarItem?.Parent == null)
            {
                return;
            }

            IList<ToolbarItem> toolbarItems = ((ContentPage)toolbarItem.Parent).ToolbarItems;

            // The Contains checks make a repeated true or false a no-op, so the item is never
            // added twice or removed when absent.
            if ((bool) newvalue && !toolbarItems.Contains(toolbarItem))
            {
                Device.BeginInvokeOnMainThread(() => { toolbarItems.Add(toolbarItem); });
            }
            else if (!(bool) newvalue && toolbarItems.Contains(toolbarItem))
            {
                Device.BeginInvokeOnMainThread(() => { toolbarItems.Remove(toolbarItem); });
            }
        }
    }
}
