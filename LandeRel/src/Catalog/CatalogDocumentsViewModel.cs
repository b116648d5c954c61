/*
 * Builds the list of document item view models for a catalog screen from the Overview records
 * passed to the constructor. The list is filled when the page context is activated, with
 * IsRefreshing set around the fill, and a later activation leaves an existing non-empty list as it
 * is. The title comes from a resource string, and the close command is bound to Close.
 */
using Newtonsoft.Json;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.CatalogApi;
using LandeRel.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LandeRel.Catalog
{
    public sealed class CatalogDocumentsViewModel : BaseViewModel, INavigationAwareContext
    {
        private readonly List<Overview> mOverviews;

        public CatalogDocumentsViewModel(IApp app, IPageInteractionContext context, List<Overview> overviews) : base(app, context)
        {
            mOverviews = overviews;
            Title = Strings.CategoriesDocuments;

            // Starts as refreshing, so the page shows loading until the first activation has
            // filled the list.
            IsRefreshing = true;
        }

        #region Privates & Protecteds

        private string mTitle;

        #endregion

        #region Bindable Properties

        public string Title
        {
            get => mTitle;
            set => SetValue(ref mTitle, value);
        }

        #endregion

        #region Relay Commands

        public ICommand CloseCommand => new Command(Close);

        #endregion

        #region Bindable Properties

        private ObservableCollection<CatalogDocumentItemViewModel> mCatalogDocumentItemViewModels;
        public ObservableCollection<CatalogDocumentItemViewModel> CatalogDocumentItemViewModels
        {
            get => mCatalogDocumentItemViewModels;
            set => SetValue(ref mCatalogDocumentItemViewModels, value);
        }

        #endregion

        #region INavigationAwareContext implementation
        /// <summary>
        /// Declared async void to match the void interface method; IsRefreshing is cleared only
        /// after the fill returns.
        /// </summary>
        public async void OnContextActivated()
        {
            IsRefreshing = true;
            await AddCatalogDocumentItems(App, Context, mOverviews);
            IsRefreshing = false;
        }

        public void OnContextDeactivated()
        {
        }
        #endregion

        private Task AddCatalogDocumentItems(IApp app, IPageInteractionContext context, IEnumerable<Overview> overviews)
        {
            // Returns early once items exist, so repeated activations add no duplicates; a null or
            // empty collection is rebuilt.
            if (CatalogDocumentItemViewModels?.Any() == true)
                return Task.CompletedTask;

            CatalogDocumentItemViewModels = new ObservableCollection<CatalogDocumentItemViewModel>();
            foreach (var overview in overviews)
            {
                CatalogDocumentItemViewModels.Add(new CatalogDocumentItemViewModel(app, context, overview.Name, overview.Url));
            }

            // All the work above runs synchronously; a completed task is returned so the caller
            // can still await it.
            return Task.CompletedTask;
        }
    }
}
