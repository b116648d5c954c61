/*
 * Label subclass whose constructor only loads its paired XAML markup.
 */
using LandeRel.Common.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.Search.Product
{
    public partial class AdditionalInfoItemView : global::Xamarin.Forms.Label
    {
        public AdditionalInfoItemView()
        {
            // Applies the XAML-declared settings; without this call the label keeps default
            // properties.
            InitializeComponent();
        }
    }
}
