/*
 * Shows, edits and saves one row per product master for a batch change inside a wizard. On
 * activation it rebuilds the grid columns and reloads the rows through the helper only when the
 * shared configuration reports pending changes, and then clears that flag. Otherwise it rebinds
 * the existing row list so the view picks up edits made elsewhere. Which columns appear depends on
 * the Do-Change settings in the shared configuration, and each editable column's callback writes
 * the chosen id or option back onto its row. Save hands the current rows to the helper, and
 * OnFinish always reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing.ProductMasterDetail;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using static Norrorel.Framework.DynamicQueries.NorrorelBooleanOperator;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ProductMasterDetail;

public class ProductMasterDetailProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
  /// <summary>
  /// The shared state we use between all pages
  /// </summary>
  private readonly ISharedConfiguration _sharedState;
  /// <summary>
  /// Built from the client context in the constructor and read only for UseStatuses, when deciding
  /// whether the status column is added.
  /// </summary>
  private readonly ApplicationSettings _applicationSettings;
  /// <summary>
  /// Produces the rows from the shared configuration and also persists them, so loading and saving
  /// go through the same instance that holds the same shared state.
  /// </summary>
  private readonly BatchProcessingProductMasterDetailHelper _batchProcessingProductMasterDetailHelper;
  private NorrorelGridContext<BatchProcessingProductMasterDetailRow> _processingGridContext;
  /// <summary>
  /// The setter skips the change notification when the same instance is assigned;
  /// CreateProcessingGridContext replaces the whole context rather than changing it in place.
  /// </summary>
  public NorrorelGridContext<BatchProcessingProductMasterDetailRow> ProcessingGridContext
  {
    get => _processingGridContext;
    set
    {
      if(Equals(_processingGridContext, value))
      {
        return;
      }
      _processingGridContext = value;
      OnPropertyChanged(nameof(ProcessingGridContext));
    }
  }
  /// <summary>
  /// Starts as an empty list so the Any() check in OnActivated works before the first load has run.
  /// </summary>
  private List<BatchProcessingProductMasterDetailRow> _processingRows = [];
  /// <summary>
  /// Has all the rows of processed changes
  /// </summary>
  public List<BatchProcessingProductMasterDetailRow> ProcessingRows
  {
    get => _processingRows;
    set
    {
      // Equals on a list compares references, so assigning the same list again raises no
      // notification; OnActivated relies on this when it passes through null.
      if(Equals(_processingRows, value))
      {
        return;
      }
      _processingRows = value;
      OnPropertyChanged(nameof(ProcessingRows));
    }
  }
  public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;
  public ProductMasterDetailProcessingViewModel(ISharedConfiguration sharedState)
  {
    _sharedState = sharedState;
    _applicationSettings = new(ApplicationServices.ClientContext);
    _batchProcessingProductMasterDetailHelper = new (SharedBusinessServices, _sharedState);
  }
  
  public override async Task OnActivated()
  {
    // For performance reasons it is not nice to always call the CreateProcessingGridContext and
    // calculate the parts.
    // So we will only do this when needed, the so-called shared state has an HasPendingChanges,
    // which will be set when the settings have been changed
    // So when this is set we will refresh the grids
    await base.OnActivated();
    // Columns are built before the rows are loaded. The flag is cleared only after both awaits
    // finish, so if either one throws, the flag stays set and the next activation tries again.
    if(_sharedState.HasPendingChanges)
    {
      await CreateProcessingGridContext();
      await GetBatchProcessingRows();
      _sharedState.HasPendingChanges = false;
      // A fresh list has just been assigned, so the rebind below is not needed.
      return;
    }

    if(ProcessingRows.Any())
    {
      // We bind the rows to a list, this list is in the code. We will set this to null
      // And then back to the original, this way the binding in Xaml syncs so that changes are seen
      var temp = ProcessingRows;
      // Assigning temp directly would be ignored by the setter as the same instance; going through
      // null forces two notifications so the binding re-reads the list.
      ProcessingRows = null;
      ProcessingRows = temp;
    }
  }
  private async Task CreateProcessingGridContext()
  {
    var gridContext = new NorrorelGridContext<BatchProcessingProductMasterDetailRow>();
    // Result column: its text is always empty, and its cell decoration takes the row's validation
    // image and state, so it only shows status.
    gridContext
      // We do not show this, but we can use it to enable and disable the save button.
      .AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, _ => string.Empty)
      .WithWidthInPixels(60)
      .WithDecorator<BatchProcessingProductMasterDetailRow>(x =>
      {
        var row = x.CurrentRow;
        return new NorrorelGridCellDecoration(row.ValidationStateImage, row.ValidationState);
      },
      // We do not show the DataRowHasNoUpdateRights, but we do  default decoration on it
      x=> x.NoUpdateRights);
    gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.ProductMaster.Folder.DisplayValue);
    gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ProductMaster.Code);
    gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ProductMaster.DescriptionText);
    gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ProductMaster.ExtendedDescriptionText).WithIsVisible(false);
    gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.ProductMaster.Site.Description);
    gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.ProductMaster.Customer.DescriptionOrNoDescription);
    gridContext.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.ProductMaster.AnimalType.DescriptionOrNoDescription);
      // Status is editable only when the application uses statuses and this batch changes status;
      // the list holds readable statuses that belong to the ProductMaster domain type.
      if(_applicationSettings.UseStatuses && _sharedState.Configuration.Settings.DoChangeStatus)
      {
        var statuses = await ApiClient.GetListObjects<ListStatus>(new ApiFilter() { {nameof(ListObject.HasReadPermission), "True"}});
        var itemStatuses = statuses
          .Where(status =>status.ForDomainTypeName == BestmixDomainType.ProductMaster.Name)
          .ToList();
        gridContext
          .AddFieldForeignKeyLookup(this, BestmixToken.Field_Status, x => x.Status, itemStatuses,
    onSelectItemChanged: ProductMasterStatusChanged);
      }
      // The Template column is always present, as an editable lookup when templates are being
      // changed and as a read-only label otherwise.
      if(_sharedState.Configuration.Settings.DoChangeTemplate)
      {
        var templates = await ApiClient.GetListObjects<ListProductMasterTemplate>();
        gridContext
           .AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, x => x.ProductMasterTemplate, templates, 
        null, _ => null, onSelectItemChanged : ProductMasterTemplateChanged);
      }
      else
      {
        gridContext.AddFieldLabel(BestmixToken.Field_Template, x => x.ProductMasterTemplate.DescriptionOrNoDescription);
      }
      // ShowPrices comes from the base class; both it and the price-list setting must be true for
      // this column to appear.
      if(ShowPrices && _sharedState.Configuration.Settings.DoChangeIngredientPriceList)
      {
        var apiFilterPriceLists = new ApiFilter(){ {nameof(ListObject.HasReadPermission), "True"}};
        var ingredientPriceLists = await ApiClient.GetListObjects<ListIngredientPricelist>(apiFilterPriceLists);
        var ingredientPriceListsSorted = ingredientPriceLists;
        // The two lookup filters are joined with And: one compares each price list's CustomerId
        // with the row's product master CustomerId, the other requires CustomerId greater than -1.
        gridContext
          .AddFieldForeignKeyLookup(this, BestmixToken.Field_Pricelist, x => x.PriceList, ingredientPriceListsSorted
            , onSelectItemChanged: PriceListChanged)
          .WithDynamicLookupFilter<ListIngredientPricelist, BatchProcessingProductMasterDetailRow>(And, x => x.CustomerId,
            NorrorelFilterOperator.EqualTo, x => x.ProductMaster.CustomerId, NorrorelFilterFieldParenthesisMode.None)
          // For customerWhen given 0 then it will kick also the pricelist for generic makes
          .WithLookupFilter<ListIngredientPricelist>(And,x => x.CustomerId, NorrorelFilterOperator.GreaterThan, -1);
      }
      // A WorkingDataSet is created here only to read the composition unit of its unit system;
      // when UnitSystem is null the unit is null and the interpolated header ends in empty
      // parentheses, e.g. "Batch weight ()".
      var row = new WorkingDataSet(ClientContext);
      var unitSystemUnit = row.UnitSystem?.CompositionUnit.DescriptionOrNoDescription;
      var weightText =
        $"{BestmixToken.Field_BatchWeight.TokenTranslatedValue} ({unitSystemUnit})";
      if(_sharedState.Configuration.Settings.DoChangeBatchWeight)
      {
        // The batchWeight is expressed in the unit we chose for composition
        // This is stored in the setting BestmixGeneralSettingUnitStyle
        // The composition can be for example kilos, but also milliliter
        // So for most formulations this will give the text KG, but it can also show "ML"
        gridContext
          .AddFieldNumeric(NorrorelTranslateToken.FromText(weightText), x => x.BatchWeight, true, 2);
      }

      if(_sharedState.Configuration.Settings.DoChangeActivateNewProduct)
      {
        gridContext
          .AddFieldCheckBox(BestmixToken.Field_ActivateNewProduct, x => x.ActivateNewProduct, true);
      }
      if(_sharedState.Configuration.Settings.DoChangeUseHistoricalRecalculatedPrice)
      {
        // The selection callback handles a single row, while OnGridCellsUserEdited receives the
        // list overload, which applies the value of each edited cell to its own row.
        gridContext
          .AddFieldEnumLookup(BestmixToken.Field_UseHistoricalRecalculatedPrice, x => x.UsePriceOption , BestmixProductMasterUseOption.GetAll(), ProductMasterUserPriceOptionChanged)
          .OnGridCellsUserEdited = ProductMasterUserPriceOptionChanged;
      }
      if(_sharedState.Configuration.Settings.DoChangeUseHistoricalRecalculatedAnalysis)
      {
        gridContext
          .AddFieldEnumLookup(BestmixToken.Field_UseHistoricalRecalculatedAnalysis, x => x.UseAnalysisOption , BestmixProductMasterUseOption.GetAll(), ProductMasterUserAnalysisOptionChanged)
          .OnGridCellsUserEdited = ProductMasterUserAnalysisOptionChanged;
      }
      if(_sharedState.Configuration.Settings.DoChangePerformGHSClassification)
      {
        gridContext
          .AddFieldCheckBox(BestmixToken.Field_PerformGhsClassification, x => x.PerformGhsClassification, true);
      }

      // The main and sub recipe columns each fetch the configuration list separately, and both
      // keep only readable post-processing configurations.
      if(_sharedState.Configuration.Settings.DoChangePPConfigurationMainRecipe)
      {
        // Only allow post-processing configurations, not pre/processing
        var ppConfigs = (await ApiClient.GetListObjects<ListConfiguration>()).Where(x =>
            x.HasReadPermission && x.ConfigurationComposedTypeName == BestmixConfigurationComposedType.PostProcessing.Name)
            .ToList();
        gridContext
          .AddFieldForeignKeyLookup(this, BestmixToken.Field_WhenUsedAsMainRecipe, x => x.ProductMasterConfigurationMain, ppConfigs,
            null, _ => null, onSelectItemChanged : ProductMasterConfigurationMainChanged);
      }
      if(_sharedState.Configuration.Settings.DoChangePPConfigurationSubRecipe)
      {
        // Only allow post-processing configurations, not pre/processing
        var ppConfigs = (await ApiClient.GetListObjects<ListConfiguration>()).Where(x => 
        x.HasReadPermission && x.ConfigurationComposedTypeName == BestmixConfigurationComposedType.PostProcessing.Name)
          .ToList();
          gridContext
            .AddFieldForeignKeyLookup(this, BestmixToken.Field_WhenUsedAsSubRecipe, x => x.ProductMasterConfigurationSub, ppConfigs,
          null, _ => null, onSelectItemChanged : ProductMasterConfigurationSubChanged);
      }
    // The lambda reads ProcessingRows each time it is called, so later reassignments, including
    // the null-then-back rebind, reach the grid without rebuilding the context.
    gridContext.DynamicItems = () => ProcessingRows;
    ProcessingGridContext = gridContext;
  }
  /// <summary>
  /// Only the Id of the chosen status is stored on the row; the row keeps ids rather than list
  /// objects for the save.
  /// </summary>
  private Task ProductMasterStatusChanged(BatchProcessingProductMasterDetailRow row, ListStatus status)
  {
    row.StatusId = status.Id;
    return Task.CompletedTask;
  }
  private Task ProductMasterTemplateChanged(BatchProcessingProductMasterDetailRow row, ListProductMasterTemplate template)
  {
    row.TemplateId = template.Id;
    return Task.CompletedTask;
  }
  private Task PriceListChanged(BatchProcessingProductMasterDetailRow row, ListIngredientPricelist priceList)
  {
    row.PriceListId = priceList.Id;
    return Task.CompletedTask;
  }
  /// <summary>
  /// Each cell value carries its own row, so a multi-cell edit sets each row's UsePriceOption from
  /// its own cell and not from one shared value.
  /// </summary>
  private Task ProductMasterUserPriceOptionChanged(List<RowCellValue> cellValues)
  {
    foreach(var cellValue in cellValues)
    {
      var row = (BatchProcessingProductMasterDetailRow)cellValue.CurrentRow;
      var useOption = (BestmixProductMasterUseOption)cellValue.CellValue;
      row.UsePriceOption = useOption;
    }
    return Task.CompletedTask;
  }
  /// <summary>
  /// Overload used by the lookup's selection callback for a single row.
  /// </summary>
  private Task ProductMasterUserPriceOptionChanged(BatchProcessingProductMasterDetailRow row, BestmixProductMasterUseOption usePriceOption)
  {
    row.UsePriceOption = usePriceOption;
    return Task.CompletedTask;
  }
  /// <summary>
  /// Same pattern as the price option, applied to UseAnalysisOption.
  /// </summary>
  private Task ProductMasterUserAnalysisOptionChanged(List<RowCellValue> cellValues)
  {
    foreach(var cellValue in cellValues)
    {
      var row = (BatchProcessingProductMasterDetailRow)cellValue.CurrentRow;
      var useOption = (BestmixProductMasterUseOption)cellValue.CellValue;
      row.UseAnalysisOption = useOption;
    }
    return Task.CompletedTask;
  }
  private Task ProductMasterUserAnalysisOptionChanged(BatchProcessingProductMasterDetailRow row, BestmixProductMasterUseOption useAnalysisOption)
  {
    row.UseAnalysisOption = useAnalysisOption;
    return Task.CompletedTask;
  }
  
  /// <summary>
  /// A null configuration maps to a null id, so clearing the selection clears the row's main-recipe
  /// configuration.
  /// </summary>
  private Task ProductMasterConfigurationMainChanged(BatchProcessingProductMasterDetailRow row, ListConfiguration configuration)
  {
    row.ProductMasterConfigurationMainId = configuration?.Id;
    return Task.CompletedTask;
  }
  /// <summary>
  /// Same as the main-recipe callback, for the sub-recipe configuration id.
  /// </summary>
  private Task ProductMasterConfigurationSubChanged(BatchProcessingProductMasterDetailRow row, ListConfiguration configuration)
  {
    row.ProductMasterConfigurationSubId = configuration?.Id;
    return Task.CompletedTask;
  }
  private async Task GetBatchProcessingRows()
  {
    // The result replaces the whole list through the property, which raises a notification
    // whenever the helper returns a different list instance.
    ProcessingRows = await _batchProcessingProductMasterDetailHelper.GetProductMasterDetailRows(_sharedState.Configuration);
  }
  /// <summary>
  /// Finishing does no work of its own and always returns true; persisting happens in Save.
  /// </summary>
  public Task<bool> OnFinish()
  {
    return Task.FromResult(true);
  }
  public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
  public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
  public bool FinishFast => false;
  /// <summary>
  /// Both the wait cursor and the busy indicator are disposed when the block exits, even if
  /// SaveChanges throws; the helper's result is returned unchanged.
  /// </summary>
  public async Task<bool> Save()
  {
    using(WaitCursor.CreateWaitCursor(false))
    using(new BusyIndicator(this))
    {
      var result = await _batchProcessingProductMasterDetailHelper.SaveChanges(ProcessingRows);
      return result;
    }
  }
  /// <summary>
  /// Constant true, so this class never disables saving, whatever the rows' validation state shows.
  /// </summary>
  public bool CanSave => true;
}
