/*
 * Provides the editing state for a formula's packaging sets: the list of sets, the selected set,
 * and two grids derived from that selection, one for packaging materials and groups and one for
 * packaging property values. OnInitialized builds the buttons and grid layouts, then
 * OnAfterEntityOpen builds the unit converters, fetches the price list and calls the subclass's
 * LoadPackagingSets, in that order. Choosing a set through SelectPackagingSet or
 * OnPackagingSetChanged creates its intermediate view model and rebuilds the packaging rows, the
 * extra information and the property rows. Adding, removing or changing quantities marks the
 * selected set dirty and rebuilds the rows, and Save delegates to the subclass before reloading.
 * Row building reads PriceConverter, WeightConverter, UnitConverter, Wds and
 * PackagingPropertyCalcHelper, so it needs InitializeConverters to have run first.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Packaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Subclasses decide whether the view is editable and supply the loading, saving and price list
/// retrieval; everything else about packaging set editing is shared here.
/// </summary>
public abstract class PackagingSetsViewModelBase<TFormula> : FormulaEditViewModelPartBase<TFormula> where TFormula : Formula
{
    #region Private members

    /// <summary>
    /// Supplies the user template keys for every grid and layout setting, and the
    /// FormulaRelatedTemplate passed to the extra information view model.
    /// </summary>
    protected readonly FormulaEditController Controller;

    /// <summary>
    /// Constructed with this view model and run by ValidateCheckForEntityControl against each set
    /// not marked deleted.
    /// </summary>
    protected readonly PackagingSetValidator PackagingSetValidator;

    #endregion

    #region Public properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_PackagingSets;

    /// <summary>
    /// These three converters are null until InitializeConverters runs; BuildPackagingRows and
    /// BuildPackagingPropertyRows call them without null checks.
    /// </summary>
    protected UnitConverterPrice PriceConverter;
    protected UnitConverterComposition WeightConverter;
    protected UnitConverter UnitConverter;

    /// <summary>
    /// Created with ??= in both OnInitialized and InitializeConverters, so whichever runs first
    /// creates it and the other keeps it. It supplies the weight unit for the grid header and the
    /// currency id for price conversion.
    /// </summary>
    protected WorkingDataSet Wds;
    /// <summary>
    /// May be null; the price lookups use ?. so a missing list yields a null price value that is
    /// still handed to the price converter.
    /// </summary>
    protected MaterialPriceList MaterialPriceList;

    /// <summary>
    /// Decides whether BuildPackagingContext adds the price column at all.
    /// </summary>
    public bool HasFunctionShowPrices => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices);

    protected PackagingPropertyCalculatorHelper PackagingPropertyCalcHelper;

    /// <summary>
    /// Compared against TabIndexPackaging in OnSelectedSubTabIndexChanged; the setter skips
    /// notification when the index does not change.
    /// </summary>
    public int SelectedSubTabIndex
    {
        get => _selectedSubTabIndex;
        set
        {
            if (_selectedSubTabIndex == value) return;
            _selectedSubTabIndex = value;
            OnPropertyChanged();
        }
    }

    private int _selectedSubTabIndex = 0;

    public IControlUserSetting PackagingLayoutUserSettings
    {
        get => _packagingLayoutUserSettings;
        set
        {
            if (Equals(_packagingLayoutUserSettings, value)) return;
            _packagingLayoutUserSettings = value;
            OnPropertyChanged();
        }
    }

    private IControlUserSetting _packagingLayoutUserSettings;

    /// <summary>
    /// Computed from the selection, so the SelectedPackagingSet setter raises its change
    /// notification explicitly.
    /// </summary>
    public bool IsPackagingDetailsVisible => SelectedPackagingSet != null;

    public NorrorelObservableCollection<PackagingSet> PackagingSets
    {
        get => _packagingSets;
        protected set
        {
            if (Equals(_packagingSets, value)) return;
            _packagingSets = value;
            OnPropertyChanged();
        }
    }

    private NorrorelObservableCollection<PackagingSet> _packagingSets;

    /// <summary>
    /// Refreshed on each selection in SelectPackagingSet, so a view filtered with a predicate such
    /// as FilterPackagingSet drops sets marked deleted.
    /// </summary>
    public ICollectionView PackagingSetsView
    {
        get => _packagingSetsView;
        set
        {
            if (Equals(_packagingSetsView, value)) return;
            _packagingSetsView = value;
            OnPropertyChanged();
        }
    }

    private ICollectionView _packagingSetsView;

    public NorrorelMenuItemCollection Buttons
    {
        get => _buttons;
        protected set
        {
            if (Equals(_buttons, value)) return;
            _buttons = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection _buttons;

    public PackagingSetIntermediateViewModel PackagingSetIntermediate
    {
        get => _packagingSetIntermediate;
        set
        {
            if (Equals(_packagingSetIntermediate, value)) return;
            _packagingSetIntermediate = value;
            OnPropertyChanged();
        }
    }

    private PackagingSetIntermediateViewModel _packagingSetIntermediate;

    /// <summary>
    /// The setter only raises notifications for itself and the computed properties that read it. It
    /// does not rebuild any rows; SelectPackagingSet and OnPackagingSetChanged do that after the
    /// selection changes.
    /// </summary>
    public PackagingSet SelectedPackagingSet
    {
        get => _selectedPackagingSet;
        set
        {
            if (Equals(_selectedPackagingSet, value)) return;
            _selectedPackagingSet = value;
            OnPropertyChanged(nameof(IsPackagingDetailsVisible));
            OnPropertyChanged(nameof(PackagingValues));
            OnPropertyChanged(nameof(PackagingPropertyValues));
            NotifyOfPropertyChange(nameof(SelectedPackagingSet));
        }
    }

    private PackagingSet _selectedPackagingSet;

    /// <summary>
    /// Both collections are null while nothing is selected, which BuildPackagingRows and
    /// BuildPackagingPropertyRows handle with ?. lookups.
    /// </summary>
    protected PackagingValueCollection PackagingValues => SelectedPackagingSet?.Packaging;

    protected PackagingSetPropertyValueCollection PackagingPropertyValues => SelectedPackagingSet?.PackagingSetPropertyValues;

    public NorrorelMenuItemCollection PackagingButtons
    {
        get => _packagingButtons;
        set
        {
            if (Equals(_packagingButtons, value)) return;
            _packagingButtons = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection _packagingButtons;

    public NorrorelGridContext<PackagingRow> PackagingContext
    {
        get => _packagingContext;
        set
        {
            if (Equals(_packagingContext, value)) return;
            _packagingContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<PackagingRow> _packagingContext;

    public NorrorelObservableCollection<PackagingRow> PackagingRows
    {
        get => _packagingRows;
        set
        {
            if (Equals(_packagingRows, value)) return;
            _packagingRows = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts empty so the packaging grid's DynamicItems returns a collection even before any set
    /// has been selected.
    /// </summary>
    private NorrorelObservableCollection<PackagingRow> _packagingRows = new NorrorelObservableCollection<PackagingRow>();

    public NorrorelGridContext<PackagingSetPropertyRow> PackagingPropertiesContext
    {
        get => _packagingPropertiesContext;
        set
        {
            if (Equals(_packagingPropertiesContext, value)) return;
            _packagingPropertiesContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<PackagingSetPropertyRow> _packagingPropertiesContext;

    public NorrorelObservableCollection<PackagingSetPropertyRow> PackagingPropertiesRows
    {
        get => _packagingPropertiesRows;
        set
        {
            if (Equals(_packagingPropertiesRows, value)) return;
            _packagingPropertiesRows = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts empty for the same reason, since the property grid's DynamicItems reads this
    /// property.
    /// </summary>
    private NorrorelObservableCollection<PackagingSetPropertyRow> _packagingPropertiesRows = new NorrorelObservableCollection<PackagingSetPropertyRow>();
    
    public PackagingSetExtraInformationViewModel ExtraInformationViewModel
    {
        get => _packagingSetExtraInformationViewModel;
        set
        {
            if (Equals(_packagingSetExtraInformationViewModel, value)) return;
            _packagingSetExtraInformationViewModel = value;
            OnPropertyChanged();
        }
    }
    
    private PackagingSetExtraInformationViewModel _packagingSetExtraInformationViewModel;

    #endregion

    #region Abstracts

    /// <summary>
    /// The editable flag gates the button bars, the quantity column, the context menu, property
    /// recalculation, HasChanges and Save.
    /// </summary>
    public abstract bool IsEditable { get; }

    protected abstract Task LoadPackagingSets();
    protected abstract Task SavePackagingSets();
    protected abstract Task<MaterialPriceList> GetMaterialPriceList();

    #endregion

    #region Constructor

    /// <summary>
    /// The validator is created with this instance, and the layout setting is resolved through the
    /// controller's template key, so each formula template keeps its own layout.
    /// </summary>
    protected PackagingSetsViewModelBase(FormulaEditController controller)
    {
        Controller = controller;
        PackagingSetValidator = new PackagingSetValidator(this);

        PackagingLayoutUserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsRecipe_PackagingSets_PackagingLayout));
    } 

    #endregion

    #region Properties

    #region General

    public bool IsReadOnly => !IsEditable;

    public bool IsLiquid => Entity.LiquidRecipe;

    #endregion

    #endregion

    #region Event Handlers

    /// <summary>
    /// Buttons exist only for editable views. The grid contexts are built here, after Wds is
    /// ensured, because BuildPackagingContext reads the unit system for its weight column header.
    /// </summary>
    public override async Task OnInitialized()
    {
        Wds ??= new WorkingDataSet(ClientContext);
        if (IsEditable)
        {
            Buttons = CreateButtons();
            PackagingButtons = BuildPackagingButtons();
        }

        PackagingContext = BuildPackagingContext();
        PackagingPropertiesContext = BuildPackagingPropertiesContext();
        await base.OnInitialized();
    }

    /// <summary>
    /// Reloads the extra information each time the view is activated, so changes made elsewhere in
    /// the formula show up.
    /// </summary>
    public override Task OnActivated()
    {
        ExtraInformationViewModel?.RefreshData();
        
        return base.OnActivated();
    }

    /// <summary>
    /// Refreshes the extra information only when the packaging sub tab (index 1) becomes the
    /// selected one.
    /// </summary>
    public async void OnSelectedSubTabIndexChanged()
    {
        if (SelectedSubTabIndex == TabIndexPackaging)
        {
            ExtraInformationViewModel?.RefreshData();
        }
    }

    /// <summary>
    /// Converters and the price list must exist before sets load, since selecting a set builds rows
    /// that convert prices and weights using them.
    /// </summary>
    protected override async Task OnAfterEntityOpen()
    {
        await InitializeConverters();
        MaterialPriceList = await GetMaterialPriceList();

        await LoadPackagingSets();
        await base.OnAfterEntityOpen();
    }

    #endregion

    #region Building

    /// <summary>
    /// Sub tab positions: 0 is the general tab, 1 the packaging tab.
    /// </summary>
    protected const int TabIndexGeneral = 0;
    protected const int TabIndexPackaging = 1;

    /// <summary>
    /// Each converter and the property helper gets its own BestmixSharedBusinessServices wrapper
    /// around the same SharedBusinessServices.
    /// </summary>
    protected async Task InitializeConverters()
    {
        PriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
        WeightConverter = await UnitConverterFactory.BuildUnitCompositionConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
        UnitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(SharedBusinessServices));

        Wds ??= new WorkingDataSet(ClientContext);

        PackagingPropertyCalcHelper = new PackagingPropertyCalculatorHelper(new BestmixSharedBusinessServices(SharedBusinessServices));
    }

    /// <summary>
    /// The composition and price decimals come from user settings stored as JSON, with defaults of
    /// 4 and 2 when no value is stored; a stored "3" gives three decimals.
    /// </summary>
    protected NorrorelGridContext<PackagingRow> BuildPackagingContext()
    {
        var compositionDecimals = UserSettingsService.Data
                                                     .GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)
                                                     ?.FromJson<int>() ?? 4;
        var priceDecimals = UserSettingsService.Data
                                               .GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)
                                               ?.FromJson<int>() ?? 2;
        const int quantityDecimals = 2;
        
        var ctx = new NorrorelGridContext<PackagingRow>();
        
        ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.MaterialCode,
                               x => x.Image);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.MaterialDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.MaterialExtendedDescription)
           .WithIsVisible(false);
        // The quantity column can be edited only in editable views, may be locked per row through
        // IsQuantityReadOnly, and triggers OnQuantityChanged after each edit.
        ctx.AddFieldNumeric(BestmixToken.Field_Quantity, x => x.Quantity, IsEditable, quantityDecimals, OnQuantityChanged)
           .WithDynamicIsReadonly<PackagingRow>(x => x.IsQuantityReadOnly);

        ctx.AddFieldLabel(BestmixToken.Field_Measure, x => x.MaterialMeasure);
        
        // The header shows the composition unit of the working data set, for example a weight
        // column labelled with the user's chosen unit.
        var weightUnit = Wds.UnitSystem.CompositionUnit.DescriptionOrNoDescription;
        ctx.AddFieldNumeric(BestmixToken.Field_Weight_Unit.WithParams(weightUnit), x => x.TotalWeight, false, compositionDecimals);
        
        if (HasFunctionShowPrices)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_Price, x => x.MaterialPrice, false, priceDecimals);
        }
        
        ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus);

        // The remove command can run only when the focused row is top level, meaning a packaging
        // material or group rather than a child of a group. It is bound to the Delete key and its
        // visibility follows HasAccessRead.
        if (IsEditable)
        {
            ctx.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(BestmixToken.Button_RemovePackagingMaterialOrGroup, NorrorelImage.Delete,
                                    CommandBuilder.CreateAsync(async () => { await DeletePackagingRows(ctx.SelectedItems); },
                                                               () => ctx.SelectedItem is { IsTopLevel: true },
                                                               Key.Delete),
                                    () => HasAccessRead)
            };
        }

        // Rows are nested through HierarchicalKey and ParentHierarchicalKey as set in
        // BuildPackagingRows. DynamicItems reads PackagingRows on every call, so replacing the
        // collection is picked up without rebuilding the context.
        ctx.IsHierarchical = true;
        ctx.DynamicItems = () => PackagingRows;
        ctx.UserSettings = UserSettingsService.Controls
                                              .GetOrCreateUserSetting(Controller
                                                                          .GetOrCreateUserTemplateKey(UserSettingKey
                                                                              .UserSettingsRecipe_PackagingSets_PackagingGrid));

        return ctx;
    }

    /// <summary>
    /// Every column here is read only, and the value column always shows 2 decimals regardless of
    /// user settings.
    /// </summary>
    protected NorrorelGridContext<PackagingSetPropertyRow> BuildPackagingPropertiesContext()
    {
        var ctx = new NorrorelGridContext<PackagingSetPropertyRow>();
        
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.PackagingProperty.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.PackagingProperty.Description);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.PackagingProperty.ExtendedDescription).WithIsVisible(false);
        
        ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.PackagingPropertyDisplayValue, false, 2);
        
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.PackagingProperty.Unit.Description);
        
        ctx.DynamicItems = () => PackagingPropertiesRows;
        ctx.UserSettings = UserSettingsService.Controls
                                              .GetOrCreateUserSetting(Controller
                                                                          .GetOrCreateUserTemplateKey(UserSettingKey
                                                                              .UserSettingsRecipe_PackagingSets_PackagingPropertyGrid));
        
        return ctx;
    }

    /// <summary>
    /// Flattens the selected set's packaging values into grid rows: a material becomes one row, and
    /// a group becomes one row followed by one child row per material in the group. A group keyed
    /// "G" gets children keyed "G|M", each with parent key "G".
    /// </summary>
    protected virtual async Task BuildPackagingRows()
    {
        var packagingRows = new List<PackagingRow>();

        // Values marked deleted are left out, and with no selection the list is empty, which
        // produces an empty grid.
        var packagingGroupMaterialValues = PackagingValues?.Where(x => !x.IsDeleted).ToList() ?? [];

        var packagingGroupIds = packagingGroupMaterialValues
                                .Where(x => x.IsPackagingGroup)
                                .Select(x => x.MaterialId)
                                .ToList();

        // All groups are fetched from the cache in one call and indexed by id for the loop below.
        var packagingGroups = await SharedBusinessServices
                                    .DomainObjectCache
                                    .Cache<PackagingGroup>(packagingGroupIds);

        var packagingGroupsById = packagingGroups.ToDictionary(x => x.Id, x => x);

        foreach (var packagingValue in packagingGroupMaterialValues)
        {
            if (packagingValue.IsPackagingMaterial)
            {
                // A price matches when both the type name and the id match; the first match is
                // used.
                var materialPriceValue =
                    MaterialPriceList?.MaterialPriceValues.FirstOrDefault(x => x.MaterialTypeName == packagingValue.MaterialTypeName
                                                                               && x.MaterialId == packagingValue.MaterialId);

                var materialPriceUnit = PriceConverter.ConvertValueFromBaseToUnitSystem(materialPriceValue?.Value,
                                                                                        MaterialPriceList, Wds.CurrencyId);

                var packagingMaterialWeightUnit =
                    WeightConverter.ConvertValueFromBaseToUnitSystem(packagingValue.PackagingMaterial.Weight);

                packagingRows.Add(new PackagingRow()
                                  {
                                      PackagingValue = packagingValue,
                                      Id = packagingValue.MaterialId,
                                      MaterialTypeName = packagingValue.MaterialTypeName,
                                      HierarchicalKey = packagingValue.MaterialTypedId.ToString(),
                                      Image = packagingValue.Material.Image,
                                      MaterialWeight = packagingMaterialWeightUnit,
                                      MaterialPrice = materialPriceUnit,
                                      Quantity = packagingValue.Quantity
                                  });
            }
            else if (packagingValue.IsPackagingGroup)
            {
                // A group missing from the cache leaves packagingGroup null, so its weight and
                // price become null and it gets no child rows.
                packagingGroupsById.TryGetValue(packagingValue.MaterialId, out var packagingGroup);

                // The group weight is the sum of each member's weight times its quantity in the
                // group: members weighing 0.5 × 2 and 0.2 × 5 give 2.0 in base units before
                // conversion.
                var packagingGroupTotalWeight = packagingGroup?.PackagingMaterialValues
                                                              .Sum(x => x.PackagingMaterial.Weight * x.Quantity);

                var packagingGroupTotalWeightUnit = WeightConverter.ConvertValueFromBaseToUnitSystem(packagingGroupTotalWeight);

                var packagingGroupRow = new PackagingRow()
                                        {
                                            PackagingValue = packagingValue,
                                            Id = packagingValue.MaterialId,
                                            MaterialTypeName = packagingValue.MaterialTypeName,
                                            HierarchicalKey = packagingValue.MaterialTypedId.ToString(),
                                            Image = packagingValue.Material.Image,
                                            MaterialWeight = packagingGroupTotalWeightUnit,
                                            Quantity = packagingValue.Quantity
                                        };

                var packagingGroupChildRows = new List<PackagingRow>();

                if (packagingGroup != null)
                {
                    foreach (var packagingMaterialValue in packagingGroup.PackagingMaterialValues)
                    {
                        var materialPriceValue =
                            MaterialPriceList?.MaterialPriceValues.FirstOrDefault(x =>
                                                                                      x.MaterialTypeName == BestmixDomainType.PackagingMaterial.Name
                                                                                      && x.MaterialId == packagingMaterialValue.PackagingMaterialId);

                        var materialPriceUnit = PriceConverter.ConvertValueFromBaseToUnitSystem(materialPriceValue?.Value,
                                                                                                MaterialPriceList, Wds.CurrencyId);

                        var packagingMaterialWeightUnit =
                            WeightConverter.ConvertValueFromBaseToUnitSystem(packagingMaterialValue.PackagingMaterial.Weight);

                        // Child rows carry no PackagingValue, so DeletePackagingRows skips them
                        // and their quantity comes from the group definition rather than from the
                        // set.
                        packagingGroupChildRows.Add(new PackagingRow()
                                                    {
                                                        Id = packagingMaterialValue.PackagingMaterialId,
                                                        MaterialTypeName = packagingMaterialValue.PackagingMaterial.GetMappedDomainType().Name,
                                                        HierarchicalKey = $"{packagingGroupRow.HierarchicalKey}|{packagingMaterialValue.MaterialTypedId}",
                                                        ParentHierarchicalKey = packagingGroupRow.HierarchicalKey,
                                                        MaterialWeight = packagingMaterialWeightUnit,
                                                        MaterialPrice = materialPriceUnit,
                                                        PackagingMaterialQuantity = packagingMaterialValue.Quantity
                                                    });
                    }
                }

                // The group price is null when no child has a price, otherwise the sum of price
                // times quantity with unpriced children counted as 0: children at 1.50 × 2 and
                // unpriced × 3 give 3.00.
                packagingGroupRow.MaterialPrice = !packagingGroupChildRows.Any(x => x.MaterialPrice.HasValue) ? null : packagingGroupChildRows.Sum(x => (x.MaterialPrice ?? 0) * x.PackagingMaterialQuantity);
                
                packagingRows.Add(packagingGroupRow);

                // The group row is always shown, but its children appear only when the row's
                // PackagingGroup has read permission; the price above still counts all children.
                if (packagingGroupRow.PackagingGroup.HasReadPermission)
                {
                    packagingRows.AddRange(packagingGroupChildRows);
                }
            }
        }
        
        // A new collection replaces the old one, and the grid picks it up through DynamicItems.
        PackagingRows = new NorrorelObservableCollection<PackagingRow>(packagingRows);

        // The extra information is rebuilt after every row rebuild so it always receives the
        // current rows.
        await BuildExtraInformation();
    }

    /// <summary>
    /// Null by default; overrides can supply stored historical data for the extra information view.
    /// </summary>
    protected virtual ProductPackagingSetInfo HistoricalInfo => null;
    
    /// <summary>
    /// The extra information view model is created once, then re-initialized on every call with the
    /// current entity, selected set and rows.
    /// </summary>
    protected virtual async Task BuildExtraInformation()
    {
        if (ExtraInformationViewModel == null)
        {
            ExtraInformationViewModel = new PackagingSetExtraInformationViewModel(
                Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsRecipe_PackagingSets_ExtraInfoVerticalFlow_Grid),
                Controller.GetOrCreateUserTemplateKey(UserSettingKey.UserSettingsRecipe_PackagingSets_ExtraInfoHorizontalFlow_Grid)
            );
        }

        await ExtraInformationViewModel.Initialize(Entity, SelectedPackagingSet, PackagingRows, Controller.FormulaRelatedTemplate, HistoricalInfo);
    }

    /// <summary>
    /// Only packaging properties the user can read get rows. Recalculation runs only when requested
    /// and the view is editable; the rows are then read from the selected set's property values.
    /// </summary>
    protected virtual async Task BuildPackagingPropertyRows(bool recalculate = false)
    {
        var packagingProperties = SharedBusinessServices.ListObjectCache
                                                        .Get<ListPackagingProperty>()
                                                        .Where(x => x.HasReadPermission)
                                                        .ToList();

        if (recalculate && IsEditable)
        {
            await PackagingPropertyCalcHelper.CalculatePackagingProperties(SelectedPackagingSet, packagingProperties);
        }

        var packagingPropertiesRows = new List<PackagingSetPropertyRow>();
        foreach (var packagingProperty in packagingProperties)
        {
            // A property with no stored value still gets a row, with a null value and the display
            // value converted from null.
            var packagingSetPropertyValue = PackagingPropertyValues?.FirstOrDefault(x => x.PackagingPropertyId == packagingProperty.Id);
            packagingPropertiesRows.Add(new PackagingSetPropertyRow()
                                        {
                                            PackagingPropertyId = packagingProperty.Id,
                                            PackagingPropertyValue = packagingSetPropertyValue?.Value,
                                            PackagingPropertyDisplayValue = UnitConverter.ConvertValueFromBaseToUnit(packagingSetPropertyValue?.Value,
                                                packagingProperty.UnitId)
                                        });
        }

        PackagingPropertiesRows = new NorrorelObservableCollection<PackagingSetPropertyRow>(packagingPropertiesRows);
    }

    /// <summary>
    /// A quantity edit marks the set dirty, re-notifies TotalWeight on every row, refreshes the
    /// extra information and recalculates the property rows.
    /// </summary>
    protected virtual async Task OnQuantityChanged(RowCellValue value)
    {
        SelectedPackagingSet?.MakeDirty();
        PackagingRows.ForEach(x => x.NotifyOfPropertyChange(nameof(PackagingRow.TotalWeight)));
        
        ExtraInformationViewModel?.RefreshData();

        await BuildPackagingPropertyRows(true);
    }

    /// <summary>
    /// Filter predicate for a collection view of sets; each item must be a PackagingSet, and
    /// deleted sets are hidden.
    /// </summary>
    protected static bool FilterPackagingSet(object item)
    {
        return !((PackagingSet)item).IsDeleted;
    }
    
    #endregion

    #region Methods

    /// <summary>
    /// Returns a new list of the sets not marked deleted, or an empty list when there are no sets.
    /// </summary>
    public List<PackagingSet> GetPackagingSets() => PackagingSets?.Where(x => x.IsDeleted == false).ToList() ?? [];

    /// <summary>
    /// Picks the first set not marked deleted; with none left, the null selection clears the
    /// intermediate view model. PackagingSets must be non-null here.
    /// </summary>
    protected async Task SelectFirstPackagingSet()
    {
        await SelectPackagingSet(PackagingSets.FirstOrDefault(x => !x.IsDeleted));
    }

    /// <summary>
    /// The selection is set before the rows are built because row building reads
    /// SelectedPackagingSet. In editable views the property values are recalculated on selection.
    /// </summary>
    protected async Task SelectPackagingSet(PackagingSet packagingSet)
    {
        SelectedPackagingSet = packagingSet;
        PackagingSetsView?.Refresh();

        if (packagingSet is not null)
        {
            PackagingSetIntermediate = new PackagingSetIntermediateViewModel(packagingSet, IsLiquid, OnDefaultPackagingSetChanged, IsEditable);
            await PackagingSetIntermediate.Initialize();
            await BuildPackagingRows();
            await BuildPackagingPropertyRows(IsEditable);
        }
        else
        {
            PackagingSetIntermediate = null;
        }
    }

    /// <summary>
    /// Handles a selection change raised by the list control and does nothing when no item was
    /// added. Rows are built from SelectedPackagingSet, so this relies on it already pointing at
    /// the added set. When the tab already shows errors, the new set is validated straight away so
    /// its errors stay visible.
    /// </summary>
    public async void OnPackagingSetChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0)
        {
            if (e.AddedItems[0] is PackagingSet packagingSet)
            {
                PackagingSetIntermediate = new PackagingSetIntermediateViewModel(packagingSet, IsLiquid, OnDefaultPackagingSetChanged, IsEditable);
                await PackagingSetIntermediate.Initialize();
                if (HasTabValidationErrors)
                {
                    await PackagingSetIntermediate.Validate();
                }

                await BuildPackagingRows();
                await BuildPackagingPropertyRows(IsEditable);
            }
        }
    }

    /// <summary>
    /// Keeps at most one default: every other set flagged default, deleted ones included, loses the
    /// flag and is marked dirty. The given set's own flag is left as it is.
    /// </summary>
    protected void OnDefaultPackagingSetChanged(PackagingSet packagingSet)
    {
        PackagingSets.Where(x => x != packagingSet && x.Default).ForEach(x =>
                                                                             {
                                                                                 x.Default = false;
                                                                                 x.MakeDirty();
                                                                             });
    }

    /// <summary>
    /// The toolbar for editable views: create a new set and delete the selected set.
    /// </summary>
    protected NorrorelMenuItemCollection CreateButtons()
    {
        NorrorelMenuItemCollection items = [];

        items.Add(new NorrorelMenuButton(BestmixToken.Button_CreatePackagingSet, NorrorelImage.CreateNew,
                                      CommandBuilder.CreateAsync(_ => CreateNewPackagingSet()))
                  ,
                  new NorrorelMenuButton(BestmixToken.Button_DeletePackagingSet, NorrorelImage.Delete,
                                      CommandBuilder.CreateAsync(_ => DeletePackagingSet()))
        );

        return items;
    }

    /// <summary>
    /// The dialog is prepared under a wait cursor and busy indicator and is told whether this will
    /// be the first set. Only when the dialog is confirmed are other defaults cleared, the new set
    /// added and then selected.
    /// </summary>
    protected async Task CreateNewPackagingSet()
    {
        PackagingSetCreateDialogViewModel dialog;

        using (WaitCursor.CreateWaitCursor())
        {
            using (new BusyIndicator(this))
            {
                dialog = new PackagingSetCreateDialogViewModel(PackagingSets.IsNullOrEmpty());

                await dialog.CreateNew(Entity.Id, IsLiquid);
            }
        }

        if (await DialogProvider.ShowWindow(dialog, true, this))
        {
            if (dialog.Entity.Default)
            {
                OnDefaultPackagingSetChanged(dialog.Entity);
            }

            PackagingSets.Add(dialog.Entity);
            await SelectPackagingSet(dialog.Entity);
        }
    }

    /// <summary>
    /// Deleting is a soft delete through IsDeleted, and the first remaining set is selected
    /// afterwards. With no selection nothing happens.
    /// </summary>
    protected async Task DeletePackagingSet()
    {
        if (SelectedPackagingSet == null)
        {
            return;
        }

        // default packaging mag niet verwijderd worden als er sets zijn
        if (SelectedPackagingSet.Default)
        {
            // The default set is protected only while other sets remain: with three live sets it
            // is refused, but as the only live set it can be deleted.
            if (PackagingSets.Count(x => !x.IsDeleted) > 1)
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotDeleteDefaultPackagingSet, BestmixToken.MsgBox_DeletePackagingSetTitle);
                return;
            }
        }

        var dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_DeletePackagingSetFromRecipe, BestmixToken.MsgBox_DeletePackagingSetTitle,
                                                         MsgBoxButton.YesNo, MsgBoxImage.Question);

        if (dialogResult == true)
        {
            SelectedPackagingSet.IsDeleted = true;
            await SelectFirstPackagingSet();
        }
    }

    /// <summary>
    /// A single plus button offering two searchable pickers, one for packaging materials and one
    /// for packaging groups. Each selection adds the chosen entities to the selected set and marks
    /// it dirty.
    /// </summary>
    protected NorrorelMenuItemCollection BuildPackagingButtons()
    {
        var addToken = BestmixToken.UILabel_Add.WithParams(BestmixToken.Field_Packaging.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
        var materialSelectFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListPackagingMaterial>();
        materialSelectFlyout.Filter = new NorrorelFilter<ListPackagingMaterial>();
        materialSelectFlyout.EntitiesSelected += async (_, args) =>
                                                 {
                                                     await AddPackagings(args.Entities);
                                                     SelectedPackagingSet.MakeDirty();
                                                 };

        var groupSelectFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListPackagingGroup>();
        groupSelectFlyout.Filter = new NorrorelFilter<ListPackagingGroup>();
        groupSelectFlyout.EntitiesSelected += async (_, args) =>
        {
            await AddPackagings(args.Entities);
            SelectedPackagingSet.MakeDirty();
        };

        var packagingButtons = new NorrorelMenuItemCollection
                               {
                                   NorrorelPlusButtonBuilder.Create(addToken, materialSelectFlyout, groupSelectFlyout)
                               };

        return packagingButtons;
    }

    /// <summary>
    /// Packaging values are matched on MaterialTypedId. An existing value marked deleted is revived
    /// by clearing ShouldBeDeleted, an existing live value is left unchanged, and only unknown
    /// materials or groups are appended. Rows and recalculated properties are rebuilt afterwards.
    /// </summary>
    protected async Task AddPackagings<TListObject>(IEnumerable<TListObject> entities) where TListObject : IListObject
    {
        var newPackagingValues = entities.Select(x => new PackagingValue() { MaterialId = x.Id, MaterialTypeName = x.GetMappedDomainType().Name })
                                         .ToList();
        foreach (var newPackagingValue in newPackagingValues)
        {
            var existingPackagingMaterialValue = SelectedPackagingSet.Packaging.FirstOrDefault(x => x.MaterialTypedId == newPackagingValue.MaterialTypedId);
            if (existingPackagingMaterialValue != null)
            {
                if (existingPackagingMaterialValue.IsDeleted)
                {
                    existingPackagingMaterialValue.ShouldBeDeleted = false;
                }
            }
            else
            {
                SelectedPackagingSet.Packaging.Add(newPackagingValue);
            }
        }

        await BuildPackagingRows();
        await BuildPackagingPropertyRows(true);
    }

    /// <summary>
    /// After the user confirms, the top-level rows' packaging values are marked deleted, the rows
    /// and recalculated properties are rebuilt, and the set is marked dirty.
    /// </summary>
    protected async Task DeletePackagingRows(NorrorelObservableCollection<PackagingRow> rowsToDelete)
    {
        var dialogResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedPackagingMaterialsGroups,
                                                         BestmixToken.Button_RemovePackagingMaterialOrGroup,
                                                         MsgBoxButton.YesNo, MsgBoxImage.Warning);

        if (dialogResult == false)
        {
            return;
        }

        // Only rows with a PackagingValue, which are the top-level material and group rows, are
        // marked; group child rows are skipped.
        rowsToDelete.Where(x => x.PackagingValue != null).Select(x => x.PackagingValue).ForEach(x => x.MarkAsDeleted());

        await BuildPackagingRows();
        await BuildPackagingPropertyRows(true);
        
        SelectedPackagingSet.MakeDirty();
    }

    /// <summary>
    /// The entity save goes ahead only when every kept packaging set passes validation.
    /// </summary>
    public async Task<bool> OnBeforeEntitySave()
    {
        return await Validate();
    }

    /// <summary>
    /// Reports no changes for read-only views or when there are no sets. Any dirty set or any set
    /// marked deleted counts as a change.
    /// </summary>
    public bool HasChanges()
    {
        if (IsEditable && !PackagingSets.IsNullOrEmpty())
        {
            return PackagingSets.Any(x => x.IsDirty || x.IsDeleted);
        }

        return false;
    }

    /// <summary>
    /// Does nothing for read-only views; otherwise the subclass saves and the sets are reloaded
    /// afterwards.
    /// </summary>
    public async Task Save()
    {
        if (!IsEditable)
        {
            return;
        }

        await SavePackagingSets();

        // Na opslaan packaging sets de waarden refreshen
        await LoadPackagingSets();
    }

    public async Task<bool> Validate()
    {
        return await ValidateCheckForEntityControl(PackagingSetValidator);
    }

    // Every set that is kept is validated; the tab shows errors while one of them is invalid.
    private async Task<bool> ValidateCheckForEntityControl(PackagingSetValidator validator)
    {
        // Sets are validated one after another. With no kept sets, the error flag is cleared and
        // true is returned; OnPackagingSetChanged later reads the flag.
        var packagingSets = PackagingSets?.Where(x => !x.IsDeleted).ToList() ?? [];
        foreach (var packagingSet in packagingSets)
        {
            await validator.Validate(packagingSet);
        }

        HasTabValidationErrors = packagingSets.Any(x => !x.IsValid);
        return !HasTabValidationErrors;
    }

    /// <summary>
    /// Reloads the price list after it was edited elsewhere and rebuilds the packaging rows, which
    /// carry the prices, when a set is selected; property rows are left as they are.
    /// </summary>
    public async Task OnAfterMaterialPriceListEdited()
    {
        MaterialPriceList = await GetMaterialPriceList();

        if (SelectedPackagingSet != null)
        {
            await BuildPackagingRows();
        }
    }

    #endregion
}
