/*
 * A Label subclass with no added behaviour, used as its own type.
 */
using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    public class HeaderLabel : Label
    {
        public HeaderLabel()
        {
        }
    }
}
