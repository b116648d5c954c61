/*
 * Label subclass whose constructor only loads its paired XAML markup.
 */
using LandeRel.Common.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
    public partial class BulletListItemView : global::Xamarin.Forms.Label
    {
        public BulletListItemView()
        {
            // Loads the XAML-defined settings; skipping it leaves an unstyled, default label.
            InitializeComponent();
        }
    }
}
