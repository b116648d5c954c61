/*
 * Estimates an on-screen box for each toolbar item of a page, so shared code can locate toolbar
 * buttons. When a page is attached, it reads the app bar's size and several dimension resources
 * from the activity. It converts every pixel value to density-independent units and walks from the
 * right edge leftward. The first secondary item takes the overflow slot, then the primary items
 * follow in reverse order. The resulting list replaces the page's ToolbarItemExs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidX.AppCompat.Widget;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Droid.Renderers;
using LandeRel.Droid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

[assembly: ExportRenderer(typeof(LandeRel.Common.Views.BaseContentPage), typeof(BaseContentPageRenderer))]
namespace LandeRel.Droid.Renderers
{
    public class BaseContentPageRenderer : PageRenderer
    {
        public BaseContentPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Pages of any other type get no boxes; the base call has already run for them.
            if (!(e.NewElement is Common.Views.BaseContentPage navigationContentPage)) return;

            CreateToolbarItemBoundingBoxes(navigationContentPage);
        }

        /// <summary>
        /// Keeps a running offset from the toolbar's right edge. Each item adds half its width to
        /// reach its center, records a box there, then adds the other half plus spacing. Example:
        /// toolbar width 360, item width 24 and margin 4 give an offset of 4+12=16, so the center X
        /// is 344. The offset then grows to 28 plus spacing.
        /// </summary>
        private void CreateToolbarItemBoundingBoxes(Common.Views.BaseContentPage navigationContentPage)
        {
            var toolbarItems = new List<ToolbarItemEx>();
            var mainActivity = MainActivity.Instance;
            var displayMetricsDensity = mainActivity.Resources.DisplayMetrics.Density;

            var toolbar = mainActivity.FindViewById<Toolbar>(Resource.Id.app_bar);
            var toolbarHeight = toolbar.Height / displayMetricsDensity;
            var toolbarWidth = toolbar.Width / displayMetricsDensity;
            double itemWidth;
            var itemRightOffest = 0.0;
            // Vertical center of the toolbar, shifted by the value from
            // NavigationPageService.GetPageTop.
            var itemCenterY = toolbarHeight / 2;
            var spacing = GetSpacing(displayMetricsDensity);
            var centerY = itemCenterY + NavigationPageService.GetPageTop();

            // Only the first secondary item gets a box, placed in the overflow slot; other
            // secondary items are not listed.
            var toolbarMenuItem = Element.ToolbarItems.Where(toolbarItem => toolbarItem.Order == ToolbarItemOrder.Secondary).FirstOrDefault();

            if (toolbarMenuItem != null)
            {
                itemWidth = GetItemWidth(displayMetricsDensity);
                // The overflow icon's drawable width replaces the resource-based estimate, but
                // only when it is above zero.
                var drawableBound = toolbar.OverflowIcon?.Bounds;

                if (drawableBound != null)
                {
                    var width = drawableBound.Width();

                    if (width > 0)
                    {
                        itemWidth = width / displayMetricsDensity;
                    }
                }

                itemRightOffest += GetScaledDimensionPixelSize(Resource.Dimension.app_bar_overflow_right_margin, displayMetricsDensity);
                itemRightOffest += itemWidth / 2;

                var toolbarMenuItemLocation = toolbarWidth - itemRightOffest;

                toolbarItems.Add(new ToolbarItemEx(toolbarMenuItem, GetItemPosition(toolbarMenuItemLocation, centerY, displayMetricsDensity)));

                itemRightOffest += itemWidth / 2;
                itemRightOffest += spacing;
            }

            // Primary items use the resource-based width even when the overflow icon was measured
            // wider.
            itemWidth = GetItemWidth(displayMetricsDensity);

            // Reversed so the last declared primary item gets the right-most position.
            foreach (var toolbarItem in Element.ToolbarItems.Where(toolbarItem => toolbarItem.Order != ToolbarItemOrder.Secondary).Reverse().ToList())
            {
                itemRightOffest += itemWidth / 2;

                var toolbarMenuItemLocation = toolbarWidth - itemRightOffest;

                toolbarItems.Add(new ToolbarItemEx(toolbarItem, GetItemPosition(toolbarMenuItemLocation, centerY, displayMetricsDensity)));

                itemRightOffest += itemWidth / 2;
                itemRightOffest += spacing;
            }

            navigationContentPage.ToolbarItemExs = toolbarItems;
        }

        /// <summary>
        /// The Rectangle's X and Y carry the item's center point, not its top-left corner. Width
        /// and height are both the item height, giving a square box.
        /// </summary>
        private static Rectangle GetItemPosition(double toolbarItemX, double centerY, float displayMetricsDensity)
        {
            var boundingBoxHeight = GetItemHeight(displayMetricsDensity);

            return new Rectangle(toolbarItemX, centerY, boundingBoxHeight, boundingBoxHeight);
        }

        private static double GetSpacing(float displayMetricsDensity)
        {
            return GetScaledDimensionPixelSize(Resource.Dimension.abc_action_button_min_width_material, displayMetricsDensity)
                   + GetScaledDimensionPixelSize(Resource.Dimension.abc_action_button_min_width_overflow_material, displayMetricsDensity);
        }

        /// <summary>
        /// Uses the platform's navigation_bar_height dimension when the system defines it.
        /// Otherwise it falls back to the bottom navigation height minus the minimum action button
        /// height.
        /// </summary>
        private static double GetItemHeight(float displayMetricsDensity)
        {
            var mainActivity = MainActivity.Instance;
            var resourceId = mainActivity.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");

            if (resourceId > 0)
            {
                return GetScaledDimensionPixelSize(resourceId, displayMetricsDensity);
            }

            return GetNavigationBarHeight(displayMetricsDensity) - GetScaledDimensionPixelSize(Resource.Dimension.abc_action_button_min_height_material, displayMetricsDensity);
        }

        private static double GetItemWidth(float displayMetricsDensity)
        {
            return GetNavigationBarHeight(displayMetricsDensity) - 2 * GetScaledDimensionPixelSize(Resource.Dimension.abc_action_button_min_height_material, displayMetricsDensity);
        }

        private static double GetNavigationBarHeight(float displayMetricsDensity)
        {
            return GetScaledDimensionPixelSize(Resource.Dimension.design_bottom_navigation_height, displayMetricsDensity);
        }

        /// <summary>
        /// Every size in this renderer passes through here, so all geometry shares one unit. For
        /// example, 48 px at density 3 gives 16.
        /// </summary>
        private static double GetScaledDimensionPixelSize(int resourceId, float displayMetricsDensity)
        {
            var mainActivity = MainActivity.Instance;
            var pixelSize = mainActivity.Resources.GetDimensionPixelSize(resourceId);

            return pixelSize / displayMetricsDensity;
        }

        /// <summary>
        /// Disposes the page element too when it implements IDisposable, before the base renderer
        /// releases its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                (Element as IDisposable)?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
