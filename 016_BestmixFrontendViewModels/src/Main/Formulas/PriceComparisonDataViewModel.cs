/*
 * Builds a price comparison for a formula (recipe, ration or product) across several ingredient
 * pricelists, as one form, two hierarchical grids and an optional product grid. OnInitialized
 * restores the selected pricelist ids, reference pricelist, contribution option and tab index from
 * user settings, using keys that depend on whether Entity is a Ration. It then calls a shared
 * function that composes the comparison rows, and builds the grids from the result. The grids read
 * their items and fixed filter through delegates over Composition and CompositionFilter, so they
 * see whichever values are current. Adding, removing or choosing a reference pricelist updates the
 * settings and reruns that whole compose-and-build step. The material and availability filter
 * handlers do nothing until Initialized is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class PriceComparisonDataViewModel : ViewModelBase, ICanHaveMultipleViews
    {
        /// <summary>
        /// Product whose total price is recalculated for every pricelist in CalculateProductPrices;
        /// when null, ProductComparisonShouldBeShown returns false, so no product rows and no
        /// product grid are built.
        /// </summary>
        private readonly Product _linkedActiveProduct;
        /// <summary>
        /// Decimal places for the amount columns of the comparison grids; price, contribution and
        /// difference columns use _priceValuesDecimals, while the percentage difference columns of
        /// the comparison grids are fixed at 2.
        /// </summary>
        private readonly int _compositionDecimals;
        private readonly int _priceValuesDecimals;
        /// <summary>
        /// Read only to decide whether the hidden status column is added to the comparison grids.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        private NorrorelFormContext<PriceComparisonDataViewModel> _optionContributionFormContext;
        /// <summary>
        /// Comparison grid built with addContributionComparison set, so each pricelist band also
        /// gets contribution and contribution-difference columns.
        /// </summary>
        private NorrorelGridContext<PriceComparisonCompositionRow> _contributionComparisonGridContext;
        /// <summary>
        /// Comparison grid built with addPriceComparison set, so non-reference bands get price
        /// difference columns instead of contribution columns.
        /// </summary>
        private NorrorelGridContext<PriceComparisonCompositionRow> _priceComparisonGridContext;
        /// <summary>
        /// Null when ProductComparisonShouldBeShown is false; otherwise it lists one row per
        /// pricelist from ProductComparisonRows.
        /// </summary>
        private NorrorelGridContext<PriceComparisonProductRow> _productGridContext;
        private NorrorelFilter<PriceComparisonCompositionRow> _showCompositionFilter;
        private Formula _entity;
        private string _contributionOptionName;
        private Int32 _selectedTabIndex;
        /// <summary>
        /// Rows returned by the compose shared function; each row's PriceComparisonValues is
        /// indexed by the position of the pricelist in the returned id list, which the grid columns
        /// rely on.
        /// </summary>
        private PriceComparisonCompositionRowCollection _composition;
        private List<PriceComparisonProductRow> _productComparisonRows;
        private string _currentView;
        /// <summary>
        /// Ids the user has chosen and that are stored in user settings; this list is what is sent
        /// to the compose shared function.
        /// </summary>
        private List<Int32> _selectedPricelistIds;
        /// <summary>
        /// Ids the compose shared function actually returned; null until the first compose, in
        /// which case RefreshGridContext falls back to _selectedPricelistIds.
        /// </summary>
        private List<Int32> _shownPricelistIds;
        /// <summary>
        /// Null means no reference, which hides every difference column through
        /// DifferenceColumnsVisible; it is also reset to null when the compose result no longer
        /// contains it.
        /// </summary>
        private Int32? _referencePricelistId;
        private NorrorelFilterDropdownContext _compositionFilterDropdownContext;
        private NorrorelFilter<PriceComparisonCompositionRow> _compositionFilter;
        /// <summary>
        /// Both filter names start as the All entries; the constructor overwrites them with its
        /// arguments.
        /// </summary>
        private string _materialViewName = BestmixRecipeFilterMaterials.All.Name;
        private string _materialAvailabilityName = BestmixFormulaViewAvailability.All.Name;
        /// <summary>
        /// Keys into the dropdown's SelectedFilterValues; they are only set in
        /// CreateCompositionFilterContext, and the filter handlers index with them.
        /// </summary>
        private NorrorelEnum _materialViewToken;
        private NorrorelEnum _materialAvailabilityToken;
        private NorrorelMenuItemCollection _compositionButtons;
        /// <summary>
        /// Stays false until the grids are first built in OnInitialized; until then both filter
        /// handlers return without doing anything.
        /// </summary>
        private Boolean _initialized;
        /// <summary>
        /// When true, the contribution option, the reference pricelist and the selected ids are not
        /// written to user settings, and SetReferencePricelist changes nothing; the tab index is
        /// still saved on deactivation.
        /// </summary>
        private Boolean _isViewMode;

        public NorrorelFormContext<PriceComparisonDataViewModel> OptionContributionFormContext
        {
            get
            {
                return _optionContributionFormContext;
            }
            set
            {
                if (Equals(_optionContributionFormContext, value))
                {
                    return;
                }
                _optionContributionFormContext = value;
                OnPropertyChanged(nameof(OptionContributionFormContext));
            }
        }

        public NorrorelGridContext<PriceComparisonCompositionRow> ContributionComparisonGridContext
        {
            get
            {
                return _contributionComparisonGridContext;
            }
            set
            {
                if (Equals(_contributionComparisonGridContext, value))
                {
                    return;
                }
                _contributionComparisonGridContext = value;
                OnPropertyChanged(nameof(ContributionComparisonGridContext));
            }
        }

        public NorrorelGridContext<PriceComparisonCompositionRow> PriceComparisonGridContext
        {
            get
            {
                return _priceComparisonGridContext;
            }
            set
            {
                if (Equals(_priceComparisonGridContext, value))
                {
                    return;
                }
                _priceComparisonGridContext = value;
                OnPropertyChanged(nameof(PriceComparisonGridContext));
            }
        }

        public NorrorelGridContext<PriceComparisonProductRow> ProductGridContext
        {
            get
            {
                return _productGridContext;
            }
            set
            {
                if (Equals(_productGridContext, value))
                {
                    return;
                }
                _productGridContext = value;
                OnPropertyChanged(nameof(ProductGridContext));
            }
        }

        public NorrorelFilter<PriceComparisonCompositionRow> ShowCompositionFilter
        {
            get
            {
                return _showCompositionFilter;
            }
            set
            {
                if (Equals(_showCompositionFilter, value))
                {
                    return;
                }
                _showCompositionFilter = value;
                OnPropertyChanged(nameof(ShowCompositionFilter));
            }
        }

        public override NorrorelImage Image
        {
            get
            {
                return BestmixImage.PriceComparison;
            }
        }

        public Formula Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                if (Equals(_entity, value))
                {
                    return;
                }
                _entity = value;
                // The four user-setting key properties are computed from the runtime type of
                // Entity, so a new entity raises change notifications under their names as well as
                // for Entity itself.
                OnPropertyChanged(nameof(_userSettingsPricelistIds));
                OnPropertyChanged(nameof(_userSettingsReferencePricelistId));
                OnPropertyChanged(nameof(_userSettingsContributionOptionName));
                OnPropertyChanged(nameof(_userSettingsSelectedTabId));
                OnPropertyChanged(nameof(Entity));
            }
        }

        public string ContributionOptionName
        {
            get
            {
                return _contributionOptionName;
            }
            set
            {
                if (String.Equals(_contributionOptionName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _contributionOptionName = value;
                OnPropertyChanged(nameof(ContributionOptionName));
            }
        }

        /// <summary>
        /// Read by the WithDynamicIsVisible delegates of every difference column in all three
        /// grids, so clearing the reference hides them all.
        /// </summary>
        public bool DifferenceColumnsVisible => _referencePricelistId != null;

        public Int32 SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                if (_selectedTabIndex == value)
                {
                    return;
                }
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public PriceComparisonCompositionRowCollection Composition
        {
            get
            {
                return _composition;
            }
            set
            {
                if (Equals(_composition, value))
                {
                    return;
                }
                _composition = value;
                OnPropertyChanged(nameof(Composition));
            }
        }

        public List<PriceComparisonProductRow> ProductComparisonRows
        {
            get
            {
                return _productComparisonRows;
            }
            private set
            {
                if (Equals(_productComparisonRows, value))
                {
                    return;
                }
                _productComparisonRows = value;
                OnPropertyChanged(nameof(ProductComparisonRows));
            }
        }

        public string CurrentView
        {
            get
            {
                return _currentView;
            }
            set
            {
                if (String.Equals(_currentView, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
            }
        }
        /// <summary>
        /// Explicit interface implementation that exposes the base class's Views dictionary through
        /// ICanHaveMultipleViews.
        /// </summary>
        IDictionary<Object, Object> ICanHaveMultipleViews.Views => base.Views;

        /// <summary>
        /// Ration entities use the ration keys; every other entity, including Recipe, Product and a
        /// null Entity, uses the recipe keys.
        /// </summary>
        private string _userSettingsPricelistIds =>
            Entity is Ration
                ? UserSettingKey.UserSettingsRation_PriceComparisonPricelistIds.Name
                : UserSettingKey.UserSettingsRecipe_PriceComparisonPricelistIds.Name;

        private string _userSettingsReferencePricelistId =>
            Entity is Ration
                ? UserSettingKey.UserSettingsRation_PriceComparisonReferencePricelistId.Name
                : UserSettingKey.UserSettingsRecipe_PriceComparisonReferencePricelistId.Name;

        private string _userSettingsContributionOptionName =>
            Entity is Ration
                ? UserSettingKey.UserSettingsRation_PriceComparisonContributionOptionName.Name
                : UserSettingKey.UserSettingsRecipe_PriceComparisonContributionOptionName.Name;

        private string _userSettingsSelectedTabId =>
            Entity is Ration
                ? UserSettingKey.UserSettingsRation_PriceComparisonTabId.Name
                : UserSettingKey.UserSettingsRecipe_PriceComparisonTabId.Name;

        public NorrorelFilterDropdownContext CompositionFilterDropdownContext
        {
            get
            {
                return _compositionFilterDropdownContext;
            }
            private set
            {
                if (Equals(_compositionFilterDropdownContext, value))
                {
                    return;
                }
                _compositionFilterDropdownContext = value;
                OnPropertyChanged(nameof(CompositionFilterDropdownContext));
            }
        }

        public NorrorelFilter<PriceComparisonCompositionRow> CompositionFilter
        {
            get
            {
                return _compositionFilter;
            }
            private set
            {
                if (Equals(_compositionFilter, value))
                {
                    return;
                }
                _compositionFilter = value;
                OnPropertyChanged(nameof(CompositionFilter));
            }
        }

        public string MaterialViewName
        {
            get
            {
                return _materialViewName;
            }
            set
            {
                if (String.Equals(_materialViewName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _materialViewName = value;
                OnPropertyChanged(nameof(MaterialViewName));
            }
        }

        public string MaterialAvailabilityName
        {
            get
            {
                return _materialAvailabilityName;
            }
            set
            {
                if (String.Equals(_materialAvailabilityName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _materialAvailabilityName = value;
                OnPropertyChanged(nameof(MaterialAvailabilityName));
            }
        }

        public NorrorelEnum MaterialViewToken
        {
            get
            {
                return _materialViewToken;
            }
            private set
            {
                if (Equals(_materialViewToken, value))
                {
                    return;
                }
                _materialViewToken = value;
                OnPropertyChanged(nameof(MaterialViewToken));
            }
        }

        public NorrorelEnum MaterialAvailabilityToken
        {
            get
            {
                return _materialAvailabilityToken;
            }
            private set
            {
                if (Equals(_materialAvailabilityToken, value))
                {
                    return;
                }
                _materialAvailabilityToken = value;
                OnPropertyChanged(nameof(MaterialAvailabilityToken));
            }
        }

        public NorrorelMenuItemCollection CompositionButtons
        {
            get
            {
                return _compositionButtons;
            }
            set
            {
                if (Equals(_compositionButtons, value))
                {
                    return;
                }
                _compositionButtons = value;
                OnPropertyChanged(nameof(CompositionButtons));
            }
        }

        private Boolean Initialized
        {
            get
            {
                return _initialized;
            }
            set
            {
                if (_initialized == value)
                {
                    return;
                }
                _initialized = value;
                OnPropertyChanged(nameof(Initialized));
            }
        }

        public Boolean IsViewMode
        {
            get
            {
                return _isViewMode;
            }
            set
            {
                if (_isViewMode == value)
                {
                    return;
                }
                _isViewMode = value;
                OnPropertyChanged(nameof(IsViewMode));
            }
        }

        /// <summary>
        /// Only stores the arguments; settings, rows and grids are loaded later in OnInitialized.
        /// Entity is set through its property, so its change notifications are raised here too.
        /// </summary>
        public PriceComparisonDataViewModel(Formula formula,
                                            Product linkedActiveProduct,
                                            Int32 compositionDecimals,
                                            Int32 priceValuesDecimals,
                                            String materialViewName,
                                            String materialAvailabilityName)
        {
            Entity = formula;
            _linkedActiveProduct = linkedActiveProduct;
            _compositionDecimals = compositionDecimals;
            _priceValuesDecimals = priceValuesDecimals;
            // ClientContext comes from the base class and must already be available during
            // construction.
            _applicationSettings = new ApplicationSettings(ClientContext);
            MaterialViewName = materialViewName;
            MaterialAvailabilityName = materialAvailabilityName;
        }

        /// <summary>
        /// Order matters: the selected ids are loaded and possibly seeded first, then the
        /// reference, contribution option and tab are read, the form and grids are built, and only
        /// then is Initialized set so that ApplyFiltering actually applies the filters.
        /// </summary>
        public override async Task OnInitialized()
        {
            // Stored ids are used only when the user may add pricelists; otherwise the list starts
            // empty. A stored value of [3,7] gives [3,7], and a null deserialization result falls
            // back to an empty list.
            _selectedPricelistIds = CanAddPricelists()
                ? UserSettingsService.Data.GetValueForKey(_userSettingsPricelistIds).FromJson<List<Int32>>() ?? new List<Int32>()
                : new List<Int32>();
            // With nothing selected, the formula's own pricelist becomes the only selection and
            // the reference; for example, an empty list and a current pricelist of 12 give [12]
            // with reference 12.
            var currentPriceList = GetCurrentPricelist(Entity);
            if (!_selectedPricelistIds.Any() && currentPriceList != null)
            {
                AddSelectedPricelists(new List<Int32> {currentPriceList.Value});
                SetReferencePricelist(currentPriceList.Value);
            }
            // Read after the seeding step, because SetReferencePricelist writes the same setting
            // key that is read here.
            _referencePricelistId = UserSettingsService.Data.GetValueForKey(_userSettingsReferencePricelistId).FromJson<Int32?>();
            // With no stored option, contributions start in the Percentual mode.
            ContributionOptionName = UserSettingsService.Data.GetValueForKey(_userSettingsContributionOptionName) ?? BestmixContribution.Percentual.Name;
            SelectedTabIndex = UserSettingsService.Data.GetValueForKey(_userSettingsSelectedTabId).FromJson<Int32?>() ?? 0;
            CreateAndSetOptionFormContext();
            await CreateAndSetComparisonGridContexts();
            Initialized = true;
            // Runs after Initialized is set. It passes the current names, so both handlers skip
            // their dropdown-sync branch, which needs CompositionButtons, and only rebuild
            // CompositionFilter.
            await ApplyFiltering();
        }

        /// <summary>
        /// Persists the tab index every time the view is deactivated, whether or not it is closing
        /// and even in view mode.
        /// </summary>
        public override Task OnDeactivated(Boolean close)
        {
            UserSettingsService.Data.SetValueForKey(_userSettingsSelectedTabId, SelectedTabIndex.ToJson());
            return base.OnDeactivated(close);
        }

        /// <summary>
        /// False builds a filter that keeps only rows with IsFixedRow; true leaves
        /// ShowCompositionFilter null. Either way CompositionFilter is rebuilt so the grids pick up
        /// the change.
        /// </summary>
        public void UpdateShowCompositionFilter(Boolean showComposition)
        {
            ShowCompositionFilter = showComposition ? null : new NorrorelFilter<PriceComparisonCompositionRow>(c => c.IsFixedRow, NorrorelFilterOperator.Equal, true);
            ApplyCompositionFilters();
        }

        /// <summary>
        /// A ration formulated as a concentrate prefers its concentrate pricelist and falls back to
        /// the normal ingredient pricelist; for example, concentrate id null and ingredient id 4
        /// give 4. Every other formula returns IngredientPricelistId, which may be null.
        /// </summary>
        private Int32? GetCurrentPricelist(Formula formula)
        {
            var ration = formula as Ration;
            if (ration != null && ration.FormulateAsConcentrate)
            {
                return ration.ConcentrateIngredientPricelistId ?? ration.IngredientPricelistId;
            }
            return formula.IngredientPricelistId;
        }

        /// <summary>
        /// Writes the option onto every comparison value of every row, so Composition must already
        /// be set. The write to user settings is skipped in view mode.
        /// </summary>
        private void SetContributionOption(String contributionOptionName)
        {
            Composition.ForEach(x => x.PriceComparisonValues.ForEach(y => y.ContributionTypeName = contributionOptionName));
            if (IsViewMode)
            {
                return;
            }
            UserSettingsService.Data.SetValueForKey(_userSettingsContributionOptionName, contributionOptionName);
        }

        /// <summary>
        /// Called when pricelists are picked in the add flyout: their ids are merged into the
        /// selection and stored, then the rows and grids are composed again.
        /// </summary>
        private async Task IngredientPricelistChanged(IEnumerable<IListObject> ingredientPricelists)
        {
            AddSelectedPricelists(ingredientPricelists.Select(x => x.Id));
            await CreateAndSetComparisonGridContexts();
        }

        /// <summary>
        /// Builds a one-field form over this view model. The contribution lookup callback sets the
        /// property and pushes the option onto all comparison values, then reports success by
        /// returning true.
        /// </summary>
        private void CreateAndSetOptionFormContext()
        {
            var formContext = new NorrorelFormContext<PriceComparisonDataViewModel>
            {
                Entity = this
            };
            formContext.AddFieldEnumLookup(BestmixToken.UiLabel_Contribution,
                                           x => x.ContributionOptionName,
                                           BestmixContribution.GetAll(),
                                           arg =>
                                           {
                                               ContributionOptionName = arg;
                                               SetContributionOption(arg);
                                               return Task.FromResult(true);
                                           },
                                           DisplayWidth._150);
            OptionContributionFormContext = formContext;
        }

        /// <summary>
        /// Starts the full compose-and-build on the thread pool and returns immediately without
        /// waiting for it.
        /// </summary>
        public void RefreshPriceComparison()
        {
            Task.Run(async () =>
            {
                await CreateAndSetComparisonGridContexts();
            });
        }

        /// <summary>
        /// Rebuilds only the grid contexts from the existing Composition and ProductComparisonRows,
        /// without calling the compose shared function; it uses the last returned ids, or the
        /// selection if no compose has run yet.
        /// </summary>
        public async Task RefreshGridContext()
        {
            var pricelistIds = _shownPricelistIds ?? _selectedPricelistIds;
            ContributionComparisonGridContext = await CreateComparisonGridContext(true, false, pricelistIds);
            PriceComparisonGridContext = await CreateComparisonGridContext(false, true, pricelistIds);
            ProductGridContext = CreateProductGridContext();
        }

        /// <summary>
        /// Full refresh: the reference id and the selected ids go to the compose shared function,
        /// and its JSON result supplies the ids actually used and the rows. The product rows,
        /// contribution option, grids and show-composition filter are then rebuilt from that
        /// result.
        /// </summary>
        public async Task CreateAndSetComparisonGridContexts()
        {
            var jsonArg = new FunctionArgument()
                .WithInt(_referencePricelistId)
                .WithIntList(_selectedPricelistIds);
            var ret = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaComposePriceComparisonRows, Entity, jsonArg);
            var arg = ret.Result.Json.FromJson<FormulaPriceComparisonRowsArg>();
            _shownPricelistIds = arg.IngredientPricelistIds;
            // Only the in-memory reference is cleared here; the stored reference setting keeps its
            // old value. For example, reference 9 with returned ids [5,2] clears the reference and
            // hides the difference columns.
            if (_referencePricelistId != null && !arg.IngredientPricelistIds.Contains((Int32) _referencePricelistId))
            {
                _referencePricelistId = null;
            }
            Composition = arg.PriceComparisonCompositionRowCollection;
            ProductComparisonRows = await CreateProductComparisonRows(arg.IngredientPricelistIds, arg.PriceComparisonCompositionRowCollection);
            // Rows freshly returned by the shared function get the current contribution option
            // before the grids are built over them.
            SetContributionOption(ContributionOptionName);
            ContributionComparisonGridContext = await CreateComparisonGridContext(true, false, arg.IngredientPricelistIds);
            PriceComparisonGridContext = await CreateComparisonGridContext(false, true, arg.IngredientPricelistIds);
            ProductGridContext = CreateProductGridContext();
            // Read from the recipe show-composition key whatever the entity type; a missing value
            // means the composition is shown.
            var showComposition = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_PriceComparisonShowComposition.Name)?.FromJson<Boolean>() ?? true;
            UpdateShowCompositionFilter(showComposition);
        }

        /// <summary>
        /// Assembles the toolbar. The add-pricelist flyout button is offered only when
        /// CanAddPricelists is true, and the composition filter button is always added. The filter
        /// handlers look up the first filter button in CompositionButtons, so this must run before
        /// a filter value actually changes after initialization.
        /// </summary>
        public async Task CreateButtons()
        {
            var buttons = new NorrorelMenuItemCollection();
            if (CanAddPricelists())
            {
                var searchIngredientPricelistsViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredientPricelist>();
                // The flyout lists only pricelists that match the entity's customer filter and
                // that the user can read.
                searchIngredientPricelistsViewModel.Filter = new NorrorelFilter<ListIngredientPricelist>(NorrorelBooleanOperator.None, CommonFilters.CreateBaseAndSpecificCustomerFilter<ListIngredientPricelist>(Entity, true),
                                                                                                       new NorrorelFilter<ListIngredientPricelist>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true));
                searchIngredientPricelistsViewModel.EntitiesSelected += async (sender, args) =>
                {
                    await IngredientPricelistChanged(args.Entities);
                };
                var flyoutButton = NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddIngredientPriceList, searchIngredientPricelistsViewModel);
                buttons.Add(flyoutButton);
            }
            await CreateCompositionFilterContext();
            var compositionFilterButton = new NorrorelMenuFilterButton(CompositionFilterDropdownContext, null);
            // Notifies the button's filter context so that it reflects the preselected values
            // straight away.
            compositionFilterButton.Filtercontext.FilterEdited();
            buttons.Add(compositionFilterButton);
            CompositionButtons = buttons;
        }

        /// <summary>
        /// Builds the dropdown once; later calls keep the existing context and its selections. It
        /// has two check groups, material view and availability, each preselected with the current
        /// name and defaulting to All.
        /// </summary>
        private Task CreateCompositionFilterContext()
        {
            if (CompositionFilterDropdownContext == null)
            {
                var filterDropDownContext = new NorrorelFilterDropdownContext();
                filterDropDownContext.AddEnumFilterCheckFieldsOr(BestmixRecipeFilterMaterials.GetAll(),
                                                                 BestmixRecipeFilterMaterials.GetByName(MaterialViewName),
                                                                 BestmixToken.UiLabel_FormulaMaterialView,
                                                                 OnMaterialViewFilterFieldEdited);
                filterDropDownContext.AddEnumFilterCheckFieldsOr(BestmixFormulaViewAvailability.GetAll(),
                                                                 BestmixFormulaViewAvailability.GetByName(MaterialAvailabilityName),
                                                                 BestmixToken.UiLabel_FormulaAvailabilityView,
                                                                 OnAvailabilityFilterFieldEdited);
                filterDropDownContext.DefaultFilterValues = new HashSet<NorrorelEnum>
                                                            {
                                                                BestmixRecipeFilterMaterials.All,
                                                                BestmixFormulaViewAvailability.All
                                                            };
                // These tokens must be set before SelectedFilterValues is keyed with them, both
                // here and in the handlers.
                MaterialViewToken = BestmixToken.UiLabel_FormulaMaterialView;
                MaterialAvailabilityToken = BestmixToken.UiLabel_FormulaAvailabilityView;
                filterDropDownContext.SelectedFilterValues.Add(MaterialViewToken, new HashSet<String>());
                filterDropDownContext.SelectedFilterValues.Add(MaterialAvailabilityToken, new HashSet<String>());
                filterDropDownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);
                filterDropDownContext.SelectedFilterValues[MaterialAvailabilityToken].Add(MaterialAvailabilityName);
                CompositionFilterDropdownContext = filterDropDownContext;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Applies material first and then availability; each handler rebuilds CompositionFilter,
        /// so the second rebuild includes both current names. The material handler also clears the
        /// entity's always-show state.
        /// </summary>
        private async Task ApplyFiltering()
        {
            await OnMaterialViewFilterFieldEdited(new FilterArgs(MaterialViewName, null));
            await OnAvailabilityFilterFieldEdited(new FilterArgs(MaterialAvailabilityName, null));
        }

        /// <summary>
        /// Ignored before initialization. When the chosen value differs from the current name, the
        /// dropdown selection is replaced by that single value and the filter button is notified.
        /// CompositionFilter is then rebuilt in either case.
        /// </summary>
        private Task OnAvailabilityFilterFieldEdited(FilterArgs arg)
        {
            if (Initialized)
            {
                var localValue = arg.FilterFieldName;
                if (localValue != MaterialAvailabilityName)
                {
                    MaterialAvailabilityName = localValue;
                    CompositionFilterDropdownContext.SelectedFilterValues[MaterialAvailabilityToken].Clear();
                    CompositionFilterDropdownContext.SelectedFilterValues[MaterialAvailabilityToken].Add(MaterialAvailabilityName);
                    CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
                }
                MaterialAvailabilityName = localValue;
                ApplyCompositionFilters();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same flow as the availability handler, but it also calls Entity.ClearAlwaysShow before
        /// rebuilding CompositionFilter.
        /// </summary>
        private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
        {
            if (Initialized)
            {
                var localValue = arg.FilterFieldName;
                if (localValue != MaterialViewName)
                {
                    MaterialViewName = localValue;
                    CompositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
                    CompositionFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);
                    CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
                }
                MaterialViewName = localValue;
                Entity.ClearAlwaysShow();
                ApplyCompositionFilters();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Combines three parts: a material part, an availability part and ShowCompositionFilter.
        /// Each non-empty part also lets fixed rows through. Example: material Rejected,
        /// availability All and showComposition false give rejected-or-fixed rows, an empty
        /// availability part, and a fixed-rows-only part.
        /// </summary>
        private void ApplyCompositionFilters()
        {
            var materialFilter = new NorrorelFilter<PriceComparisonCompositionRow>();
            // Names other than InComposition and Rejected, such as All, leave materialFilter with
            // no fields.
            if (MaterialViewName == BestmixRecipeFilterMaterials.InComposition.Name)
            {
                materialFilter.AddFilterField(NorrorelBooleanOperator.None, x => x.CompositionValue.InComposition, NorrorelFilterOperator.Equal, true);
                materialFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsFixedRow, NorrorelFilterOperator.Equal, true);
            }
            else if (MaterialViewName == BestmixRecipeFilterMaterials.Rejected.Name)
            {
                materialFilter.AddFilterField(NorrorelBooleanOperator.None, x => x.CompositionValue.Rejected, NorrorelFilterOperator.Equal, true);
                materialFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsFixedRow, NorrorelFilterOperator.Equal, true);
            }
            var availabilityFilter = new NorrorelFilter<PriceComparisonCompositionRow>();
            if (MaterialAvailabilityName == BestmixFormulaViewAvailability.Available.Name)
            {
                // The availability filter compares a stored flag rather than computing
                // availability, so the flag is refreshed on every row first. A null Composition
                // skips the refresh.
                Composition?.ForEach(row => { row.CurrentRowAndParentsAreAvailable = RowAndParentsAreAvailable(row); });
                availabilityFilter.AddFilterField(NorrorelBooleanOperator.None, x => x.CurrentRowAndParentsAreAvailable, NorrorelFilterOperator.Equal, true);
                availabilityFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.IsFixedRow, NorrorelFilterOperator.Equal, true);
            }
            CompositionFilter = new NorrorelFilter<PriceComparisonCompositionRow>(NorrorelBooleanOperator.None, materialFilter, availabilityFilter, ShowCompositionFilter);
        }

        /// <summary>
        /// Rows without a material constraint count as available and stop the walk up the
        /// hierarchy. Otherwise a row is available only if it and each constrained ancestor are;
        /// for example, an available child under an unavailable parent gives false.
        /// </summary>
        private Boolean RowAndParentsAreAvailable(PriceComparisonCompositionRow row)
        {
            if (row.MaterialConstraint == null)
            {
                return true;
            }
            if (row.ParentHierarchicalKey != null)
            {
                // Single throws if no row or more than one row has the parent's key, so every
                // ParentHierarchicalKey must match exactly one row in Composition.
                var parent = Composition.Single(x => x.HierarchicalKey == row.ParentHierarchicalKey);
                return RowAndParentsAreAvailable(parent) && row.MaterialConstraint.ActualAvailable;
            }
            return row.MaterialConstraint.ActualAvailable;
        }

        /// <summary>
        /// Compares the entity's display-type override with the OnBatchWeight name; the result
        /// picks the batch labels over the percentage and amount labels.
        /// </summary>
        private Boolean IsToBatchWeight()
        {
            return Entity.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name;
        }

        /// <summary>
        /// Builds one hierarchical comparison grid. Fixed descriptive and amount columns sit in an
        /// unnamed fixed band, followed by one band per readable pricelist. Price columns come
        /// first, then contribution and difference columns depending on the two flags and on which
        /// pricelist is the reference. Items and the fixed filter are read through delegates, and
        /// expand and collapse entries are added to the context menu.
        /// </summary>
        private async Task<NorrorelGridContext<PriceComparisonCompositionRow>> CreateComparisonGridContext(Boolean addContributionComparison, Boolean addPriceComparison, List<Int32> pricelistIds)
        {
            var onBatchWeightEntity = IsToBatchWeight();
            NorrorelUserSettingKey userSettingKey;
            // The user-setting key depends on the entity type and the grid kind;
            // addContributionComparison false selects the prices grid key. Any other entity type
            // throws ArgumentException.
            if (Entity is Recipe)
            {
                if (addContributionComparison)
                {
                    userSettingKey = UserSettingKey.Recipe_PriceComparison_ContributionsGrid;
                }
                else
                {
                    userSettingKey = UserSettingKey.Recipe_PriceComparison_PricesGrid;
                }
            }
            else if (Entity is Ration)
            {
                if (addContributionComparison)
                {
                    userSettingKey = UserSettingKey.Ration_PriceComparison_ContributionsGrid;
                }
                else
                {
                    userSettingKey = UserSettingKey.Ration_PriceComparison_PricesGrid;
                }
            }
            else if (Entity is Product)
            {
                if (addContributionComparison)
                {
                    userSettingKey = UserSettingKey.Product_PriceComparison_ContributionsGrid;
                }
                else
                {
                    userSettingKey = UserSettingKey.Product_PriceComparison_PricesGrid;
                }
            }
            else
            {
                throw new ArgumentException();
            }
            var userSetting = UserSettingsService.Controls.GetOrCreateUserSetting(userSettingKey);
            var ctx = new NorrorelGridContext<PriceComparisonCompositionRow>
            {
                ShowAutoFilterRow = false,
                IsHierarchical = true,
                DynamicFixedFilter = () => CompositionFilter,
                DynamicItems = () => Composition,
                UserSettings = userSetting,
                CustomSortHandler = new BestmixFixedItemsSortHandler(),
            };
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithDecorator<PriceComparisonCompositionRow>(x => DecorationHelper.ValueDecoratingCode(x.CurrentRow?.Image));
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version);
            if (this._applicationSettings.UseRecipeStatuses || this._applicationSettings.UseStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.StatusDescription).WithIsVisible(false);
            }
            // Only one amount variant is added: concentrate amount for concentrate formulation,
            // absolute weight plus dry-matter weight with the unit in the header for absolute
            // compositions, and otherwise percentage or batch.
            if (Entity.FormulateAsConcentrate)
            {
                ctx.AddFieldNumeric(onBatchWeightEntity ? BestmixToken.Field_BatchConcentrate : BestmixToken.Field_AmountConcentrate, x => x.VisualAmountPercentageConcentrate, false, _compositionDecimals);
            }
            else if (Entity.HasAbsoluteComposition)
            {
                // The unit text falls back to an empty string when there is no unit system or
                // composition unit.
                var unit = new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? String.Empty;
                ctx.AddFieldNumeric(Entity is Ration ? BestmixToken.Field_Weight_Unit.WithParams(unit) : BestmixToken.Field_IngoingWeight_Unit.WithParams(unit), x => x.VisualAmountAbsolute, false, _compositionDecimals);
                ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(unit), x => x.VisualAmountAbsoluteDM, false, _compositionDecimals);
            }
            else
            {
                ctx.AddFieldNumeric(onBatchWeightEntity ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.VisualAmount, false, _compositionDecimals);
            }
            ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
            var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
                            .WithIsFixed(true);
            // Runs before any pricelist field exists, so only the descriptive and amount columns
            // move into the fixed unnamed band.
            ctx.GridFields.ForEach(x => x.Band = emptyBand);
            ctx.GridBands.Add(emptyBand);
            // Keeps only pricelists in pricelistIds that the user can read, then sorts them by
            // their position in pricelistIds, so the band order follows the id order.
            var ingredientPricelists = (await ApiClient.GetListObjects<ListIngredientPricelist>())
                                       .Where(x => pricelistIds.Contains(x.Id) && x.HasReadPermission)
                                       .ToList();
            ingredientPricelists = ingredientPricelists.OrderBy(p => pricelistIds.IndexOf(p.Id)).ToList();
            // Counts the bands added so far and serves as the index into each row's
            // PriceComparisonValues for this band's columns.
            var pricelistIndex = 0;
            foreach (var pricelist in ingredientPricelists)
            {
                var token = NorrorelTranslateToken.FromText(ingredientPricelists.First(x => x.Id == pricelist.Id).DisplayValue);
                NorrorelGridBand band;
                // The reference band shows the reference image and has no header buttons. Every
                // other band gets buttons to make it the reference or to remove it. The band Tag
                // carries the pricelist id, which both handlers cast back to Int32.
                if (pricelist.Id == _referencePricelistId)
                {
                    band = new NorrorelGridBand(token, BestmixImage.Reference)
                           .WithTag(pricelist.Id);
                }
                else
                {
                    band = new NorrorelGridBand(token)
                           .WithTag(pricelist.Id);
                    var headerButtons = new NorrorelMenuItemCollection();
                    headerButtons.Add(new NorrorelMenuButton(BestmixToken.Button_SetIngredientPricelistAsReference,
                                                          BestmixImage.Reference,
                                                          CommandBuilder.CreateAsync(async () => await SetReferencePricelistColumn(band)),
                                                          () => true));
                    headerButtons.Add(new NorrorelMenuButton(BestmixToken.Button_RemoveIngredientPricelist,
                                                          NorrorelImage.IgnoreValue,
                                                          CommandBuilder.CreateAsync(async () => await RemovePricelistColumns(band)),
                                                          () => true));
                    band.HeaderButtons = headerButtons;
                }
                band.WithHasDynamicUserSetting(pricelist.Code, pricelist.CustomerId);
                // The lambdas below run later, when the grid reads values, so they capture this
                // per-iteration copy; capturing pricelistIndex itself would give every band its
                // final value.
                var tempCounter = pricelistIndex;
                ctx.AddFieldNumeric(token,
                                    x => x.PriceComparisonValues[tempCounter].Price,
                                    false,
                                    _priceValuesDecimals)
                    .WithDecorator<PriceComparisonCompositionRow>(x =>
                    {
                        if (x.CurrentRow.IsProduct && x.CurrentRow.IsPriceOverlay)
                        {
                            return Entity.HasCustomer
                                       ? DecorationHelper.ValueDecoratingCode(BestmixImage.Customer, BestmixToken.Tooltip_IngredientCustomerOverlayWithParams.WithParams(Entity.DescriptionOrNoDescription))
                                       : DecorationHelper.ValueDecoratingCode(BestmixImage.Product, BestmixToken.Tooltip_ProductPriceOverlay);
                        }
                        if (x.CurrentRow.IsRecipe && x.CurrentRow.IsPriceOverlay)
                        {
                            return DecorationHelper.ValueDecoratingCode(BestmixImage.Recipe, BestmixToken.Tooltip_RecipePriceOverlay);
                        }
                        return null;
                    }).WithIsSortable(true)
                    .WithHasDynamicUserSetting(band.SerializationName, pricelist.DisplayValue)
                    .WithBand(band);
                // Only the contributions grid shows a contribution column, and it does so in every
                // band, including the reference band.
                if (addContributionComparison)
                {
                    ctx.AddFieldNumeric(BestmixToken.Field_Contribution,
                                        x => x.PriceComparisonValues[tempCounter].Contribution,
                                        false,
                                        _priceValuesDecimals).WithIsSortable(true).WithHasDynamicUserSetting(band.SerializationName, (String) BestmixToken.Field_Contribution)
                        .WithBand(band);
                }
                // Difference columns are added only to non-reference bands. The contributions grid
                // uses the contribution differences and the prices grid uses the price
                // differences. Example: ids [5,9,2] with reference 9 give the contributions grid
                // four columns in bands 5 and 2 but only price and contribution in band 9.
                if (pricelist.Id != _referencePricelistId)
                {
                    if (addContributionComparison)
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                                            x => x.PriceComparisonValues[tempCounter].Difference,
                                            false,
                                            _priceValuesDecimals).WithIsSortable(true).WithHasDynamicUserSetting(band.SerializationName, (String) BestmixToken.Field_Difference)
                            .WithBand(band).WithDynamicIsVisible(() => DifferenceColumnsVisible);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                                            x => x.PriceComparisonValues[tempCounter].PercentualDifference,
                                            false,
                                            2).WithIsSortable(true).WithHasDynamicUserSetting(band.SerializationName, (String) BestmixToken.Field_DifferencePerc)
                            .WithBand(band).WithDynamicIsVisible(() => DifferenceColumnsVisible);
                    }
                    if (addPriceComparison)
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_Difference,
                                            x => x.PriceComparisonValues[tempCounter].DifferencePrice,
                                            false,
                                            _priceValuesDecimals).WithIsSortable(true).WithHasDynamicUserSetting(band.SerializationName, (String) BestmixToken.Field_Difference)
                            .WithBand(band).WithDynamicIsVisible(() => DifferenceColumnsVisible);
                        ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc,
                                            x => x.PriceComparisonValues[tempCounter].PercentualDifferencePrice,
                                            false,
                                            2).WithIsSortable(true).WithHasDynamicUserSetting(band.SerializationName, (String) BestmixToken.Field_DifferencePerc)
                            .WithBand(band).WithDynamicIsVisible(() => DifferenceColumnsVisible);
                    }
                }
                ctx.GridBands.Add(band);
                pricelistIndex++;
            }
            // The expand and collapse commands act on the grid context built here.
            var contextMenuItems = new NorrorelMenuItemCollection();
            contextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_Expand, BestmixImage.ExpandAll, CommandBuilder.CreateAsync(async () => await ExpandAll(ctx)), () => true));
            contextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_Collapse, BestmixImage.CollapseAll, CommandBuilder.CreateAsync(async () => await CollapseAll(ctx)), () => true));
            ctx.ContextMenuItems = contextMenuItems;
            return ctx;
        }

        /// <summary>
        /// Returns null when the product comparison is hidden. Otherwise it builds one row per
        /// returned pricelist id, pairing the formula's total price (read at the same index in the
        /// price row) with the linked product's recalculated price.
        /// </summary>
        private async Task<List<PriceComparisonProductRow>> CreateProductComparisonRows(List<Int32> ingredientPricelistIds, PriceComparisonCompositionRowCollection comparisonCompositionRows)
        {
            if (!ProductComparisonShouldBeShown())
            {
                return null;
            }
            // The total price row is looked up by its fixed hierarchical key, using the
            // concentrate price row for a ration with a concentrate recipe. If that row is
            // missing, every Price is null.
            var comparisonCompositionPriceRow = IsRationWithConcentrate()
                                                    ? comparisonCompositionRows.FirstOrDefault(x => x.HierarchicalKey == "PriceConcentrateRow")
                                                    : comparisonCompositionRows.FirstOrDefault(x => x.HierarchicalKey == "PriceRow");
            var productPrices = await CalculateProductPrices(ingredientPricelistIds);
            return ingredientPricelistIds.Select((ingredientPriceListId, index) => new PriceComparisonProductRow
                                                                                   {
                                                                                       Pricelist = ApiClient.ListObjectCache.Get<ListIngredientPricelist>(ingredientPriceListId),
                                                                                       Price = comparisonCompositionPriceRow?.PriceComparisonValues?[index]?.Price,
                                                                                       ProductPrice = productPrices.GetValueForKey(ingredientPriceListId)
                                                                                   })
                                         .ToList();
        }

        /// <summary>
        /// For each pricelist id in turn, the shared function sets that pricelist as an override on
        /// the object returned by Clone, and the product's on-top total price is then read. A
        /// visual value that is not a double is stored as null.
        /// </summary>
        private async Task<Dictionary<Int32, Double?>> CalculateProductPrices(List<Int32> ingredientPricelistIds)
        {
            var activeProduct = _linkedActiveProduct;
            var result = new Dictionary<Int32, Double?>();
            activeProduct = activeProduct.Clone();
            foreach (var ingredientPricelistId in ingredientPricelistIds)
            {
                await ExecuteSharedFunction(SharedFunction.FormulaSetIngredientPricelistOverride, activeProduct, new FunctionArgument().WithInt(ingredientPricelistId));
                var totalPrice = activeProduct.VisualTotalPriceOnProductOnTop.VisualValue as Double?;
                // Dictionary.Add throws ArgumentException on a repeated key, so the id list must
                // not contain duplicates.
                result.Add(ingredientPricelistId, totalPrice);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the product comparison is hidden. Otherwise it builds a flat grid with
        /// price, product price and difference columns over ProductComparisonRows. Only Recipe and
        /// Ration entities have a grid key; any other entity reaching this point throws
        /// ArgumentException.
        /// </summary>
        private NorrorelGridContext<PriceComparisonProductRow> CreateProductGridContext()
        {
            if (!ProductComparisonShouldBeShown())
            {
                return null;
            }
            var userSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
                Entity is Recipe
                    ? UserSettingKey.Recipe_PriceComparison_ProductGrid
                    : Entity is Ration
                        ? UserSettingKey.Ration_PriceComparison_ProductGrid
                        : throw new ArgumentException());
            var ctx = new NorrorelGridContext<PriceComparisonProductRow>
                      {
                          UserSettings = userSetting
                      };
            // The price column label is the concentrate price for a ration with a concentrate
            // recipe, the recipe price for recipes, and the plain price otherwise.
            var priceToken = IsRationWithConcentrate()
                                 ? BestmixToken.Field_PriceConcentrate
                                 : Entity is Recipe
                                     ? BestmixToken.Field_PriceRecipe
                                     : BestmixToken.Field_Price;
            ctx.AddFieldLabel(BestmixToken.Field_Pricelist, x => x.Pricelist.DisplayValue);
            ctx.AddFieldNumeric(priceToken, x => x.Price, false, _priceValuesDecimals);
            ctx.AddFieldNumeric(BestmixToken.Field_PriceProduct, x => x.ProductPrice, false, _priceValuesDecimals);
            ctx.AddFieldNumeric(BestmixToken.Field_Difference, x => x.Difference, false, _priceValuesDecimals).WithDynamicIsVisible(() => DifferenceColumnsVisible);
            ctx.AddFieldNumeric(BestmixToken.Field_DifferencePerc, x => x.DifferencePercentage, false, _priceValuesDecimals).WithDynamicIsVisible(() => DifferenceColumnsVisible);
            ctx.DynamicItems = () => ProductComparisonRows;
            return ctx;
        }

        /// <summary>
        /// True only for a ration that is formulated as a concentrate and also has a concentrate
        /// recipe id.
        /// </summary>
        private Boolean IsRationWithConcentrate()
        {
            return Entity is Ration ration && ration.FormulateAsConcentrate && ration.ConcentrateRecipeId != null;
        }

        /// <summary>
        /// Requires both permission to use the product and a linked active product; when either is
        /// missing, no product rows or product grid are built.
        /// </summary>
        private Boolean ProductComparisonShouldBeShown()
        {
            if (!Entity.CanUseProduct(ClientContext.Permissions))
            {
                return false;
            }
            if (_linkedActiveProduct == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks for confirmation first, and a null dialog result counts as No. On Yes, the
        /// pricelist id is taken from the band Tag, removed from the selection and the settings,
        /// and everything is composed again.
        /// </summary>
        private Task RemovePricelistColumns(NorrorelGridBand band)
        {
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedIngredientPricelist.WithParams(band.Token), BestmixToken.MsgBox_RemoveSelectedIngredientPricelistTitle.WithParams(band.Token), MsgBoxButton.YesNo, MsgBoxImage.Question, false, false, MsgBoxResult.Yes)
                              .GetValueOrDefault())
            {
                var id = (Int32) band.Tag;
                RemoveSelectedPricelist(id);
                return CreateAndSetComparisonGridContexts();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Appends the ids and then removes duplicates, replacing the list instance; for example,
        /// [3,7] plus [7,12] keeps 3, 7 and 12 once each. The selection is stored afterwards,
        /// subject to UpdateUserSettingSelectedPricelistIds' own checks.
        /// </summary>
        private void AddSelectedPricelists(IEnumerable<Int32> ingredientPricelistIds)
        {
            _selectedPricelistIds.AddRange(ingredientPricelistIds);
            _selectedPricelistIds = _selectedPricelistIds.Distinct().ToList();
            UpdateUserSettingSelectedPricelistIds();
        }

        /// <summary>
        /// List.Remove drops only the first matching id and does nothing when the id is absent.
        /// Removing the current reference also clears the reference, unless view mode prevents
        /// that.
        /// </summary>
        private void RemoveSelectedPricelist(Int32 id)
        {
            _selectedPricelistIds.Remove(id);
            UpdateUserSettingSelectedPricelistIds();
            if (id == _referencePricelistId)
            {
                SetReferencePricelist(null);
            }
        }

        /// <summary>
        /// The band Tag holds the pricelist id set when the band was built; the full rebuild then
        /// moves the reference image and the header buttons to the new band.
        /// </summary>
        private Task SetReferencePricelistColumn(NorrorelGridBand band)
        {
            var id = (Int32) band.Tag;
            SetReferencePricelist(id);
            return CreateAndSetComparisonGridContexts();
        }

        /// <summary>
        /// In view mode neither the in-memory reference nor the stored setting changes. Otherwise
        /// both are updated, and null is stored as its JSON form.
        /// </summary>
        private void SetReferencePricelist(Int32? ingredientPricelistId)
        {
            if (IsViewMode)
            {
                return;
            }
            _referencePricelistId = ingredientPricelistId;
            UserSettingsService.Data.SetValueForKey(_userSettingsReferencePricelistId, _referencePricelistId.ToJson());
        }

        /// <summary>
        /// The selection is stored only outside view mode and only when the user may add
        /// pricelists, which matches the condition under which OnInitialized reads it back.
        /// </summary>
        private void UpdateUserSettingSelectedPricelistIds()
        {
            if (IsViewMode || !CanAddPricelists())
            {
                return;
            }
            UserSettingsService.Data.SetValueForKey(_userSettingsPricelistIds, _selectedPricelistIds.ToJson());
        }

        /// <summary>
        /// Products, recipes and rations each need their own price-comparison pricelist permission;
        /// any other entity, including a null Entity, is allowed.
        /// </summary>
        public Boolean CanAddPricelists()
        {
            return Entity switch
            {
                Product => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_PricecomparisonPricelist),
                Recipe => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_PricecomparisonPricelist),
                Ration => this.Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_PricecomparisonPricelist),
                _ => true
            };
        }

        /// <summary>
        /// Wrapped as a Task so it can be bound to an asynchronous context-menu command; it
        /// completes synchronously.
        /// </summary>
        private Task ExpandAll(NorrorelGridContext<PriceComparisonCompositionRow> context)
        {
            context.ExpandAllNodes();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same wrapping as ExpandAll, collapsing every node of the given grid.
        /// </summary>
        private Task CollapseAll(NorrorelGridContext<PriceComparisonCompositionRow> context)
        {
            context.CollapseAllNodes();
            return Task.CompletedTask;
        }
    }
}
