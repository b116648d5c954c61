/*
 * Holds one calculator tile's label and tap command; CalculatorsTabViewModel sets both through an
 * object initializer.
 */
using System.Windows.Input;
using LandeRel.Common.Infrastructure;

namespace LandeRel.Calculators
{
    public class CalculatorsViewModel :  BaseViewModel
    {
        public CalculatorsViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
        }

        public string DisplayText { get; set; }

        public ICommand TapGestureCommand { get; set; }
    }
}
