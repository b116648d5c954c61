/*
 * Shows a popup tutorial that dims the parent page with a translucent gray overlay, cuts a
 * circular or rectangular hole around one control at a time, and places a tooltip label above or
 * below that control. The Next and Previous commands step an index through the control list.
 * SetToolTipPosition then loads that control's title, text, shape and padding from
 * TutorialOverlayEffect and finds its outermost scroll view. Property-change handlers on the
 * canvas, label, parent page, current control and scroll view rerun UpdatePosition, which
 * schedules layout on the UI context and cancels the token of an unfinished earlier run. Layout
 * writes the shared center, size and placement fields that the paint handler reads to draw the
 * hole.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using LandeRel.Common.Extensions;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Services;
using LandeRel.Common.Views;
using LandeRel.Resources;
using LandeRel.Tutorial.Effects;
using Refit;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using ObjectExtensions = LandeRel.Common.Extensions.ObjectExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TaskExtensions = LandeRel.Common.Extensions.TaskExtensions;

namespace LandeRel.Tutorial
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialPage : PopupPage
    {
        /// <summary>
        /// Displacement, ToolTipPadding and TriangleSize are always summed into the vertical gap
        /// between the control and the label: 8 + 0 + 10 = 18 units.
        /// </summary>
        private const int Displacement = 8;
        /// <summary>
        /// Multiplied by 255 and cast to a byte to get the overlay alpha: 255 * .5 = 127.5, which
        /// truncates to 127.
        /// </summary>
        private const double OverlayOpacity = .5;
        private const double ToolTipPadding = 0d;
        private const int TriangleSize = 10;
        /// <summary>
        /// Used only in the height test in UpdateVisualElementPosition, which decides whether a
        /// tall control leaves room for the label.
        /// </summary>
        private const int TopPadding = 16;
        private const double DefaultHolePadding = 8d;

        /// <summary>
        /// The constructor sets this to 0 and OnAppearing resets it to 0, so every showing starts
        /// at the first control.
        /// </summary>
        private int mCurrentIndex = -1;
        /// <summary>
        /// Read from TutorialOverlayEffect for the current control; for rectangle shapes it
        /// enlarges the hole on every side and lifts the label by the same amount.
        /// </summary>
        private int mToolTipControlPadding;
        private readonly bool mCanBackNavigate;
        private readonly Action mCloseAction;
        private readonly bool mIsInfinite;
        private readonly Page mParentElement;
        /// <summary>
        /// Ordered list the index walks through; only VisualElement and ToolbarItem entries lead to
        /// a position update, and any other type leaves the label where it was.
        /// </summary>
        private readonly List<Element> mToolTipControls;
        /// <summary>
        /// Outermost scroll view enclosing the current control, or null; its handler is moved each
        /// time the control changes.
        /// </summary>
        private ScrollView mScrollView;
        /// <summary>
        /// Scroll view's page Y plus its content height; a wanted position below this value makes
        /// the layout scroll back to the top instead.
        /// </summary>
        private double mBottomScrollToY;
        private ToolbarItem mToolbarItem;
        /// <summary>
        /// Canvas pixels per layout unit, refreshed on every paint before any drawing is scaled.
        /// </summary>
        private double mScale = 1;
        private Element mToolTipControl;
        /// <summary>
        /// Center of the hole in layout units; for toolbar items it is taken straight from the
        /// item's stored position rectangle.
        /// </summary>
        private Point mToolTipControlCenter;
        private double mToolTipControlHeight;
        private ToolTipControlShape mToolTipControlShape;
        private double mToolTipControlWidth;
        private ToolTipPlacement mToolTipPlacement;
        private VisualElement mToolTipVisualElement;
        private readonly Action mBeforeShowAction;
        /// <summary>
        /// Last scheduled layout run; it is checked so that a new run cancels the token of one that
        /// has not completed.
        /// </summary>
        private Task mUpdatePositionTask;
        private CancellationTokenSource mPositionCancellationTokenSource = new CancellationTokenSource();
        private readonly IScreenService mScreenService;
        /// <summary>
        /// Set from isInfinite, so HTML text replaces the formatted spans only in infinite
        /// tutorials.
        /// </summary>
        private readonly bool mUseTextHtmlType;

        /// <summary>
        /// closeAction is invoked by Close without a null check, while beforeShowAction may be
        /// null.
        /// </summary>
        public TutorialPage(List<Element> toolTipControls, Page parentElement, bool isInfinite, bool canBackNavigate, Action closeAction, Action beforeShowAction)
        {
            mUseTextHtmlType = isInfinite;
            mBeforeShowAction = beforeShowAction;
            mScreenService = App.Current.Services.GetService<IScreenService>();

            // Only infinite tutorials get a close command; a finite tour ends by stepping past the
            // last control, and CloseCommand stays null.
            if (isInfinite)
                CloseCommand = new Command(Close);

            InitializeComponent();

            mToolTipControls = toolTipControls;
            mParentElement = parentElement;
            mIsInfinite = isInfinite;
            mCanBackNavigate = canBackNavigate;
            mCloseAction = closeAction;
            mCurrentIndex = 0;
        }

        /// <summary>
        /// Only subscribes to events here; the first layout happens when IsVisible turns true in
        /// OnPropertyChanged.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            mCurrentIndex = 0;
            mCanvasView.PropertyChanged += CanvasViewOnPropertyChanged;
            mToolTipLabel.SizeChanged += ToolTipLabelOnSizeChanged;
            mParentElement.PropertyChanged += ParentElementOnPropertyChanged;
        }

        /// <summary>
        /// Detaches every handler that OnAppearing and SetToolTipPosition attached, so the parent
        /// page, the current control and its scroll view stop calling into this popup once it is
        /// gone.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            mCanvasView.PropertyChanged -= CanvasViewOnPropertyChanged;
            mToolTipLabel.SizeChanged -= ToolTipLabelOnSizeChanged;
            mParentElement.PropertyChanged -= ParentElementOnPropertyChanged;

            if (mToolTipControl != null)
                mToolTipControl.PropertyChanged -= ToolTipControlOnPropertyChanged;

            if (mScrollView != null)
                mScrollView.PropertyChanged -= ScrollViewOnPropertyChanged;
        }

        /// <summary>
        /// Tab bar items get -1, which shrinks the circle slightly inside the item and moves the
        /// label 1 unit down; other visual elements get 8; toolbar items, which have no visual
        /// element, get 0.
        /// </summary>
        private double HolePadding
        {
            get
            {
                if (mToolTipVisualElement is NavigationTabBarItem)
                    return -1d;

                if (mToolTipVisualElement != null)
                    return DefaultHolePadding;

                return 0d;
            }
        }

        /// <summary>
        /// When back navigation is not allowed, Previous advances just like Next. Both properties
        /// build a new Command on each read.
        /// </summary>
        public ICommand PreviousToolTipCommand => new Command(o => GotoToolTip(!mCanBackNavigate));
        public ICommand NextToolTipCommand => new Command(o => GotoToolTip(true));
        public ICommand CloseCommand { get; }

        /// <summary>
        /// With 3 controls at index 2, Next gives 3 &gt;= 3: an infinite tour wraps to 0, and a
        /// finite one closes and returns without repositioning. Previous from 0 wraps to 2 when
        /// infinite and stays on 0 otherwise, redrawing the same control.
        /// </summary>
        private void GotoToolTip(bool next)
        {
            if (next)
            {
                mCurrentIndex++;
                if (mCurrentIndex >= mToolTipControls.Count)
                {
                    if (mIsInfinite)
                    {
                        mCurrentIndex = 0;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }

            }
            else
            {
                mCurrentIndex--;
                if (mCurrentIndex < 0)
                {
                    if (mIsInfinite)
                    {
                        mCurrentIndex = mToolTipControls.Count - 1;
                    }
                    else
                    {
                        mCurrentIndex = 0;
                    }
                }
            }
            SetToolTipPosition();
        }

        /// <summary>
        /// The close action runs on the main thread only after the popup has been popped.
        /// </summary>
        private void Close()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.TryPopAsync();
                mCloseAction();
            });
        }

        /// <summary>
        /// Does nothing while the popup is hidden. The old control's handler is detached before the
        /// field is replaced. An index outside the list yields null, and the method returns with
        /// the field left null, so later layout calls return early.
        /// </summary>
        private void SetToolTipPosition()
        {
            if (!IsVisible)
                return;

            if (mToolTipControl != null)
                mToolTipControl.PropertyChanged -= ToolTipControlOnPropertyChanged;

            mToolTipControl = mToolTipControls.ElementAtOrDefault(mCurrentIndex);

            if (mToolTipControl == null)
                return;

            mToolTipControl.PropertyChanged += ToolTipControlOnPropertyChanged;
            mToolTipVisualElement = mToolTipControl as VisualElement;
            mToolbarItem = mToolTipControl as ToolbarItem;

            // Formatted spans are always built first; in HTML mode the label's Text and TextType
            // then take over.
            mToolTipLabelTitleText.FormattedText = GetFormattedTitleText();
            mToolTipLabelText.FormattedText = GetFormattedText();

            if (mUseTextHtmlType)
            {
                mToolTipLabelText.Text = GetText();
                mToolTipLabelText.TextType = TextType.Html;
            }

            mToolTipControlShape = TutorialOverlayEffect.GetToolTipControlShape(mToolTipControl);
            mToolTipControlPadding = TutorialOverlayEffect.GetToolTipControlPadding(mToolTipControl);

            if (mScrollView != null)
                mScrollView.PropertyChanged -= ScrollViewOnPropertyChanged;

            // The scroll view must be stored before UpdateBottomScrollY runs, because that method
            // reads the field.
            mScrollView = GetScrollView(mToolTipControl);
            UpdateBottomScrollY();

            if (mScrollView != null)
                mScrollView.PropertyChanged += ScrollViewOnPropertyChanged;

            UpdatePosition();
        }

        /// <summary>
        /// Without a scroll view GetPosition returns (0, 0) and the height is 0, so the bottom
        /// becomes 0. A scroll view at page Y 100 with content height 900 gives 1000.
        /// </summary>
        private void UpdateBottomScrollY()
        {
            var scrollViewPosition = GetPosition(mScrollView, 0);
            var contentHeight = mScrollView?.ContentSize.Height ?? 0;
            mBottomScrollToY = scrollViewPosition.Y + contentHeight;
        }

        /// <summary>
        /// An empty or missing title gives an empty FormattedString; otherwise the title becomes
        /// one upper-cased span at size 16.
        /// </summary>
        private FormattedString GetFormattedTitleText()
        {
            var titleTextSize = 16d;
            var titleTextColor = Colors.WeltaviaBlue;

            FormattedString formattedString = new FormattedString();

            var title = TutorialOverlayEffect.GetTitle(mToolTipControl);

            if (!string.IsNullOrEmpty(title))
                AddTextToFormattedString(formattedString, title.ToUpperInvariant(), titleTextColor, titleTextSize);

            return formattedString;
        }

        /// <summary>
        /// Turns font color markup into inline-style spans for an HTML label. For example, &lt;font
        /// color='Red'&gt;Hi&lt;/font&gt; first has 'Red' swapped for the ToRgbHex string of
        /// GetColor("Red"). The two plain Replace calls then give &lt;span
        /// style=color:HEX&gt;Hi&lt;/span&gt;.
        /// </summary>
        private string GetText()
        {
            var text = TutorialOverlayEffect.GetFormattedText(mToolTipControl)?.ToString();

            if (string.IsNullOrEmpty(text))
                return string.Empty;

            const string regexGroupColorKey = "fontcolor";
            var regex = new Regex("<font color\\s*=\\s*'(?<" + regexGroupColorKey + ">.*?)'\\s*>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            text = regex.Replace(text, match =>
            {
                if (match.Length <= 0)
                    return string.Empty;

                var colorName = match.Groups[regexGroupColorKey].Value;
                return match.Value.Replace($"'{colorName}'", GetColor(colorName).ToRgbHex());
            });
            text = text.Replace("</font>", "</span>");
            text = text.Replace("<font color=", "<span style=color:");

            return text;
        }

        /// <summary>
        /// Splits the text into spans: plain runs in black at size 14, and each &lt;font
        /// color='name'&gt;text&lt;/font&gt; run in its looked-up color. For A &lt;font
        /// color='Red'&gt;B&lt;/font&gt; C this gives "A " in black, "B" in GetColor("Red") and "
        /// C" in black.
        /// </summary>
        private FormattedString GetFormattedText()
        {
            var defaultTextSize = 14d;
            var textColor = Color.Black;

            FormattedString formattedString = new FormattedString();

            var formattedText = TutorialOverlayEffect.GetFormattedText(mToolTipControl)?.ToString();

            if (string.IsNullOrEmpty(formattedText))
                return formattedString;

            // Matching runs on the text returned by ReplaceLineBreaks, so every match index below
            // refers to that string.
            var textWithLineBreaks = formattedText.ReplaceLineBreaks();

            const string regexGroupColorKey = "fontcolor";
            const string regexGroupTextKey = "text";
            var regex = new Regex($"<font color\\s*=\\s*'(?<{regexGroupColorKey}>.*?)'\\s*>(?<{regexGroupTextKey}>.*?)</font>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            var matches = regex.Matches(textWithLineBreaks);

            // Text without any color tag becomes one black span.
            if(matches.Count == 0)
            {
                AddTextToFormattedString(formattedString, textWithLineBreaks, textColor, defaultTextSize);
                return formattedString;
            }

            // End of the last consumed match; the plain text between it and the next match becomes
            // a black span.
            var index = 0;
            
            // This local function hides the class's GetText inside this method. It returns null
            // when there is no gap, and AddTextToFormattedString skips a null.
            string GetText(int endIndex)
            {
                var length = endIndex - index;
                return length <= 0 ? null : textWithLineBreaks.Substring(index, length);
            }

            void AddColorTextToFormattedString(Match match)
            {
                if (match.Length <= 0)
                    return;

                var groups = match.Groups;
                var colorName = groups[regexGroupColorKey].Value;
                var text = groups[regexGroupTextKey].Value;

                // A tag with empty content adds no span, but its length still moves the index past
                // it.
                if (string.IsNullOrEmpty(text))
                    return;

                AddTextToFormattedString(formattedString, text, GetColor(colorName), defaultTextSize);
            }

            foreach (Match match in matches)
            {
                AddTextToFormattedString(formattedString, GetText(match.Index), textColor, defaultTextSize);
                AddColorTextToFormattedString(match);
                index = match.Index + match.Length;
            }

            // Adds whatever follows the last match, or nothing when the text ends with a tag.
            AddTextToFormattedString(formattedString, GetText(textWithLineBreaks.Length), textColor, defaultTextSize);

            return formattedString;
        }

        /// <summary>
        /// Null or empty text is skipped, which lets callers pass empty gaps unchecked. Every span
        /// uses the same regular font family.
        /// </summary>
        private static void AddTextToFormattedString(FormattedString formattedString, string text, Color textColor, double fontSize)
        {
            if (string.IsNullOrEmpty(text))
                return;

            formattedString.Spans.Add(new Span
            {
                Text = text,
                FontFamily = WeltaviaFonts.GetFontFamily("WeltaviaRegularFont"),
                FontAttributes = FontAttributes.None,
                TextColor = textColor,
                FontSize = fontSize
            });
        }

        /// <summary>
        /// Empty names give mid gray, and the same gray is passed to TryGetColor as its fallback.
        /// </summary>
        private static Color GetColor(string colorName)
        {
            if (string.IsNullOrEmpty(colorName))
                return Colors.WeltaviaMidGray;

            return Colors.TryGetColor(colorName, Colors.WeltaviaMidGray);
        }

        /// <summary>
        /// Sums the element's X and Y with those of its visual ancestors, subtracts scroll offsets
        /// and adds the navigation bar bottom once. The scrollY argument stands in for
        /// mScrollView's offset, so a position can be worked out for another offset. Example:
        /// element Y 40 in a stack at Y 300 inside mScrollView at Y 0, scrollY 200, nav bar bottom
        /// 56: 40 + 56 + 300 + (0 − 200) = 196.
        /// </summary>
        private Point GetPosition(VisualElement visualElement, double scrollY)
        {
            if (visualElement == null)
                return new Point(0, 0);

            double x = visualElement.X;
            double y = visualElement.Y;

            y += App.Current.Services.GetService<INavigationPageService>().GetNavigationBarBottom(mParentElement);

            // An element sitting directly under the app root only gets the navigation bar offset
            // added.
            if(ObjectExtensions.IsParentApp(visualElement))
                return new Point(x, y);

            var parent = ObjectExtensions.GetParentVisualElement(visualElement);
            while (parent != null)
            {
                var scrollView = parent as ScrollView;

                // Scroll views other than mScrollView contribute with their own current offsets.
                x += GetParentX(parent, scrollView);
                y += GetParentY(parent, scrollView);

                if (ObjectExtensions.IsParentApp(parent))
                    break;

                // The parent whose own parent is a NavigationPage is still added before the walk
                // stops, and the navigation page is never added.
                if (parent?.Parent?.GetType() == typeof(NavigationPage))
                     break;
                
                parent = ObjectExtensions.GetParentVisualElement(parent);
            }

            return new Point(x, y);

            double GetParentX(VisualElement parent, ScrollView scrollView)
            {
                if (scrollView == null)
                    return parent.X;

                return parent.X - scrollView.ScrollX;
            }

            double GetParentY(VisualElement parent, ScrollView scrollView)
            {
                if (scrollView == null)
                    return parent.Y;

                if (scrollView == mScrollView)
                    return parent.Y - scrollY;

                return parent.Y - scrollView.ScrollY;
            }
        }

        /// <summary>
        /// An element whose parent is the app root has no enclosing scroll view.
        /// </summary>
        private static ScrollView GetScrollView(Element visualElement)
        {
            if (visualElement.IsParentApp())
                return null;

            ScrollView parentScrollView = null;

            var parent = visualElement.GetParentVisualElement();

            while (parent != null)
            {
                if (parent.IsParentApp())
                    break;

                // Each parent is tested before the walk moves up, starting with the element's
                // direct parent. The outermost scroll view found below the app root wins, because
                // later matches overwrite earlier ones.
                var scrollViewParent = parent as ScrollView;
                if (scrollViewParent != null)
                    parentScrollView = scrollViewParent;

                parent = parent.GetParentVisualElement();
            }

            return parentScrollView;
        }

        private void ToolTipLabelOnSizeChanged(object sender, EventArgs e)
        {
            UpdatePosition();
        }

        /// <summary>
        /// Any change to the parent page's position or size can move the control on screen, so the
        /// layout is redone.
        /// </summary>
        private void ParentElementOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == YProperty.PropertyName)
                UpdatePosition();
            else if (propertyChangedEventArgs.PropertyName == XProperty.PropertyName)
                UpdatePosition();
            else if (propertyChangedEventArgs.PropertyName == HeightProperty.PropertyName)
                UpdatePosition();
            else if (propertyChangedEventArgs.PropertyName == WidthProperty.PropertyName)
                UpdatePosition();
        }

        private void CanvasViewOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == YProperty.PropertyName)
                UpdatePosition();
            else if (propertyChangedEventArgs.PropertyName == XProperty.PropertyName)
                UpdatePosition();
            else if (propertyChangedEventArgs.PropertyName == HeightProperty.PropertyName)
                UpdatePosition();
            else if (propertyChangedEventArgs.PropertyName == WidthProperty.PropertyName)
                UpdatePosition();
        }

        /// <summary>
        /// Only moves of the current control trigger a redo; size changes of the control do not.
        /// </summary>
        private void ToolTipControlOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == YProperty.PropertyName)
                UpdatePosition();

            if (propertyChangedEventArgs.PropertyName == XProperty.PropertyName)
                UpdatePosition();
        }

        /// <summary>
        /// Y, Height and ContentSize changes move the scroll view's bottom, so mBottomScrollToY is
        /// refreshed before layout. Content size changes are deferred to the main thread before
        /// both steps run.
        /// </summary>
        private void ScrollViewOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == YProperty.PropertyName)
            {
                UpdateBottomScrollY();
                UpdatePosition();
            }
            else if (propertyChangedEventArgs.PropertyName == XProperty.PropertyName)
            {
                UpdatePosition();
            }
            else if (propertyChangedEventArgs.PropertyName == HeightProperty.PropertyName)
            {
                UpdateBottomScrollY();
                UpdatePosition();
            }
            else if (propertyChangedEventArgs.PropertyName == WidthProperty.PropertyName)
            {
                UpdatePosition();
            }
            else if (propertyChangedEventArgs.PropertyName == ScrollView.ContentSizeProperty.PropertyName)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateBottomScrollY();
                    UpdatePosition();
                });
            }
        }

        /// <summary>
        /// Width is negative before the page is first laid out, and no layout happens then. Visual
        /// elements and toolbar items take separate layout paths.
        /// </summary>
        private void UpdatePosition()
        {
            if (!IsVisible)
                return;

            if (Width < 0 || mToolTipControl == null)
                return;

            if (mToolTipVisualElement != null)
            {
                mUpdatePositionTask = UpdatePositionWithCancellation(UpdateVisualElementPosition);
            }
            else if (mToolbarItem != null)
            {
                mUpdatePositionTask = UpdatePositionWithCancellation(UpdateToolbarItemPosition);
            }
        }

        /// <summary>
        /// Cancels the previous run's token if that run is still pending, swaps in a new token
        /// source, and starts the action on the current synchronization context. Called from UI
        /// handlers, this keeps the work on the UI thread.
        /// </summary>
        private Task UpdatePositionWithCancellation(Action updatePositionAction)
        {
            if (mUpdatePositionTask != null && !mUpdatePositionTask.IsCompleted)
                mPositionCancellationTokenSource.Cancel();

            ObjectExtensions.ExchangeNewCancellationTokenSource(ref mPositionCancellationTokenSource);

            return Task.Factory.StartNew(
                    updatePositionAction,
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    TaskScheduler.FromCurrentSynchronizationContext()
                ).WithCancellation(mPositionCancellationTokenSource.Token, false);
        }

        /// <summary>
        /// Stores the control's size for drawing, places the label above the control by default,
        /// and switches to below or scrolls when the control or the label would be off screen.
        /// </summary>
        private void UpdateVisualElementPosition()
        {
            if (Width < 0 || mToolTipVisualElement == null)
                return;

            mToolTipControlWidth = mToolTipVisualElement.Width;
            mToolTipControlHeight = mToolTipVisualElement.Height;
            var currentScrollY = mScrollView?.ScrollY ?? 0d;
            mToolTipPlacement = ToolTipPlacement.Top;

            double toolTipControlY;
            double toolTipLabelX;
            double toolTipLabelY;

            // Writes the outer locals and the hole center. Its parameter hides the outer
            // currentScrollY, so callers choose which scroll offset to lay out for.
            void SetPositions(double currentScrollY)
            {
                var toolTipControlPosition = GetPosition(mToolTipVisualElement, currentScrollY);
                var toolTipControlX = toolTipControlPosition.X;
                toolTipControlY = toolTipControlPosition.Y;
                var toolTipLabelCenterX = mToolTipVisualElement.Width / 2d + toolTipControlX;
                var toolTipControlCenterY = mToolTipVisualElement.Height / 2d + toolTipControlY;

                // Centers the label on the control. Example: Width 400, label width 200, Bounds.X
                // 0 and control center 380 give 280, and 280 + 200 > 400 clamps it to 200 minus
                // the right margin.
                toolTipLabelX = toolTipLabelCenterX - (mToolTipLabel.Width / 2d);
                // Clamping keeps the label inside the right edge, and a label that would start left
                // of the edge is pinned to x 0.
                if (toolTipLabelX + mToolTipLabel.Width + mToolTipLabel.Bounds.X > Width)
                {
                    toolTipLabelX = Width - mToolTipLabel.Width - mToolTipLabel.Bounds.X - mToolTipLabel.Margin.Right;
                }
                else if (toolTipLabelX < 0)
                {
                    toolTipLabelX = 0;
                }

                switch (mToolTipPlacement)
                {
                    // Top puts the label's bottom 18 units plus its Bounds.Y above the control's
                    // top; Bottom puts its top 18 units below the control's bottom.
                    case ToolTipPlacement.Top:
                        toolTipLabelY = toolTipControlY - mToolTipLabel.Height - mToolTipLabel.Bounds.Y - ToolTipPadding - Displacement - TriangleSize;
                        break;
                    case ToolTipPlacement.Bottom:
                        toolTipLabelY = toolTipControlY + mToolTipVisualElement.Height + ToolTipPadding + Displacement + TriangleSize;
                        break;
                    default:
                        toolTipLabelY = toolTipControlY - mToolTipLabel.Height - mToolTipLabel.Bounds.Y - ToolTipPadding - Displacement - TriangleSize;
                        break;
                }

                // Both placements shift the label up by the hole padding (circle) or the control
                // padding (rectangle).
                switch (mToolTipControlShape)
                {
                    case ToolTipControlShape.Circle:
                        toolTipLabelY = toolTipLabelY - HolePadding;
                        break;
                    case ToolTipControlShape.Rectangle:
                        toolTipLabelY = toolTipLabelY - mToolTipControlPadding;
                        break;
                }

                mToolTipControlCenter = new Point(toolTipLabelCenterX, toolTipControlCenterY);
            }

            SetPositions(currentScrollY);

            var parentHeight = mParentElement.Height;
            double position;
            // When the control, the label and the gaps cannot all fit in the parent's height, the
            // point that must be visible becomes controlY + parentHeight − 16 − labelHeight − 18.
            // Otherwise it is the control's bottom.
            if (mToolTipVisualElement.Height + TopPadding + mToolTipLabel.Height + ToolTipPadding + Displacement + TriangleSize > parentHeight)
            {
                position = parentHeight - TopPadding - mToolTipLabel.Height - ToolTipPadding - Displacement - TriangleSize;
                position += toolTipControlY;
            }
            else
            {
                position = toolTipControlY + mToolTipVisualElement.Height;
            }

            // The needed point in content coordinates minus the parent height, used directly as
            // the new scroll offset. Parent 800, control Y 700, height 150 and scroll 0 give 850 −
            // 800 = 50.
            var overlapY = position + currentScrollY - parentHeight;

            if (overlapY > 0)
            {
                {
                    // A point past the scroll content's bottom resets the offset to 0, so the view
                    // scrolls to the top.
                    if (position > mBottomScrollToY)
                        overlapY = 0;

                    // The continuation runs on the UI thread once the scroll is done, works the
                    // positions out again for the new offset and moves the label and the hole there.
                    mScrollView?.ScrollToAsync(0, overlapY, false).ContinueWith(_ =>
                    {
                        mToolTipPlacement = ToolTipPlacement.Top;
                        SetPositions(mScrollView.ScrollY);
                        MoveToolTipLabel(toolTipLabelX, toolTipLabelY);
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            else if (toolTipControlY < 0)
            {
                mScrollView?.ScrollToAsync(0, 0, false);
                mToolTipPlacement = ToolTipPlacement.Top;
                SetPositions(0);
            }
            else if (toolTipLabelY < 0)
            {
                mScrollView?.ScrollToAsync(0, 0, false);
                if (currentScrollY > Math.Abs(toolTipLabelY))
                {
                    mToolTipPlacement = ToolTipPlacement.Top;
                    SetPositions(0);
                }
                else
                {
                    mToolTipPlacement = ToolTipPlacement.Bottom;
                    SetPositions(0);
                }
                
            }

            // In the scrolling case this first places the label at the pre-scroll position; the
            // continuation moves it again when the scroll completes.
            MoveToolTipLabel(toolTipLabelX, toolTipLabelY);
            mCanvasView.InvalidateSurface();
        }

        /// <summary>
        /// A toolbar item always gets its label below it. The view is scrolled to the top and the
        /// hole is taken from the item's stored rectangle.
        /// </summary>
        private void UpdateToolbarItemPosition()
        {
            if (Width < 0 || mToolbarItem == null)
                return;

            double toolTipLabelX;
            double toolTipLabelY;
            var toolbarItemPosition = GetToolbarItemPosition();

            void SetPositions()
            {
                // Treats the rectangle's Y as the item's center. With the fallback (20, 10, 20,
                // 20) the top is 0 and the label Y is 0 + 20 + 18 = 38 before the shape
                // adjustment.
                var toolbarItemTopY = toolbarItemPosition.Y - toolbarItemPosition.Height / 2d;

                var toolTipLabelCenterX = toolbarItemPosition.X;
                var toolTipLabelCenterY = toolbarItemPosition.Y;

                toolTipLabelX = toolTipLabelCenterX - (mToolTipLabel.Width / 2d);
                if (toolTipLabelX + mToolTipLabel.Width + mToolTipLabel.Bounds.X > Width)
                {
                    toolTipLabelX = Width - mToolTipLabel.Width - mToolTipLabel.Bounds.X - mToolTipLabel.Margin.Right;
                }
                else if (toolTipLabelX < 0)
                {
                    toolTipLabelX = 0;
                }

                // Reads mToolTipControlHeight, which is why that field is set before SetPositions
                // is called.
                toolTipLabelY = toolbarItemTopY + mToolTipControlHeight + ToolTipPadding + Displacement + TriangleSize;
                switch (mToolTipControlShape)
                {
                    case ToolTipControlShape.Circle:
                        toolTipLabelY = toolTipLabelY - HolePadding;
                        break;
                    case ToolTipControlShape.Rectangle:
                        toolTipLabelY = toolTipLabelY - mToolTipControlPadding;
                        break;
                }

                mToolTipControlCenter = new Point(toolTipLabelCenterX, toolTipLabelCenterY);
            }

            mToolTipControlWidth = toolbarItemPosition.Width;
            mToolTipControlHeight = toolbarItemPosition.Height;
            mScrollView?.ScrollToAsync(0, 0, false);
            mToolTipPlacement = ToolTipPlacement.Bottom;
            SetPositions();
            MoveToolTipLabel(toolTipLabelX, toolTipLabelY);
            mCanvasView.InvalidateSurface();
        }

        /// <summary>
        /// Falls back to (20, 10, 20, 20) when the parent is not a BaseContentPage or has no
        /// matching entry. Every secondary item maps to the rectangle of the first secondary entry.
        /// </summary>
        private Rectangle GetToolbarItemPosition()
        {
            if (!(mParentElement is BaseContentPage parentElement))
            {
                return new Rectangle(20, 10, 20, 20);
            }

            ToolbarItemEx relatedToolbarItemEx;
            if (mToolbarItem.Order == ToolbarItemOrder.Secondary)
            {
                var moreToolbarItem = parentElement.ToolbarItemExs.Where(toolbarItem => toolbarItem.ToolbarItem.Order == ToolbarItemOrder.Secondary).FirstOrDefault();
                if (moreToolbarItem == null)
                {
                    return new Rectangle(20, 10, 20, 20);
                }
                else
                {
                    return moreToolbarItem.PositionRectangle;
                }
            }

            relatedToolbarItemEx = parentElement.ToolbarItemExs.Where(toolbarItem => toolbarItem.ToolbarItem == mToolbarItem).FirstOrDefault();

            if (relatedToolbarItemEx == null)
                return new Rectangle(20, 10, 20, 20);

            return relatedToolbarItemEx.PositionRectangle;
        }

        /// <summary>
        /// Moves the label by translation, so its layout Bounds stay fixed; that is why the
        /// position math adds Bounds.X and Bounds.Y.
        /// </summary>
        private void MoveToolTipLabel(double toolTipLabelX, double toolTipLabelY)
        {
            mToolTipLabel.TranslationX = toolTipLabelX;
            mToolTipLabel.TranslationY = toolTipLabelY;

            mCanvasView.InvalidateSurface();
        }

        /// <summary>
        /// When IsVisible becomes true, the layout is computed before base raises PropertyChanged.
        /// The before-show action is then queued on the main thread afterwards.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (IsVisible && IsVisibleProperty.PropertyName.Equals(propertyName))
            {
                SetToolTipPosition();
            }

            base.OnPropertyChanged(propertyName);

            if (IsVisible && IsVisibleProperty.PropertyName.Equals(propertyName))
            {
                Device.BeginInvokeOnMainThread(() => { mBeforeShowAction?.Invoke(); });
            }
        }

        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs skPaintSurfaceEventArgs)
        {
            var skCanvas = skPaintSurfaceEventArgs.Surface.Canvas;
            // Clearing leaves a fully transparent canvas, and the SrcOut drawing in
            // CreateToolTipOverlay relies on that.
            skCanvas.Clear();

            CreateToolTipOverlay(skCanvas);
        }

        /// <summary>
        /// Paints the hole opaque white with SrcOut, then fills with gray using SrcOut. Gray lands
        /// only where the canvas is still transparent, and the hole becomes transparent. Without a
        /// control or a visible label, the whole canvas turns gray.
        /// </summary>
        private void CreateToolTipOverlay(SKCanvas canvas)
        {
            // A canvas 1080 pixels wide on a view 360 units wide gives a scale of 3.
            mScale = mCanvasView.CanvasSize.Width / mCanvasView.Width;

            if (mToolTipControl == null || mToolTipLabel == null || !mToolTipLabel.IsVisible)
            {
                canvas.DrawColor(SKColors.Gray.WithAlpha((byte)(255*OverlayOpacity)), SKBlendMode.SrcOut);
                return;
            }

            DrawToolTipControlShape(canvas);
            canvas.DrawColor(SKColors.Gray.WithAlpha((byte)(255*OverlayOpacity)), SKBlendMode.SrcOut);
        }

        private void DrawToolTipControlShape(SKCanvas canvas)
        {
            void DrawCircle(SKPaint paint)
            {
                // Radius is half the smaller side plus the hole padding: a 40 × 30 control with
                // padding 8 gives 15 + 8 = 23.
                var radius = Math.Min(mToolTipControlWidth / 2, mToolTipControlHeight / 2) + HolePadding;
                canvas.DrawCircle(GetScaledValue(mToolTipControlCenter.X), GetScaledValue(mToolTipControlCenter.Y), GetScaledValue(radius), paint);
            }

            if (mToolTipControl == null)
                return;

            using (var paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Fill;
                paint.Color = SKColors.White;
                paint.BlendMode = SKBlendMode.SrcOut;

                switch (mToolTipControlShape)
                {
                    case ToolTipControlShape.Circle:
                        DrawCircle(paint);
                        break;
                    case ToolTipControlShape.Rectangle:
                        // The rectangle is centered on the stored center and extends half the
                        // bounds' size plus the control padding on every side.
                        var rectangle = GetRectangle(GetToolTipControlBounds(), mToolTipControlCenter, mToolTipControlPadding);
                        canvas.DrawRect(rectangle, paint);
                        break;
                }

            }
        }

        /// <summary>
        /// Only Width and Height are used by GetRectangle. Toolbar items have no visual element, so
        /// their stored size is used instead.
        /// </summary>
        private Rectangle GetToolTipControlBounds()
        {
            if(mToolTipVisualElement != null)
            {
                return mToolTipVisualElement.Bounds;
            }

            return new Rectangle(mToolTipControlCenter.X, mToolTipControlCenter.Y, mToolTipControlWidth, mToolTipControlHeight);
        }

        private SKRect GetRectangle(Rectangle bounds, Point center, double padding)
        {
            var halfWidth = bounds.Width / 2;
            var halfHeight = bounds.Height / 2;
            var left = GetScaledValue(center.X - halfWidth - padding);
            var right = GetScaledValue(center.X + halfWidth + padding);
            var top = GetScaledValue(center.Y - halfHeight - padding);
            var bottom = GetScaledValue(center.Y + halfHeight + padding);

            return new SKRect(left, top, right, bottom);
        }

        /// <summary>
        /// Delegates to the screen service when it resolved; otherwise it simply multiplies by the
        /// current scale.
        /// </summary>
        private float GetScaledValue(double value)
        {
            if (mScreenService != null)
                return mScreenService.GetScaledValue(mScale, value);

            return (float) (mScale * value);
        }
    }
}
