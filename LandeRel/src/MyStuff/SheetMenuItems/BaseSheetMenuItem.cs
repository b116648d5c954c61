/*
 * Base for bottom sheet menu entries: subclasses supply the text and the action, and Text
 * uppercases that text only on Android and only when UppercaseOnAndroid is set.
 */
using Xamarin.Forms;

namespace LandeRel.MyStuff
{
    public abstract class BaseSheetMenuItem
    {
        protected BaseSheetMenuItem()
        {
        }

        public string Text => UppercaseOnAndroid && Device.RuntimePlatform == Device.Android
            ? GetText().ToUpperInvariant()
            : GetText();

        public bool UppercaseOnAndroid { get; set; }

        public int Priority { get; set; } = 1;

        public abstract void Execute();

        protected abstract string GetText();
    }
}
