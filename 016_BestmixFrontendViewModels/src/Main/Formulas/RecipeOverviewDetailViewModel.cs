/*
 * Coordinates the composition and analysis tabs of the recipe overview detail panel. OnInitialized
 * creates both child view models, builds their grids, adds them as items and activates the
 * composition tab. SelectedRecipeChanged stores the selection and force flag, then runs
 * RefreshDetail through a DelayHelper after 100 ms. RefreshDetail is serialized by a semaphore and
 * reloads only the active tab. It skips the reload when that tab already shows the same recipe id
 * and dimension unless forced, and it records what each tab shows along with the panel title.
 */
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class RecipeOverviewDetailViewModel : ViewModelBase
    {
        private NorrorelTranslateToken _detailPanelTitle;
        /// <summary>
        /// The dimension last loaded into each tab is compared with the current WorkingDataSet
        /// dimension to decide whether a reload is needed.
        /// </summary>
        private int? _dimensionIdShownInDetailCompositionPanel = null;
        private int? _dimensionIdShownInDetailAnalysisPanel = null;
        /// <summary>
        /// Stored so that the delayed callback uses the flag from the most recent selection call.
        /// </summary>
        private bool _forceRefresh;
        private ListRecipe _recipeShownInDetailCompositionPanel = null;
        private ListRecipe _recipeShownInDetailAnalysisPanel = null;
        /// <summary>
        /// The latest selection, read when the delayed refresh runs rather than when it is
        /// scheduled.
        /// </summary>
        private ListRecipe _selectedRecipe = null;
        private DelayHelper _delayHelper;
        private RecipeOverviewDetailCompositionViewModel _recipeDetailCompositionViewModel;
        private RecipeOverviewDetailAnalysisViewModel _recipeDetailAnalysisViewModel;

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

        /// <summary>
        /// Refreshes the newly active tab. Because of the skip rule, returning to a tab that
        /// already shows this recipe and dimension does no reload.
        /// </summary>
        public Task SelectedFormulaTabChanged()
        {
            return RefreshDetail();
        }

        private RecipeOverviewDetailCompositionViewModel RecipeDetailCompositionViewModel
        {
            get => _recipeDetailCompositionViewModel;
            set
            {
                if (Equals(_recipeDetailCompositionViewModel, value)) { return; }
                _recipeDetailCompositionViewModel = value;
                OnPropertyChanged(nameof(RecipeDetailCompositionViewModel));
            }
        }

        private RecipeOverviewDetailAnalysisViewModel RecipeDetailAnalysisViewModel
        {
            get => _recipeDetailAnalysisViewModel;
            set
            {
                if (Equals(_recipeDetailAnalysisViewModel, value)) { return; }
                _recipeDetailAnalysisViewModel = value;
                OnPropertyChanged(nameof(RecipeDetailAnalysisViewModel));
            }
        }

        /// <summary>
        /// A count of one lets only one RefreshDetail run at a time. Overlapping calls from tab
        /// changes, caption changes and delayed selections wait their turn.
        /// </summary>
        readonly SemaphoreSlim _refreshSemaphore = new(1, 1);

        public override async Task OnInitialized()
        {
            RecipeDetailCompositionViewModel = new RecipeOverviewDetailCompositionViewModel();
            RecipeDetailCompositionViewModel.BuildCompositionGridContext();
            Items.Add(RecipeDetailCompositionViewModel);

            RecipeDetailAnalysisViewModel = new RecipeOverviewDetailAnalysisViewModel();
            await RecipeDetailAnalysisViewModel.BuildAnalysisGridContext();
            Items.Add(RecipeDetailAnalysisViewModel);
            ActiveItem = RecipeDetailCompositionViewModel;
            await Task.CompletedTask;
        }

        /// <summary>
        /// The grid context is replaced first, then the data is reloaded with force so the skip
        /// rule cannot suppress it.
        /// </summary>
        public async Task ChangeCompositionCaptions()
        {
            RecipeDetailCompositionViewModel.ChangeGridCaptions();
            await RefreshDetail(forceRefresh: true);
        }

        public async Task SelectedRecipeChanged(ListRecipe selectedRecipe, bool forceRefresh = false)
        {
            _selectedRecipe = selectedRecipe;
            _forceRefresh = forceRefresh;
            // The helper is created on the first call only. Its callback reads the fields when it
            // runs, so later calls just update the fields and start the delay.
            _delayHelper ??= new DelayHelper(async () =>
            {
                // A delayed refresh that fires before initialization does nothing.
                if (IsInitialized)
                {
                    await RefreshDetail(forceRefresh: _forceRefresh);
                }
            });
            _delayHelper.StartActionWithDelay(100);
            await Task.CompletedTask;
        }

        private async Task RefreshDetail(bool forceRefresh = false)
        {
            await _refreshSemaphore.WaitAsync();
            try
            { 
                // Nothing is done until a tab is active.
                if (ActiveItem == null) { return; }

                // With no selection, the active tab is emptied, the title is blanked and the tab's
                // shown recipe is reset, so the next selection reloads.
                if (_selectedRecipe == null)
                {
                if (ActiveItem.Equals(RecipeDetailCompositionViewModel))
                {
                    _recipeShownInDetailCompositionPanel = null;
                    DetailPanelTitle = NorrorelTranslateToken.FromText(string.Empty);
                    RecipeDetailCompositionViewModel.Composition.Clear();
                    return;
                }
                else if (ActiveItem.Equals(RecipeDetailAnalysisViewModel))
                {
                    _recipeShownInDetailAnalysisPanel = null;
                    DetailPanelTitle = NorrorelTranslateToken.FromText(string.Empty);
                    RecipeDetailAnalysisViewModel.Analysis.Clear();
                    return;
                }
            }
            else
            {
                // Created for each refresh, so the current dimension is read at refresh time.
                var wds = new WorkingDataSet(ClientContext);
                var recipe = _selectedRecipe;
                if (ActiveItem.Equals(RecipeDetailCompositionViewModel))
                {
                    // Example: the tab shows recipe Id 7 in dimension 2. Selecting Id 7 again in
                    // dimension 2 without force returns here, while Id 7 in dimension 3 reloads.
                    if (_selectedRecipe?.Id == _recipeShownInDetailCompositionPanel?.Id && wds.DimensionId == _dimensionIdShownInDetailCompositionPanel && forceRefresh == false) { return; }
                    // The title and shown state are updated only after the load completes. If the
                    // load throws, the old values remain and the next call retries.
                    await RecipeDetailCompositionViewModel.RefreshDetailPanel(recipe, wds.DimensionId);
                    DetailPanelTitle = NorrorelTranslateToken.FromText(recipe?.DisplayValue);
                    _recipeShownInDetailCompositionPanel = recipe;
                    _dimensionIdShownInDetailCompositionPanel = wds.DimensionId;
                    return;
                }
                else if (ActiveItem.Equals(RecipeDetailAnalysisViewModel))
                {
                    // A forced refresh on the analysis tab also clears the composition tab's shown
                    // recipe, so switching to composition reloads it.
                    if (forceRefresh)
                    {
                        _recipeShownInDetailCompositionPanel = null;
                    }
                    if (_selectedRecipe?.Id == _recipeShownInDetailAnalysisPanel?.Id && wds.DimensionId == _dimensionIdShownInDetailAnalysisPanel && forceRefresh == false) { return; }
                    await RecipeDetailAnalysisViewModel.RefreshDetailPanel(recipe, wds.DimensionId);
                    DetailPanelTitle = NorrorelTranslateToken.FromText(recipe?.DisplayValue);
                    _recipeShownInDetailAnalysisPanel = recipe;
                    _dimensionIdShownInDetailAnalysisPanel = wds.DimensionId;
                }
            }
            }
            finally
            {
                // Released in finally, so an early return or an exception does not block later
                // refreshes.
                _refreshSemaphore.Release();
            }
        }
    }
}
