/*
 * Shows the analysis of the product picked in the product overview, with a title holding that
 * product's display value. OnInitialized creates the analysis child, builds its grid, activates it
 * and then refreshes. Selection changes that arrive before initialisation are only stored, and
 * that first refresh picks them up. Refreshes run one at a time behind a semaphore.
 */
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Products
{
    /// <summary>
    /// Hosts the analysis tab for the product selected in the product overview.
    /// </summary>
    public class ProductOverviewDetailViewModel : ViewModelBase
    {
        private NorrorelTranslateToken _detailPanelTitle;
        private ListProduct _selectedProduct = null;
        private ProductOverviewDetailAnalysisViewModel _productDetailAnalysisViewModel;
        /// <summary>
        /// With a count of 1, overlapping refreshes wait their turn. Each refresh reads
        /// _selectedProduct only after it gets in, so the last one to run shows the newest
        /// selection.
        /// </summary>
        readonly SemaphoreSlim _refreshSemaphore = new(1, 1);

        public NorrorelTranslateToken DetailPanelTitle
        {
            get => _detailPanelTitle;
            set
            {
                if (Equals(_detailPanelTitle, value)) { return; }
                _detailPanelTitle = value;
                OnPropertyChanged(nameof(DetailPanelTitle));
            }
        }

        public override async Task OnInitialized()
        {
            _productDetailAnalysisViewModel = new ProductOverviewDetailAnalysisViewModel();
            await _productDetailAnalysisViewModel.BuildAnalysisGridContext();
            Items.Add(_productDetailAnalysisViewModel);
            ActiveItem = _productDetailAnalysisViewModel;
            await RefreshDetail();
        }

        public Task ChangeCompositionCaptions()
        {
            return RefreshDetail();
        }

        public Task SelectedProductChanged(ListProduct selectedProduct)
        {
            _selectedProduct = selectedProduct;
            return IsInitialized ? RefreshDetail() : Task.CompletedTask;
        }

        private async Task RefreshDetail()
        {
            await _refreshSemaphore.WaitAsync();
            try
            {
                // Covers a refresh that starts before OnInitialized has created the analysis
                // child.
                if (_productDetailAnalysisViewModel == null) { return; }

                // With no selection, the title is cleared to empty text and the analysis rows are
                // cleared as well.
                if (_selectedProduct == null)
                {
                    DetailPanelTitle = NorrorelTranslateToken.FromText(string.Empty);
                    _productDetailAnalysisViewModel.Analysis.Clear();
                    return;
                }

                await _productDetailAnalysisViewModel.RefreshDetailPanel(_selectedProduct);
                // The title changes only after the analysis refresh completes. If that refresh
                // throws, the old title stays and the finally block still releases the semaphore.
                DetailPanelTitle = NorrorelTranslateToken.FromText(_selectedProduct.DisplayValue);
            }
            finally
            {
                _refreshSemaphore.Release();
            }
        }
    }
}
