using LandeRel.Common.Infrastructure;

namespace LandeRel.SpareParts
{
    /// <summary>
    /// One line of a spare part's additional information.
    /// </summary>
    public class AdditionalInformationViewModel : BaseViewModel
    {
        public AdditionalInformationViewModel(IApp app, IPageInteractionContext context, string text) : base(app, context)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
