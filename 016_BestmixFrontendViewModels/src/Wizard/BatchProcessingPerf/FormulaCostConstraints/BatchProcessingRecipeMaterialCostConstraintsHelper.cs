/*
 * Loads and saves per-recipe material cost constraint rows for a batch-processing wizard by
 * calling server-side API functions. GetRecipeCostConstraintRows sends the ids of the recipes in
 * the shared configuration and the typed ids of the selected materials, deserializes the returned
 * JSON rows, then copies each selected material's active product onto the matching rows.
 * SaveChanges sends only rows flagged as changed, grouped by recipe, and returns the call's
 * success flag. Both calls pass a newly constructed Configuration rather than the shared one,
 * which only supplies inputs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints
{
    public class BatchProcessingRecipeMaterialCostConstraintsHelper
    {
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
        /// <summary>
        /// Kept by reference, so each call reads the Configuration and SelectedMaterials current at
        /// that moment, not at construction.
        /// </summary>
        private readonly RecipeChangeMaterialCostConstraintsSharedState _sharedState;

        public BatchProcessingRecipeMaterialCostConstraintsHelper(ISharedBusinessServices sharedBusinessServices,
            RecipeChangeMaterialCostConstraintsSharedState sharedState)
        {
            _sharedState = sharedState;
            _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        }

        public async Task<List<BatchProcessingRecipeMaterialCostConstraintRow>> GetRecipeCostConstraintRows()
        {
            var recipeList = _sharedState.Configuration.GetEntities<ListRecipe>();
            // The server receives the typed material ids, but the active-product merge below
            // matches on MaterialId and MaterialTypeName instead.
            var materialIdArray = _sharedState.SelectedMaterials.Select(r => r.MaterialTypedId).ToList();
            var arg = new CalculateBatchProcessingRecipeMaterialCostConstraintRowsArg(recipeList.Select(r => r.Id).ToList(), materialIdArray);
            var retVal = (await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.CalculateBatchProcessingRecipeMaterialCostConstraintRows,
                new Configuration(), arg)).Result.Json.FromJson<List<BatchProcessingRecipeMaterialCostConstraintRow>>();
            // Only selected materials with an ActiveProduct are merged; if two selected rows share
            // the same id and type name, the later one's product overwrites the earlier one's.
            foreach (var activeProductRow in _sharedState.SelectedMaterials.Where(r => r.ActiveProduct != null))
            {
                retVal.Where(r => r.MaterialId == activeProductRow.MaterialId 
                                            && r.MaterialTypeName == activeProductRow.MaterialTypeName)
                    .ToList().ForEach(r => r.ActiveProduct = activeProductRow.ActiveProduct);
            }
            return retVal;
        }

        public async Task<bool> SaveChanges(List<BatchProcessingRecipeMaterialCostConstraintRow> processingRows)
        {
            var arg = new BatchProcessingRecipeMaterialCostConstraintsSaveChangesArg();
            // HasChanges decides what is sent, so unchanged rows never reach the server.
            var processingRowsThatHasChanges = processingRows.Where(r => r.HasChanges).ToList();
            if (!processingRowsThatHasChanges.Any())
            {
                // With nothing changed the server is not called at all and the save counts as
                // successful.
                return true; // We return without saving anything.
            }

            // Rows for recipes A, A, B become two entries: A with two cost constraints and B with
            // one.
            var rowGroupsByRecipe = processingRowsThatHasChanges.GroupBy(r => r.RecipeId);
            foreach (var rowGroup in rowGroupsByRecipe)
            {
                var newChanges = rowGroup.Select(r => r.CostConstraint).ToList();
                arg.RecipeMaterialCostConstraints.Add(new BatchProcessingRecipeMaterialCostConstraintsSaveChangesArg.RecipeMaterialCostConstraintChanges(rowGroup.Key, newChanges));
            }

            var retVal = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.BatchProcessingRecipeMaterialCostConstraintsSaveChanges, new Configuration(), arg);
            // Only the success flag is passed back; any other result data from the server is
            // dropped.
            return retVal.Success;
        }
    }
}
