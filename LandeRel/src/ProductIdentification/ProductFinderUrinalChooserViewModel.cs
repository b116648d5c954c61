/*
 * Builds the chooser for a finder item by walking the children of its first child. Spare-part
 * entries become spare-part items, URA entries become items that open a calculator page at a web
 * link, and entries of other types are skipped. Tapping an item selects it, and the chooser's
 * ContinueCommand always forwards to the selected item's own command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LandeRel.Calculators;
using LandeRel.Common.Infrastructure;
using LandeRel.Common.Models.SparePartsApi;
using LandeRel.Common.Services;
using Xamarin.Forms;

namespace LandeRel.ProductIdentification
{
    public sealed class ProductFinderUrinalChooserViewModel : ChooserViewModel
    {
        /// <summary>
        /// productFinderDataItem needs at least one child, and that child needs at least one
        /// spare-part or URA entry: the first child is dereferenced directly and First throws on an
        /// empty list. The first built item starts out selected.
        /// </summary>
        public ProductFinderUrinalChooserViewModel(IApp app, IPageInteractionContext context, string finderImageName, ProductFinderDataItem productFinderDataItem, string baseImagePath) : base(app, context)
        {
            var itemViewModels = new List<ChooserItemViewModel>();
            foreach (var productFinderDataItemChild in productFinderDataItem.Children.FirstOrDefault().Children)
            {
                if (ProductFinderSettings.TypeSparePart.Equals(productFinderDataItemChild.Type, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The spare part is identified by the child's dataItem value. Continuing opens
                    // the selected item, which is this one when the command is reached through the
                    // chooser's ContinueCommand.
                    var itemViewModel = new ProductFinderSparePartViewModel(app, context, BaseProductFinderViewModel.GetValue(productFinderDataItemChild.Data, "dataItem"), baseImagePath)
                    {
                        Name = productFinderDataItemChild.Title,
                        TapGestureCommand = new Command<ChooserItemViewModel>(selectedViewModel =>
                        {
                            SelectedChooserItemViewModel = selectedViewModel;
                        }),
                        ContinueCommand = new AsyncLoadingCommand(() => AsyncOpenItem(SelectedChooserItemViewModel as ProductFinderSparePartViewModel)),
                    };

                    itemViewModels.Add(itemViewModel);
                }
                else if (ProductFinderSettings.TypeUra.Equals(productFinderDataItemChild.Type, StringComparison.InvariantCultureIgnoreCase))
                {
                    var itemViewModel = new ChooserItemViewModel(app, context, "URA", baseImagePath)
                    {
                        Name = productFinderDataItemChild.Title,
                        TapGestureCommand = new Command<ChooserItemViewModel>(selectedViewModel =>
                        {
                            SelectedChooserItemViewModel = selectedViewModel;
                        }),
                        ContinueCommand = new AsyncLoadingCommand(() =>
                        {
                            // The calculator page gets the child's web link with the finder image
                            // name appended, and the URA analytics key is passed with the
                            // navigation.
                            return NavigateToPageAsync(new CalculatorPage
                            {
                                BindingContext = new CalculatorViewModel(app, context)
                                {
                                    OpenArticleCommand = new CanNavigateAsyncCommand<string>(this, AsyncOpenArticle),
                                    Url = GetUrl(productFinderDataItemChild.Data, finderImageName),
                                    HasNavigationBar = true,
                                }
                            },
                            AnalyticsKeys.UraEventName);
                        }),
                    };

                    itemViewModels.Add(itemViewModel);
                }
            }

            ChooserItemViewModels = itemViewModels;
            SelectedChooserItemViewModel = ChooserItemViewModels.First();
        }

        public override ICommand ContinueCommand => SelectedChooserItemViewModel.ContinueCommand;

        /// <summary>
        /// ContinueCommand is derived from the selection, so the setter raises PropertyChanged for
        /// it and bound controls pick up the newly selected item's command.
        /// </summary>
        public override ChooserItemViewModel SelectedChooserItemViewModel
        {
            get => base.SelectedChooserItemViewModel;
            set
            {
                base.SelectedChooserItemViewModel = value;
                RaisePropertyChanged(nameof(ContinueCommand));
            }
        }

        /// <summary>
        /// Joins the child's webLink value with a ufcimage query through UrlCombine; for
        /// finderImageName abc.png the appended part is ?ufcimage=abc.png.
        /// </summary>
        private string GetUrl(Dictionary<string, object> data, string finderImageName)
        {
            var urlHost = BaseProductFinderViewModel.GetValue(data, "webLink");
            return BaseProductFinderViewModel.UrlCombine(urlHost, $"?ufcimage={finderImageName}");
        }
    }
}
