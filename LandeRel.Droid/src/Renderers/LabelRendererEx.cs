/*
 * Applies to every Label. Whenever a new label is attached, it adjusts the native text view's
 * metrics after the base renderer has created that view.
 */
using Android.Content;
using Android.Text;
using LandeRel.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(LabelRendererEx))]
namespace LandeRel.Droid.Renderers
{
	public class LabelRendererEx : LabelRenderer
	{
		public LabelRendererEx(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Label> elementChangedEventArgs)
		{
			base.OnElementChanged(elementChangedEventArgs);

			// Only newly attached labels are adjusted; detaching leaves the control unchanged.
			if (elementChangedEventArgs.NewElement != null)
			{
				UpdateTextMetrics();
			}
		}

		/// <summary>
		/// Sets the text metrics: no font padding, full hyphenation and elegant text height.
		/// </summary>
		private void UpdateTextMetrics()
		{
			if (Control == null) return;

			Control.SetIncludeFontPadding(false);
			Control.HyphenationFrequency = HyphenationFrequency.Full;
			Control.SetElegantTextHeight(true);
		}
	}
}
