using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LandeRel.SpareParts
{

    /// <summary>
    /// Widok charakterystyki.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CharacteristicsItemView : Grid
    {
        /// <summary>
        /// Inicjalizuje nową instancję klasy <see cref="CharacteristicsItemView"/>.
        /// </summary>
        public CharacteristicsItemView()
        {
            // Builds the labels from XAML; they bind Name and Value from the inherited
            // BindingContext.
            InitializeComponent();
        }
    }
}
