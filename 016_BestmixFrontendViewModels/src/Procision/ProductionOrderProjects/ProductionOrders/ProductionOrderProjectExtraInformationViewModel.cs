/*
 * Builds and keeps current the "information on top" entries for a production order project: price
 * list, production line, optimization status, and the current and previous total and
 * per-weight-unit prices. OnInitialized asks a helper for two lists of typed values, using the
 * project template's general parameter values. It sorts both lists by display sequence and fills
 * two observable collections. It then binds to the entity and listens for PropertyChanged so that
 * the production line and price list entries follow the entity. Optimization status updates write
 * the new prices and show the prices from the previous call as the "previous" entries. Every write
 * goes through UpdateValue, which finds an entry by its translate token name in both collections.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Main.HasExtraInformation;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders;

public sealed class ProductionOrderProjectExtraInformationViewModel : ViewModelBase, IExtraInformationViewModel
{
    /// <summary>
    /// Number of decimals for every price entry. It is read once in the constructor from the
    /// general user settings and falls back to 2 when the setting is absent.
    /// </summary>
    private readonly int _priceValuesDecimals;
    private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
    /// <summary>
    /// The entity whose PropertyChanged this view model is subscribed to. Between construction and
    /// OnInitialized it only holds the constructor argument and has no subscription yet.
    /// </summary>
    private ProductionOrderProject? _entity;

    /// <summary>
    /// Prices passed to the last UpdateOptimizationStatus call. They are shown as the previous
    /// prices on the next call and are reset to null whenever the entity is switched or refreshed.
    /// </summary>
    private double? _previousPrice;
    private double? _previousPricePerWeightUnit;

    public Norrorel.Framework.UserSettings.Controls.ControlUserSetting HorizontalFlowGridUserSetting { get; }
    public Norrorel.Framework.UserSettings.Controls.ControlUserSetting VerticalFlowGridUserSetting { get; }

    private bool _hasAdditionalItems;

    /// <summary>
    /// Raises PropertyChanged only when the value actually changes, so repeated assignments of the
    /// same flag notify nothing.
    /// </summary>
    public bool HasAdditionalItems
    {
        get => _hasAdditionalItems;
        set
        {
            if (_hasAdditionalItems == value)
            {
                return;
            }

            _hasAdditionalItems = value;
            OnPropertyChanged(nameof(HasAdditionalItems));
        }
    }

    /// <summary>
    /// Only viewModelHelper is null-checked here; the entity is stored unchecked and bound later in
    /// OnInitialized.
    /// </summary>
    public ProductionOrderProjectExtraInformationViewModel(ProductionOrderProject entity, ProductionOrderProjectViewModelHelper viewModelHelper)
    {
        _entity = entity;
        _viewModelHelper = viewModelHelper ?? throw new ArgumentNullException(nameof(viewModelHelper));

        VerticalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductOrder_Edit_ExtraInfoVerticalFlow_Grid);
        HorizontalFlowGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductOrder_Edit_ExtraInfoHorizontalFlow_Grid);

        // A stored setting is parsed from JSON as an int; a missing key makes the null-conditional
        // chain yield null, so 2 is used.
        _priceValuesDecimals =
            UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() 
            ?? 2;

        InfoOnTopCollection = new NorrorelObservableCollection<ExtraInformationTypedValue>();
        AllInfoOnTopCollection = new NorrorelObservableCollection<ExtraInformationTypedValue>();
        // The property is get-only and is set only here, so reference values are never shown by
        // this view model.
        ShowReferenceValues = false;
    }

    public NorrorelObservableCollection<ExtraInformationTypedValue> InfoOnTopCollection { get; }
    public NorrorelObservableCollection<ExtraInformationTypedValue> AllInfoOnTopCollection { get; }
    public bool ShowReferenceValues { get; }

    /// <summary>
    /// The collections must be filled before InitializeValues runs, because every later update
    /// searches these collections. Updates made before then find no entries and are lost.
    /// </summary>
    public override Task OnInitialized()
    {
        var (infoOnTop, allInfo) = GetGeneralValues();
        var orderedInfoOnTop = infoOnTop.OrderBy(x => x.DisplaySequence).ToList();
        var orderedAllInfo = allInfo.OrderBy(x => x.DisplaySequence).ToList();

        InfoOnTopCollection.AddRange(orderedInfoOnTop);
        AllInfoOnTopCollection.AddRange(orderedAllInfo);

        // Whether the template defines extra information beyond these built-in entries comes from
        // the project template, not from the entity.
        HasAdditionalItems = _viewModelHelper.ProjectTemplate.HasAdditionalExtraInformation;

        // _entity is cleared first so that InitializeValues sees a different entity. That makes it
        // subscribe to the entity and reset the prices and status, instead of taking the
        // same-entity path.
        var entity = _entity;
        _entity = null;

        InitializeValues(entity);

        return Task.CompletedTask;
    }

    /// <summary>
    /// For a new entity, it moves the PropertyChanged subscription from the old entity to the new
    /// one. It then clears both previous prices and shows status Loaded with empty prices. For the
    /// same entity, it only re-reads the production line and price list.
    /// </summary>
    public void InitializeValues(ProductionOrderProject entity)
    {
        if (entity != _entity)
        {
            UnsubscribeFromChanges(_entity);
            _entity = entity;
            SubscribeToChanges(_entity);

            _previousPrice = null;
            _previousPricePerWeightUnit = null;
            // The previous fields are nulled before this call, so it shows empty previous prices
            // and then stores null again as the new previous values.
            UpdateOptimizationStatus(BestmixFormulaOptimizationStatus.Loaded, null, null);
        }

        // Runs on both paths, so calling InitializeValues again with the same entity still
        // refreshes these two text entries.
        UpdateProductionLine(_entity.ProductionLine);
        UpdatePricelist(_entity.IngredientPricelist);
    }

    /// <summary>
    /// Gives the same price and status reset as switching entities, but keeps the current
    /// subscription and leaves the production line and price list entries unchanged.
    /// </summary>
    public void OnAfterEntityRefresh()
    {
        _previousPrice = null;
        _previousPricePerWeightUnit = null;
        UpdateOptimizationStatus(BestmixFormulaOptimizationStatus.Loaded, null, null);
    }

    private void SubscribeToChanges(ProductionOrderProject entity)
    {
        if (entity == null)
        {
            return;
        }

        entity.PropertyChanged += OnEntityPropertyChanged;
    }

    private void UnsubscribeFromChanges(ProductionOrderProject entity)
    {
        if (entity == null)
        {
            return;
        }

        entity.PropertyChanged -= OnEntityPropertyChanged;
    }

    /// <summary>
    /// The handler reads _entity rather than sender, which matches because it is only attached to
    /// the entity held in _entity.
    /// </summary>
    private void OnEntityPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(ProductionOrderProject.ProductionLine))
        {
            UpdateProductionLine(_entity.ProductionLine);
        }

        if (args.PropertyName == nameof(ProductionOrderProject.IngredientPricelist))
        {
            UpdatePricelist(_entity.IngredientPricelist);
        }
    }

    /// <summary>
    /// When the line is null or not readable, nothing is written, so the entry keeps whatever text
    /// it showed before.
    /// </summary>
    private void UpdateProductionLine(Domain.ListObjects.ListProductionLine productionLine)
    {
        if (productionLine?.HasReadPermission == true)
        {
            UpdateVisualValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_ProductionLine, productionLine?.DescriptionOrNoDescription);
        }
    }

    /// <summary>
    /// Follows the same rule as the production line: a null or unreadable price list leaves the
    /// previous entry text in place.
    /// </summary>
    private void UpdatePricelist(Domain.ListObjects.ListIngredientPricelist pricelist)
    {
        if (pricelist?.HasReadPermission == true)
        {
            UpdateVisualValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PriceList, pricelist?.DescriptionOrNoDescription);
        }
    }

    /// <summary>
    /// Changes only the status text. Unlike UpdateOptimizationStatus with Loaded, it leaves the
    /// current and previous prices and the stored previous values untouched.
    /// </summary>
    public void ResetOptimizationStatusToLoaded()
    {
        UpdateVisualValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_OptimizationStatus, BestmixFormulaOptimizationStatus.Loaded.DisplayValue);
    }

    /// <summary>
    /// Example: after a reset, a call with total 100 shows total 100 and an empty previous total,
    /// then stores 100. A next call with 120 shows total 120 and previous 100. Each price entry
    /// also gets a unit label and bold display.
    /// </summary>
    public void UpdateOptimizationStatus(BestmixFormulaOptimizationStatus optimizationStatus, double? price, double? pricePerWeightUnit)
    {
        UpdateVisualValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_OptimizationStatus, optimizationStatus.DisplayValue);

        // The currency and price weight unit for the unit labels come from a working data set
        // built on the current client context.
        var workingDataSet = new WorkingDataSet(ClientContext);
        var unitDescription = workingDataSet.Currency?.DescriptionOrNoDescription;

        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_TotalPrice, typedValue => typedValue.VisualValue = price);
        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_TotalPrice, typedValue => typedValue.UnitDescriptionOvl = unitDescription);
        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_TotalPrice, typedValue => typedValue.DisplayAsBold = true);

        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousTotalPrice, typedValue => typedValue.VisualValue = _previousPrice);
        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousTotalPrice, typedValue => typedValue.UnitDescriptionOvl = unitDescription);
        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousTotalPrice, typedValue => typedValue.DisplayAsBold = true);

        // Per-weight-unit labels join the two descriptions with a slash, such as currency "EUR"
        // and unit "t" giving "EUR/t". A null currency or unit adds nothing on its side of the
        // slash.
        unitDescription = workingDataSet.Currency?.DescriptionOrNoDescription + "/" + workingDataSet.PriceWeightUnit?.DescriptionOrNoDescription;

        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_Price, typedValue => typedValue.VisualValue = pricePerWeightUnit);
        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_Price, typedValue => typedValue.UnitDescriptionOvl = unitDescription);
        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_Price, typedValue => typedValue.DisplayAsBold = true);

        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousPrice, typedValue => typedValue.VisualValue = _previousPricePerWeightUnit);
        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousPrice, typedValue => typedValue.UnitDescriptionOvl = unitDescription);
        UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousPrice, typedValue => typedValue.DisplayAsBold = true);

        // Stored only after all entries are written, so the previous entries above show the values
        // from the prior call and not this one.
        _previousPrice = price;
        _previousPricePerWeightUnit = pricePerWeightUnit;
    }

    private void UpdateVisualValue(ProductionOrderProjectTemplateInformationOnTopProperty property, object value)
    {
        UpdateValue(property, typedValue => typedValue.VisualValue = value);
    }

    /// <summary>
    /// Looks up the first entry whose token name matches the property's translate token, separately
    /// in the full list and in the on-top list. It applies the action to each match. A property
    /// absent from both lists is silently skipped.
    /// </summary>
    private void UpdateValue(ProductionOrderProjectTemplateInformationOnTopProperty property, Action<ExtraInformationTypedValue> updateAction)
    {
        // OfType also drops null elements, so a null entry in the collection cannot cause a
        // failure in the lambda.
        var typedValue = AllInfoOnTopCollection.OfType<ExtraInformationTypedValue>().FirstOrDefault(x => x.ValueDescriptionTokenName == ((BestmixInformationOnTopProperty)property).TranslateToken.Name);

        if (typedValue != null)
        {
            updateAction(typedValue);
        }

        typedValue = InfoOnTopCollection.OfType<ExtraInformationTypedValue>().FirstOrDefault(x => x.ValueDescriptionTokenName == ((BestmixInformationOnTopProperty)property).TranslateToken.Name);

        if (typedValue != null)
        {
            updateAction(typedValue);
        }
    }

    /// <summary>
    /// Describes the seven candidate entries, keyed by property. The four price entries use the
    /// configured decimal count and the three text entries set none. Each key is cast to
    /// BestmixInformationOnTopProperty, and the helper splits the entries into the on-top and full
    /// lists using the template's general parameter values.
    /// </summary>
    private (List<ExtraInformationTypedValue> infoOnTopCollection, List<ExtraInformationTypedValue> allInfoCollection) GetGeneralValues()
    {
        return GeneralExtraInformationTypedValueHelper.GetTypedValues(
            new (ProductionOrderProjectTemplateInformationOnTopProperty, ExtraInformationTypedValue)[]
            {
                (
                    ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PriceList,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Text.Name,
                        ValueDescriptionTokenName = ((BestmixInformationOnTopProperty) ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PriceList).TranslateToken.Name
                    }
                ),
                (
                    ProductionOrderProjectTemplateInformationOnTopProperty.POProj_TotalPrice,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ((BestmixInformationOnTopProperty) ProductionOrderProjectTemplateInformationOnTopProperty.POProj_TotalPrice).TranslateToken.Name
                    }
                ),
                (
                    ProductionOrderProjectTemplateInformationOnTopProperty.POProj_Price,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ((BestmixInformationOnTopProperty) ProductionOrderProjectTemplateInformationOnTopProperty.POProj_Price).TranslateToken.Name
                    }
                ),
                (
                    ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousTotalPrice,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ((BestmixInformationOnTopProperty) ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousTotalPrice).TranslateToken.Name
                    }
                ),
                (
                    ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousPrice,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Price.Name,
                        NumberOfDecimals = _priceValuesDecimals,
                        ValueDescriptionTokenName = ((BestmixInformationOnTopProperty) ProductionOrderProjectTemplateInformationOnTopProperty.POProj_PreviousPrice).TranslateToken.Name
                    }
                ),
                (
                    ProductionOrderProjectTemplateInformationOnTopProperty.POProj_OptimizationStatus,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Text.Name,
                        ValueDescriptionTokenName = ((BestmixInformationOnTopProperty) ProductionOrderProjectTemplateInformationOnTopProperty.POProj_OptimizationStatus).TranslateToken.Name
                    }
                ),
                (
                    ProductionOrderProjectTemplateInformationOnTopProperty.POProj_ProductionLine,
                    new ExtraInformationTypedValue
                    {
                        DataTypeName = NorrorelDataType.Text.Name,
                        ValueDescriptionTokenName = ((BestmixInformationOnTopProperty) ProductionOrderProjectTemplateInformationOnTopProperty.POProj_ProductionLine).TranslateToken.Name
                    }
                )
            }
            .Select(x => (
                (BestmixInformationOnTopProperty)x.Item1,
                x.Item2
                )),
            _viewModelHelper.ProjectTemplate.ExtraGeneralParameterInformationValues);
    }
}
