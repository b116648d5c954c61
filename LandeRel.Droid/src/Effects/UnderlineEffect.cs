/*
 * Xamarin.Forms platform effect, exported under the group and name given by the two assembly
 * attributes, that underlines the text of the native control it is attached to. Attaching sets the
 * paint's underline flag and detaching clears it, both through one switch on the control's type.
 */
using Android.Graphics;
using Android.Widget;
using LandeRel.Droid.Effects;
using Xamarin.Forms.Platform.Android;
using PlatformView = Android.Views.View;

[assembly: Xamarin.Forms.ResolutionGroupName("LandeRel")]
[assembly: Xamarin.Forms.ExportEffect(typeof(UnderlineEffect), nameof(UnderlineEffect))]
namespace LandeRel.Droid.Effects
{
    public class UnderlineEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            SetUnderline(true);
        }

        protected override void OnDetached()
        {
            SetUnderline(false);
        }

        private void SetUnderline(bool underlined)
        {
            // Button is tested before TextView because an Android Button is itself a TextView; any
            // other kind of control is left untouched.
            switch (Control)
            {
                case Button button:
                    SetUnderlineForButton(button, underlined);
                    return;
                case TextView textView:
                    SetUnderlineForTextView(textView, underlined);
                    return;
                default:
                    return;
            }
        }

        private static void SetUnderlineForTextView(TextView textView, bool underlined)
        {
            if (underlined)
            {
                textView.PaintFlags |= PaintFlags.UnderlineText;
            }
            else
            {
                // AND with the inverted flag removes only the underline bit, so other paint flags
                // already set on the view survive.
                textView.PaintFlags &= ~PaintFlags.UnderlineText;
            }
        }

        private static void SetUnderlineForButton(Button button, bool underlined)
        {
            if (underlined)
            {
                button.PaintFlags |= PaintFlags.UnderlineText;
            }
            else
            {
                button.PaintFlags &= ~PaintFlags.UnderlineText;
            }
        }
    }
}
