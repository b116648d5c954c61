/*
 * Base view model that pairs an abstract title with a fallback logo image.
 */
using LandeRel.Common.Infrastructure;

namespace LandeRel.More
{
    public abstract class BaseMoreViewModel : BaseViewModel
    {
        protected BaseMoreViewModel(IApp app, IPageInteractionContext context) : base(app, context)
        {
        }

		public string ImageSource
		{
			get
			{
				// A null or empty title returns the logo name, and any other title returns an
				// empty string.
				if (!string.IsNullOrEmpty(this.Title))
				{
					return string.Empty;
				}
				return "weltavia_logo";
			}
		}

		public abstract string Title {
            get; }
    }
}
