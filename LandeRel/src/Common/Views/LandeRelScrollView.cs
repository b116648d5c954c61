using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// ScrollView that skips layout passes while DisableLayout is set, so that its content can be
    /// replaced without laying out the half-built views; clearing the flag lays out once.
    /// </summary>
    public class LandeRelScrollView : ScrollView
    {
        private bool mDisableLayout;

        public bool DisableLayout
        {
            get => mDisableLayout;
            set
            {
                mDisableLayout = value;
                if (!value)
                {
                    InvalidateLayout();
                }
            }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (DisableLayout)
            {
                return;
            }

            base.LayoutChildren(x, y, width, height);
        }

        protected override void OnChildMeasureInvalidated()
        {
            if (DisableLayout)
            {
                return;
            }

            base.OnChildMeasureInvalidated();
        }
    }
}
