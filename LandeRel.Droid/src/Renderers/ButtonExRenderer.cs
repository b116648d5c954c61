/*
 * Applies to every Xamarin.Forms Button and hides the touch ripple by setting any ripple
 * background's color to transparent. This happens when the control is created and again whenever a
 * child's drawable state changes.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Button = Xamarin.Forms.Button;

[assembly: ExportRenderer(typeof(Button), typeof(ButtonExRenderer))]
namespace LandeRel.Droid.Renderers
{
	public class ButtonExRenderer : ButtonRenderer
	{
		public ButtonExRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				UpdateDrawable(Control.Background);
			}
		}

		public override void ChildDrawableStateChanged(Android.Views.View child)
		{
			UpdateDrawable(child.Background);

			base.ChildDrawableStateChanged(child);
		}

		/// <summary>
		/// Backgrounds that are not a RippleDrawable are left unchanged.
		/// </summary>
		private static void UpdateDrawable(Drawable drawable)
		{
			if (drawable is RippleDrawable rippleDrawable)
			{
				rippleDrawable.SetColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Transparent));
			}
		}
	}
}
