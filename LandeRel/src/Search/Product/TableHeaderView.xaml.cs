/*
 * Label subclass whose look is defined in XAML and loaded at construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
  public partial class TableHeaderView : Label
  {
    public TableHeaderView() { InitializeComponent(); }
  }
}
