/*
 * Drives a batch-processing step for ingredient pricelist prices and offers two views of the same
 * base rows supplied by the inherited processing workflow. The IngredientPricelist view shows the
 * flat base rows in one grid, narrowed by the pricelist picked in a navigation grid. The
 * Ingredient view pivots those rows into one row per ingredient, with a column band per pricelist,
 * and edits made there are copied back into the matching base row. A price-view dropdown ("all" or
 * "with values") is saved in user settings and sets a filter for the current view only, so the
 * filter is applied again whenever the view changes.
 */
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Autofac;
using Newtonsoft.Json;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain;
using Bestmix.Domain.Enums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing
{
    /// <summary>
    /// The generic argument is the flat row type held in the inherited BaseProcessingRows; the
    /// per-ingredient pivoted rows exist only in this class.
    /// </summary>
    public class IngredientPricesProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingIngredientPricelistPricesBaseRow>
    {
        /// <summary>
        /// Name of the selected price-view option; read from user settings when the button is built
        /// and compared with the view filter names to choose filters and empty states.
        /// </summary>
        private string _priceFilterName;
        /// <summary>
        /// Key under which the dropdown stores the selected price-view names; set to the price-view
        /// label token when the button is created.
        /// </summary>
        private NorrorelEnum _priceFilterToken;
        /// <summary>
        /// Cached processing grid for the Ingredient view; set to null on refresh so it is rebuilt
        /// with current price columns.
        /// </summary>
        private NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientRow> _ingredientProcessingGridContext;
        /// <summary>
        /// Cached processing grid for the IngredientPricelist view; also dropped on refresh.
        /// </summary>
        private NorrorelGridContext<BatchProcessingIngredientPricelistPricesBaseRow> _ingredientPricelistProcessingGridContext;
        /// <summary>
        /// Navigation grid over the pricelists; created once and kept across refreshes.
        /// </summary>
        private NorrorelGridContext<ListIngredientPricelist> _ingredientPricelistNavigationContext;

        /// <summary>
        /// API functions the inherited workflow uses to compute the rows and to execute the batch.
        /// </summary>
        protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingIngredientPricelistPricesRows;

        protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingIngredientPricelistPrices;

        /// <summary>
        /// No set-value API function is used; edits in the pivoted grid reach the base rows locally
        /// through ProcessingValueEdited.
        /// </summary>
        protected override NorrorelApiFunction SetBatchProcessingValue => null;

        /// <summary>
        /// Pivoted rows, one per ingredient, filled by CalculateIngredientRows and cleared on
        /// refresh; the list is changed in place, so those updates do not go through the setter and
        /// raise no change notification.
        /// </summary>
        List<BatchProcessingIngredientPricelistPricesPerIngredientRow> _ingredientProcessingRows = new List<BatchProcessingIngredientPricelistPricesPerIngredientRow>();
        public List<BatchProcessingIngredientPricelistPricesPerIngredientRow> IngredientProcessingRows
        {
            get => _ingredientProcessingRows;
            set
            {
                if (Equals(_ingredientProcessingRows, value)) return;

                _ingredientProcessingRows = value;
                OnPropertyChanged(nameof(IngredientProcessingRows));
            }
        }

        /// <summary>
        /// Pricelists listed in the navigation grid; reloaded from the configuration only when a
        /// refresh is requested.
        /// </summary>
        List<ListIngredientPricelist> _ingredientPricelists;
        public List<ListIngredientPricelist> IngredientPricelists
        {
            get => _ingredientPricelists;
            set
            {
                if (Equals(_ingredientPricelists, value)) return;

                _ingredientPricelists = value;
                OnPropertyChanged(nameof(IngredientPricelists));
            }
        }

        /// <summary>
        /// Restricts flat rows to the pricelist selected in the navigation grid; the setter also
        /// notifies IngredientPricelistPricesFilter because that combined filter is built from this
        /// value.
        /// </summary>
        NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow> _ingredientPricelistFilter;
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow> IngredientPricelistFilter
        {
            get => _ingredientPricelistFilter;
            set
            {
                if (Equals(_ingredientPricelistFilter, value)) return;

                _ingredientPricelistFilter = value;
                OnPropertyChanged(nameof(IngredientPricelistPricesFilter));
                OnPropertyChanged(nameof(IngredientPricelistFilter));
            }
        }

        /// <summary>
        /// Price-view filter for the pivoted grid, set by ApplyPriceValuesFilter while the
        /// Ingredient view is active.
        /// </summary>
        NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientRow> _ingredientPriceValuesFilter;
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientRow> IngredientPriceValuesFilter
        {
            get => _ingredientPriceValuesFilter;
            set
            {
                if (Equals(_ingredientPriceValuesFilter, value)) return;

                _ingredientPriceValuesFilter = value;
                OnPropertyChanged(nameof(IngredientPriceValuesFilter));
            }
        }

        /// <summary>
        /// Price-view part of the flat grid's filter; like IngredientPricelistFilter, it also
        /// notifies the combined filter.
        /// </summary>
        NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow> _ingredientPricelistPriceValuesFilter;
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow> IngredientPricelistPriceValuesFilter
        {
            get => _ingredientPricelistPriceValuesFilter;
            set
            {
                if (Equals(_ingredientPricelistPriceValuesFilter, value)) return;

                _ingredientPricelistPriceValuesFilter = value;
                OnPropertyChanged(nameof(IngredientPricelistPricesFilter));
                OnPropertyChanged(nameof(IngredientPricelistPriceValuesFilter));
            }
        }

        /// <summary>
        /// Built fresh on each read as the And of the pricelist selection and the price-values
        /// filter; the flat grid reads it through DynamicFixedFilter, so setting either part is
        /// enough to change what it shows.
        /// </summary>
        public NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow> IngredientPricelistPricesFilter
        {
            get => new NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow>(NorrorelBooleanOperator.And, IngredientPricelistFilter, IngredientPricelistPriceValuesFilter);
        }

        NorrorelMenuItemCollection _ingredientPricesButtons;
        public NorrorelMenuItemCollection IngredientPricesButtons
        {
            get => _ingredientPricesButtons;
            set
            {
                if (Equals(_ingredientPricesButtons, value)) return;

                _ingredientPricesButtons = value;
                OnPropertyChanged(nameof(IngredientPricesButtons));
            }
        }

        NorrorelFilterDropdownContext _ingredientPricesFilterDropdownContext;
        public NorrorelFilterDropdownContext IngredientPricesFilterDropdownContext
        {
            get => _ingredientPricesFilterDropdownContext;
            private set
            {
                if (Equals(_ingredientPricesFilterDropdownContext, value)) return;

                _ingredientPricesFilterDropdownContext = value;
                OnPropertyChanged(nameof(IngredientPricesFilterDropdownContext));
            }
        }

        /// <summary>
        /// Starts without a navigation grid and registers the two view options, whose names are
        /// later compared with ViewOptionName to pick grids and filters.
        /// </summary>
        public IngredientPricesProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
        {
            ProcessingUserSettingKey = processingUserSettingKey;
            HasNavigationGrid = false;
            OptionViewDomainTypes = new List<NorrorelDomainType>() { BestmixDomainType.Ingredient, BestmixDomainType.IngredientPricelist };
        }

        /// <summary>
        /// Falls back to the All option when no saved price view exists. The selected-values set is
        /// keyed by the price-view token and holds the single current name. The dropdown context is
        /// stored in the property so OnPriceFilterEdited can update it later.
        /// </summary>
        NorrorelMenuFilterButton CreateIngredientPricesFilterButton()
        {
            //Ingredient filter
            _priceFilterName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_PriceView.Name) ?? BestmixEntityViewFilter.All.Name;

            NorrorelFilterDropdownContext itemFilter = new NorrorelFilterDropdownContext();
            itemFilter.AddEnumFilterCheckFieldsOr<BestmixEntityViewFilter>(BestmixEntityViewFilter.GetAll(), BestmixEntityViewFilter.GetByName(_priceFilterName),
                BestmixToken.UiLabel_PriceView, OnPriceFilterEdited);
            // All is registered as the default value of the dropdown.
            itemFilter.DefaultFilterValues.Add(BestmixEntityViewFilter.All);

            _priceFilterToken = BestmixToken.UiLabel_PriceView;
            itemFilter.SelectedFilterValues.Add(_priceFilterToken, new HashSet<string>());
            itemFilter.SelectedFilterValues[_priceFilterToken].Add(_priceFilterName);

            IngredientPricesFilterDropdownContext = itemFilter;
            return new NorrorelMenuFilterButton(IngredientPricesFilterDropdownContext);
        }

        /// <summary>
        /// Raises FilterEdited once on the new dropdown context, with the selection restored from
        /// user settings already in place, before the collection is published.
        /// </summary>
        void BuildIngredientPricesButtons()
        {
            NorrorelMenuFilterButton priceFilter = CreateIngredientPricesFilterButton();
            priceFilter.Filtercontext.FilterEdited();

            NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();
            buttons.Add(new NorrorelMenuItem[] { priceFilter });

            IngredientPricesButtons = buttons;
        }

        /// <summary>
        /// Acts only when the chosen name differs from the current one, so a repeat with the same
        /// name returns without saving or refiltering. On a change it saves the name, replaces the
        /// single selected value, raises FilterEdited on the filter button, and applies the price
        /// filter to the current view.
        /// </summary>
        Task OnPriceFilterEdited(FilterArgs arg)
        {
            if (_priceFilterName != arg.FilterFieldName)
            {
                _priceFilterName = arg.FilterFieldName;
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsIngredient_PriceView.Name, _priceFilterName);

                IngredientPricesFilterDropdownContext.SelectedFilterValues[_priceFilterToken].Clear();
                IngredientPricesFilterDropdownContext.SelectedFilterValues[_priceFilterToken].Add(_priceFilterName);

                // The collection built in BuildIngredientPricesButtons holds exactly one filter
                // button, so the first one is that button.
                IngredientPricesButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
                ApplyPriceValuesFilter();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the price-view button after the base initialization; building it also loads the
        /// saved price view into _priceFilterName.
        /// </summary>
        public override Task OnInitialized()
        {
            base.OnInitialized();

            BuildIngredientPricesButtons();

            return Task.CompletedTask;
        }

        protected override async Task ViewChanged(string viewOptionName)
        {
            await base.ViewChanged(viewOptionName);
            // ApplyPriceValuesFilter sets only the current view's filter, so it runs again after
            // each switch.
            ApplyPriceValuesFilter();
        }

        /// <summary>
        /// For the pricelist view, returns a navigation grid that is created once; because it reads
        /// IngredientPricelists through a lambda, a reload on refresh is seen without rebuilding
        /// the grid. The Ingredient view has no navigation grid and returns null; any other view
        /// name throws.
        /// </summary>
        protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
        {
            if (refreshData)
            {
                IngredientPricelists = Configuration.GetEntities<ListIngredientPricelist>();
            }

            if (ViewOptionName == BestmixDomainType.Ingredient.Name)
            {
                HasNavigationGrid = false;
                return null;
            }
            else if (ViewOptionName == BestmixDomainType.IngredientPricelist.Name)
            {
                HasNavigationGrid = true;

                if (_ingredientPricelistNavigationContext is null)
                {
                    _ingredientPricelistNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext(() => IngredientPricelists);
                    _ingredientPricelistNavigationContext.SelectedItemChanged = async (ListIngredientPricelist ingredientPricelist) =>
                    {
                        // Selecting a pricelist keeps only the base rows whose
                        // IngredientPricelistId equals its Id.
                        IngredientPricelistFilter = new NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow>(x => x.IngredientPricelistId, ingredientPricelist.Id);

                        await Task.CompletedTask;
                    };
                }

                return _ingredientPricelistNavigationContext;
            }
            else
            {
                throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
            }
        }

        /// <summary>
        /// On refresh, both cached grid contexts are dropped and the pivoted rows cleared, so the
        /// grids and their price columns are rebuilt from current data. The Ingredient view
        /// recomputes its pivoted rows on every call, for the ids in the second selection's object
        /// collection, before returning its grid. The pricelist view reads base rows directly.
        /// </summary>
        protected override Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
        {
            if (refreshData)
            {
                //Ingredient rows context
                _ingredientProcessingGridContext = null;

                //Ingredient Pricelist rows context
                _ingredientPricelistProcessingGridContext = null;

                IngredientProcessingRows.Clear();
            }

            //Ingredient rows context
            if (ViewOptionName == BestmixDomainType.Ingredient.Name)
            {
                // Without a refresh, rows that already exist are updated in place rather than
                // added again.
                CalculateIngredientRows(Configuration.Selections.ObjectCollection2.EntityIds.ToList());

                if (_ingredientProcessingGridContext is null)
                {
                    CreateIngredientProcessingGridContext();
                }

                return Task.FromResult<INorrorelGridContext>(_ingredientProcessingGridContext);
            }
            //Ingredient Pricelist rows context
            if (ViewOptionName == BestmixDomainType.IngredientPricelist.Name)
            {
                if (_ingredientPricelistProcessingGridContext is null)
                {
                    CreateIngredientPricelistProcessingGridContext();
                }

                return Task.FromResult<INorrorelGridContext>(_ingredientPricelistProcessingGridContext);
            }

            throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
        }

        /// <summary>
        /// Label columns go into an unnamed fixed band first. Then one dynamic band, holding a
        /// single price column, is added for each visual value of the first pivoted row. Column i
        /// reads VisualValues[i] of every row, so columns match pricelists by position. With no
        /// pivoted rows, only the label columns are set up, and no items source, filter,
        /// empty-state manager or user setting is assigned.
        /// </summary>
        void CreateIngredientProcessingGridContext()
        {
            NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientRow> gridContext = new NorrorelGridContext<BatchProcessingIngredientPricelistPricesPerIngredientRow>();
            gridContext.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();

            ApplicationSettings appSettings = new ApplicationSettings(ClientContext);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue)
                       .WithIsFixed(true);

            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);

            if (appSettings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }

            gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

            //Add empty band
            NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken)
                .WithAllowMoving(false)
                .WithIsFixed(true);

            // Runs before any price field exists, so only the label columns are placed in the
            // empty band.
            gridContext.GridFields.ForEach(x => x.Band = emptyBand);
            gridContext.GridBands.Add(emptyBand);

            //Fill bands
            BatchProcessingIngredientPricelistPricesPerIngredientRow firstRow = IngredientProcessingRows.FirstOrDefault();

            if (firstRow != null)
            {
                for (int i = 0; i < firstRow.VisualValues.Count; i++)
                {
                    // Copy of i for the lambdas below; the for variable is shared by all
                    // iterations, so capturing i directly would leave every column reading the
                    // index value left after the loop ends.
                    int counter = i;

                    // Example: code P1, description Base and customer Farm A give the band header
                    // "P1 - Base - Farm A".
                    string header = $"{firstRow.VisualValues[i].IngredientPricelist.Code} - {firstRow.VisualValues[i].IngredientPricelist.DescriptionOrNoDescription} - {firstRow.VisualValues[i].IngredientPricelist.Customer.DescriptionOrNoDescription}";
                    NorrorelGridBand gridBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(header)).WithAllowMoving(false).WithIsDynamic(true);
                    gridContext.GridBands.Add(gridBand);

                    string priceDecimalsSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
                    // A missing setting gives 2 decimals; otherwise the stored JSON number is
                    // used, for example "3" gives 3.
                    int priceDecimals = priceDecimalsSetting == null ? 2 : priceDecimalsSetting.FromJson<int>();

                    NorrorelGridField gridField = gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualValues[counter].VisualValue.Value, true, priceDecimals)
                                                          .WithDynamicIsReadonly<BatchProcessingIngredientPricelistPricesPerIngredientRow>(x => x.VisualValues[counter].IsReadonly)
                                                          .WithIsSortable(false)
                                                          .WithAllowMoving(false);
                    // Passes the column index along so the edit can be matched to the right
                    // pricelist.
                    gridField.OnGridCellUserEdited = async (RowCellValue x) =>
                    {
                        await ProcessingValueEdited(x, counter);
                    };
                    gridField.Band = gridBand;
                }

                gridContext.ShowAutoFilterRow = true;
                gridContext.DynamicItems = () => IngredientProcessingRows;
                gridContext.DynamicFixedFilter = () => IngredientPriceValuesFilter;
                gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Normal));
                gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientPricelist_BatchProcessing_Prices_PerIngredient_Grid);
            }

            _ingredientProcessingGridContext = gridContext;
        }

        /// <summary>
        /// Finds the base row for the edited ingredient and the column's pricelist and overwrites
        /// its visual value from the edited one, so the flat rows carry the change. First throws if
        /// nothing matches. The pivoted entries are created from base rows, so a match exists for
        /// each of them.
        /// </summary>
        async Task ProcessingValueEdited(RowCellValue rowCellValue, int counter)
        {
            BatchProcessingIngredientPricelistPricesPerIngredientRow row = (BatchProcessingIngredientPricelistPricesPerIngredientRow)rowCellValue.CurrentRow;
            IngredientPricelistPriceVisualValue visualValue = row.VisualValues[counter];
            BatchProcessingIngredientPricelistPricesBaseRow baseRow = BaseProcessingRows.First(x => x.IngredientId == row.IngredientId && x.IngredientPricelistId == visualValue.IngredientPricelistId);

            baseRow.VisualValue.OverwriteFrom(visualValue.VisualValue);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Pivots the base rows by ingredient. For each id, the matching base rows are gathered,
        /// and the ingredient's pivoted row is found or created from the first of them, copying the
        /// ingredient, currency and price unit ids. Each base row's pricelist then gets a visual
        /// value entry. Ids without base rows are skipped and get no row. A second call with the
        /// same ids overwrites the existing entries, so the row and entry counts stay the same.
        /// </summary>
        void CalculateIngredientRows(List<int> ingredientIds)
        {
            foreach (int ingredientId in ingredientIds)
            {
                List<BatchProcessingIngredientPricelistPricesBaseRow> rows = BaseProcessingRows.Where(x => x.IngredientId == ingredientId).ToList();
                BatchProcessingIngredientPricelistPricesPerIngredientRow ingredientRow = IngredientProcessingRows.FirstOrDefault(x => x.IngredientId == ingredientId);

                if (ingredientRow == null)
                {
                    var row = rows.FirstOrDefault();

                    if (row == null)
                    {
                        continue;
                    }
                    ingredientRow = new BatchProcessingIngredientPricelistPricesPerIngredientRow
                    {
                        IngredientId = row.IngredientId,
                        CurrencyId = row.CurrencyId,
                        PriceWeightUnitId = row.PriceWeightUnitId
                    };
                    IngredientProcessingRows.Add(ingredientRow);
                }

                foreach (BatchProcessingIngredientPricelistPricesBaseRow baseRow in rows)
                {
                    var visualValue = ingredientRow.VisualValues.FirstOrDefault(x => x.IngredientPricelistId == baseRow.IngredientPricelistId);

                    if (visualValue == null)
                    {
                        // A new entry takes the pricelist id, the read-only flag and the base
                        // row's visual value.
                        ingredientRow.VisualValues.Add(new IngredientPricelistPriceVisualValue { IngredientPricelistId = baseRow.IngredientPricelistId, IsReadonly = baseRow.IsReadonly, VisualValue = baseRow.VisualValue });
                    }
                    else
                    {
                        visualValue.VisualValue.OverwriteFrom(baseRow.VisualValue);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same label columns as the pivoted grid, but without bands or a fixed folder
        /// column, plus one price column over the base row's value that is read-only per row. Items
        /// come from BaseProcessingRows and are narrowed by the combined pricelist and price-values
        /// filter.
        /// </summary>
        void CreateIngredientPricelistProcessingGridContext()
        {
            NorrorelGridContext<BatchProcessingIngredientPricelistPricesBaseRow> gridContext = new NorrorelGridContext<BatchProcessingIngredientPricelistPricesBaseRow>();

            ApplicationSettings appSettings = new ApplicationSettings(ClientContext);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);

            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);

            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);

            if (appSettings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }

            gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);

            string priceDecimalsSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
            int priceDecimals = priceDecimalsSetting == null ? 2 : priceDecimalsSetting.FromJson<int>();

            gridContext.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualValue.Value, true, priceDecimals)
                       .WithDynamicIsReadonly<BatchProcessingIngredientPricelistPricesBaseRow>(x => x.IsReadonly);

            gridContext.ShowAutoFilterRow = true;
            gridContext.DynamicItems = () => BaseProcessingRows;
            gridContext.DynamicFixedFilter = () => IngredientPricelistPricesFilter;
            gridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Normal));
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientPricelist_BatchProcessing_Prices_PerPricelist_Grid);

            _ingredientPricelistProcessingGridContext = gridContext;
        }

        /// <summary>
        /// Leaves the state alone while the manager holds it. Otherwise an empty grid counts as "no
        /// results" when grid filters are active or the price view is not All, and as "empty" only
        /// when nothing narrows the rows.
        /// </summary>
        private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState == true) return;

            if (gridFiltersActive || _priceFilterName != BestmixEntityViewFilter.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        /// <summary>
        /// With the WithValues view, the flat grid keeps rows whose value is not null, and the
        /// pivoted grid keeps rows whose HasValues is true. Any other view replaces the filter with
        /// one built without conditions. Only the filter of the current view option is set; the
        /// other keeps its previous value until ViewChanged calls this again.
        /// </summary>
        public void ApplyPriceValuesFilter()
        {
            if (_priceFilterName == BestmixEntityViewFilter.WithValues.Name)
            {
                if (ViewOptionName == BestmixDomainType.IngredientPricelist.Name)
                {
                    IngredientPricelistPriceValuesFilter = new NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow>(x => x.VisualValue.Value, NorrorelFilterOperator.IsNotNull);
                }
                else if (ViewOptionName == BestmixDomainType.Ingredient.Name)
                {
                    IngredientPriceValuesFilter = new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientRow>(x => x.HasValues, NorrorelFilterOperator.Equal, true);
                }
            }
            else
            {
                if (ViewOptionName == BestmixDomainType.IngredientPricelist.Name)
                {
                    IngredientPricelistPriceValuesFilter = new NorrorelFilter<BatchProcessingIngredientPricelistPricesBaseRow>();
                }
                else if (ViewOptionName == BestmixDomainType.Ingredient.Name)
                {
                    IngredientPriceValuesFilter = new NorrorelFilter<BatchProcessingIngredientPricelistPricesPerIngredientRow>();
                }
            }
        }
    }
}
