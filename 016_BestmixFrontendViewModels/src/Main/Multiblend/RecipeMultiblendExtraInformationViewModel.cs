/*
 * Keeps the recipe multiblend's info-on-top values in step with the parent edit view model. Which
 * typed values are shown, in what order and with how many decimals comes from the entity's general
 * parameter information values. Each parent event calls UpdateExtraInformation, which sends the
 * filter selection and the remembered prices to a shared function through the helper. It then
 * copies the returned values into the displayed collections. The nested LastPricesManager holds
 * prices from earlier optimize-result updates so each new request can send them as a baseline, and
 * an entity refresh clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Main.HasExtraInformation;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed class RecipeMultiblendExtraInformationViewModel : ExtraInformationViewModel<RecipeMultiblend>
{
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    private readonly RecipeMultiblendEditViewModel _parent;
    private readonly LastPricesManager _lastPricesManager;
    private readonly ApplicationSettings _appSettings;
    /// <summary>
    /// Decimal places for price values; 2 when the user setting is absent.
    /// </summary>
    private readonly int _priceValuesDecimals;
    /// <summary>
    /// Decimal places for the total forecast values; 2 when the user setting is absent.
    /// </summary>
    private readonly int _multiBlendConsumptionDecimals;
    private ControlUserSetting _verticalFlowGridUserSetting;
    private bool _compareWithProduction;

    public ControlUserSetting VerticalFlowGridUserSetting
    {
        get => _verticalFlowGridUserSetting;
        private set
        {
            if (Equals(_verticalFlowGridUserSetting, value))
            {
                return;
            }

            _verticalFlowGridUserSetting = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(VerticalFlowGridUserSetting)));
        }
    }

    public bool CompareWithProduction
    {
        get => _compareWithProduction;
        private set
        {
            if (_compareWithProduction == value)
            {
                return;
            }

            _compareWithProduction = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CompareWithProduction)));
        }
    }

    public RecipeMultiblendExtraInformationViewModel(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendEditViewModel parent) : base(true)
    {
        _viewModelHelper = viewModelHelper;
        _parent = parent;
        _lastPricesManager = new LastPricesManager();
        // Loaded once per instance from the user's control settings for the vertical flow grid.
        VerticalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Multiblend_Edit_ExtraInfoVerticalFlow_Grid);
        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        var priceValuesDecimalsJson = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
        _priceValuesDecimals = priceValuesDecimalsJson == null ? 2 : priceValuesDecimalsJson.FromJson<int>();

        var consumptionDecimalsJson = ((IUserSettingsVault)UserSettingsService.Data).GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
        _multiBlendConsumptionDecimals = consumptionDecimalsJson == null ? 2 : consumptionDecimalsJson.FromJson<int>();
    }

    private RecipeMultiblendEditViewModel ParentViewModel => _parent;

    /// <summary>
    /// Drops all remembered prices after a refresh, so the next update doesn't compare against
    /// values from before the refresh.
    /// </summary>
    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();
        _lastPricesManager.Clear();
    }

    /// <summary>
    /// The flag is set before Initialize runs, so any calculate data built during reinitialization
    /// carries the new value.
    /// </summary>
    public void CompareWithProductionChanged(bool compareWithProduction)
    {
        CompareWithProduction = compareWithProduction;
        Initialize(Entity, HasExtraInformationValues, true, false);
    }

    /// <summary>
    /// An async void override, so callers don't wait for the dimension switch or the update that
    /// follows it.
    /// </summary>
    protected override async void InitializeExtraInformationOnEntity()
    {
        base.InitializeExtraInformationOnEntity();

        ListDimension dimension = null;
        ListIngredientPricelist ingredientPricelist = null;
        // The dimension switch runs only for multi-dimension entities with a current dimension; -1
        // means none, and dimension and price list then stay null.
        if (Entity.IsMultiDimension && _viewModelHelper.CurrentDimensionId != -1)
        {
            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendSwitchDimension, null);
            var switchResult = response.Result.Json.FromJson<RecipeMultiblendSwitchDimensionResult>();
            dimension = switchResult.Dimension;
            ingredientPricelist = switchResult.IngredientPricelist;
        }

        // Passes true for both flags, so remembered prices are flushed and the dimension, price
        // list and forecast list entries are refreshed too.
        UpdateExtraInformation(true, true, dimension, ingredientPricelist);
    }

    /// <summary>
    /// Merges both lists and sorts them by SequenceTotal, so the display order follows the
    /// parameter settings rather than the order in which the values were built.
    /// </summary>
    protected override IEnumerable<ITypedValue> GetExtraInformation(bool includeAdditional)
    {
        var typedValues = new List<TypedValueWithSequence>();
        typedValues.AddRange(GetGeneralInformationTypedValues(includeAdditional));
        typedValues.AddRange(GetParameterInformationTypedValues(includeAdditional));
        return typedValues.OrderBy(x => x.Sequence).Select(x => x.TypedValue);
    }

    /// <summary>
    /// Adds a typed value only if the entity has a parameter information value for it and that
    /// value is marked ShowOnTop. Additional totals are skipped unless includeAdditional is set.
    /// </summary>
    private void AddTypedValue(ICollection<TypedValueWithSequence> typedValues, ExtraInformationTypedValue typedValue, bool includeAdditional)
    {
        var propertyName = typedValue.InformationOnTopProperty.Name;
        // Every property outside these seven counts as a price value and gets the price decimals.
        var isPriceValue = propertyName != FormulaTemplateInformationOnTopProperty.PriceList.Name
                           && propertyName != FormulaTemplateInformationOnTopProperty.ForecastList.Name
                           && propertyName != FormulaTemplateInformationOnTopProperty.BatchWeight.Name
                           && propertyName != FormulaTemplateInformationOnTopProperty.OptimizationStatus.Name
                           && propertyName != FormulaTemplateInformationOnTopProperty.TotalForecast.Name
                           && propertyName != FormulaTemplateInformationOnTopProperty.TotalForecastFilter.Name
                           && propertyName != FormulaTemplateInformationOnTopProperty.ProductionFactor.Name;

        // The dictionary is rebuilt on each call, and ToDictionary throws if two parameter values
        // share the same InformationOnTopProperty.
        if (!HasExtraInformationValues.ExtraGeneralParameterInformationValues
                .ToDictionary(x => x.InformationOnTopProperty)
                .TryGetValue(typedValue.InformationOnTopProperty, out var parameterInformationValue))
        {
            return;
        }

        if (!parameterInformationValue.ShowOnTop)
        {
            return;
        }

        if (!includeAdditional && parameterInformationValue.AdditionalTotal)
        {
            return;
        }

        if (isPriceValue)
        {
            typedValue.NumberOfDecimals = _priceValuesDecimals;
        }

        // TotalForecast and TotalForecastFilter are excluded from price values above and get the
        // consumption decimals here instead.
        if (propertyName == FormulaTemplateInformationOnTopProperty.TotalForecast.Name
            || propertyName == FormulaTemplateInformationOnTopProperty.TotalForecastFilter.Name)
        {
            typedValue.NumberOfDecimals = _multiBlendConsumptionDecimals;
        }

        // Editability and sequence both come from the matching parameter value, not from the typed
        // value itself.
        typedValue.IsEditable = parameterInformationValue.EditTotal;
        typedValues.Add(new TypedValueWithSequence(typedValue, parameterInformationValue.SequenceTotal));
    }

    private List<TypedValueWithSequence> GetGeneralInformationTypedValues(bool includeAdditional)
    {
        var typedValues = new List<TypedValueWithSequence>();
        // Built from a new, empty calculate result with null arguments. The numbers shown later
        // come from UpdateExtraInformation, which overwrites Value, VisualValue, ValueDifference
        // and UnitId.
        new MultiblendExtraInfoOnTopHelper(Entity, SharedBusinessServices)
            .BuildInfoOnTopTypedValues(new RecipeMultiblendCalculateInfoOnTopResult(), null, null)
            .ForEach(x => AddTypedValue(typedValues, x, includeAdditional));
        return typedValues;
    }

    public void OnAfterAnalysisSiteChanged()
    {
        UpdateExtraInformation();
    }

    public void OnAfterPriceListChanged()
    {
        UpdateExtraInformation();
    }

    public void OnAfterBatchWeightChanged()
    {
        UpdateExtraInformation();
    }

    public void OnAfterForecastChanged()
    {
        UpdateExtraInformation();
    }

    /// <summary>
    /// A solution change is the only event here that passes updateOptimizeResults, so only it rolls
    /// the remembered prices forward.
    /// </summary>
    public void OnAfterSolutionChanged()
    {
        UpdateExtraInformation(true);
    }

    public void OnAfterFormulaEdited()
    {
        UpdateExtraInformation();
    }

    public void OnAfterSiteFilterSelected()
    {
        UpdateExtraInformation();
    }

    /// <summary>
    /// Nothing updates unless the Dimension and MultiblendPlatinum features are both enabled and
    /// the application settings turn dimensions on.
    /// </summary>
    public void OnAfterDimensionFilterSelected(ListDimension dimension, ListIngredientPricelist ingredientPricelist)
    {
        if (Permissions.HasFeature(BestmixFeature.Dimension, false)
            && _appSettings.UseDimensions
            && Permissions.HasFeature(BestmixFeature.MultiblendPlatinum, false))
        {
            UpdateExtraInformation(false, true, dimension, ingredientPricelist);
        }
    }

    /// <summary>
    /// When updateOptimizeResults is set, Flush runs before the request and Update after it, so the
    /// request sends the prices held from the previous optimize update.
    /// </summary>
    private async void UpdateExtraInformation(bool updateOptimizeResults = false, bool updateDimension = false, ListDimension dimension = null, ListIngredientPricelist ingredientPricelist = null)
    {
        using (new StopWatchTimer("Update Extra Information On Top", NorrorelTrackCategory.Performance))
        {
            // For a multi-dimension entity this uses the dimension selected in the parent's
            // filter, or 0 when none is selected. Otherwise it uses the helper's current
            // dimension.
            var dimensionId = Entity.IsMultiDimension
                ? ParentViewModel.SelectedDimensionForFilter?.Id ?? 0
                : _viewModelHelper.CurrentDimensionId;
            // -1 stands for no site selected in the parent's filter.
            var siteId = ParentViewModel.SelectedSiteForFilter?.Id ?? -1;

            if (updateOptimizeResults)
            {
                _lastPricesManager.Flush();
            }

            var calculateData = new MultiblendCalculateInfoOnTopData(
                _lastPricesManager.LastTotalPrice,
                _lastPricesManager.LastTotalPriceSingleblend,
                _lastPricesManager.LastAveragePrice,
                _lastPricesManager.LastAveragePriceSingleblend,
                updateOptimizeResults,
                _priceValuesDecimals,
                CompareWithProduction);
            var argument = new RecipeMultiblendBuildInfoOnTopTypedValuesArg(dimension, ingredientPricelist, siteId, dimensionId, updateDimension, calculateData);

            var response = await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendBuildInfoOnTopTypedValues, argument);
            var infoOnTopResult = response.Result.Json.FromJson<RecipeMultiblendBuildInfoOnTopTypedValuesResult>();

            var typedValuesByPropertyName = infoOnTopResult.TypedValues.ToDictionary(x => x.InformationOnTopPropertyName);
            // A single-dimension entity always refreshes the dimension-related entries. A
            // multi-dimension entity refreshes them only when the caller asks, so a plain price or
            // forecast change leaves them as they are.
            var updateDimensionProperties = !Entity.IsMultiDimension || updateDimension;
            var dimensionProperties = new HashSet<string>
            {
                FormulaTemplateInformationOnTopProperty.Dimension.Name,
                FormulaTemplateInformationOnTopProperty.PriceList.Name,
                FormulaTemplateInformationOnTopProperty.ForecastList.Name
            };

            UpdateInfoOnTopValues(InfoOnTopCollection, typedValuesByPropertyName, updateDimensionProperties, dimensionProperties);
            // The full collection with the additional totals is kept in step only when there are
            // additional items.
            if (HasAdditionalItems)
            {
                UpdateInfoOnTopValues(AllInfoOnTopCollection, typedValuesByPropertyName, updateDimensionProperties, dimensionProperties);
            }

            // Remembers this response's prices, so the next optimize update can send them as the
            // baseline.
            if (updateOptimizeResults)
            {
                _lastPricesManager.Update(infoOnTopResult);
            }
        }
    }

    /// <summary>
    /// Entries whose property is missing from the response are cleared to null rather than left
    /// with stale values. Entries filtered out as dimension properties are left untouched.
    /// </summary>
    private static void UpdateInfoOnTopValues(IEnumerable<ExtraInformationTypedValue> infoOnTopCollection, Dictionary<string, ExtraInformationTypedValue> typedValuesByPropertyName, bool updateDimensionProperties, HashSet<string> dimensionProperties)
    {
        var valuesToUpdate = updateDimensionProperties
            ? infoOnTopCollection
            : infoOnTopCollection.Where(x => !dimensionProperties.Contains(x.InformationOnTopPropertyName));

        foreach (var infoOnTop in valuesToUpdate)
        {
            if (typedValuesByPropertyName.TryGetValue(infoOnTop.InformationOnTopProperty.Name, out var newValue))
            {
                infoOnTop.Value = newValue.Value;
                infoOnTop.VisualValue = newValue.VisualValue;
                infoOnTop.ValueDifference = newValue.ValueDifference;
                infoOnTop.UnitId = newValue.UnitId;
            }
            else
            {
                infoOnTop.Value = null;
                infoOnTop.VisualValue = null;
                infoOnTop.ValueDifference = null;
                infoOnTop.UnitId = null;
            }
        }
    }

    /// <summary>
    /// Keeps two sets of prices. The Last* values are what the next request sends, and the _next*
    /// values hold the latest response until the following Flush. Example with total prices 100 and
    /// then 90: after the first update Last is 100 and next is 100. The second Flush keeps Last at
    /// 100 and the request sends 100; Update keeps Last at 100 and sets next to 90. The third Flush
    /// then moves Last to 90.
    /// </summary>
    private class LastPricesManager
    {
        private double? _nextLastTotalPrice;
        private double? _nextLastTotalPriceSingleblend;
        private double? _nextLastAveragePrice;
        private double? _nextLastAveragePriceSingleblend;

        public double? LastTotalPrice { get; private set; }

        public double? LastTotalPriceSingleblend { get; private set; }

        public double? LastAveragePrice { get; private set; }

        public double? LastAveragePriceSingleblend { get; private set; }

        /// <summary>
        /// Promotes the prices held from the last response to the Last* values sent with the next
        /// request. Before any Update, the held prices are all null.
        /// </summary>
        public void Flush()
        {
            LastTotalPrice = _nextLastTotalPrice;
            LastTotalPriceSingleblend = _nextLastTotalPriceSingleblend;
            LastAveragePrice = _nextLastAveragePrice;
            LastAveragePriceSingleblend = _nextLastAveragePriceSingleblend;
        }

        public void Update(RecipeMultiblendBuildInfoOnTopTypedValuesResult infoOnTopResult)
        {
            // When no earlier response is held, the current response's price is used, so Last*
            // isn't null after the first update.
            LastTotalPrice = _nextLastTotalPrice ?? infoOnTopResult.LastTotalPrice;
            // A single-blend price is kept only while the response still has one. A null in the
            // response clears it, whatever was held before.
            LastTotalPriceSingleblend = infoOnTopResult.LastTotalPriceSingleblend.HasValue
                ? _nextLastTotalPriceSingleblend ?? infoOnTopResult.LastTotalPriceSingleblend
                : null;
            LastAveragePrice = _nextLastAveragePrice ?? infoOnTopResult.LastAveragePrice;
            LastAveragePriceSingleblend = infoOnTopResult.LastAveragePriceSingleblend.HasValue
                ? _nextLastAveragePriceSingleblend ?? infoOnTopResult.LastAveragePriceSingleblend
                : null;

            _nextLastTotalPrice = infoOnTopResult.LastTotalPrice;
            _nextLastTotalPriceSingleblend = infoOnTopResult.LastTotalPriceSingleblend;
            _nextLastAveragePrice = infoOnTopResult.LastAveragePrice;
            _nextLastAveragePriceSingleblend = infoOnTopResult.LastAveragePriceSingleblend;
        }

        /// <summary>
        /// Resets both sets, so the next request sends no previous prices.
        /// </summary>
        public void Clear()
        {
            LastTotalPrice = LastTotalPriceSingleblend = LastAveragePrice = LastAveragePriceSingleblend = null;
            _nextLastTotalPrice = _nextLastTotalPriceSingleblend = _nextLastAveragePrice = _nextLastAveragePriceSingleblend = null;
        }
    }
}
