/*
 * Code-behind for a Label subclass whose content and styling come from its XAML.
 */
using LandeRel.Common.Infrastructure;
using Xamarin.Forms;

namespace LandeRel.Search.Product
{
    public partial class TableValueView : Label
    {
        public TableValueView()
        {
            InitializeComponent();
        }
    }
}
