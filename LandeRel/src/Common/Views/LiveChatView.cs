/*
 * Empty Xamarin.Forms view with nothing beyond a parameterless constructor.
 */
using Xamarin.Forms;

namespace LandeRel.Common.Views {
    public class LiveChatView : View {
        public LiveChatView() { }
    }
}
