/*
 * Drives batch editing of ingredient analysis values in one of two layouts, chosen by
 * ViewOptionName. The ingredient layout shows one pivoted row per ingredient, with a band of
 * columns for each nutrient. The nutrient layout shows one row per ingredient–nutrient pair,
 * narrowed by the nutrient picked in a navigation grid. Both layouts read BaseProcessingRows; the
 * ingredient layout first merges them into per-ingredient rows through CalculateIngredientRows.
 * Edits in either grid become a SetIngredientAnalysisValuesBatchProcessingArg passed to
 * SetValueBatchProcessing. Grid contexts are cached in fields and rebuilt only after a refresh
 * clears them, and saving may first ask for a reason for change.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFromAttribute(typeof(BatchProcessingBaseViewModel<>))]
public class IngredientAnalysisProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingIngredientAnalysisBaseRow>
{
    /// <summary>
    /// These overrides supply the ingredient-analysis API functions to the base class for
    /// calculating rows, executing the batch and setting single values.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingIngredientAnalysisRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingIngredientAnalysis;
    protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetIngredientAnalysisValuesBatchProcessing;
        
    /// <summary>
    /// Pivoted rows, one per ingredient, filled and updated by CalculateIngredientRows and bound by
    /// the ingredient-layout grid.
    /// </summary>
    private List<BatchProcessingIngredientBaseAnalysisPerIngredientRow> _ingredientProcessingRows = new();
    private List<BatchProcessingIngredientAnalysisBaseRow> _nutrientProcessingRows = new();
        
    /// <summary>
    /// Cached grid contexts; SetProcessingGridContext sets the two processing contexts to null on
    /// refresh so the next call builds them again, while the navigation context is created once and
    /// kept.
    /// </summary>
    private INorrorelGridContext? _ingredientProcessingGridContext;
    private NorrorelGridContext<BatchProcessingIngredientAnalysisBaseRow>? _nutrientProcessingGridContext;
    private NorrorelGridContext<ListNutrient>? _nutrientNavigationContext;
        
    /// <summary>
    /// The setter raises PropertyChanged only when a different list instance is assigned, since
    /// List equality is by reference; Add and Clear on the current list raise nothing.
    /// </summary>
    public List<BatchProcessingIngredientBaseAnalysisPerIngredientRow> IngredientProcessingRows
    {
        get => _ingredientProcessingRows;
        set
        {
            if (Equals(_ingredientProcessingRows, value))
            { return; }
            _ingredientProcessingRows = value;
            OnPropertyChanged(nameof(IngredientProcessingRows));
        }
    }
        
    public List<BatchProcessingIngredientAnalysisBaseRow> NutrientProcessingRows
    {
        get => _nutrientProcessingRows;
        set
        {
            if (Equals(_nutrientProcessingRows, value))
            { return; }
            _nutrientProcessingRows = value;
            OnPropertyChanged(nameof(NutrientProcessingRows));
        }
    }
        
    /// <summary>
    /// Read by Save to decide whether an audit-trail reason must be asked for.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
        
    private List<ListNutrient>? _nutrients;
    /// <summary>
    /// Set from the navigation grid selection and read lazily by the nutrient grid through
    /// DynamicFixedFilter.
    /// </summary>
    private NorrorelFilter<BatchProcessingIngredientAnalysisBaseRow>? _nutrientFilter;
        
    public List<ListNutrient>? Nutrients
    {
        get => _nutrients;
        set
        {
            if (Equals(_nutrients, value))
            { return; }
            _nutrients = value;
            OnPropertyChanged(nameof(Nutrients));
        }
    }
        
    public NorrorelFilter<BatchProcessingIngredientAnalysisBaseRow>? NutrientFilter
    {
        get => _nutrientFilter;
        set
        {
            if (Equals(_nutrientFilter, value))
            { return; }
            _nutrientFilter = value;
            OnPropertyChanged(nameof(NutrientFilter));
        }
    }
    
    /// <summary>
    /// The two domain types listed here are the view options whose Name is matched against
    /// ViewOptionName in both grid-context methods; any other name makes them throw.
    /// </summary>
    public IngredientAnalysisProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
    {
        ProcessingUserSettingKey = processingUserSettingKey;
        HasNavigationGrid = false;
        OptionViewDomainTypes = new List<NorrorelDomainType>
        {
            BestmixDomainType.Ingredient, 
            BestmixDomainType.Nutrient
        };
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    /// <summary>
    /// On refresh, Nutrients is reloaded from the configuration's Index2 entities before the view
    /// option is checked, so the list is current even when no navigation grid is shown.
    /// </summary>
    protected override INorrorelGridContext? SetNavigationGridContext(bool refreshData)
    {
        if (refreshData)
        {
            Nutrients = Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2);
        }
        
        // The ingredient layout has every nutrient as a column band, so it needs no navigation
        // grid and returns null.
        if (ViewOptionName == BestmixDomainType.Ingredient.Name)
        {
            HasNavigationGrid = false;
            return null;
        }
        if (ViewOptionName == BestmixDomainType.Nutrient.Name)
        {
            HasNavigationGrid = true;
            if (_nutrientNavigationContext is null)
            {
                // The grid reads Nutrients through a delegate, so a list reloaded on a later
                // refresh is shown without rebuilding this cached context.
                _nutrientNavigationContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext<ListNutrient>(() => Nutrients);
                _nutrientNavigationContext.SelectedItemChanged = async nutrient =>
                {
                    // Each selection replaces NutrientFilter with a new filter on NutrientId; the
                    // new instance raises PropertyChanged, and the nutrient grid picks it up
                    // through its DynamicFixedFilter delegate.
                    NutrientFilter = new NorrorelFilter<BatchProcessingIngredientAnalysisBaseRow>(x => x.NutrientId, nutrient.Id);
                    // Only completes the async delegate; the handler does no asynchronous work.
                    await Task.CompletedTask;
                };
            }
            return _nutrientNavigationContext;
        }
        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    protected override async Task<INorrorelGridContext?> SetProcessingGridContext(bool refreshData)
    {
        // Already completed, so the rest of the method runs synchronously.
        await Task.FromResult(true);

        // A refresh drops both cached contexts and clears the pivoted rows, so ingredient rows are
        // rebuilt from scratch and the ingredient grid's columns are recreated from the new first
        // row.
        if (refreshData)
        {
            _ingredientProcessingGridContext = null;
            _nutrientProcessingGridContext = null;
            IngredientProcessingRows.Clear();
            NutrientProcessingRows.Clear();
        }
        
        if (ViewOptionName == BestmixDomainType.Ingredient.Name)
        {
            // Runs on every call, not only on refresh, merging the current BaseProcessingRows into
            // the existing per-ingredient rows for the ingredients selected in ObjectCollection1.
            CalculateIngredientRows(Configuration.Selections.ObjectCollection1.EntityIds.ToList());
            // The context is built after the rows are calculated because its nutrient columns are
            // derived from the first row.
            if (_ingredientProcessingGridContext is null)
            {
                CreateIngredientProcessingGridContext();
            }
            return _ingredientProcessingGridContext;
        }
        if (ViewOptionName == BestmixDomainType.Nutrient.Name)
        {
            if (_nutrientProcessingGridContext is null)
            {
                CreateNutrientProcessingGridContext();
            }
            return _nutrientProcessingGridContext;
        }
        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }

    public override async Task<bool> Save()
    {
        // The reason dialog appears only when both audit-trail settings are on; if the dialog
        // returns false, nothing is saved and false is returned.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
        {
            var reasonForChangeViewModel = new ReasonForChangeViewModel(ReasonForChange);
            if (!await DialogProvider.ShowDialog(reasonForChangeViewModel, this))
            { return false; }
        }
        return await base.Save();
    }
        
    public override Task<bool> OnFinish()
    {
        // Finishing the wizard goes through Save, so the same reason-for-change prompt applies.
        return Save();
    }

    private void CreateIngredientProcessingGridContext()
    {
        // When the user has no stored setting, both on-product and on-dry-matter columns are
        // shown.
        var showAnalysisValues = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
        var gridContext = new NorrorelGridContext<BatchProcessingIngredientBaseAnalysisPerIngredientRow>
        {
            GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
        };
        var applicationSettings = new ApplicationSettings(ClientContext);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText)
            .WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
        // The status column is added only when statuses are in use, and it starts hidden.
        if (applicationSettings.UseStatuses)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription)
                .WithIsVisible(false);
        }
        // Every identity column added so far is placed in one fixed, unmovable band with an empty
        // title. This is done before the loop so that the nutrient columns added later are not
        // moved into it.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithAllowMoving(false).WithIsFixed(true);
        EnumerableExtensions.ForEach(gridContext.GridFields, x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        // Columns come from the first row only: column i reads DisplayValues[i] on every row, so
        // the rows are expected to list nutrients in the same order. With no rows, only the
        // identity columns exist and no items or user settings are attached.
        var firstRow = IngredientProcessingRows.FirstOrDefault();
        if (firstRow is not null)
        {
            for (var i = 0; i < firstRow.DisplayValues.Count; i++)
            {
                // The loop variable is shared across iterations in a for loop, so each column's
                // lambdas capture this per-iteration copy; capturing i would make every column
                // read index Count.
                var counter = i;
                // The band title joins nutrient code, description and weight base unit, for
                // example "DM - Dry matter - g/kg".
                var nutrientName = $"{firstRow.DisplayValues[i].Nutrient.Code} - {firstRow.DisplayValues[i].Nutrient.DescriptionOrNoDescription} - {firstRow.DisplayValues[i].NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription}";
                var nutrientNorrorelGridBand = new NorrorelGridBand(NorrorelTranslateToken.FromText(nutrientName)).WithAllowMoving(false).WithIsDynamic(true);
                gridContext.GridBands.Add(nutrientNorrorelGridBand);
                if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(showAnalysisValues))
                {
                    var valueOnProductField = gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValues[counter].DisplayValueOnProduct.Value, true, x => x.DisplayValues[counter].NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
                        .WithDynamicIsReadonly<BatchProcessingIngredientBaseAnalysisPerIngredientRow>(x => x.DisplayValues[counter].IsReadOnly)
                        .WithIsSortable(false)
                        .WithAllowMoving(false);
                    // An edit in this column is sent with the on-product analysis base and this
                    // column's nutrient index.
                    valueOnProductField.OnGridCellsUserEdited = (x) => 
                        IngredientProcessingValueEdited(x, BestmixAnalysisBase.OnProduct.Name, counter);
                    valueOnProductField.Band = nutrientNorrorelGridBand;
                }
                if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(showAnalysisValues))
                {
                    var valueOnDryMatterField =  gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValues[counter].DisplayValueOnDryMatter.Value, true, x => x.DisplayValues[counter].NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
                        .WithDynamicIsReadonly<BatchProcessingIngredientBaseAnalysisPerIngredientRow>(x => x.DisplayValues[counter].IsReadOnly)
                        .WithIsSortable(false)
                        .WithAllowMoving(false);
                    // Same as the on-product column, but sent with the on-dry-matter analysis
                    // base.
                    valueOnDryMatterField.OnGridCellsUserEdited = (x) => 
                        IngredientProcessingValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, counter);
                    valueOnDryMatterField.Band = nutrientNorrorelGridBand;
                }
            }

            gridContext.ShowAutoFilterRow = true;
            // Items are read through a delegate, so rows merged later by CalculateIngredientRows
            // appear without rebuilding the context.
            gridContext.DynamicItems = () => IngredientProcessingRows;
            gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_BatchProcessing_AnalysisPerIngredient_Grid);
        }
        _ingredientProcessingGridContext = gridContext;
    }

    private async Task IngredientProcessingValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int counter)
    {
        // Each edited cell becomes one ingredient entry carrying a single value. For example,
        // editing one column for ingredients 5 and 7 yields two entries, both naming the nutrient
        // at index counter of their own row.
        var ingredientIdValueAtgs = listRowCell.Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
        {
            IngredientId = ((BatchProcessingIngredientBaseAnalysisPerIngredientRow)x.CurrentRow).IngredientId,
            ValueArgs =
            [
                new()
                {
                    // The nutrient is resolved per row by the column index, not taken from the
                    // first row.
                    NutrientId = ((BatchProcessingIngredientBaseAnalysisPerIngredientRow)x.CurrentRow).DisplayValues[counter].NutrientId,
                    EditValue = (double?)x.CellValue
                }
            ]
        }).ToList();
        var functionArg = new SetIngredientAnalysisValuesBatchProcessingArg(0, analysisBaseName, ingredientIdValueAtgs);
        await SetValueBatchProcessing(functionArg);
    }

    private void CalculateIngredientRows(List<int> ingredientIds)
    {
        foreach (var ingredientId in ingredientIds)
        {
            // All base rows of this ingredient, one per nutrient, which supply its display values.
            List<BatchProcessingIngredientAnalysisBaseRow> rowsForIngredient = BaseProcessingRows.Where(x => x.IngredientId == ingredientId).ToList();
            var ingredientRow = IngredientProcessingRows.FirstOrDefault(x => x.IngredientId == ingredientId);
            // A per-ingredient row is created only when base rows exist for the ingredient;
            // selected ingredients without base rows are skipped and get no empty row.
            if (ingredientRow is null)
            {
                var ingredientBaseRow = rowsForIngredient.FirstOrDefault();
                if (ingredientBaseRow is null)
                {
                    continue;
                }
                ingredientRow = new BatchProcessingIngredientBaseAnalysisPerIngredientRow
                {
                    IngredientId = ingredientBaseRow.IngredientId
                };
                IngredientProcessingRows.Add(ingredientRow);
            }
            foreach (var baseRow in rowsForIngredient)
            {
                var nutrientRow = ingredientRow.DisplayValues.FirstOrDefault(x => x.NutrientId == baseRow.NutrientId);
                // A nutrient not yet present is appended with all its properties copied from the
                // base row, which also fixes its column position for this ingredient.
                if (nutrientRow is null)
                {
                    ingredientRow.DisplayValues.Add(new NutrientAnalysisDisplayValue
                    {
                        NutrientId = baseRow.NutrientId,
                        IsReadOnly = baseRow.IsReadonly,
                        AnalysisBaseName = baseRow.AnalysisBaseName,
                        UnitSystemId = baseRow.UnitSystemId,
                        DisplayValueOnDryMatter = baseRow.DisplayValueOnDryMatter,
                        DisplayValueOnProduct = baseRow.DisplayValueOnProduct
                    });
                }
                else
                {
                    // Existing display value objects are updated in place; only the two values are
                    // refreshed, while IsReadOnly, AnalysisBaseName and UnitSystemId keep the
                    // values copied when the entry was first added.
                    nutrientRow.DisplayValueOnDryMatter.OverwriteFrom(baseRow.DisplayValueOnDryMatter);
                    nutrientRow.DisplayValueOnProduct.OverwriteFrom(baseRow.DisplayValueOnProduct);
                }
            }
        }
    }

    /// <summary>
    /// Builds the flat grid with one row per base row. The identity columns are fixed so they stay
    /// visible while scrolling, and the extended description starts hidden. Edit callbacks are
    /// passed directly to AddFieldNumeric.
    /// </summary>
    public void CreateNutrientProcessingGridContext()
    {
        var showAnalysisValues = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
        var gridContext = new NorrorelGridContext<BatchProcessingIngredientAnalysisBaseRow>();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code)
            .WithIsFixed(true);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText)
            .WithIsFixed(true);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText)
            .WithIsFixed(true)
            .WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue)
            .WithIsFixed(true);
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription)
            .WithIsFixed(true);
        // The same user setting as in the ingredient layout decides which of the two value columns
        // appear; both appear when it is unset.
        if (BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(showAnalysisValues))
        {
            gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct, x => x.DisplayValueOnProduct.Value, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    x => NutrientProcessingValueEdited(x, BestmixAnalysisBase.OnProduct.Name))
                .WithDynamicIsReadonly<BatchProcessingIngredientAnalysisBaseRow>(x => x.IsReadonly);
        }
        if (BestmixShowAnalysisValues.ShowAnalysisValueOnDm(showAnalysisValues))
        {
            gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter, x => x.DisplayValueOnDryMatter.Value, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                    x => NutrientProcessingValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name))
                .WithDynamicIsReadonly<BatchProcessingIngredientAnalysisBaseRow>(x => x.IsReadonly);
        }
        gridContext.ShowAutoFilterRow = true;
        // Rows are taken straight from BaseProcessingRows, not from the pivoted list.
        gridContext.DynamicItems = () => BaseProcessingRows;
        // The filter is evaluated lazily, so a new navigation selection narrows the grid to one
        // nutrient without rebuilding the context.
        gridContext.DynamicFixedFilter = () => NutrientFilter;
        gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_BatchProcessing_AnalysisPerNutrient_Grid);
        _nutrientProcessingGridContext = gridContext;
    }
        
    private async Task NutrientProcessingValueEdited(List<RowCellValue> listRowCell, string analysisBaseName)
    {
        // Same argument shape as the ingredient-layout handler, except that each row already holds
        // its nutrient id, so no column index is needed.
        var ingredientIdValueAtgs = listRowCell.Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
        {
            IngredientId = ((BatchProcessingIngredientAnalysisBaseRow)x.CurrentRow).IngredientId,
            ValueArgs =
            [
                new()
                {
                    NutrientId = ((BatchProcessingIngredientAnalysisBaseRow)x.CurrentRow).NutrientId,
                    EditValue = (double?)x.CellValue
                }
            ]
        }).ToList();
        var functionArg = new SetIngredientAnalysisValuesBatchProcessingArg(0, analysisBaseName, ingredientIdValueAtgs);
        await SetValueBatchProcessing(functionArg);
    }
}
