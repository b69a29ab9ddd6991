/*
 * Loads and saves per-recipe nutrient cost constraint rows for a batch-processing wizard through
 * server-side API functions. GetRecipeCostConstraintRows sends the ids of the recipes in the
 * shared configuration together with each selected nutrient and its constraint type, deserializes
 * the returned rows, and then gives every row display decimals and a unit description. These come
 * from the working data set's unit system and the row's constraint type. SaveChanges sends only
 * changed rows, grouped by recipe, and returns the call's success flag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints
{
    public class BatchProcessingRecipeNutrientCostConstraintsHelper
    {
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
        private readonly RecipeChangeNutrientCostConstraintsSharedState _sharedState;
        /// <summary>
        /// Read once in the constructor; a unit system change afterwards is not seen by this
        /// instance.
        /// </summary>
        private readonly ListUnitSystem _unitSystem;

        public BatchProcessingRecipeNutrientCostConstraintsHelper(ISharedBusinessServices sharedBusinessServices,
            RecipeChangeNutrientCostConstraintsSharedState sharedState)
        {
            _sharedState = sharedState;
            _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
            // Requires the services context to be usable when the helper is constructed.
            _unitSystem = new WorkingDataSet(_bestmixSharedBusinessServices.Context).UnitSystem;
        }

        public async Task<List<BatchProcessingRecipeNutrientCostConstraintRow>> GetRecipeCostConstraintRows()
        {
            var recipeList = _sharedState.Configuration.GetEntities<ListRecipe>();
            // Each nutrient is paired with its constraint type name, so one nutrient can be
            // requested once per constraint type.
            var nutrientIdArray = _sharedState.SelectedNutrients.Select(x => new CalculateBatchProcessingRecipeNutrientCostConstraintRowsArg.SelectedNutrientWithConstraintType(x.NutrientId, x.ConstraintTypeName)).ToList();
            var arg = new CalculateBatchProcessingRecipeNutrientCostConstraintRowsArg(recipeList.Select(r => r.Id).ToList(), nutrientIdArray);
            var retVal = (await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.CalculateBatchProcessingRecipeNutrientCostConstraintRows,
                new Configuration(), arg)).Result.Json.FromJson<List<BatchProcessingRecipeNutrientCostConstraintRow>>();
            // Rows are edited in place, so callers get display metadata without a second pass.
            retVal.ForEach(r =>
            {
                // Built only to carry the nutrient and unit system into the display helpers; no
                // measured value is set.
                var analysisValue = new AnalysisValue()
                {
                    NutrientId = r.NutrientId,
                    UnitSystemId = _unitSystem.Id
                };
                // The constraint type comes from the server row, so decimals and unit can differ
                // between rows of the same nutrient.
                var constraintType = BestmixFormulaNutrientValueType.GetByName(r.ConstraintTypeName);
                var numberOfDecimals = AnalysisDisplayValueHelper.NumberOfDecimals(analysisValue, constraintType);
                var unit = AnalysisDisplayValueHelper.Unit(analysisValue, constraintType);
                r.NumberOfDecimals = numberOfDecimals;
                // DescriptionOrNoDescription supplies a displayable text even when the unit itself
                // has no description.
                r.UnitDescription = unit.DescriptionOrNoDescription;
            });
            return retVal;
        }

        public async Task<bool> SaveChanges(List<BatchProcessingRecipeNutrientCostConstraintRow> processingRows)
        {
            var arg = new BatchProcessingRecipeNutrientCostConstraintsSaveChangesArg();
            var processingRowsThatHasChanges = processingRows.Where(r => r.HasChanges).ToList();
            // With nothing changed the server is not called and the save is reported as
            // successful.
            if (!processingRowsThatHasChanges.Any())
            {
                return true; // We return without saving anything.
            }
            // Rows for recipes A, B, A become two entries: A carrying two cost constraints and B
            // carrying one.
            var rowGroupsByRecipe = processingRowsThatHasChanges.GroupBy(r => r.RecipeId);
            foreach (var rowGroup in rowGroupsByRecipe)
            {
                var newChanges = rowGroup.Select(r => r.CostConstraint).ToList();
                arg.RecipeNutrientCostConstraints.Add(new BatchProcessingRecipeNutrientCostConstraintsSaveChangesArg.RecipeNutrientCostConstraintChanges(rowGroup.Key, newChanges));
            }
            var retVal = await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.BatchProcessingRecipeNutrientCostConstraintsSaveChanges, new Configuration(), arg);
            return retVal.Success;
        }
    }
}
