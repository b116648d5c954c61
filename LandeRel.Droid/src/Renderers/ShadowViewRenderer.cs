/*
 * Maps ShadowView's ShadowOffset onto Android elevation. This happens once when an element is
 * attached and again each time ShadowOffset changes.
 */
using System.ComponentModel;
using Android.Content;
using LandeRel.Common.Views;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ShadowView), typeof(ShadowViewRenderer))]

namespace LandeRel.Droid.Renderers
{
    public class ShadowViewRenderer : VisualElementRenderer<ShadowView>
    {
        public ShadowViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ShadowView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                UpdateShadow();
            }
        }

        private void UpdateShadow()
        {
            // ViewGroup or Element can be null while the renderer is being set up or torn down;
            // nothing is changed then.
            if (ViewGroup != null && Element != null)
            {
                // Only the offset's Height is used. An offset of (2, 4) gives elevation 4, and the
                // width has no effect.
                ViewGroup.Elevation = (float) Element.ShadowOffset.Height;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == ShadowView.ShadowOffsetProperty.PropertyName)
            {
                UpdateShadow();
            }
        }
    }
}
