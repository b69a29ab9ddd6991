/*
 * Base view model for editing the per-material prices of a price list in a grid, with subclasses
 * supplying the grid and the working-dataset filter. Initialization loads currencies, materials, a
 * consumption unit converter and decimal settings, then builds the grid and folder navigation.
 * Once an entity opens, the helper turns the entity's stored values into row DTOs. The filter
 * control, version view, currency selector and display currency are then applied in that order,
 * and FilterControlViewModel must already exist by then. Grid edits write back into the entity's
 * MaterialPriceValue objects in base units. The visible rows are limited by the AND of four
 * filters.
 */
using System.Collections;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.HasMaterialPrices;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.MaterialPriceLists;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Main.Products.Helpers;
using Newtonsoft.Json;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists;

public abstract class PriceListViewModel<TListObject> : EditViewModelPartBase<MaterialPriceList>
  where TListObject : class, IListObject, IMaterial
{
  #region private fields

  /// <summary>
  /// Gives the products of a folder to the "All" and "Latest" version views; it is read without a
  /// null check there.
  /// </summary>
  private AllProductsCache _allProductsCache;
  private ApplicationSettings _applicationSettings;
  private NorrorelGridContext<MaterialPriceValueDto> _materialPricesGridContext;
  private IControlUserSetting _materialsGridUserSettings;
  private FolderNavigationViewModel<TListObject> _materialFolders;
  /// <summary>
  /// Null when no folder is chosen, and passed as-is to the products cache.
  /// </summary>
  private int? _currentFolderId;
  private NorrorelFilterDropdownContext _materialPricesFilterDropdownContext;
  private string _versionViewName;
  private NorrorelFormContext<MaterialPriceListEditViewModel> _visualCurrencyContext;
  /// <summary>
  /// The working-dataset, folder, site and query filters are the four parts AND-ed by
  /// MaterialPricesFilter.
  /// </summary>
  private NorrorelFilter<MaterialPriceValueDto> _materialPricesWorkingDataSetFilter;
  private NorrorelFilter<MaterialPriceValueDto> _materialPricesFolderFilter;
  private NorrorelFilter<MaterialPriceValueDto> _materialSiteFilters;
  private NorrorelFilter<MaterialPriceValueDto> _queryFilter;
  private IFilterControlViewModel _filterControlViewModel;
  private bool _isCustomerSpecific;
  /// <summary>
  /// Set true in the constructor; while false, HasAccessRead is false whatever the permissions say.
  /// </summary>
  private bool _savePriceAsNutrientEnabled;
  /// <summary>
  /// Only units of the currency sub type; used for the currency lookup and to find the currency
  /// saved in the user setting.
  /// </summary>
  private IEnumerable<ListUnit> _allCurrencies;
  /// <summary>
  /// Loaded lazily with ??= and replaced by ApplyFilterVersionView according to the version view.
  /// </summary>
  private IList<TListObject> _allMaterials;
  /// <summary>
  /// Built in OnInitialized; minimum and maximum edits and the helper's DTO building depend on it.
  /// </summary>
  private UnitConverterConsumption _consumptionConverter;
  private readonly HasMaterialPricesHelper<TListObject> _hasMaterialPricesHelper;
  /// <summary>
  /// Holds the shown currency and its user setting, which this class reads and writes.
  /// </summary>
  private readonly MaterialPriceListEditViewModel _parentViewModel;

  /// <summary>
  /// Default to 2 when the user setting is missing.
  /// </summary>
  protected int _priceValuesDecimals;
  protected int _consumptionDecimals;
  protected string _unitDescription;

  #endregion

  #region public Properties

  public AllProductsCache AllProductsCache
  {
    get => _allProductsCache;
    set
    {
      if (Equals(_allProductsCache, value))
      {
        return;
      }

      _allProductsCache = value;
      OnPropertyChanged(nameof(AllProductsCache));
    }
  }

  public ApplicationSettings ApplicationSettings
  {
    get => _applicationSettings;
    set
    {
      if (Equals(_applicationSettings, value))
      {
        return;
      }

      _applicationSettings = value;
      OnPropertyChanged(nameof(ApplicationSettings));
    }
  }
  /// <summary>
  /// True when either of the two multiblend features is licensed.
  /// </summary>
  public bool HasRequiredMultiblendOption => Permissions.HasFeature(BestmixFeature.MultiblendSilver, false) || Permissions.HasFeature(BestmixFeature.MultiblendGold, false);
  
  public NorrorelGridContext<MaterialPriceValueDto> MaterialPricesGridContext
  {
    get => _materialPricesGridContext;
    set
    {
      if (Equals(_materialPricesGridContext, value))
      {
        return;
      }

      _materialPricesGridContext = value;
      OnPropertyChanged(nameof(MaterialPricesGridContext));
    }
  }

  /// <summary>
  /// The rows the grid shows. They are replaced as a whole, and Equals compares references, so
  /// assigning the same list again raises no change.
  /// </summary>
  public List<MaterialPriceValueDto> PriceValues
  {
    get;
    set
    {
      if (Equals(field, value))
      {
        return;
      }

      field = value;
      OnPropertyChanged(nameof(PriceValues));
    }
  } = [];

  public IControlUserSetting MaterialsGridUserSettings
  {
    get => _materialsGridUserSettings;
    set
    {
      if (Equals(_materialsGridUserSettings, value))
      {
        return;
      }

      _materialsGridUserSettings = value;
      OnPropertyChanged(nameof(MaterialsGridUserSettings));
    }
  }

  public FolderNavigationViewModel<TListObject> MaterialFolders
  {
    get => _materialFolders;
    set
    {
      if (Equals(_materialFolders, value))
      {
        return;
      }

      _materialFolders = value;
      OnPropertyChanged(nameof(MaterialFolders));
    }
  }

  public int? CurrentFolderId
  {
    get => _currentFolderId;
    set
    {
      if ((_currentFolderId == value))
      {
        return;
      }

      _currentFolderId = value;
      OnPropertyChanged(nameof(CurrentFolderId));
    }
  }

  public NorrorelFilterDropdownContext MaterialPricesFilterDropdownContext
  {
    get => _materialPricesFilterDropdownContext;
    protected set
    {
      if (Equals(_materialPricesFilterDropdownContext, value))
      {
        return;
      }

      _materialPricesFilterDropdownContext = value;
      OnPropertyChanged(nameof(MaterialPricesFilterDropdownContext));
    }
  }

  public string VersionViewName
  {
    get => _versionViewName;
    protected set
    {
      if (string.Equals(_versionViewName, value, StringComparison.Ordinal))
      {
        return;
      }

      _versionViewName = value;
      OnPropertyChanged(nameof(VersionViewName));
    }
  }

  public NorrorelFormContext<MaterialPriceListEditViewModel> VisualCurrencyContext
  {
    get => _visualCurrencyContext;
    private set
    {
      if (Equals(_visualCurrencyContext, value))
      {
        return;
      }
      _visualCurrencyContext = value;
      OnPropertyChanged(nameof(VisualCurrencyContext));
    }
  }

  /// <summary>
  /// Also raises MaterialPricesFilter, because that property is rebuilt from this one on every
  /// read.
  /// </summary>
  public NorrorelFilter<MaterialPriceValueDto> MaterialPricesWorkingDataSetFilter
  {
    get => _materialPricesWorkingDataSetFilter;
    set
    {
      if (Equals(_materialPricesWorkingDataSetFilter, value))
      {
        return;
      }

      _materialPricesWorkingDataSetFilter = value;
      OnPropertyChanged(nameof(MaterialPricesFilter));
      OnPropertyChanged(nameof(MaterialPricesWorkingDataSetFilter));
    }
  }

  public NorrorelFilter<MaterialPriceValueDto> MaterialPricesFolderFilter
  {
    get => _materialPricesFolderFilter;
    set
    {
      if (Equals(_materialPricesFolderFilter, value))
      {
        return;
      }

      _materialPricesFolderFilter = value;
      OnPropertyChanged(nameof(MaterialPricesFilter));
      OnPropertyChanged(nameof(MaterialPricesFolderFilter));
    }
  }

  /// <summary>
  /// Set by subclasses; like the other parts, it re-raises the combined filter.
  /// </summary>
  protected NorrorelFilter<MaterialPriceValueDto> MaterialSiteFilters
  {
    get => _materialSiteFilters;
    set
    {
      if (Equals(_materialSiteFilters, value))
      {
        return;
      }

      _materialSiteFilters = value;
      OnPropertyChanged(nameof(MaterialPricesFilter));
      OnPropertyChanged(nameof(MaterialSiteFilters));
    }
  }

  /// <summary>
  /// Builds a new AND filter on every read, so bindings see new parts only through the change
  /// notifications the four setters raise.
  /// </summary>
  public NorrorelFilter<MaterialPriceValueDto> MaterialPricesFilter => new(NorrorelBooleanOperator.And, [MaterialPricesFolderFilter, MaterialPricesWorkingDataSetFilter, MaterialSiteFilters, QueryFilter]);

  public NorrorelFilter<MaterialPriceValueDto> QueryFilter
  {
    get => _queryFilter;
    set
    {
      if (Equals(_queryFilter, value))
      {
        return;
      }

      _queryFilter = value;
      OnPropertyChanged(nameof(MaterialPricesFilter));
      OnPropertyChanged(nameof(QueryFilter));
    }
  }

  public IFilterControlViewModel FilterControlViewModel
  {
    get => _filterControlViewModel;
    set
    {
      if (Equals(_filterControlViewModel, value))
      {
        return;
      }

      _filterControlViewModel = value;
      OnPropertyChanged(nameof(FilterControlViewModel));
    }
  }

  /// <summary>
  /// Raises the access properties too, because they fall back to PermissionVersionName when the
  /// entity has no version name.
  /// </summary>
  public bool IsCustomerSpecific
  {
      get => _isCustomerSpecific;
      private set
      {
        if (_isCustomerSpecific == value)
        {
          return;
        }

        _isCustomerSpecific = value;
        OnPropertyChanged(nameof(PermissionVersionName));
        OnPropertyChanged(nameof(HasAccessCreate));
        OnPropertyChanged(nameof(HasAccessRead));
        OnPropertyChanged(nameof(HasAccessUpdate));
        OnPropertyChanged(nameof(IsCustomerSpecific));
      }
  }

  public bool SavePriceAsNutrientEnabled
  {
    get => _savePriceAsNutrientEnabled;
    set
    {
      if (_savePriceAsNutrientEnabled == value)
      {
        return;
      }

      _savePriceAsNutrientEnabled = value;
      OnPropertyChanged(nameof(HasAccessRead));
      OnPropertyChanged(nameof(SavePriceAsNutrientEnabled));
    }
  }

  /// <summary>
  /// The customer or general permission version, used only when Entity or its PermissionVersionName
  /// is null.
  /// </summary>
  private string PermissionVersionName => IsCustomerSpecific
    ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name
    : PermissionVersions.HasCustomerPermissionVersion.General.Name;

  #endregion

  #region constructor

  /// <summary>
  /// The helper and application settings are created here, so they exist before OnInitialized runs.
  /// </summary>
  protected PriceListViewModel(MaterialPriceListEditViewModel parentViewModel)
  {
    _parentViewModel = parentViewModel;
    _hasMaterialPricesHelper = new HasMaterialPricesHelper<TListObject>(new BestmixSharedBusinessServices(SharedBusinessServices));
    SavePriceAsNutrientEnabled = true;
    ApplicationSettings = new ApplicationSettings(ClientContext);
  }

  #endregion
  
  #region public properties overriden abstract
  
  /// <summary>
  /// Each check uses the entity's own permission version first, then this view's customer or
  /// general version.
  /// </summary>
  public override bool HasAccessCreate => Permissions.HasDataPermission(Entity, EntityPermission.Create, false, Entity?.PermissionVersionName ?? PermissionVersionName, filterIHasIsPrivate: true);
  public override bool HasAccessRead => Permissions.HasDataPermission(Entity, EntityPermission.Read, false, Entity?.PermissionVersionName ?? PermissionVersionName, filterIHasIsPrivate: true) && SavePriceAsNutrientEnabled;
  public override bool HasAccessUpdate => Permissions.HasDataPermission(Entity, EntityPermission.Update, false, Entity?.PermissionVersionName ?? PermissionVersionName, filterIHasIsPrivate: true);

  #endregion

  #region overriden

  /// <summary>
  /// Currencies, materials and the consumption converter are loaded before base initialization, and
  /// decimals and the grid afterwards.
  /// </summary>
  public override async Task OnInitialized()
  {
    _allCurrencies = (await ApiClient.GetListObjects<ListUnit>(new ApiFilter
    {
      { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name },
    })).ToList();

    _allMaterials ??= await ApiClient.GetListObjects<TListObject>();

    _consumptionConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(new BestmixSharedBusinessServices(SharedBusinessServices));

    await base.OnInitialized();

    var priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name);
    // A stored setting is JSON, so a value of 3 is read as 3 decimals, and no stored value gives
    // 2.
    _priceValuesDecimals = priceValuesDecimals == null ? 2 : priceValuesDecimals.FromJson<int>();
    var consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name);
    _consumptionDecimals = consumptionDecimals == null ? 2 : consumptionDecimals.FromJson<int>();

    // Null when the working data set has no consumption weight unit.
    _unitDescription = new WorkingDataSet(ClientContext).ConsumptionWeightUnit?.DescriptionText;

    MaterialPricesGridContext = CreateMaterialPricesGridContext();

    // The folder tree reports selections back through CurrentFolderChanged.
    MaterialFolders = new FolderNavigationViewModel<TListObject>(_allMaterials, CurrentFolderChanged);

    ApplyMaterialPricesWorkingDataSetFilter();
  }

  /// <summary>
  /// Rebuilds the rows from the opened entity and then runs the filter, version-view and currency
  /// steps.
  /// </summary>
  protected override async Task OnAfterEntityOpen()
  {
    await base.OnAfterEntityOpen();

    _allMaterials ??= await ApiClient.GetListObjects<TListObject>();

    // Turns the entity's stored values into one DTO per material, converted for display.
    var dtoList = await _hasMaterialPricesHelper.InitializeForClient(Entity, _consumptionConverter, _allMaterials);

    if (!IsNewlyCreatedEntity)
    {
      // A CustomerId of -1 marks a general list. A new entity keeps the current flag.
      IsCustomerSpecific = Entity.CustomerId != -1;
    }

    _allCurrencies = await ApiClient.GetListObjects<ListUnit>(new ApiFilter
    {
      { nameof(ListUnit.DomainSubTypeName), BestmixUnitType.CurrencyUnit.Name },
    });

    PriceValues = dtoList;

    // Dereferences FilterControlViewModel, so CreateFilterControl must have run first.
    await RefreshAndApplyPricesExtraFunctions();
  }
  
  /// <summary>
  /// The translate token is ignored. The filter is set before the id, so the grid filter already
  /// matches when CurrentFolderId changes.
  /// </summary>
  private void CurrentFolderChanged(NorrorelTranslateToken norrorelTranslateToken, IFolder folder, IEnumerable<int> allFolderIds)
  {
    ApplyMaterialPriceFolderFilter(folder, allFolderIds);
    CurrentFolderId = folder?.Id;
  }

  /// <summary>
  /// A real folder with Id 7 filters MaterialFolderId to {7}. A null folder, or one with
  /// HierarchicalId -1, uses every folder id with the false flag.
  /// </summary>
  private void ApplyMaterialPriceFolderFilter(IFolder folder, IEnumerable<int> allFolderIds)
  {
    MaterialPricesFolderFilter = folder != null && folder.HierarchicalId != -1
      ? new NorrorelFilter<MaterialPriceValueDto>(x => x.MaterialFolderId, new[] { folder.Id })
      : new NorrorelFilter<MaterialPriceValueDto>(x => x.MaterialFolderId, allFolderIds, false);
  }

  /// <summary>
  /// The read permission is checked first. A held state wins, then missing list permission gives
  /// Blocked, active grid filters or a chosen currency give NoResults, and anything else gives
  /// Empty.
  /// </summary>
  protected void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
  {
    var hasListPermission = Permissions.HasPermissionForGivenDomainType(NorrorelDomainType.GetByType(typeof(TListObject)), EntityPermission.Read, false);

    if (ctx.EmptyStatesManager.HoldCurrentState)
    {
      return;
    }

    if (!hasListPermission)
    {
      ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
    }
    else if (gridFiltersActive || _parentViewModel.VisualCurrency is not null)
    {
      ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
    }
    else
    {
      ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }
  }

  #endregion

  #region Grid Callbacks

  /// <summary>
  /// A single-cell edit runs ReplaceWith using the row's own new price, so the entity value is
  /// recomputed in the shown currency.
  /// </summary>
  protected async Task SetMaterialPriceValue(RowCellValue arg, bool applyPriceWeightUnit)
  {
    if (arg.CurrentRow is MaterialPriceValueDto currentDto)
    {
      await ReplaceMaterialPriceValues([currentDto], _parentViewModel.VisualCurrency?.Id, NorrorelReplaceDialogOption.ReplaceWith.Name, currentDto.Price, null, applyPriceWeightUnit);
    }
  }

  /// <summary>
  /// Called from grid commands only!
  /// </summary>
  protected async Task ReplaceMaterialPriceValues(IList rows, bool applyPriceWeightUnit)
  {
    // Null or empty selections open no dialog.
    if (rows is { Count: > 0 })
    {
      // The dialog calls back with the chosen option, the new value and the old value, and all
      // selected rows are copied to a list first.
      var commandReplaceViewModel = new ReplaceNumericalDialogViewModel(BestmixToken.Field_Price, ReplaceInputType.NumericDouble, async inputFields =>
      {
        // Not to skip in for each loop, because .Where(x.Contains(priceDto) will return false
        var priceValues = rows
          .Cast<MaterialPriceValueDto>()
          .ToList();

        await ReplaceMaterialPriceValues(priceValues, _parentViewModel.VisualCurrency?.Id, inputFields.SelectedReplaceOptionName, inputFields.NumericDoubleInput, inputFields.NumericDoubleOldValue, applyPriceWeightUnit);
      });

      await DialogProvider.ShowDialog(commandReplaceViewModel);
    }
  }
  
  /// <summary>
  /// Updates both the shown DTO price and the entity's base-unit value for each row.
  /// </summary>
  private async Task ReplaceMaterialPriceValues(IReadOnlyCollection<MaterialPriceValueDto> priceValues, int? overrideCurrencyId, string selectedReplaceOptionName, double? numericDoubleInput, double? numericDoubleOldValue, bool applyPriceWeightUnit)
  {
    // Rejects an empty collection before any conversion work.
    Ensure.That(priceValues.IsNotNullOrEmpty(), "MaterialIds must contain at least one item.");

    var unitConverterPrice = await UnitConverterFactory.BuildUnitPriceConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
    // The shown currency wins, otherwise the list's own unit.
    var currencyId = overrideCurrencyId ?? Entity.UnitId;
    
    foreach (var userSelectedPrice in priceValues)
    {
      var priceValue = GetMaterialPriceValue(userSelectedPrice);
      // Computes the new shown price from the row's current price and the dialog's option, input
      // and old value.
      var weightAdjustedNumericDoubleInput = GridValueReplaceLogicHelper.Replace(userSelectedPrice.Price, selectedReplaceOptionName, numericDoubleInput, numericDoubleOldValue);
      userSelectedPrice.Price = weightAdjustedNumericDoubleInput;

      // Stores the value converted from the chosen currency back to base units, applying the price
      // weight unit when asked.
      priceValue.Value = unitConverterPrice.ConvertValueFromUnitSystemToBase(weightAdjustedNumericDoubleInput, Entity, currencyId, applyPriceWeightUnit);
    }
  }

  /// <summary>
  /// Stores the typed minimum in base consumption units. Rows of other types are ignored.
  /// </summary>
  protected Task SetMinimum(RowCellValue arg)
  {
    if (arg.CurrentRow is MaterialPriceValueDto currentDto)
    {
      GetMaterialPriceValue(currentDto).Minimum = _consumptionConverter.ConvertValueFromUnitSystemToBase(currentDto.Minimum);
    }
    return Task.CompletedTask;
  }
  
  /// <summary>
  /// Same as SetMinimum, for the maximum.
  /// </summary>
  protected Task SetMaximum(RowCellValue arg)
  {
    if (arg.CurrentRow is MaterialPriceValueDto currentDto)
    {
      GetMaterialPriceValue(currentDto).Maximum = _consumptionConverter.ConvertValueFromUnitSystemToBase(currentDto.Maximum);
    }
    return Task.CompletedTask;
  }

  /// <summary>
  /// Finds the entity value by the domain key built from material type name and material id. If
  /// none exists yet, it creates one and adds it to the entity, so the first edit of a row creates
  /// its stored value.
  /// </summary>
  private MaterialPriceValue GetMaterialPriceValue(MaterialPriceValueDto dto)
  {
    var materialPriceValue = Entity.MaterialPriceValues.GetByDomainKey(new MaterialPriceValue
    {
      MaterialTypeName = NorrorelDomainType.GetByType(typeof(TListObject)).Name,
      MaterialId = dto.MaterialId,
    }.DomainKey);

    if (materialPriceValue == null)
    {
      materialPriceValue = new MaterialPriceValue
      {
        MaterialTypeName = NorrorelDomainType.GetByType(typeof(TListObject)).Name,
        MaterialId = dto.MaterialId,
      };
      Entity.MaterialPriceValues.Add(materialPriceValue);
    }

    return materialPriceValue;
  }

  #endregion

  /// <summary>
  /// Runs in this order: refresh and run the filter query, load rows for the version view, apply
  /// the working-dataset filter, build the currency selector, then apply the saved currency.
  /// </summary>
  public async Task RefreshAndApplyPricesExtraFunctions()
  {
    await FilterControlViewModel.RefreshFilterItems();
    FilterControlViewModel.ExecuteQuery();

    await ApplyFilterVersionView();
    ApplyMaterialPricesWorkingDataSetFilter();

    VisualCurrencyContext = CreateVisualCurrencyFormContext();

    var visualCurrencyId = _parentViewModel.VisualCurrencyUserSetting;

    // First throws when the saved currency id is not among the loaded currencies.
    var priceValueCurrency = _allCurrencies.First(x => x.Id == visualCurrencyId);
    await OnVisualCurrencySelected(priceValueCurrency);
  }

  /// <summary>
  /// The filter context ties saved filters to this price list's id. Its query results flow into
  /// QueryFilter through OnFilterControlQueryResultChanged.
  /// </summary>
  public async Task CreateFilterControl()
  {
    var filterParentContext = new FilterContext()
    {
        ParentEntityId = Entity.Id,
        ForDomainTypeName = BestmixDomainType.MaterialPriceList.Name
    };

    FilterControlViewModel = await new FilterControlViewModelFactory()
                                   .CreateFilterControl(NorrorelDomainType.GetByType(typeof(TListObject)),
                                                        OnFilterControlQueryResultChanged,
                                                        updateUserSettings: true,
                                                        userSettingName: nameof(MaterialPriceList),
                                                        restoreFromUserSettings: true,
                                                        filterContext: filterParentContext);
  }

  /// <summary>
  /// A change of customer or site in the working dataset reapplies the subclass's working-dataset
  /// filter.
  /// </summary>
  public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
  {
    await base.HandleAsync(key, cancellationToken);
    if (key == BestmixWorkingDatasetKey.CustomerId || key == BestmixWorkingDatasetKey.SiteId)
    {
      ApplyMaterialPricesWorkingDataSetFilter();
    }
  }

  protected abstract NorrorelGridContext<MaterialPriceValueDto> CreateMaterialPricesGridContext();

  protected abstract void ApplyMaterialPricesWorkingDataSetFilter();

  /// <summary>
  /// Does nothing without an entity. Any version name other than the three cases leaves materials
  /// and rows unchanged.
  /// </summary>
  protected async Task ApplyFilterVersionView()
  {
    if (Entity == null)
    {
      return;
    }
 
    switch (VersionViewName)
    {
      case "Active":
      {
        // "Active" reloads every material from the API, whatever folder is selected.
        _allMaterials = await ApiClient.GetListObjects<TListObject>();
        PriceValues = await _hasMaterialPricesHelper.InitializeForClient(Entity, _consumptionConverter, _allMaterials);
        break;
      }
      case "All":
      {
        var productsForFolder = await GetProductsForCurrentFolder();
        _allMaterials = productsForFolder as IList<TListObject>;
        PriceValues = await _hasMaterialPricesHelper.InitializeForClient(Entity, _consumptionConverter, _allMaterials);
        break;
      }
      case "Latest":
      {
        var productsForFolder = await GetProductsForCurrentFolder();
        _allMaterials = productsForFolder as IList<TListObject>;
        // Keeps the highest Version per ProductMasterId. For example, versions 1, 2 and 3 of
        // master 10 leave only version 3; the rows are cast to ListProduct for this.
        _allMaterials = _allMaterials.Cast<ListProduct>()
          .GroupBy(p => p.ProductMasterId)
          .Select(g => g.MaxBy(p => p.Version))
          .Cast<TListObject>()
          .ToList();
        PriceValues = await _hasMaterialPricesHelper.InitializeForClient(Entity, _consumptionConverter, _allMaterials);
        break;
      }
    }
  }

  /// <summary>
  /// Runs the cache lookup on a worker thread, for the current folder or for none when the id is
  /// null.
  /// </summary>
  private Task<List<ListProduct>> GetProductsForCurrentFolder()
  {
    return Task.Run(() => AllProductsCache.GetProductsForFolder(CurrentFolderId));
  }

  /// <summary>
  /// A single lookup bound to the parent's VisualCurrency, with no label, no clear button and no
  /// null input. User edits go to OnVisualCurrencySelected.
  /// </summary>
  private NorrorelFormContext<MaterialPriceListEditViewModel> CreateVisualCurrencyFormContext()
  {
    var visualCurrencyWrapper = new NorrorelFormContext<MaterialPriceListEditViewModel>();
    var currencyGridLookupEditContext = GridContextBuilder.CreateLookupEditContext(_allCurrencies);
    visualCurrencyWrapper
      .AddFieldLookupedit(
        NorrorelTranslateToken.Empty,
        _ => _.VisualCurrency,
        currencyGridLookupEditContext, displayWidth: DisplayWidth._150, onFieldUserEdited: OnVisualCurrencySelected)
      .WithWatermarkToken(BestmixToken.Field_Currency)
      .WithHideClear(true)
      .WithAllowNullInput(false);

    visualCurrencyWrapper.ShowLabels = false;
    visualCurrencyWrapper.Entity = _parentViewModel;

    return visualCurrencyWrapper;
  }

  /// <summary>
  /// Always saves the currency id as the user setting and asks the parent to apply it.
  /// </summary>
  private async Task OnVisualCurrencySelected(ListUnit currency)
  {
    // Selecting the currency already shown keeps the parent's currency as it is, but the setting
    // and conversion are still applied to the current rows.
    if (currency.Id != _parentViewModel.VisualCurrency?.Id)
    {
      _parentViewModel.VisualCurrency = currency;
    }

    _parentViewModel.VisualCurrencyUserSetting = currency.Id;
    await _parentViewModel.ApplyVisualCurrency(currency);
  }

  /// <summary>
  /// The helper recomputes the shown values of every current row for the given currency.
  /// </summary>
  public async Task ApplyVisualCurrency(ListUnit currency)
  {
    await _hasMaterialPricesHelper.SetVisualValues(Entity, PriceValues, currency);
  }
  
  /// <summary>
  /// A null query result gives an empty filter. Otherwise rows are limited to the returned material
  /// ids.
  /// </summary>
  protected virtual void OnFilterControlQueryResultChanged()
  {
    if (FilterControlViewModel is null)
    {
      return;
    }

    var ids = FilterControlViewModel.QueryResult?.ToHashSet();
    QueryFilter = ids == null ? new NorrorelFilter<MaterialPriceValueDto>() : new NorrorelFilter<MaterialPriceValueDto>(x => x.MaterialId, ids, true);
  }
}
