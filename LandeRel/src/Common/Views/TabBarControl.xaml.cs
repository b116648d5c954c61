/*
 * Turns the TabBarItem children of this grid into a single-selection tab strip whose position is
 * exposed as SelectedIndex. Items are indexed by the order in which they are added as children. A
 * click sets SelectedIndex, and its change handler updates every item's Selected flag and slides
 * the mBox indicator. The handler then raises SelectedIndexChanged, and after that SelectCommand
 * runs with the same index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public partial class TabBarControl : Grid
    {
        private readonly List<TabBarItem> mTabBarItems = new List<TabBarItem>();
        private TabBarItem mSelectedTab;

        public event EventHandler<int> SelectedIndexChanged;

        public TabBarControl()
        {
            InitializeComponent();
        }

        #region Properties and Bindable Properties

        public static readonly BindableProperty SelectCommandProperty = BindableProperty.Create(
            nameof(SelectCommand), typeof(ICommand), typeof(TabBarControl));

        public ICommand SelectCommand
        {
            get => (ICommand)GetValue(SelectCommandProperty);
            set => SetValue(SelectCommandProperty, value);
        }

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(TabBarControl), 0, propertyChanged: OnSelectedIndexChanged);

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        /// <summary>
        /// BindableProperty calls this only when the value actually changes, so clicking the tab
        /// that is already selected raises no event, though SelectCommand still runs.
        /// </summary>
        static void OnSelectedIndexChanged(BindableObject bindableObject, object oldValue, object newValue)
        {
            var tabBar = (TabBarControl)bindableObject;
            var newIndex = (int)newValue;
            tabBar.ChangeSelectedIndex(newIndex);
            tabBar.SelectedIndexChanged?.Invoke(tabBar, newIndex);
        }

        #endregion

        #region Private Methods

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            if (child is TabBarItem tabBarItem)
            {
                AddTabBarItem(tabBarItem);
            }
        }

        private void AddTabBarItem(TabBarItem tabBarItem)
        {
            tabBarItem.Clicked += ChangeSelectedItem;
            // Trace with three items, SelectedIndex 0, and only the second pre-marked Selected.
            // The first item is chosen by the last check, because 0 equals the count 0. The second
            // sets SelectedIndex to 1, and its handler exits because index 1 is not in the list
            // yet; the last check then makes the second item current, and the first is cleared.
            // The third item matches no check and is cleared.
            if (tabBarItem.Selected && SelectedIndex == 0)
            {
                mSelectedTab = tabBarItem;
                SelectedIndex = mTabBarItems.Count;
            }

            if (mTabBarItems.Count != 0 && mSelectedTab == null)
            {
                mSelectedTab = mTabBarItems.First();
                mSelectedTab.Selected = true;
            }

            // An index bound before enough children exist is applied here once the item at that
            // position arrives.
            if (SelectedIndex == mTabBarItems.Count)
            {
                mSelectedTab = tabBarItem;
                mSelectedTab.Selected = true;
            }

            mTabBarItems.Add(tabBarItem);
            UnselectAnotherTabs();
        }

        private void ChangeSelectedItem(object sender, EventArgs e)
        {
            var tabBarItem = sender as TabBarItem;
            var tabBarIndex = mTabBarItems.IndexOf(tabBarItem);

            SelectedIndex = tabBarIndex;
            if (SelectCommand != null && SelectCommand.CanExecute(tabBarIndex))
            {
                SelectCommand.Execute(tabBarIndex);
            }
        }

        private void UnselectAnotherTabs()
        {
            foreach (var tabBarItem in mTabBarItems)
            {
                if (tabBarItem != mSelectedTab)
                    tabBarItem.Selected = false;
            }
        }

        private void ChangeSelectedIndex(int index)
        {
            // An index past the end leaves the current selection and the indicator unchanged; this
            // is the path taken while items are still being added.
            if (index >= mTabBarItems.Count)
            {
                return;
            }

            mSelectedTab = mTabBarItems[index];
            mSelectedTab.Selected = true;
            UnselectAnotherTabs();
            UpdateBoxState();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A zero size occurs before layout; skipping it avoids computing the indicator
            // position from an unmeasured control.
            if (width > 0 && height > 0)
            {
                UpdateBoxState();
                SetColumnSpan(mTopBar, mTabBarItems.Count);
                SetColumnSpan(mBottomBar, mTabBarItems.Count);
            }
        }

        private void UpdateBoxState()
        {
            // The indicator is one column wide: with a width of 300, three tabs and SelectedIndex
            // 2, it slides to x 200 over 250 ms.
            var boxWidth = Width / mTabBarItems.Count;

            mBox.TranslateTo(SelectedIndex * boxWidth, 0, 250, Easing.CubicOut);
        }
        #endregion

    }

}
