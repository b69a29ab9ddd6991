/*
 * Lets the user edit material constraints across the recipes of a multiblend and then save them,
 * as a step of the batch-processing wizard. ExecuteCalculateBatchProcessingRows loads per-recipe
 * rows into BaseProcessingRows through a shared function. Edits from the grid, either to single
 * cells or applied to all visible rows, go through the processing helper, which writes into those
 * same rows. The material and recipe views are then refreshed for the ids that were touched. A
 * material navigation grid narrows the processing grid by setting MaterialFilter, and Save passes
 * the accumulated BaseProcessingRows to the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend
{
    [UseViewFrom(typeof(MultiblendChangeCompositionProcessingViewModel))]
    public class RecipeMultiblendChangeMaterialConstraintsCompositionViewModel : MultiblendChangeCompositionProcessingViewModel, IWizardDynamicFinisher
    {
        private readonly RecipeMultiblendEditViewModel _multiblendViewModel;
        private readonly MultiblendBatchProcessingChangeCompositionHelper _processingHelper;
        /// <summary>
        /// Built once in the constructor and passed to every single-cell edit, so whatever it
        /// caches lasts for the lifetime of this view model.
        /// </summary>
        private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;

        /// <summary>
        /// Required by IWizardDynamicFinisher; nothing in this class reads or sets it.
        /// </summary>
        public bool IsSwitchingFinisher { get; set; }

        public RecipeMultiblendChangeMaterialConstraintsCompositionViewModel(
            RecipeMultiblendEditViewModel multiblendViewModel,
            MultiblendBatchProcessingChangeCompositionHelper processingHelper,
            RecipeChangeCompositionSharedState changeCompositionSharedState,
            RecipeMultiblendSharedState multiblendSharedState,
            NorrorelUserSettingKey processingUserSettingKey) 
            : base(changeCompositionSharedState, multiblendSharedState, processingUserSettingKey, true, false)
        {
            _processingHelper = processingHelper;
            _multiblendViewModel = multiblendViewModel;
            // Relies on SharedBusinessServices from the base class, which the base constructor
            // call has already set up by this point.
            _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(SharedBusinessServices);
        }

        /// <summary>
        /// Adds this step's three extra columns and then lets the base add its own. A caller or
        /// subclass may pass in a set to extend it further. Because HashSet ignores duplicates,
        /// adding a key again has no effect.
        /// </summary>
        protected override HashSet<FormulaCompositionGridFieldKey> GetEditableGridColumns(HashSet<FormulaCompositionGridFieldKey> columns = null)
        {
            if (columns == null)
            {
                columns = new HashSet<FormulaCompositionGridFieldKey>();
            }

            columns.Add(FormulaCompositionGridFieldKey.ProductionMinimum);
            columns.Add(FormulaCompositionGridFieldKey.Capacity);
            columns.Add(FormulaCompositionGridFieldKey.StepValue);

            return base.GetEditableGridColumns(columns);
        }

        public override async Task ExecuteCalculateBatchProcessingRows()
        {
            // The default constraint type names come from user settings. When a key has no value,
            // they fall back to Absolute and Amount.
            var constraintType = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name)
                                 ?? BestmixFormulaMaterialConstraintType.Absolute.Name;

            var amountType = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name)
                            ?? BestmixFormulaMaterialConstraintType.Amount.Name;

            // Stays null unless recipe versions are enabled, in which case the shared function
            // receives no recipe map.
            List<(NorrorelTypedId materialTypedId, Guid formulaMasterGuid)> materialRecipeMap = null;
            if (_applicationSettings.UseRecipeVersions)
            {
                // Only rows of the Recipe domain type are mapped. FormulaMasterGuid.Value throws
                // InvalidOperationException if such a row has no master guid.
                materialRecipeMap = _sharedState.CompositionRows
                    .Where(x => x.MaterialTypeName == BestmixDomainType.Recipe.Name)
                    .Select(x => (x.MaterialTypedId, x.FormulaMasterGuid.Value))
                    .ToList();
            }

            // Material ids are taken from every composition row, in the order those rows appear in
            // the shared state.
            var args = new CalculateBatchProcessingChangeCompositionPerRecipeRowArg(
                ConfigurationObjectIndex.Main,
                _sharedState.CompositionRows.Select(x => x.MaterialTypedId).ToList(),
                _sharedState.UseConstraintsOfIngredientId,
                constraintType,
                amountType,
                _sharedState.FormulaTranslatedEnumHelper?.Token,
                materialRecipeMap);

            // Hands the multiblend shared state to the shared function alongside the typed
            // arguments.
            args.PassThroughObject = _multiblendSharedState;

            // The function returns its rows as JSON, which is deserialized here and replaces any
            // rows loaded earlier.
            BaseProcessingRows = (await ExecuteSharedFunction<Domain.DomainObjects.Configuration>(
                    SharedFunction.RecipeMultiblendBatchProcessingCalculateCompositionPerRecipeRows,
                    _sharedState.Configuration, ((FunctionArgument)args).WithBool(true)))
                .Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();

            // Calls SetSnapshot(false) on every freshly loaded row before any edit touches it.
            BaseProcessingRows.ForEach(x => x.SetSnapshot(false));
        }

        /// <summary>
        /// Both Materials and the grid context are created lazily on the first call and reused
        /// after that. DynamicItems reads Materials each time it runs, so a later reassignment of
        /// Materials appears without rebuilding the context.
        /// </summary>
        public override INorrorelGridContext CreateMaterialNavigationGridContext()
        {
            if (Materials == null)
            {
                Materials = _sharedState.CompositionRows;
            }

            if (MaterialNavigationContext == null)
            {
                MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();

                MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_Materials, x => x.Material.DisplayValue)
                    .WithWidthInStars()
                    .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(ChangeCompositionBatchProcessingHelper.CompositionCodeDecorator);

                MaterialNavigationContext.ShowGridLines = false;
                MaterialNavigationContext.ShowIndicator = false;
                MaterialNavigationContext.ShowAutoFilterRow = false;
                MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
                MaterialNavigationContext.IsMultiSelect = false;
                MaterialNavigationContext.ShowFooter = false;
                MaterialNavigationContext.ShowTotalOnFooter = false;
                MaterialNavigationContext.DynamicItems = () => Materials;
                // Clearing the selection removes the filter. Otherwise a row passes only when both
                // its MaterialId and its MaterialTypeName match, so a row of another type with the
                // same id is excluded.
                MaterialNavigationContext.SelectedItemChanged = (BatchProcessingChangeCompositionMaterialRow material) =>
                {
                    if (material == null)
                    {
                        MaterialFilter = null;
                        return Task.CompletedTask;
                    }

                    var filter1 = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(x => x.MaterialId, material.MaterialId);
                    var filter2 = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(x => x.MaterialTypeName, material.MaterialTypeName);

                    MaterialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>(NorrorelBooleanOperator.AND, filter1, filter2);

                    return Task.CompletedTask;
                };
            }

            return MaterialNavigationContext;
        }

        public override async Task SetFormulaMaterialValueTask(string fieldName, List<RowCellValue> listRowCellArg)
        {
            // Set before the helper call, so the flag is already true even if the helper throws.
            ConstraintChanged = true;

            var restoreMode = fieldName.DetermineRestoreMode();

            // The helper applies the edited cells to BaseProcessingRows using the cache helper and
            // the current configuration.
            await _processingHelper.SetMaterialConstraintValues(this, listRowCellArg, fieldName, _formulaPushPullFrameworkCacheHelper, BaseProcessingRows, _sharedState.Configuration);

            // Material ids and recipe ids are read from the same cells in the same order, so the
            // two lists pair up by index. Each CurrentRow must be a
            // BatchProcessingChangeCompositionMaterialRow, otherwise the cast throws
            // InvalidCastException.
            UpdateMaterialProcessingRows(listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(), listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(), fieldName);
            UpdateRecipeAndMaterialProcessingRows(listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId).ToList(), listRowCellArg.Select(x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId).ToList(), fieldName);
        }

        /// <summary>
        /// Copies the value of the selected cell into the same field of every visible material row,
        /// then refreshes the affected views.
        /// </summary>
        public override async Task SetAllFormulaMaterialValues(bool recipeProcessingContext)
        {
            var selectedBatchProcessingMaterialRow = (BatchProcessingChangeCompositionMaterialRow)ProcessingGridContext.SelectedItem;

            var clickedColumnKey = ProcessingGridContext.SelectedColumn.Key;

            // A click on a column that is not editable does nothing.
            if (!EditableGridColumnKeys.Contains(clickedColumnKey))
                return;

            object content = null;
            string fieldName;

            // Maps the clicked column key to the matching Visual property name and reads the
            // current value from the selected row. An editable key that is not listed here throws.
            switch (clickedColumnKey.Name)
            {
                case "Max":
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualMaximum);
                    content = selectedBatchProcessingMaterialRow.MaterialConstraint.VisualMaximum;
                    break;
                case "Min":
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualMinimum);
                    content = selectedBatchProcessingMaterialRow.MaterialConstraint.VisualMinimum;
                    break;
                case "UpperLimit":
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualUpperLimit);
                    content = selectedBatchProcessingMaterialRow.MaterialConstraint.VisualUpperLimit;
                    break;
                case "LowerLimit":
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualLowerLimit);
                    content =  selectedBatchProcessingMaterialRow.MaterialConstraint.VisualLowerLimit;
                    break;
                case "ProductionMinimum":
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualProductionMinimum);
                    content =  selectedBatchProcessingMaterialRow.MaterialConstraint.VisualProductionMinimum;
                    break;
                case "Capacity":
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualCapacity);
                    content =  selectedBatchProcessingMaterialRow.MaterialConstraint.VisualCapacity;
                    break;
                case "StepValue":
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualStepValue);
                    content =  selectedBatchProcessingMaterialRow.MaterialConstraint.VisualStepValue;
                    break;
                case "Use":
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.Use);
                    content = selectedBatchProcessingMaterialRow.MaterialConstraint.Use;
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }

            // Only material rows among the visible items take part. If there are none, nothing
            // changes.
            var visibleItems = ProcessingGridContext.VisibleItems.Invoke()
                .OfType<BatchProcessingChangeCompositionMaterialRow>()
                .ToList();

            if (visibleItems.IsNullOrEmpty())
                return;

            // In the material view, one material spans many recipes. For example, with three
            // visible rows for recipes 4, 7 and 9 and the selected material M, recipeIds becomes
            // [4, 7, 9] and materialTypedIds becomes [M]. In the recipe context this is reversed:
            // the single selected recipe is paired with every visible material.
            var recipeIds = !recipeProcessingContext ? visibleItems.Select(x => x.RecipeId).ToList() : new List<int>() { selectedBatchProcessingMaterialRow.RecipeId };
            var materialTypedIds = !recipeProcessingContext ? new List<NorrorelTypedId> { selectedBatchProcessingMaterialRow.MaterialTypedId } : visibleItems.Select(x => x.MaterialTypedId).ToList();

            var restoreMode = fieldName.DetermineRestoreMode();

            // The helper writes the value into BaseProcessingRows for the visible rows, using the
            // restore mode derived from the field name.
            await _processingHelper.SetValueBatchProcessing(this, visibleItems, restoreMode, fieldName, content, _sharedState.FormulaTranslatedEnumHelper?.Token, BaseProcessingRows, _sharedState.Configuration);

            // The refresh lists come from the branch above rather than from the visible rows one
            // by one.
            UpdateMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);
            UpdateRecipeAndMaterialProcessingRows(materialTypedIds, recipeIds, fieldName);
        }

        public override async Task<bool> Save()
        {
            // The wait cursor and the busy indicator are disposed once the helper finishes,
            // including when it throws.
            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // Persists the constraints held in BaseProcessingRows, which the edit methods
                // above have been updating.
                await _processingHelper.ExecuteChangeMaterialConstraints(BaseProcessingRows);
            }

            // Reached only after the helper completes; an exception from it propagates to the
            // caller instead.
            return true;
        }
    }
}
