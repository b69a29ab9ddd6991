/*
 * Lets the user add materials to the recipes of a multiblend batch-processing wizard, on top of
 * the shared change-composition processing view model. ExecuteCalculateBatchProcessingRows fills
 * BaseProcessingRows from a shared function. The material navigation grid turns the selected
 * material into MaterialFilter for the per-material rows. Cell edits and fill-all edits pass
 * through MultiblendBatchProcessingChangeCompositionHelper, which changes BaseProcessingRows, and
 * then the material and recipe-and-material rows are refreshed. Save asks before existing
 * multiblend snapshots are removed, and only then hands BaseProcessingRows to the helper's
 * ExecuteAddMaterials.
 */
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Frontend.ViewModels.Main.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.Multiblend
{
    /// <summary>
    /// The attribute shows this view model in the view of
    /// MultiblendChangeCompositionProcessingViewModel, so it adds no layout of its own and only
    /// changes behaviour through overrides.
    /// </summary>
    [UseViewFrom( typeof( MultiblendChangeCompositionProcessingViewModel ) )]
    public class RecipeMultiblendAddMaterialViewModel : MultiblendChangeCompositionProcessingViewModel
    {
        /// <summary>
        /// Edit view model of the surrounding multiblend; Save uses it to remove snapshots before
        /// materials are added.
        /// </summary>
        private readonly RecipeMultiblendEditViewModel _multiblendViewModel;
        /// <summary>
        /// Does the per-cell and fill-all constraint updates on BaseProcessingRows, and the final
        /// addition of materials on save.
        /// </summary>
        private readonly MultiblendBatchProcessingChangeCompositionHelper _processingHelper;
        /// <summary>
        /// A single cache helper held for this view model's lifetime and passed to every
        /// SetMaterialConstraintValues call.
        /// </summary>
        private readonly Bestmix.Business.Helpers.Formulas.PushPull.FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;

        public RecipeMultiblendAddMaterialViewModel(
            RecipeMultiblendEditViewModel multiblendViewModel,
            MultiblendBatchProcessingChangeCompositionHelper processingHelper,
            ChangeCompositionBatchProcessing.RecipeChangeCompositionSharedState changeCompositionSharedState,
            RecipeMultiblendSharedState multiblendSharedState,
            NorrorelUserSettingKey processingUserSettingKey,
            bool showEditMaterialConstrainsColumns,
            bool showTakeOverAmountColumn = false)
            : base( changeCompositionSharedState, multiblendSharedState, processingUserSettingKey, showEditMaterialConstrainsColumns, showTakeOverAmountColumn )
        {
            _processingHelper = processingHelper;
            _multiblendViewModel = multiblendViewModel;
            // Built from SharedBusinessServices, which the base constructor has made available by
            // this point.
            _formulaPushPullFrameworkCacheHelper = new Bestmix.Business.Helpers.Formulas.PushPull.FormulaPushPullFrameworkCacheHelper( SharedBusinessServices );
        }

        /// <summary>
        /// Recalculates BaseProcessingRows from scratch for all composition rows in the shared
        /// state, replacing any rows and edits held before.
        /// </summary>
        public override async Task ExecuteCalculateBatchProcessingRows()
        {
            // Falls back to the Absolute constraint type name when the user has stored no value
            // under this setting key.
            string defaultRelativeConstraintTypeName = UserSettingsService.Data.GetValueForKey( NorrorelEnums.UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name )
                                                       ?? NorrorelEnums.BestmixFormulaMaterialConstraintType.Absolute.Name;

            // Falls back to the Amount constraint type name when the user has stored no value
            // under this setting key.
            string defaultAmountConstraintTypeName = UserSettingsService.Data.GetValueForKey( NorrorelEnums.UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name )
                                                     ?? NorrorelEnums.BestmixFormulaMaterialConstraintType.Amount.Name;

            // Only used with recipe versions enabled; otherwise null is passed. Every composition
            // row of the Recipe type must then carry a FormulaMasterGuid, because reading .Value
            // on a null Guid? throws InvalidOperationException.
            List<(NorrorelTypedId MaterialTypedId, Guid FormulaMasterGuid)>? touchedMaterialsWithFormulaMasterGuid =
                _applicationSettings.UseRecipeVersions ? _sharedState.CompositionRows
                    .Where( x => x.MaterialTypeName == BestmixDomainType.Recipe.Name )
                    .Select( x => (x.MaterialTypedId, FormulaMasterGuid: x.FormulaMasterGuid!.Value) ).ToList() : null;

            // Every composition row's MaterialTypedId is sent, not just the selected one, so the
            // result covers the whole composition; the last constructor argument is passed as
            // null.
            FunctionArgument functionArgument = new CalculateBatchProcessingChangeCompositionPerRecipeRowArg(
                                       Bestmix.Domain.Enums.ConfigurationObjectIndex.Main,
                                       _sharedState.CompositionRows.Select( x => x.MaterialTypedId ).ToList(),
                                       _sharedState.UseConstraintsOfIngredientId,
                                       defaultRelativeConstraintTypeName,
                                       defaultAmountConstraintTypeName,
                                       _sharedState.FormulaTranslatedEnumHelper?.Token,
                                       touchedMaterialsWithFormulaMasterGuid,
                                       null );

            // The multiblend shared state is passed alongside the typed argument through
            // PassThroughObject.
            functionArgument.PassThroughObject = _multiblendSharedState;

            // The shared function runs against the current configuration and returns JSON, which
            // is deserialized into the new row list.
            BaseProcessingRows = (await base.ExecuteSharedFunction<Domain.DomainObjects.Configuration>( Bestmix.Domain.SharedFunctions.SharedFunction.RecipeMultiblendBatchProcessingCalculateCompositionPerRecipeRows,
                                                                                                      _sharedState.Configuration,
                                                                                                      functionArgument ))
                                 .Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();

            // Each freshly calculated row has SetSnapshot(false) called on it before the grid uses
            // the rows.
            BaseProcessingRows.ForEach( x => x.SetSnapshot( false ) );
        }

        /// <summary>
        /// Builds the navigation grid only once and returns the same cached context on every later
        /// call.
        /// </summary>
        public override INorrorelGridContext CreateMaterialNavigationGridContext()
        {
            // Materials is set from the composition rows only while it is still null; a value
            // already assigned is kept.
            Materials ??= _sharedState.CompositionRows;

            // The columns, flags and handlers below are set up only on the first call.
            if (MaterialNavigationContext == null)
            {
                MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();

                MaterialNavigationContext.AddFieldLabel( BestmixToken.UiLabel_Materials, t => t.Material.DisplayValue )
                                         .WithDecorator<BatchProcessingChangeCompositionMaterialRow>( ChangeCompositionBatchProcessingHelper.CompositionCodeDecorator )
                                         .WithWidthInStars( 1 );

                MaterialNavigationContext.ShowGridLines = false;
                MaterialNavigationContext.ShowIndicator = false;
                MaterialNavigationContext.ShowAutoFilterRow = false;
                MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
                MaterialNavigationContext.IsMultiSelect = false;
                MaterialNavigationContext.ShowFooter = false;
                MaterialNavigationContext.ShowTotalOnFooter = false;

                // The lambda reads Materials each time the grid asks for items, so assigning a new
                // list to Materials later changes what the grid shows.
                MaterialNavigationContext.DynamicItems = () => Materials;
                MaterialNavigationContext.SelectedItemChanged = (async ( BatchProcessingChangeCompositionMaterialRow? material ) =>
                {
                    // Clearing the selection removes the filter, so the per-material rows are no
                    // longer limited to one material.
                    if (material == null)
                    {
                        MaterialFilter = null;
                        return;
                    }

                    // Both id and type name are matched, combined with And below, so a row is
                    // shown only when both agree with the selected material.
                    var materialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>( x => x.MaterialId, material.MaterialId );
                    var materialTypeNameFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>( x => x.MaterialTypeName, material.MaterialTypeName );

                    MaterialFilter = new NorrorelFilter<BatchProcessingChangeCompositionPerMaterialRow>( NorrorelBooleanOperator.And, materialFilter, materialTypeNameFilter );

                    // The handler has nothing to await, so this await only satisfies the async
                    // lambda.
                    await Task.CompletedTask;
                });
            }

            return MaterialNavigationContext;
        }

        /// <summary>
        /// Handles an edit of one or more constraint cells: the helper updates BaseProcessingRows
        /// first, then the derived rows for the edited materials and recipes are refreshed.
        /// </summary>
        public override async Task SetFormulaMaterialValueTask( string fieldName,
                                                                List<RowCellValue> listRowCellArg )
        {
            // Set before the helper runs, so the flag is already true even if the update below
            // throws.
            ConstraintChanged = true;

            var restoreMode = FormulaPushPullRestoreModeExtensions.DetermineRestoreMode( fieldName );

            // The helper receives the edited cells and the cache helper and changes
            // BaseProcessingRows against the current configuration.
            await _processingHelper.SetMaterialConstraintValues( this,
                                                                 listRowCellArg,
                                                                 fieldName,
                                                                 _formulaPushPullFrameworkCacheHelper,
                                                                 BaseProcessingRows,
                                                                 _sharedState.Configuration );

            // Every CurrentRow must be a BatchProcessingChangeCompositionMaterialRow, or the cast
            // throws InvalidCastException; the id lists line up index by index with
            // listRowCellArg.
            UpdateMaterialProcessingRows( listRowCellArg.Select( x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId ).ToList(),
                                          listRowCellArg.Select( x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId ).ToList(),
                                          fieldName );

            // Runs after the material rows are refreshed, with the same id lists and field name.
            UpdateRecipeAndMaterialProcessingRows( listRowCellArg.Select( x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).MaterialTypedId ).ToList(),
                                                   listRowCellArg.Select( x => ((BatchProcessingChangeCompositionMaterialRow)x.CurrentRow).RecipeId ).ToList(),
                                                   fieldName );
        }

        /// <summary>
        /// Copies the value of the selected cell to every visible material row in the processing
        /// grid, for the selected column only.
        /// </summary>
        public override async Task SetAllFormulaMaterialValues( bool recipeProcessingContext )
        {
            // Needs a selected item and a selected column; the null-forgiving operators mean a
            // missing selection throws here.
            var firstSelectedMaterial = (BatchProcessingChangeCompositionMaterialRow)ProcessingGridContext.SelectedItem!;
            var firstSelectedMaterialColumn = ProcessingGridContext.SelectedColumn!.Key;

            // A column outside EditableGridColumnKeys does nothing and the method returns without
            // changes.
            if (EditableGridColumnKeys.Contains( firstSelectedMaterialColumn ))
            {
                object? valueToSet = null;
                string fieldName;
                // Maps the column key to the Visual* constraint property (Use maps to itself) and
                // reads that value from the selected row. For example, with the Max column
                // selected and VisualMaximum 12 on the selected row, 12 is passed on for every
                // visible row.
                switch (firstSelectedMaterialColumn.Name)
                {
                    case nameof(Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.Max):
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMaximum);
                    valueToSet = firstSelectedMaterial.MaterialConstraint.VisualMaximum;
                    break;

                    case nameof(Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.Min):
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualMinimum);
                    valueToSet = firstSelectedMaterial.MaterialConstraint.VisualMinimum;
                    break;

                    case nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.UpperLimit):
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualUpperLimit);
                    valueToSet = firstSelectedMaterial.MaterialConstraint.VisualUpperLimit;
                    break;

                    case nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.LowerLimit):
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualLowerLimit);
                    valueToSet = firstSelectedMaterial.MaterialConstraint.VisualLowerLimit;
                    break;

                    case nameof(Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.ProductionMinimum):
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualProductionMinimum);
                    valueToSet = firstSelectedMaterial.MaterialConstraint.VisualProductionMinimum;
                    break;

                    case nameof(Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.Capacity):
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualCapacity);
                    valueToSet = firstSelectedMaterial.MaterialConstraint.VisualCapacity;
                    break;

                    case nameof(Bestmix.Domain.NorrorelEnums.GridFieldKeys.FormulaCompositionGridFieldKey.StepValue):
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.VisualStepValue);
                    valueToSet = firstSelectedMaterial.MaterialConstraint.VisualStepValue;
                    break;

                    case nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.Use):
                    fieldName = nameof(BatchProcessingChangeCompositionMaterialRow.MaterialConstraint.Use);
                    valueToSet = firstSelectedMaterial.MaterialConstraint.Use;
                    break;

                    // An editable column that is not one of the eight cases above ends the method
                    // with this exception.
                    default:
                    throw new Exception( "Unsupported fieldName" );
                }

                // Only visible rows are changed, so rows hidden by the current filter keep their
                // values.
                var materialRows = ProcessingGridContext.VisibleItems().OfType<BatchProcessingChangeCompositionMaterialRow>().ToList();

                if (materialRows.IsNullOrEmpty())
                {
                    return;
                }

                // Outside the recipe context the recipe ids come from all visible rows, for
                // example rows of recipes 4, 7 and 9 give [4, 7, 9], while the material list holds
                // just the selected material. Inside the recipe context it is the other way round:
                // one recipe id and every visible material.
                var recipeIds = !recipeProcessingContext
                    ? materialRows.Select( x => x.RecipeId ).ToList()
                    : new List<int>() { firstSelectedMaterial.RecipeId };

                var materialTypedIds = !recipeProcessingContext
                    ? new List<NorrorelTypedId> { firstSelectedMaterial.MaterialTypedId }
                    : materialRows.Select( x => x.MaterialTypedId ).ToList();

                // The restore mode depends only on the mapped field name and is passed to the
                // helper with the value.
                var restoreMode = FormulaPushPullRestoreModeExtensions.DetermineRestoreMode( fieldName );

                // The helper applies valueToSet to all visible material rows and changes
                // BaseProcessingRows for the current configuration.
                await _processingHelper.SetValueBatchProcessing( this,
                                                                 materialRows,
                                                                 restoreMode,
                                                                 fieldName,
                                                                 valueToSet,
                                                                 _sharedState.FormulaTranslatedEnumHelper?.Token,
                                                                 BaseProcessingRows,
                                                                 _sharedState.Configuration );

                // The derived rows are refreshed in the same order as for a single-cell edit:
                // material rows first, then recipe-and-material rows.
                UpdateMaterialProcessingRows( materialTypedIds, recipeIds, fieldName );
                UpdateRecipeAndMaterialProcessingRows( materialTypedIds, recipeIds, fieldName );
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Returns true when the materials were added and false when the user cancels the snapshot
        /// dialog.
        /// </summary>
        public override async Task<bool> Save()
        {
            // Both scopes are disposed when the block ends, including on the early return of
            // false.
            using (WaitCursor.CreateWaitCursor( false ))
            using (new BusyIndicator( this ))
            {
                // Adding materials with snapshots present requires removing all of them first, so
                // the user is asked before anything changes.
                var hasSnapshots = _multiblendSharedState.Snapshots.SnapshotContexts.Any();

                var snapshotsRemoved = false;

                if (hasSnapshots)
                {
                    // GetValueOrDefault turns a null dialog result into false, which is handled
                    // like Cancel.
                    var singleButtonResult = DialogProvider.ShowMessageBox( this,
                                                                            BestmixToken.MsgBox_AllPreviousSnapshotsWillBeDeleted,
                                                                            BestmixToken.MsgBox_DeleteSnapshotsTitle,
                                                                            MsgBoxButton.OKCancel,
                                                                            MsgBoxImage.Information ).GetValueOrDefault();

                    if (singleButtonResult)
                    {
                        // The snapshots are removed through the edit view model before any
                        // material is added.
                        await _multiblendViewModel.RemoveSnapshots();

                        snapshotsRemoved = true;
                    }
                }

                // Additions run when there were no snapshots, or when the user confirmed and they
                // were removed; a cancelled dialog skips saving entirely and the method returns
                // false, so callers can tell a cancel from a save.
                if (!hasSnapshots || hasSnapshots && snapshotsRemoved)
                {
                    // Saves the materials held in BaseProcessingRows, as calculated and edited
                    // above.
                    await _processingHelper.ExecuteAddMaterials( BaseProcessingRows );
                }
                else
                {
                    return false;
                }
            }

            // Reached only after the additions ran, so the awaited result is true.
            return await Task.FromResult( true );
        }
    }
}
