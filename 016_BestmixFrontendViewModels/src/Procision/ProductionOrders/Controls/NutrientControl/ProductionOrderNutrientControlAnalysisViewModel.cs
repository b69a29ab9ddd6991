/*
 * Drives a production-order nutrient-control screen with two grids: one lists the order's nutrient
 * analysis rows and the other lists its lot composition rows. Choosing a nutrient in the analysis
 * grid sets a header text and fills each lot row's analysis value, contribution and enzyme flag
 * from the supplied nutrient-control values. Reloading waits for activation: the constructor and
 * Invalidate (while inactive) raise a flag, and OnActivated reloads only when that flag is set.
 * UpdateEntity swaps in a new order and lot rows and rebuilds both grid contexts, keeping the
 * previous contexts' dynamic item, filter and sequencer expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.TranslateTokens;
using Caliburn.Micro;
using Bestmix.Domain.Dtos.Calvaria.Rows;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.NutrientControl;

public sealed class ProductionOrderNutrientControlAnalysisViewModel : ViewModelBase
{
  /// <summary>
  /// Set by the constructor and by Invalidate while inactive, and cleared at the start of
  /// ReloadData, so OnActivated reloads only once per invalidation.
  /// </summary>
  private bool _reloadData;
  /// <summary>
  /// Per lot, material and formula analysis values; when null, SelectNutrient updates only the
  /// header and leaves the lot rows' visual values as they were.
  /// </summary>
  private List<NutrientControlCompositionAnalysisValue>? _nutrientControlValues;
  /// <summary>
  /// Row preselected in every analysis context built by CreateAnalysisContext, including rebuilds
  /// from UpdateEntity, because it is only assigned here in the constructor.
  /// </summary>
  private readonly ProductionOrderAnalysisRow? _selectedItem;
  /// <summary>
  /// Decimal places for the lot grid's numeric columns, except the contribution percentage column,
  /// which uses 2.
  /// </summary>
  private readonly int _compositionDecimals;

  public ProductionOrderNutrientControlAnalysisViewModel(
    ProductionOrder productionOrder,
    Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>>? dynamicAnalysisRows,
    Expression<Func<INorrorelFilter>>? dynamicAnalysisFilter,
    Expression<Func<INorrorelSequencer>>?  dynamicAnalysisSequencer,
    ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows,
    Expression<Func<INorrorelFilter>>? dynamicLotCompositionFilter,
    List<NutrientControlCompositionAnalysisValue>? nutrientControlValues,
    ProductionOrderAnalysisRow? selectedItem,
    int compositionDecimals)
  {
    // These two must be set before the contexts are built, because both builders read
    // ProductionOrder.TemplateId and the lot grid's item source returns LotCompositionRows.
    ProductionOrder = productionOrder;
    LotCompositionRows = lotCompositionRows;
    
    // The layout key combines the user-setting category of the order's mapped domain type with the
    // layout setting name, so every order of that category shares one layout setting.
    var rasterAttributionNameKey = NorrorelUserSettingKey.GetOrCreateKey(
      ProductionOrder.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_NutrientControlAnalysis_Layout.Name);
    
    LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(rasterAttributionNameKey);
    _nutrientControlValues = nutrientControlValues;
    _selectedItem = selectedItem;
    _compositionDecimals = compositionDecimals;

    // _selectedItem and _compositionDecimals are assigned above because the context builders read
    // them.
    CreateAnalysisContext(dynamicAnalysisRows, dynamicAnalysisFilter, dynamicAnalysisSequencer);
    CreateLotCompositionContext(dynamicLotCompositionFilter);
    
    // No data is loaded here; the first OnActivated runs ReloadData because of this flag.
    _reloadData = true;
  }
    
  public ProductionOrder ProductionOrder
  {
    get => _productionOrder;
    private set
    {
      if (Equals(_productionOrder, value))
      {
        return;
      }

      _productionOrder = value;
      OnPropertyChanged(nameof(ProductionOrder));
    }
  }

  /// <summary>
  /// Replaced as a whole by CreateAnalysisContext, and the change notification lets the bound grid
  /// pick up the new context.
  /// </summary>
  public NorrorelGridContext<ProductionOrderAnalysisRow> AnalysisContext
  {
    get => _analysisContext;
    private set
    {
      if (Equals(_analysisContext, value))
      {
        return;
      }

      _analysisContext = value;
      OnPropertyChanged(nameof(AnalysisContext));
    }
  }

  /// <summary>
  /// Set by SelectNutrient from the chosen analysis row; stays null until a non-null row is
  /// selected.
  /// </summary>
  public NorrorelTranslateToken? CompositionHeader
  {
    get => _compositionHeader;
    set
    {
      if (Equals(_compositionHeader, value))
      {
        return;
      }

      _compositionHeader = value;
      OnPropertyChanged(nameof(CompositionHeader));
    }
  }

  /// <summary>
  /// The lot grid's DynamicItems delegate reads this property each time it is called, so the grid
  /// sees whatever collection was set last.
  /// </summary>
  public ProductionOrderNutrientControlLotCompositionRowCollection LotCompositionRows
  {
    get => _lotCompositionRows;
    private set
    {
      if (Equals(_lotCompositionRows, value))
      {
        return;
      }

      _lotCompositionRows = value;
      OnPropertyChanged(nameof(LotCompositionRows));
    }
  }

  public NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow> LotCompositionContext
  {
    get => _lotCompositionContext;
    private set
    {
      if (Equals(_lotCompositionContext, value))
      {
        return;
      }

      _lotCompositionContext = value;
      OnPropertyChanged(nameof(LotCompositionContext));
    }
  }

  public ControlUserSetting LayoutControlUserSetting
  {
    get => _layoutControlUserSetting;
    set
    {
      if (Equals(_layoutControlUserSetting, value))
      {
        return;
      }

      _layoutControlUserSetting = value;
      OnPropertyChanged(nameof(LayoutControlUserSetting));
    }
  }
  
  /// <summary>
  /// The base activation runs first; data reloads only if it was invalidated while inactive or
  /// never loaded.
  /// </summary>
  public override async Task OnActivated()
  {
    await base.OnActivated();
    if (_reloadData)
    {
      await ReloadData();
    }
  }

  /// <summary>
  /// The dynamic expressions are read from the current contexts before they are replaced, so the
  /// new contexts keep the same sources; a null context passes nulls on. This method neither
  /// reloads nor sets _reloadData, so lot row visual values are recalculated only on the next
  /// selection or ReloadData.
  /// </summary>
  public void UpdateEntity(ProductionOrder productionOrder, ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows)
  {
    ProductionOrder = productionOrder;
    LotCompositionRows = lotCompositionRows;
    var dynamicAnalysisItems = AnalysisContext?.DynamicItems;
    var dynamicAnalysisFilter = AnalysisContext?.DynamicFixedFilter;
    var dynamicAnalysisSequencer = AnalysisContext?.DynamicSequencer;

    CreateAnalysisContext(dynamicAnalysisItems, dynamicAnalysisFilter, dynamicAnalysisSequencer);

    var dynamicLotCompositionFilter = LotCompositionContext?.DynamicFixedFilter;

    CreateLotCompositionContext(dynamicLotCompositionFilter);
  }

  /// <summary>
  /// When active, values are applied at once; otherwise they are stored and applied on the next
  /// activation.
  /// </summary>
  public async Task Invalidate(List<NutrientControlCompositionAnalysisValue>? nutrientControlValues)
  {
    _nutrientControlValues = nutrientControlValues;
    if (IsActive)
    {
      await ReloadData();
    }
    else
    {
      _reloadData = true;
    }
  }
  
  /// <summary>
  /// Clears the pending flag first. With no current selection, it compiles and runs the
  /// DynamicItems expression, selects its first row and selects that. When DynamicItems is null or
  /// yields nothing, SelectNutrient receives null and changes nothing.
  /// </summary>
  public async Task ReloadData()
  {
    _reloadData = false;
    var selectedItem = AnalysisContext?.SelectedItem;
    if (selectedItem is null && AnalysisContext is not null)
    {
      selectedItem = AnalysisContext.DynamicItems?.Compile()().FirstOrDefault();
      AnalysisContext.SelectedItem = selectedItem;
    }

    // Called directly so the header and lot values are recomputed even when the selection itself
    // did not change.
    await SelectNutrient(selectedItem);
  }
  private void CreateAnalysisContext(Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>>? dynamicAnalysisRows, Expression<Func<INorrorelFilter>>? dynamicAnalysisFilter, Expression<Func<INorrorelSequencer>>? dynamicAnalysisSequencer)
  {
    // Members the restrictions decorator reads from each analysis row, passed to WithDecorator
    // together with it.
    Expression<Func<ProductionOrderAnalysisRow, object?>>[] rowRestrictions 
      = [
        x => x.VisualMinimum, 
        x => x.VisualMaximum, 
        x => x.VisualLowerLimit, 
        x => x.VisualUpperLimit, 
        x => x.VisualTarget, 
        x => x.DisplayValueOnType, 
        x => x.CalculatedDisplayValueOnType, 
        x => x.MinimumFromEquation, 
        x => x.MaximumFromEquation, 
        x => x.LowerLimitFromEquation, 
        x => x.UpperLimitFromEquation, 
        x => x.TargetFromEquation, 
        x => x.SupplyFromEquation
      ];
    
    var analysisContext = new NorrorelGridContext<ProductionOrderAnalysisRow>();
    analysisContext.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
    analysisContext.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
    analysisContext.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
    analysisContext.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Unit, x => x.Unit.DescriptionOrNoDescription);
    analysisContext.AddFieldLabel(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Type, x => x.NutrientValueType.DisplayValue);
    // POValue shows the calculated value and POValueStar the stored DisplayValueOnType. Both use
    // the same restrictions check on the calculated value and differ only in the field name passed
    // along. Decimals come from each row's NumberOfDecimals.
    analysisContext.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.POValue, x => x.CalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
        .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.CalculatedDisplayValueOnType)), rowRestrictions);
    analysisContext.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.POValueStar, x => x.DisplayValueOnType.Value, false, x => x.NumberOfDecimals)
        .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(ProductionOrderAnalysisRow.DisplayValueOnType)), rowRestrictions);
    // Shows an equation icon when the product value is flagged as calculated.
    analysisContext.AddFieldNumeric(GridFieldKeys.ProductionOrderAnalysisGridFieldKey.ProductValue, x => x.ProductDisplayValueOnType, false, x => x.NumberOfDecimals)
        .WithDecorator(ProductCalculatedDisplayValueDecorator);
    
    // Wires grid selection to SelectNutrient, so choosing another nutrient refreshes the lot rows.
    analysisContext.SelectedItemChanged = SelectNutrient;
    // Any earlier selection is dropped, and only the constructor's row, if any, is preselected.
    analysisContext.SelectedItems.Clear();
    if (_selectedItem is not null)
    {
      analysisContext.SelectedItems.Add(_selectedItem);
      analysisContext.SelectedItem = _selectedItem;
    }
    analysisContext.HideEntitiesBlockedBySecurity = true;
    analysisContext.EnableCustomRowColoring = true;
    // Grid settings are keyed by the order's template id, so orders sharing a template share this
    // grid's column settings.
    analysisContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
      ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
        UserSettingKey.ProductionOrder_NutrientControlAnalysis_Analysis_Grid, 
        ProductionOrder.TemplateId));
    // Items, fixed filter and sequencer come from the caller's expressions, and UpdateEntity
    // carries them over when it rebuilds.
    analysisContext.DynamicItems = dynamicAnalysisRows;
    analysisContext.DynamicFixedFilter = dynamicAnalysisFilter;
    analysisContext.DynamicSequencer = dynamicAnalysisSequencer;
    AnalysisContext = analysisContext;
  }
  
  /// <summary>
  /// Decorates a restriction column by handing the row's visual thresholds, limits and
  /// equation-derived bounds to the shared restrictions decorator. The checked value is always
  /// CalculatedDisplayValueOnType, whichever column is being drawn.
  /// </summary>
  private static NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
  {
    var analysisRow = (ProductionOrderAnalysisRow)x.CurrentRow;
    var value = analysisRow.CalculatedDisplayValueOnType;
    var notificationThresholdMin = analysisRow.VisualMinimum;
    var notificationThresholdMax = analysisRow.VisualMaximum;
    var lowerLimit = analysisRow.VisualLowerLimit;
    var upperLimit = analysisRow.VisualUpperLimit;
    
    return Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.RestrictionsDecorator(
      new Bestmix.Frontend.ViewModels.Builders.RestrictionsDecoratorArg(fieldName, notificationThresholdMin, notificationThresholdMax, lowerLimit, upperLimit, value,
        analysisRow, 
        analysisRow.MinimumFromEquation,
        analysisRow.MaximumFromEquation,
        analysisRow.LowerLimitFromEquation,
        analysisRow.UpperLimitFromEquation,
        analysisRow.TargetFromEquation,
        analysisRow.SupplyFromEquation,
        analysisRow.CalculatedDisplayValueOnType));
  }
  
  /// <summary>
  /// The nullable flag is compared with true, so both null and false give a plain cell with no
  /// icon.
  /// </summary>
  private static NorrorelGridCellDecoration ProductCalculatedDisplayValueDecorator(RowCellValue x)
  {
    var decorator = new NorrorelGridCellDecoration();
    
    var analysisRow = (ProductionOrderAnalysisRow)x.CurrentRow;
    
    if (analysisRow.ProductCalculatedDisplayValueOnType == true)
    {
      decorator.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation,
        tooltip: BestmixToken.ErrMsg_CalculatedByEquation));
    }
    
    return decorator;
  }

  /// <summary>
  /// Builds the header from the nutrient display value and the row's DisplayValueOnType rounded to
  /// NumberOfDecimals, for example "Protein (12.35 %)". Without a rounded value only the name and a
  /// trailing space remain. Then it refills every lot row for this nutrient.
  /// </summary>
  private Task SelectNutrient(ProductionOrderAnalysisRow? analysisRow)
  {
    if (analysisRow is not null)
    {
      double? targetNutrientUnitValue = analysisRow.DisplayValueOnType?.Value;
      var roundedSpec = targetNutrientUnitValue.Round(analysisRow.NumberOfDecimals);
      var unitText = analysisRow.Unit.DescriptionOrNoDescription;
      CompositionHeader = NorrorelTranslateToken.FromText($"{analysisRow.Nutrient.DisplayValue} {(!roundedSpec.HasValue ? string.Empty : $"({roundedSpec} {unitText})")}");

      if (_nutrientControlValues is not null && LotCompositionRows is not null)
      {
        // Keeps only values that have a LotId and pairs each with its analysis entries for the
        // selected nutrient, keyed by lot, material and formula. Two entries with the same key
        // make ToDictionary throw.
        var lookup = _nutrientControlValues
          .Where(x => x.LotId.HasValue)
          .SelectMany(
            x => x.Analysis
              .Where(y => y.NutrientId == analysisRow.NutrientId), 
            (recipeNutrientControlAnalysisValue, recipeNutrientControlNutrientValue) => new
            {
              recipeNutrientControlAnalysisValue,
              recipeNutrientControlNutrientValue
            })
          .ToDictionary(
            x => new
            {
              x.recipeNutrientControlAnalysisValue.LotId!.Value, 
              x.recipeNutrientControlAnalysisValue.MaterialTypedId,
              x.recipeNutrientControlAnalysisValue.FormulaId
            },
            x => x.recipeNutrientControlNutrientValue);
        
        // The anonymous key below uses the same property names, types and order as the dictionary
        // key, including "Value" taken from LotId.Value, so the keys compare equal; renaming
        // either side breaks every match.
        foreach (var row in LotCompositionRows)
        {
          // FormulaId falls back to the order's own Id when the row has no parent production
          // order. A miss leaves the value null, so the row's analysis and contributions become
          // null and its enzyme flag false.
          lookup.TryGetValue(new
            {
              Value = row.Id,
              MaterialTypedId = row.LinkedMaterialTypedId,
              FormulaId = row.ParentProductionOrderId ?? ProductionOrder.Id
            }, 
            out var recipeNutrientControlNutrientValue);

          // Chooses the display value matching the nutrient's value type; any other type,
          // including OnVolume, gives null.
          row.VisualAnalysis = analysisRow.NutrientValueType switch
          {
            { } x when x == BestmixFormulaNutrientValueType.Absolute => recipeNutrientControlNutrientValue?.DisplayValueAbsolute,
            { } x when x == BestmixFormulaNutrientValueType.OnProduct => recipeNutrientControlNutrientValue?.DisplayValueOnProduct,
            { } x when x == BestmixFormulaNutrientValueType.OnDM => recipeNutrientControlNutrientValue?.DisplayValueOnDryMatter,
            { } x when x == BestmixFormulaNutrientValueType.OnRef => recipeNutrientControlNutrientValue?.DisplayValueOnReferenceNutrient,
            _ => default(double?)
          };
          // The contribution is stored as a fraction: 0.25 shows as 25 percent, and with a target
          // of 12 the absolute contribution is 0.25 × 12 = 3. For OnVolume, or a null target or
          // fraction, both become null.
          row.VisualContributionPercentage = analysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume ? (recipeNutrientControlNutrientValue?.ContributionPercentage) * 100: default;
          row.VisualContributionAbsolute = analysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume ? recipeNutrientControlNutrientValue?.ContributionPercentage * targetNutrientUnitValue: default;
          row.IsInfluencedByEnzyme = recipeNutrientControlNutrientValue?.IsInfluencedByEnzyme ?? false;
        }
      }
    }

    // Returns a completed task because the work is synchronous but must fit the
    // SelectedItemChanged and ReloadData signatures.
    return Task.CompletedTask;
  }
  
  /// <summary>
  /// Each restriction array lists the row members its decorator reads for the percentage, quantity
  /// and per-batch columns.
  /// </summary>
  private void CreateLotCompositionContext(Expression<Func<INorrorelFilter>>? dynamicLotCompositionFilter)
  {
    Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object?>>[] percentageRestrictations
      = [
        x => x.VisualMinimum, 
        x => x.VisualMaximum, 
        x => x.VisualAmountPercentage
      ];
    Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object?>>[] kgRestrictations
      = [
        x => x.VisualMinimumQuantity, 
        x => x.VisualMaximumQuantity, 
        x => x.AllocatedQuantity
      ];
    Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object?>>[] batchRestrictions
      = [
        x => x.VisualMinimumBatch, 
        x => x.VisualMaximumBatch, 
        x => x.QuantityPerBatch
      ];
    var lotCompositionContext = new NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow>();
    lotCompositionContext.AddFieldText(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Code, x => x.Code)
        .WithDecorator(ValueDecoratingCode);
    lotCompositionContext.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Descr, x => x.DescriptionText);
    lotCompositionContext.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescriptionText).WithIsVisible(false);
    lotCompositionContext.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Site, x => x.SiteDescription);
    // Percentage, allocated quantity and per-batch quantity use _compositionDecimals and are
    // checked against their own minimum and maximum members.
    lotCompositionContext.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Percentage, x => x.VisualAmountPercentage, false, _compositionDecimals)
        .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"), 
          percentageRestrictations);
    lotCompositionContext.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, false, _compositionDecimals)
        .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderNutrientControlLotCompositionRow.AllocatedQuantity)), kgRestrictations);
    lotCompositionContext.AddFieldNumeric(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.QuantityPerBatch, x => x.QuantityPerBatch, false, _compositionDecimals)
        .WithDecorator(x => ProductionOrderRestrictionsDecorator(x, nameof(ProductionOrderNutrientControlLotCompositionRow.QuantityPerBatch)), batchRestrictions);
    lotCompositionContext.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialCode, x => x.LinkedMaterialCode);
    lotCompositionContext.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialDesc, x => x.LinkedMaterialDescription);
    lotCompositionContext.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialExtDesc, x => x.LinkedMaterialExtendedDescription).WithIsVisible(false);
    lotCompositionContext.AddFieldLabel(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialSite, x => x.LinkedMaterialSite).WithIsVisible(false);
    lotCompositionContext.AddFieldNumericInt(GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialVersion, x => x.LinkedMaterialVersion).WithIsVisible(false);
    // Analysis values turn yellow for enzyme-influenced rows; IsInfluencedByEnzyme is passed with
    // the decorator because SelectNutrient changes it.
    lotCompositionContext.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.Analysis, x => x.VisualAnalysis, false, _compositionDecimals)
        .WithDecorator<ProductionOrderNutrientControlLotCompositionRow>(IngredientAnalysisDecorator, x => x.IsInfluencedByEnzyme);
    lotCompositionContext.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.ContributionAbsolute, x => x.VisualContributionAbsolute, false, _compositionDecimals);
    // The contribution percentage is already multiplied by 100 in SelectNutrient and is shown with
    // two decimals.
    lotCompositionContext.AddFieldNumeric(GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.ContributionPercentage, x => x.VisualContributionPercentage, false, 2);
    // A lambda rather than the collection itself, so the grid reads the current LotCompositionRows
    // whenever it evaluates its items.
    lotCompositionContext.DynamicItems = () => LotCompositionRows;
    lotCompositionContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
      ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(
        UserSettingKey.ProductionOrder_NutrientControlAnalysis_Lots_Grid, 
        ProductionOrder.TemplateId));
    lotCompositionContext.DynamicFixedFilter = dynamicLotCompositionFilter;
    lotCompositionContext.HideEntitiesBlockedBySecurity = true;
    lotCompositionContext.EnableCustomRowColoring = true;
    // Rows are shown as a hierarchy.
    lotCompositionContext.IsHierarchical = true; 
    LotCompositionContext = lotCompositionContext;
  }
  
  /// <summary>
  /// Checks the amount percentage against the row's visual minimum and maximum only; no lower or
  /// upper limits are passed.
  /// </summary>
  private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
  {
    var lineRow = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
    
    return Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.RestrictionsDecorator(
      new Bestmix.Frontend.ViewModels.Builders.RestrictionsDecoratorArg(fieldName, 
        lineRow.VisualMinimum, 
        lineRow.VisualMaximum, 
        null, 
        null,
        lineRow.VisualAmountPercentage, 
        lineRow));
  }
  
  /// <summary>
  /// Delegates to the shared production-order check with all quantity, batch and percentage bounds;
  /// fieldName decides which value is judged.
  /// </summary>
  private static NorrorelGridCellDecoration ProductionOrderRestrictionsDecorator(RowCellValue x, string fieldName)
  {
    var lineRow = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;

    return Bestmix.Frontend.ViewModels.Builders.CommonGridCellDecorators.ProductionOrderRestrictionsDecorator(fieldName, lineRow.VisualAmountPercentage, lineRow.AllocatedQuantity, lineRow.QuantityPerBatch, 
      lineRow.VisualMinimumQuantity, lineRow.VisualMaximumQuantity, lineRow.VisualMinimumBatch, lineRow.VisualMaximumBatch, lineRow);
  }
  
  /// <summary>
  /// The code column shows the row's own image as an icon.
  /// </summary>
  private static NorrorelGridCellDecoration ValueDecoratingCode(RowCellValue arg)
  {
    var decorator = new NorrorelGridCellDecoration();
    var row = (ProductionOrderNutrientControlLotCompositionRow)arg.CurrentRow;
    decorator.Icons.Add(new NorrorelGridIcon(row.Image));
    return decorator;
  }

  /// <summary>
  /// Yellow background when the selected nutrient's value for this lot is influenced by an enzyme,
  /// otherwise no decoration.
  /// </summary>
  private static NorrorelGridCellDecoration IngredientAnalysisDecorator(RowCellValue x)
  {
    var row = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
    var decorator = new NorrorelGridCellDecoration();

    if (row.IsInfluencedByEnzyme)
    {
      decorator.BackgroundColor = BestmixColor.GridCellColorYellow;
    }

    return decorator;
  }

  /// <summary>
  /// Nullable backing fields behind non-nullable properties; the constructor assigns all of them
  /// except _compositionHeader.
  /// </summary>
  private NorrorelGridContext<ProductionOrderAnalysisRow>? _analysisContext;
  private NorrorelTranslateToken? _compositionHeader;
  private ProductionOrderNutrientControlLotCompositionRowCollection? _lotCompositionRows;
  private NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow>? _lotCompositionContext;
  private ProductionOrder? _productionOrder;
  
  private ControlUserSetting? _layoutControlUserSetting;
}
