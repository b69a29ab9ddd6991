/*
 * Loads nutrient deviation rows for the selected recipes through a shared business function,
 * rescales a row's deviation limits when its deviation type changes, and sends the changed rows
 * back to be saved. The recipe ids come from the configuration's first object selection, and the
 * nutrient ids come from the shared state's NutrientSelection. The unit converter is built on the
 * first type change and reused after that. SaveChanges sends only rows flagged as changed, so both
 * change handlers must call FlagAsChanged for an edit to be saved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientDeviation;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.FunctionArguments.BatchProcessing;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientDeviation
{
    public class BatchProcessingRecipeNutrientDeviationHelper
    {
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
        private readonly IFormulaNutrientDeviationSharedState<Recipe, ListRecipe> _sharedState;
        /// <summary>
        /// Stays null until the first call to OnNutrientDeviationTypeChanged, which builds it once
        /// and caches it here.
        /// </summary>
        private UnitConverterNutrient _unitConverterNutrient;

        public BatchProcessingRecipeNutrientDeviationHelper(
            IFormulaNutrientDeviationSharedState<Recipe, ListRecipe> sharedState,
            ISharedBusinessServices sharedBusinessServices)
        {
            _sharedState = sharedState;
            _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        }

        public async Task<List<BatchProcessingFormulaNutrientDeviationRow<Recipe, ListRecipe>>>
            GetRecipeNutrientDeviationRows()
        {
            // Hash sets drop duplicate recipe and nutrient ids before they are sent.
            var recipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToHashSet();
            var nutrientTypeIds = _sharedState.NutrientSelection.Select(x => x.NutrientTypedId).ToHashSet();
            var functionArgument = new CalculateBatchProcessingNutrientDeviationRowArg(recipeIds, nutrientTypeIds);

            // The recipe ids go both as an int list and inside the JSON argument next to the
            // nutrient ids.
            var result = await _bestmixSharedBusinessServices.ExecuteFunction(
                ApiFunction.CalculateBatchProcessingRecipeNutrientDeviationRows, new Configuration(),
                new FunctionArgument().WithIntList(recipeIds).WithJsonObject(functionArgument));

            // The rows are read straight from the returned JSON, without checking whether the call
            // succeeded.
            return result.Result.Json.FromJson<List<BatchProcessingFormulaNutrientDeviationRow<Recipe, ListRecipe>>>();
        }

        public void OnNutrientDeviationValueChanged(
            List<BatchProcessingFormulaNutrientDeviationRow<Recipe, ListRecipe>> rows)
        {
            // Only flags every row so that SaveChanges includes it; no values are recalculated
            // here.
            rows.ForEach(x => x.FlagAsChanged());
        }

        public async Task OnNutrientDeviationTypeChanged(
            BatchProcessingFormulaNutrientDeviationRow<Recipe, ListRecipe> row,
            BestmixNutrientDeviationType deviationType)
        {
            if (_unitConverterNutrient == null)
                _unitConverterNutrient =
                    await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);

            // A percentual type shows base fractions as percentages (0.05 shows as 5), so the
            // factor is 100. Any other type takes the converted size of one base unit for the
            // row's constraint type.
            var visualValueFactor = deviationType?.Name != BestmixNutrientDeviationType.Percentual.Name
                ? GetBaseToVisualValueFactor(row.ConstraintTypeName, row.NutrientId, row.PerBaseForAnalysisUnit,
                    _unitConverterNutrient)
                : 100;

            // Inverse of the visual factor: with a percentual type, a shown 5 times 0.01 is stored
            // as 0.05.
            var baseValueFactor = deviationType?.Name != BestmixNutrientDeviationType.Percentual.Name
                ? GetVisualValueToBaseFactor(row.ConstraintTypeName, row.NutrientId, row.PerBaseForAnalysisUnit,
                    _unitConverterNutrient)
                : 0.01;

            row.DeviationTypeName = deviationType.Name;
            // The visual limits the user sees are kept, and the base limits are recomputed from
            // them. A visual minimum of 5 under a percentual type becomes a DeviationMinimum of
            // 0.05.
            row.DeviationMinimum = row.VisualDeviationMinimum * baseValueFactor;
            row.DeviationMaximum = row.VisualDeviationMaximum * baseValueFactor;
            // Both factors are stored on the row so that later edits can convert between shown and
            // base values without calling the converter again.
            row.BaseValueFactor = baseValueFactor;
            row.VisualValueFactor = visualValueFactor;
            row.FlagAsChanged();
        }

        /// <summary>
        /// Converts a value of 1 so that the result acts as a multiplier from displayed units to
        /// base units. For OnRef and OnVolume the flag is replaced with false, and any unmatched
        /// constraint type falls back to a weight-base conversion that uses the flag.
        /// </summary>
        private double? GetVisualValueToBaseFactor(string constraintTypeName, int nutrientId, bool perBaseForAnalysisUnit,
            UnitConverterNutrient unitConverterNutrient)
        {
            if (constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
                return unitConverterNutrient.ConvertValueFromUnitSystemAbsoluteToBase(1, nutrientId,
                    perBaseForAnalysisUnit);
            if (constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name)
                return unitConverterNutrient.ConvertValueFromUnitSystemWeightBaseToBase(1, nutrientId, false);
            if (constraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
                return unitConverterNutrient.ConvertValueFromUnitSystemVolumeBaseToBase(1, nutrientId, false);
            return unitConverterNutrient.ConvertValueFromUnitSystemWeightBaseToBase(1, nutrientId,
                perBaseForAnalysisUnit);
        }

        /// <summary>
        /// Mirror of GetVisualValueToBaseFactor: it uses the same branch order and fallback but
        /// converts from base units to displayed units.
        /// </summary>
        private double? GetBaseToVisualValueFactor(string constraintTypeName, int nutrientId,
            bool perBaseForAnalysisUnit,
            UnitConverterNutrient unitConverterNutrient)
        {
            if (constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
                return unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute(1, nutrientId,
                    perBaseForAnalysisUnit);
            if (constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name)
                return unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(1, nutrientId, false);
            if (constraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
                return unitConverterNutrient.ConvertValueFromBaseToUnitSystemVolumeBase(1, nutrientId, false);
            return unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(1, nutrientId,
                perBaseForAnalysisUnit);
        }

        public async Task<bool> SaveChanges(
            List<BatchProcessingFormulaNutrientDeviationRow<Recipe, ListRecipe>> processingRows)
        {
            // Rows without HasChanges are left out, so rows edited without being flagged are not
            // saved.
            var rowsToSave = processingRows
                .Where(r => r.HasChanges).ToList();
            // Only the success flag of the save call is returned to the caller.
            return
                (await _bestmixSharedBusinessServices.ExecuteFunction(
                        ApiFunction.BatchProcessingRecipeNutrientDeviationSaveChanges, new Configuration(),
                        new FunctionArgument().WithJsonObject(rowsToSave)))
                    .Success;
        }
    }
}
