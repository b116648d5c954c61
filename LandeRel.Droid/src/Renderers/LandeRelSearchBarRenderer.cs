/*
 * Customizes the native Android SearchView behind LandeRelSearchBar. When an element is attached,
 * it hooks the magnifier icon's touch event, clears the search plate background and applies the
 * background drawable for the current focus state. Focus changes then swap the background and
 * icon. A nested listener on the root view watches window layouts until it has measured the soft
 * keyboard. It then writes KeyboardHeight and KeyboardCoefficient to the element and detaches
 * itself. Dispose detaches that listener as well.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LandeRel.Droid.Renderers;
using LandeRel.Search;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Point = Android.Graphics.Point;
using Rect = Android.Graphics.Rect;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(LandeRelSearchBar), typeof(LandeRelSearchBarRenderer))]

namespace LandeRel.Droid.Renderers
{
    /// <summary>
    /// Renders LandeRelSearchBar: swaps the magnifier and close icons with focus, clears and
    /// unfocuses on an icon tap while focused, and reports keyboard height to the element.
    /// </summary>
    public class LandeRelSearchBarRenderer : SearchBarRenderer
    {
        /// <summary>
        /// Owned by this renderer. It is replaced on each new element and detached in Dispose.
        /// </summary>
        private GlobalLayoutListener mGlobalLayoutListener;

        public LandeRelSearchBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            // Handed to the listener, which reads the screen size from its default display.
            IWindowManager windowManager =
                Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            // The listener is attached to the renderer's root view, so it sees window-level layout
            // changes such as the keyboard opening. A listener from an earlier element is removed
            // first.
            mGlobalLayoutListener?.Dispose();
            mGlobalLayoutListener = new GlobalLayoutListener(RootView, this, windowManager);
            RootView.ViewTreeObserver.AddOnGlobalLayoutListener(mGlobalLayoutListener);

            // The icon and plate are platform SearchView children looked up by resource name; the
            // code uses them without a null check.
            int id = Resources.GetIdentifier("android:id/search_mag_icon", null, null);
            ImageView searchIcon = Control.FindViewById<ImageView>(id);
            searchIcon.Touch += SearchImageViewTap;
            // The bar starts unfocused, so the magnifier is shown.
            ChangeIcon(true);

            int searchPlateId = Resources.GetIdentifier("android:id/search_plate", null, null);
            var searchPlateView = Control.FindViewById<View>(searchPlateId);
            // A transparent plate lets the Control background drawable chosen by focus show
            // through.
            searchPlateView.SetBackgroundColor(Android.Graphics.Color.Transparent);

            UpdateSearchEntryColor();
        }

        private void SearchImageViewTap(object sender, View.TouchEventArgs e)
        {
            // The icon shows the close image only while focused, so only then does a touch clear
            // the text and leave the bar.
            if (!Element.IsFocused)
            {
                return;
            }

            Element.Text = string.Empty;
            Element.Unfocus();

            (Element as LandeRelSearchBar)?.BackCommand?.Execute(null);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The drawable is picked from the focus state alone, not from the color value.
            if (e.PropertyName == LandeRelSearchBar.SearchEntryColorProperty.PropertyName)
            {
                UpdateSearchEntryColor();
            }

            if (e.PropertyName == VisualElement.IsFocusedProperty.PropertyName)
            {
                // Focused gives the active background and close icon. Unfocused gives the normal
                // background and magnifier.
                if (Element.IsFocused)
                {
                    Control.SetBackgroundResource(Resource.Drawable.searchbarBackgroundActive);
                    ChangeIcon(false);
                }
                else
                {
                    Control.SetBackgroundResource(Resource.Drawable.searchbarBackground);
                    ChangeIcon(true);
                }
            }
        }

        private void UpdateSearchEntryColor()
        {
            if (Element is LandeRelSearchBar)
            {
                Control.SetBackgroundResource(Element.IsFocused
                    ? Resource.Drawable.searchbarBackgroundActive
                    : Resource.Drawable.searchbarBackground);
            }
        }

        private void ChangeIcon(bool magnifier)
        {
            // Looked up again on each call rather than cached.
            var id = Resources.GetIdentifier("android:id/search_mag_icon", null, null);
            var icon = Control.FindViewById<ImageView>(id);
            icon.SetImageResource(magnifier ? Resource.Drawable.search_magnifier : Resource.Drawable.close);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detach from the tree observer before disposing the Java peer.
                RootView.ViewTreeObserver.RemoveOnGlobalLayoutListener(mGlobalLayoutListener);
                mGlobalLayoutListener.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Measures the keyboard once: it records the visible height while the frame reaches the
        /// screen bottom, then computes the difference on the first layout where it does not once a
        /// height was recorded.
        /// </summary>
        private sealed class GlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
        {
            private readonly View mRootView;
            private readonly LandeRelSearchBarRenderer mRenderer;
            private readonly IWindowManager mWindowManager;
            /// <summary>
            /// Set once the keyboard is measured or the listener is disposed. After that,
            /// OnGlobalLayout returns at once.
            /// </summary>
            private bool mHandled;
            /// <summary>
            /// -1 means no keyboard-free visible height has been recorded yet.
            /// </summary>
            private int mLayoutHeight = -1;

            public GlobalLayoutListener(View rootView, LandeRelSearchBarRenderer landeRelSearchBarRenderer, IWindowManager windowManager)
            {
                mRootView = rootView;
                mRenderer = landeRelSearchBarRenderer;
                mWindowManager = windowManager;
            }

            public void OnGlobalLayout()
            {
                if (mHandled)
                {
                    return;
                }

                Point screenSize = new Point();
                mWindowManager.DefaultDisplay.GetSize(screenSize);

                var visibleFrame = new Rect();
                mRootView.GetWindowVisibleDisplayFrame(visibleFrame);

                // A visible frame ending above the screen bottom is read as the keyboard being
                // shown.
                if (screenSize.Y > visibleFrame.Bottom)
                {
                    // Keyboard shown before any keyboard-free height was recorded: wait for one.
                    if (mLayoutHeight == -1)
                    {
                        return;
                    }

                    // Example: a recorded 1800 and a visible height of 1000 give a keyboard of 800
                    // and a ratio of 800/1800, about 0.444.
                    var keyboardHeight = mLayoutHeight - visibleFrame.Height();
                    var ratio = (double)keyboardHeight / mLayoutHeight;
                    var landeRelSearchBar = (LandeRelSearchBar)mRenderer.Element;
                    landeRelSearchBar.KeyboardCoefficient = ratio;
                    landeRelSearchBar.KeyboardHeight = keyboardHeight;
                    mHandled = true;
                    // Detaching here means the keyboard is measured only once for each listener.
                    mRootView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                }

                else
                {
                    // The frame reaches the screen bottom, so this height is the keyboard-free
                    // baseline. It is refreshed on every such layout.
                    mLayoutHeight = visibleFrame.Height();
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Setting the flag makes any callback that is already queued return without
                    // touching the element.
                    mHandled = true;
                    mRootView.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);
                }

                base.Dispose(disposing);
            }
        }
    }
}
