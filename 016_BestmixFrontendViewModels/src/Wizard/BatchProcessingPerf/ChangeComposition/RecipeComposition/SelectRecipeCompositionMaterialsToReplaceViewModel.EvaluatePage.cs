/*
 * Validates the material-replacement choices kept in the shared wizard state before the page can
 * be left, and handles edits made in the composition grid. EvaluatePage runs every check, adds a
 * translated token to Errors for each failure, and returns true only when Errors stays empty. The
 * duplicate-material check compares every composition row with every row, itself included, for
 * overlapping source and replacement materials. When the chosen action differs from the shared
 * state, EvaluatePage writes it back, marks pending changes and resets each row's TakeOverAmount.
 * Grid cell handlers pass the edited property name to shared handlers and raise the pending-change
 * flags.
 */
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Transactions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RecipeComposition
{
    public partial class SelectRecipeCompositionMaterialsToReplaceViewModel : WizardPageViewModelBase
    {
        #region Setup and Shutdown

        public override async Task<bool> EvaluatePage()
        {
            // Errors is cleared first so that each evaluation reports only the current problems.
            // The checks below do not stop at the first failure, so several errors can be reported
            // together.
            Errors.Clear();

            if (!_sharedState.CompositionRows.Any())
            {
                Errors.Add(BestmixToken.UILabel_NeedsAtLeastOneMaterial);
            }

            // A row is incomplete when it has no replacement material. It is also incomplete when
            // the replacement type is Product but no specific product id has been chosen.
            if (_sharedState.CompositionRows.Any(x => !x.ReplaceWithMaterialId.HasValue || (x.ReplaceByMaterialTypeName == BestmixDomainType.Product.Name && !x.ReplaceWithProductId.HasValue)))
            {
                Errors.Add(BestmixToken.UILabel_NeedsToSelectMaterials);
            }

            if (!ValidateSameMaterialsSelected())
            {
                Errors.Add(BestmixToken.UILabel_AllMaterialsAndReplaceWithMaterialsHaveToBeUnique);
            }

            // The replace-on-top and replace-as-part actions are rejected unless
            // OnlyIngredientsAsMaterials is true.
            if (!OnlyIngredientsAsMaterials && BestmixBatchProcessingReplaceMaterialsActions.IsReplaceOnTopOrReplaceAsPart(ActionName))
            {
                Errors.Add(BestmixToken.UILabel_CannotSelectThisAction);
            }

            if (ReplaceToNewVersion)
            {
                var recipeListObjects = _sharedState.Configuration.GetEntities<ListRecipe>();

                // If two recipes have the same master version, copy to new version cannot be selected
                if (recipeListObjects.Count != recipeListObjects.DistinctBy(x => x.FormulaMasterGuid).ToList().Count)
                {
                    // Recipes A, B and C with master guids M, M and N give a count of 3 against 2
                    // distinct masters, so this error is added.
                    Errors.Add(BestmixToken.UILabel_CannotCopyRecipesToNewVersion);
                }
            }

            // This sync runs whether or not errors were added above. It writes the action back to
            // the shared state and flags pending changes on both the state and the page.
            if (_sharedState.ActionName != ActionName)
            {
                _sharedState.ActionName = ActionName;
                _sharedState.HasPendingChanges = HasPendingChanges = true;
                // Every action except ReplaceWithoutAmount makes TakeOverAmount true on all rows.
                var amountIsPart = ActionName != BestmixBatchProcessingReplaceMaterialsActions.ReplaceWithoutAmount.Name;

                foreach (var row in _sharedState.CompositionRows)
                {
                    row.TakeOverAmount = amountIsPart;
                }
            }

            // The method has no real awaits. This only satisfies the async signature, so
            // evaluation completes synchronously.
            await Task.CompletedTask;

            return !Errors.Any();
        }

        /// <summary>
        /// Returns false at the first pair of rows (i, j) where row i's material equals row j's
        /// replacement, where row i's replacement equals row j's material, or where, with recipe
        /// versions enabled, the two rows share a recipe master. Because i and j can be the same
        /// row, this also rejects a row that replaces a material with itself.
        /// </summary>
        private bool ValidateSameMaterialsSelected()
        {
            (NorrorelTypedId, NorrorelTypedId) GetMaterialTypedIds(BatchProcessingChangeCompositionMaterialRow compositionRow)
            {
                // ReplaceWithMaterialId can refer to MasterId, Id or MasterGuid
                var replaceWithMaterialTypedId = compositionRow.ReplaceWithMaterialTypedId;
                // Product rows are compared by their product master id and not by the product
                // itself. Two products under the same master therefore count as the same material.
                var materialTypedId = compositionRow.IsProduct ? NorrorelTypedId.Create(BestmixDomainType.ProductMaster, (compositionRow.Material as ListProduct).ProductMasterId) : compositionRow.MaterialTypedId;

                return (materialTypedId, replaceWithMaterialTypedId);
            }

            bool CheckMultipleRecipeVersions(BatchProcessingChangeCompositionMaterialRow compositionRow, BatchProcessingChangeCompositionMaterialRow compositionRowToCompare, Guid? replaceRecipeMasterGuid, Guid? replaceWithRecipeMasterGuid)
            {
                // If same material is selected from different version do not allow see issue 45212
                if (!_appSettings.UseRecipeVersions || compositionRow == compositionRowToCompare)
                {
                    // Version checks are skipped when recipe versions are off, and also for a row
                    // compared with itself.
                    return false;
                }

                var currentMasterGuid = (compositionRowToCompare.Material as ListRecipe)?.FormulaMasterGuid;
                var replaceWithMasterGuid = (compositionRowToCompare.ReplaceWithMaterial as ListRecipe)?.FormulaMasterGuid;

                // Rows A (recipe master M → X) and B (Y → recipe master M): when A is checked
                // against B, B's replacement master M equals A's source master M, so this returns
                // true.
                return currentMasterGuid.HasValue && replaceWithRecipeMasterGuid != null && currentMasterGuid == replaceWithRecipeMasterGuid
                       || replaceWithMasterGuid.HasValue && replaceRecipeMasterGuid != null && replaceWithMasterGuid == replaceRecipeMasterGuid;
            }

            // For every composition row check if in another row it has been selected
            foreach (var compositionRow in _sharedState.CompositionRows)
            {
                var (materialTypedId, replaceWithMaterialTypedId) = GetMaterialTypedIds(compositionRow);

                // True only when both the source and the replacement resolve to product-master
                // ids.
                var materialBothProductMaster = materialTypedId != null && materialTypedId.IsProductMaster()
                                                && (replaceWithMaterialTypedId != null && replaceWithMaterialTypedId.IsProductMaster());

                // Counts as changed when the active-product flags differ, or when the replacement
                // product id differs from the material's own id.
                var activeProductIsChanged = compositionRow.MaterialAsActiveProduct != compositionRow.ReplaceWithAsActiveProduct || compositionRow.MaterialTypedId.Id != compositionRow.ReplaceWithProductId;

                var replaceRecipeMasterGuid = (compositionRow.Material as ListRecipe)?.FormulaMasterGuid;
                var replaceWithRecipeMasterGuid = (compositionRow.ReplaceWithMaterial as ListRecipe)?.FormulaMasterGuid;

                foreach (var compositionRowToCompare in _sharedState.CompositionRows)
                {
                    var (materialTypedIdToCompare, replaceWithMaterialTypedIdToCompare) = GetMaterialTypedIds(compositionRowToCompare);

                    var checkSameRecipeDiffVersion = CheckMultipleRecipeVersions(compositionRow, compositionRowToCompare, replaceRecipeMasterGuid, replaceWithRecipeMasterGuid);
                    // The ids are compared with NorrorelTypedId's == operator across rows. A row
                    // compared with itself matches when its material equals its own replacement.
                    var areSameMaterialsSelected = materialTypedId == replaceWithMaterialTypedIdToCompare
                                                   || replaceWithMaterialTypedId == materialTypedIdToCompare
                                                   || checkSameRecipeDiffVersion;

                    // It is allowed that material and replace with materials are the same if MMC active product is changed
                    var bothMaterialsAreTheSameAndActiveProductIsChanged = (compositionRow == compositionRowToCompare) && materialBothProductMaster && activeProductIsChanged;

                    // The only exemption is the self-comparison of a row where both sides are the
                    // same product master and the active product differs. Any other match fails
                    // validation.
                    if (areSameMaterialsSelected && !bothMaterialsAreTheSameAndActiveProductIsChanged)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion Public Methods

        #region DevExpress Custon Unbound Columns

        /// <summary>
        /// An edit to a row's replace action sets the pending-change flag on both the shared state
        /// and this page.
        /// </summary>
        private async Task MaterialReplaceActionChanged(List<RowCellValue> cellValues)
        {
            _sharedState.HasPendingChanges = true;
            HasPendingChanges = true;
            await Task.FromResult(true);
        }

        #endregion DevExpress Custon Unbound Columns

        /// <summary>
        /// Each constraint handler passes the edited property name, taken with nameof, so one
        /// shared handler knows which constraint column changed.
        /// </summary>
        private Task OnMaterialsConstraintChanged_VisualMinimum(List<RowCellValue> arg) => MaterialConstraintChanged(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualMinimum), arg);

        private Task OnMaterialsConstraintChanged_VisualMaximum(List<RowCellValue> arg) => MaterialConstraintChanged(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualMaximum), arg);

        private Task OnMaterialsConstraintChanged_VisualLowerLimit(List<RowCellValue> arg) => MaterialConstraintChanged(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualLowerLimit), arg);

        private Task OnMaterialsConstraintChanged_VisualUpperLimit(List<RowCellValue> arg) => MaterialConstraintChanged(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint.VisualUpperLimit), arg);

        /// <summary>
        /// The composition value handlers follow the same pattern for the absolute amount,
        /// percentage and quantity columns.
        /// </summary>
        private Task OnMaterialsCompositionChanged_VisualAmountAbsolute(List<RowCellValue> arg) => CompositionColumnChanged(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualAmountAbsolute), arg);

        private Task OnMaterialsCompositionChanged_VisualAmountPercentage(List<RowCellValue> arg) => CompositionColumnChanged(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualAmountPercentage), arg);

        private Task OnMaterialsCompositionChanged_VisualQuantity(List<RowCellValue> arg) => CompositionColumnChanged(nameof(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionValue.VisualQuantity), arg);

        /// <summary>
        /// Removes the rows currently selected in the grid. If CompositionContext is null,
        /// RemoveMaterials receives null.
        /// </summary>
        private void OnDeleteMaterials_Execute(object o)
        {
            RemoveMaterials(CompositionContext?.SelectedItems);
        }
    }
}
