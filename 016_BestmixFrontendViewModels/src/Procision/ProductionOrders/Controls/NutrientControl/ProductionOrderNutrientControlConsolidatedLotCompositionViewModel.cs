/*
 * A view model that shows two linked grids: the lot composition rows of a production order, and
 * the analysis (nutrient) rows of whichever composition row is selected. The constructor stores
 * its inputs and builds the analysis grid context before the composition one. A selection change
 * in the composition grid goes to SelectMaterial, which fills the computed analysis fields from
 * the per-lot nutrient control values. Reloads run at once when the view is active; otherwise a
 * flag defers them to the next activation. UpdateEntity rebuilds both contexts and carries over
 * their filters and sequencer.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.NutrientControl;

public sealed class ProductionOrderNutrientControlConsolidatedLotCompositionViewModel : ViewModelBase
{
    /// <summary>
    /// Pending-reload flag. The constructor sets it from `selected`, Invalidate sets it while the
    /// view is inactive, ReloadData clears it first, and OnActivated acts on it.
    /// </summary>
    private bool _reloadData;
    /// <summary>
    /// Per-lot nutrient values, matched to composition rows by LotId in SelectMaterial. While this
    /// is null, SelectMaterial sets the shared analysis rows as the grid's items but leaves their
    /// computed fields unchanged.
    /// </summary>
    private List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue> _nutrientControlValues;
    /// <summary>
    /// Compared with each row's MaterialTypedId when the composition context is built. Because it
    /// is readonly, every rebuild from UpdateEntity tries to select the same lot again.
    /// </summary>
    private readonly NorrorelTypedId _selectedLotTypedId;
    /// <summary>
    /// Decimal places for the percentage, allocated quantity and quantity-per-batch columns of the
    /// composition grid.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// The real analysis row source. SelectMaterial swaps AnalysisContext.DynamicItems between this
    /// field and an empty source, so the field has to keep the original.
    /// </summary>
    private Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>> _dynamicAnalysisRows;
    private ProductionOrder _productionOrder;
    private ProductionOrderNutrientControlLotCompositionRowCollection _lotCompositionRows;
    private NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow> _lotCompositionContext;
    private NorrorelGridContext<ProductionOrderAnalysisRow> _analysisContext;
    private NorrorelTranslateToken _analysisHeader;
    private ControlUserSetting _layoutControlUserSetting;

    public ProductionOrder ProductionOrder
    {
        get => _productionOrder;
        // Like the other setters here, it returns early when Equals reports no change, so
        // assigning an equal object raises no PropertyChanged.
        private set
        {
            if (Equals(_productionOrder, value)) return;
            _productionOrder = value;
            OnPropertyChanged(nameof(ProductionOrder));
        }
    }

    public ProductionOrderNutrientControlLotCompositionRowCollection LotCompositionRows
    {
        get => _lotCompositionRows;
        private set
        {
            if (Equals(_lotCompositionRows, value)) return;
            _lotCompositionRows = value;
            OnPropertyChanged(nameof(LotCompositionRows));
        }
    }

    public NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow> LotCompositionContext
    {
        get => _lotCompositionContext;
        private set
        {
            if (Equals(_lotCompositionContext, value)) return;
            _lotCompositionContext = value;
            OnPropertyChanged(nameof(LotCompositionContext));
        }
    }

    public NorrorelGridContext<ProductionOrderAnalysisRow> AnalysisContext
    {
        get => _analysisContext;
        private set
        {
            if (Equals(_analysisContext, value)) return;
            _analysisContext = value;
            OnPropertyChanged(nameof(AnalysisContext));
        }
    }

    public NorrorelTranslateToken AnalysisHeader
    {
        get => _analysisHeader;
        private set
        {
            if (Equals(_analysisHeader, value)) return;
            _analysisHeader = value;
            OnPropertyChanged(nameof(AnalysisHeader));
        }
    }
    /// <summary>
    /// Unlike the other properties, this one has a public setter. The constructor fills it from a
    /// key built from the order's user setting category.
    /// </summary>
    public ControlUserSetting LayoutControlUserSetting
    {
        get => _layoutControlUserSetting;
        set
        {
            if (Equals(_layoutControlUserSetting, value)) return;
            _layoutControlUserSetting = value;
            OnPropertyChanged(nameof(LayoutControlUserSetting));
        }
    }

    /// <summary>
    /// ProductionOrder must be set before the user setting key and both grid contexts are built,
    /// because they read its domain type and TemplateId. The analysis context is built first
    /// because SelectMaterial, the composition grid's selection callback, dereferences
    /// AnalysisContext without a null check.
    /// </summary>
    public ProductionOrderNutrientControlConsolidatedLotCompositionViewModel(ProductionOrder productionOrder, ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows, Expression<Func<INorrorelFilter>> dynamicLotCompositionFilter, Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>> dynamicAnalysisRows, Expression<Func<INorrorelFilter>> dynamicAnalysisFilter, Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer, List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue> nutrientControlValues, NorrorelTypedId selectedLotTypedId, int compositionDecimals, bool selected)
    {
        ProductionOrder = productionOrder;
        LotCompositionRows = lotCompositionRows;
        var layoutKey = NorrorelUserSettingKey.GetOrCreateKey(ProductionOrder.GetMappedDomainType().UserSettingCategory, Bestmix.Domain.NorrorelEnums.UserSettingKey.Formula_NutrientControlComposition_Layout.Name);
        LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(layoutKey);
        _nutrientControlValues = nutrientControlValues;
        _selectedLotTypedId = selectedLotTypedId;
        _compositionDecimals = compositionDecimals;
        _dynamicAnalysisRows = dynamicAnalysisRows;
        CreateAnalysisContext(dynamicAnalysisFilter, dynamicAnalysisSequencer);
        CreateConsolidatedLotCompositionContext(dynamicLotCompositionFilter);
        // A view created as selected loads its data on its first activation. Otherwise activation
        // does nothing until Invalidate sets the flag.
        _reloadData = selected;
    }

    public override async Task OnActivated()
    {
        // The base activation completes before the deferred reload, and the reload runs only if a
        // reload is pending.
        await base.OnActivated();
        if (_reloadData)
        {
            await ReloadData();
        }
    }

    /// <summary>
    /// Replaces the order and rows, then rebuilds both grid contexts. Rebuilding re-reads
    /// ProductionOrder.TemplateId for the grid user settings and reapplies the lot preselection.
    /// </summary>
    public void UpdateEntity(ProductionOrder productionOrder, ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows)
    {
        ProductionOrder = productionOrder;
        LotCompositionRows = lotCompositionRows;
        // Null when no context exists yet, in which case the rebuilt grid simply has no fixed
        // filter.
        var dynamicLotCompositionFilter = LotCompositionContext?.DynamicFixedFilter;
        CreateConsolidatedLotCompositionContext(dynamicLotCompositionFilter);
        // The field keeps the shared rows instead of the current context's items, because
        // SelectMaterial may have replaced the context's items with an empty list.
        _dynamicAnalysisRows ??= AnalysisContext?.DynamicItems;
        // The filter and sequencer are taken from the old analysis context before it is replaced,
        // so sorting and filtering survive the rebuild.
        var dynamicAnalysisFilter = AnalysisContext?.DynamicFixedFilter;
        var dynamicAnalysisSequencer = AnalysisContext?.DynamicSequencer;
        CreateAnalysisContext(dynamicAnalysisFilter, dynamicAnalysisSequencer);
    }

    /// <summary>
    /// Stores the new per-lot values. The reload happens now if the view is active, or is flagged
    /// for the next OnActivated call.
    /// </summary>
    public async Task Invalidate(List<ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue> nutrientControlValues)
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
    /// Clears the flag before the awaited work, so a reload requested during the await is not lost
    /// by a later reset.
    /// </summary>
    public async Task ReloadData()
    {
        _reloadData = false;
        var selectedRow = LotCompositionContext?.SelectedItem;
        // If nothing is selected, the first composition row is selected. When the rows are empty,
        // selectedRow stays null and SelectMaterial changes nothing, so the header and analysis
        // rows keep their earlier state.
        if (selectedRow is null && LotCompositionContext is not null && LotCompositionRows is not null)
        {
            selectedRow = LotCompositionRows.FirstOrDefault();
            LotCompositionContext.SelectedItem = selectedRow;
        }

        await SelectMaterial(selectedRow);
    }

    /// <summary>
    /// Builds a fresh composition grid each time it is called. The previous context is replaced,
    /// not updated.
    /// </summary>
    private void CreateConsolidatedLotCompositionContext(Expression<Func<INorrorelFilter>> dynamicLotCompositionFilter)
    {
        // Each array groups the minimum, maximum and value properties of one decorated column
        // (percentage, quantity, batch) and is handed to that column's decorator.
        Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object>>[] percentageDecoratorFields = [x => x.VisualMinimum, x => x.VisualMaximum, x => x.VisualAmountPercentage];
        Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object>>[] quantityDecoratorFields = [x => x.VisualMinimumQuantity, x => x.VisualMaximumQuantity, x => x.AllocatedQuantity];
        Expression<Func<ProductionOrderNutrientControlLotCompositionRow, object>>[] batchDecoratorFields = [x => x.VisualMinimumBatch, x => x.VisualMaximumBatch, x => x.QuantityPerBatch];
        var norrorelGridContext = new NorrorelGridContext<ProductionOrderNutrientControlLotCompositionRow>();
        norrorelGridContext.AddFieldText(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Code, x => x.Code);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Descr, x => x.DescriptionText);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescriptionText).WithIsVisible(false);
        // The percentage column uses the material restriction check, passing "VisualAmountOnType"
        // as the field name.
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.Percentage, x => x.VisualAmountPercentage, numberOfDecimals: _compositionDecimals).WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"), percentageDecoratorFields);
        // Both quantity columns share the production-order restriction decorator and differ only
        // in the field name they pass.
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, numberOfDecimals: _compositionDecimals).WithDecorator(x => ProductionOrderRestrictionsDecorator(x, "AllocatedQuantity"), quantityDecoratorFields);
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.QuantityPerBatch, x => x.QuantityPerBatch, numberOfDecimals: _compositionDecimals).WithDecorator(x => ProductionOrderRestrictionsDecorator(x, "QuantityPerBatch"), batchDecoratorFields);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialCode, x => x.LinkedMaterialCode);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialDesc, x => x.LinkedMaterialDescription);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderLotCompositionGridFieldKey.MaterialExtDesc, x => x.LinkedMaterialExtendedDescription).WithIsVisible(false);
        // A lambda over the property, so the grid reads whatever collection LotCompositionRows
        // holds when it evaluates the items.
        norrorelGridContext.DynamicItems = () => LotCompositionRows;
        norrorelGridContext.HideEntitiesBlockedBySecurity = true;
        norrorelGridContext.EnableCustomRowColoring = true;
        norrorelGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.ProductionOrder_NutrientControlComposition_Lots_Grid, ProductionOrder.TemplateId));
        // Every selection change in this grid recomputes the analysis grid through SelectMaterial.
        norrorelGridContext.SelectedItemChanged = SelectMaterial;
        // Selection starts empty. A row is preselected only if one matches _selectedLotTypedId;
        // otherwise ReloadData later falls back to the first row.
        norrorelGridContext.SelectedItems.Clear();
        if (_selectedLotTypedId != null)
        {
            var matchingRow = LotCompositionRows?.FirstOrDefault((ProductionOrderNutrientControlLotCompositionRow row) => row.MaterialTypedId == _selectedLotTypedId);
            var selectedLotRow = matchingRow;
            if (selectedLotRow != null)
            {
                norrorelGridContext.SelectedItems.Add(selectedLotRow);
                norrorelGridContext.SelectedItem = selectedLotRow;
            }
        }
        norrorelGridContext.DynamicFixedFilter = dynamicLotCompositionFilter;
        // The filter is attached after the selection setup, and the grid is shown as a hierarchy.
        norrorelGridContext.IsHierarchical = true;
        // Assigned last, so the PropertyChanged notification carries a fully configured context.
        LotCompositionContext = norrorelGridContext;
    }

    /// <summary>
    /// Casts the grid's current row, which throws InvalidCastException for any other row type. It
    /// passes only minimum, maximum and the percentage value; lower and upper limits are null.
    /// </summary>
    private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var row = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
        return CommonGridCellDecorators.RestrictionsDecorator(new(fieldName, row.VisualMinimum, row.VisualMaximum, null, null, row.VisualAmountPercentage, row));
    }

    /// <summary>
    /// Passes the percentage, allocated quantity and per-batch values together with their quantity
    /// and batch bounds, with errorOnRow set so the check can flag the whole row.
    /// </summary>
    private static NorrorelGridCellDecoration ProductionOrderRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var row = (ProductionOrderNutrientControlLotCompositionRow)x.CurrentRow;
        return CommonGridCellDecorators.ProductionOrderRestrictionsDecorator(fieldName, row.VisualAmountPercentage, row.AllocatedQuantity, row.QuantityPerBatch, row.VisualMinimumQuantity, row.VisualMaximumQuantity, row.VisualMinimumBatch, row.VisualMaximumBatch, row, errorOnRow: true);
    }

    /// <summary>
    /// Runs synchronously and returns a completed task to fit the selection callback. A null row
    /// leaves everything unchanged. A non-lot row clears the analysis grid. A lot row restores the
    /// shared rows and fills their computed fields.
    /// </summary>
    private Task SelectMaterial(ProductionOrderNutrientControlLotCompositionRow arg)
    {
        if (arg != null)
        {
            AnalysisHeader = NorrorelTranslateToken.FromText([$"{arg.Code} - {arg.DescriptionTextOrNoDescription}"]);
            // Lot rows are recognised by comparing the row's type name with the name of the Lot
            // domain type.
            if (arg.MaterialTypeName != Bestmix.Domain.DomainTypes.BestmixDomainType.Lot.Name)
            {
                // An empty source rather than null, so the grid shows no rows. The next lot
                // selection restores _dynamicAnalysisRows.
                AnalysisContext.DynamicItems = () => Enumerable.Empty<ProductionOrderAnalysisRow>();
                return Task.CompletedTask;
            }

            AnalysisContext.DynamicItems = _dynamicAnalysisRows;
            if (_nutrientControlValues != null)
            {
                // Takes the first entry whose LotId equals the row's Id. A lot without an entry
                // gets an empty analysis list, so every nutrient below resolves to no value and
                // its fields are reset.
                var lotAnalysisValues = _nutrientControlValues.FirstOrDefault((ProductionOrderNutrientControlConsolidatedCompositionAnalysisValue x) => x.LotId == arg.Id);
                if (lotAnalysisValues is null)
                {
                    lotAnalysisValues = new();
                    lotAnalysisValues.Analysis = [];
                }

                // Keyed by NutrientId. Two values with the same NutrientId make ToDictionary throw
                // ArgumentException.
                var dictionary = lotAnalysisValues.Analysis
                    .ToDictionary((NutrientControlNutrientValue x) => x.NutrientId);
                // The source expression is compiled and invoked on every selection, and the rows
                // it yields are updated in place.
                foreach (var productionOrderAnalysisRow in AnalysisContext.DynamicItems.Compile()
                             .Invoke())
                {
                    // A nutrient with no value leaves `value` null, so the fields below become
                    // null and the enzyme flag false.
                    dictionary.TryGetValue(productionOrderAnalysisRow.NutrientId, out var value);
                    // Picks the display value that matches the row's value type. OnVolume and any
                    // type not listed yield null.
                    productionOrderAnalysisRow.VisualAnalysis = productionOrderAnalysisRow.NutrientValueType switch
                    {
                        { } p when p == BestmixFormulaNutrientValueType.Absolute => value?.DisplayValueAbsolute,
                        { } p when p == BestmixFormulaNutrientValueType.OnProduct => value?.DisplayValueOnProduct,
                        { } p when p == BestmixFormulaNutrientValueType.OnDM => value?.DisplayValueOnDryMatter,
                        { } p when p == BestmixFormulaNutrientValueType.OnRef => value?.DisplayValueOnReferenceNutrient,
                        _ => null
                    };

                    // Converts the stored fraction to a percentage, for example 0.25 becomes 25.0.
                    // OnVolume rows get null.
                    productionOrderAnalysisRow.VisualContributionPercentage = productionOrderAnalysisRow.NutrientValueType == BestmixFormulaNutrientValueType.OnVolume ? null : value?.ContributionPercentage * 100.0;
                    double? visualContributionAbsolute;
                    // Absolute contribution is the fraction times the row's own
                    // DisplayValueOnType, for example 0.25 × 12.0 = 3.0. It is null if either
                    // factor is missing or the row is OnVolume.
                    if (productionOrderAnalysisRow.NutrientValueType != BestmixFormulaNutrientValueType.OnVolume)
                    {
                        var value2 = value?.ContributionPercentage;
                        var value3 = productionOrderAnalysisRow.DisplayValueOnType?.Value;
                        visualContributionAbsolute = ((value2.HasValue & value3.HasValue) ? new double?(value2.GetValueOrDefault() * value3.GetValueOrDefault()) : ((double?)null));
                    }
                    else
                    {
                        visualContributionAbsolute = null;
                    }

                    productionOrderAnalysisRow.VisualContributionAbsolute = visualContributionAbsolute;
                    // Drives the yellow background from IngredientAnalysisDecorator. Rows without
                    // a value default to false.
                    productionOrderAnalysisRow.IsInfluencedByEnzyme = value?.IsInfluencedByEnzyme ?? false;
                }
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds a fresh analysis grid over _dynamicAnalysisRows with the given filter and sequencer.
    /// The previous context is replaced.
    /// </summary>
    private void CreateAnalysisContext(Expression<Func<INorrorelFilter>> dynamicAnalysisFilter, Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer)
    {
        // The row properties that the two restriction-decorated value columns depend on, covering
        // both the entered bounds and those computed from equations.
        Expression<Func<ProductionOrderAnalysisRow, object>>[] decoratorFields =
        [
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
        var norrorelGridContext = new NorrorelGridContext<ProductionOrderAnalysisRow>();
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Code, x => x.Nutrient.Code);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Descr, x => x.Nutrient.DescriptionText);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderAnalysisGridFieldKey.ExtDescr, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Unit, x => x.Unit.DescriptionOrNoDescription);
        norrorelGridContext.AddFieldLabel(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderAnalysisGridFieldKey.Type, x => x.NutrientValueType.DisplayValue);
        // Read-only column whose decimals come from each row. The decorator depends on
        // IsInfluencedByEnzyme, which SelectMaterial sets together with the value.
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.Analysis, x => x.VisualAnalysis, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator<ProductionOrderAnalysisRow>(IngredientAnalysisDecorator, x => x.IsInfluencedByEnzyme);
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.ContributionAbsolute, x => x.VisualContributionAbsolute, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals);
        // The contribution percentage is fixed at two decimals, unlike the other numeric columns,
        // which use the row's NumberOfDecimals.
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderNutrientControlGridFieldKey.ContributionPercentage, x => x.VisualContributionPercentage, numberOfDecimals: 2);
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderAnalysisGridFieldKey.POValue, x => x.CalculatedDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator(x => AnalysisRestrictionsDecorator(x, "CalculatedDisplayValueOnType"), decoratorFields);
        // Binds through DisplayValueOnType.Value, the same value SelectMaterial multiplies by the
        // contribution fraction.
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderAnalysisGridFieldKey.POValueStar, x => x.DisplayValueOnType.Value, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator(x => AnalysisRestrictionsDecorator(x, "DisplayValueOnType"), decoratorFields);
        norrorelGridContext.AddFieldNumeric(Bestmix.Domain.NorrorelEnums.GridFieldKeys.ProductionOrderAnalysisGridFieldKey.ProductValue, x => x.ProductDisplayValueOnType, isEditable: false, numberOfDecimalsBindingPath: x => x.NumberOfDecimals).WithDecorator(ProductCalculatedDisplayValueDecorator);
        norrorelGridContext.HideEntitiesBlockedBySecurity = true;
        norrorelGridContext.EnableCustomRowColoring = true;
        norrorelGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.ProductionOrder_NutrientControlComposition_Analysis_Grid, ProductionOrder.TemplateId));
        norrorelGridContext.DynamicItems = _dynamicAnalysisRows;
        norrorelGridContext.DynamicFixedFilter = dynamicAnalysisFilter;
        norrorelGridContext.DynamicSequencer = dynamicAnalysisSequencer;
        // Uses the default empty states, with the callback below choosing between the no-results
        // and empty cases.
        AnalysisContext = norrorelGridContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));
    }

    /// <summary>
    /// Does nothing while the manager holds its current state. Active grid filters mean NoResults.
    /// Otherwise the grid shows the Empty state with the sub-production-order description.
    /// </summary>
    private static void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState) return;

        if (gridFiltersActive)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
        }
        else
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            ctx.EmptyStatesManager.CurrentState.Description = BestmixToken.UiLabel_ProductionOrderNutrientControl_AnalysisGridDescriptionForSubProductionOrders;
        }
    }

    /// <summary>
    /// Both analysis value columns pass CalculatedDisplayValueOnType as the checked value, along
    /// with the visual bounds and their equation-derived counterparts. Only fieldName differs
    /// between them.
    /// </summary>
    private static NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var row = (ProductionOrderAnalysisRow)x.CurrentRow;
        var value = row.CalculatedDisplayValueOnType;
        var minimum = row.VisualMinimum;
        var maximum = row.VisualMaximum;
        var lowerLimit = row.VisualLowerLimit;
        var upperLimit = row.VisualUpperLimit;
        return CommonGridCellDecorators.RestrictionsDecorator(new(fieldName, minimum, maximum, lowerLimit, upperLimit, value, row, row.MinimumFromEquation, row.MaximumFromEquation, row.LowerLimitFromEquation, row.UpperLimitFromEquation, row.TargetFromEquation, row.SupplyFromEquation, row.CalculatedDisplayValueOnType));
    }

    /// <summary>
    /// Adds the equation icon only when ProductCalculatedDisplayValueOnType is true. A null value
    /// counts as false.
    /// </summary>
    private static NorrorelGridCellDecoration ProductCalculatedDisplayValueDecorator(RowCellValue x)
    {
        NorrorelGridCellDecoration result = new();
        if (((ProductionOrderAnalysisRow)x.CurrentRow).ProductCalculatedDisplayValueOnType.GetValueOrDefault())
        {
            result.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
        }

        return result;
    }

    /// <summary>
    /// Colours the analysis cell yellow when SelectMaterial marked the nutrient as influenced by an
    /// enzyme, and otherwise returns an empty decoration.
    /// </summary>
    private static NorrorelGridCellDecoration IngredientAnalysisDecorator(RowCellValue x)
    {
        var productionOrderAnalysisRow = (ProductionOrderAnalysisRow)x.CurrentRow;
        NorrorelGridCellDecoration result = new();
        if (productionOrderAnalysisRow.IsInfluencedByEnzyme)
        {
            result.BackgroundColor = BestmixColor.GridCellColorYellow;
        }

        return result;
    }
}
