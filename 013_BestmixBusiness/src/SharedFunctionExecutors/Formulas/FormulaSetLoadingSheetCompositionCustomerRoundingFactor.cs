/*
 * Applies a customer rounding factor, given as visual text, to one material of the formula's
 * loading sheet. The text is converted once to its saved form. That saved form is written to the
 * matching composition row, along with a redisplayed visual value, and to the formula's customer
 * production properties for that material. The loading sheet weights are then recalculated and
 * production properties are applied. Visual amounts are recomputed when the rounding factor or
 * threshold drives the step or minimum, and finally rounded weights are calculated.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetLoadingSheetCompositionCustomerRoundingFactor))]
    public class FormulaSetLoadingSheetCompositionCustomerRoundingFactor : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var materialTypedId = args.TypedId;
            // A missing concentrate flag counts as false; the string is taken as present without a
            // check.
            var isConcentrate = args.Bool ?? false;
            var customerRoundingFactor = args.String!;
            var compositionDecimals = args.Int;

            var unitConverterComposition = await Calculation.UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            var roundingFactorConverter = new RoundingFactorConverter(unitConverterComposition);
            // The row key uses the material and concentrate flag with both remaining flags false,
            // so only that row variant is updated; when none matches, only the production
            // properties change.
            var formulaComposition = Entity.LoadingSheetComposition.GetByDomainKey(new LoadingSheetCompositionRow(materialTypedId, isConcentrate, false, false).DomainKey);

            var valueForSave = roundingFactorConverter.ConvertValueFromVisualToSave(customerRoundingFactor);
            if (formulaComposition != null)
            {
                // The visual text is rebuilt from the saved value with the requested decimals, so
                // the display shows the normalized form rather than the raw input.
                formulaComposition.VisualCustomerRoundingFactor = roundingFactorConverter.ConvertValueFromSavedToVisual(valueForSave, compositionDecimals);
                formulaComposition.CustomerRoundingFactor = valueForSave;
            }

            var productionPropertyKey = new MaterialProductionProperties(materialTypedId, isConcentrate).DomainKey;
            var productionProperties = Entity.CustomerProductionProperties.GetValueForKey(productionPropertyKey);
            // The production properties entry for the material is created on first use, so the
            // rounding factor is always stored there.
            if (productionProperties == null)
            {
                productionProperties = new ProductionProperties();
                Entity.CustomerProductionProperties.Add(productionPropertyKey, productionProperties);
            }
            productionProperties.RoundingFactor = valueForSave;

            Entity.LoadingSheetComposition.ForEach(c => c.ManualInputByUser = false);
            var formulaCalculateLoadingSheetCompositionWeightsHelper = new FormulaCalculateLoadingSheetCompositionWeightsHelper(BusinessServices);
            await formulaCalculateLoadingSheetCompositionWeightsHelper.CalculateLoadingSheetCompositionWeights(Entity);

            var formulaHelper = new FormulaHelper(BusinessServices);
            formulaHelper.ApplyProductionProperties2Integer(new() { Entity });
            // Amounts are recomputed only when the rounding factor or threshold affects the step
            // or minimum, and only this branch invalidates the optimization.
            if (formulaHelper.UseRoundingFactorAsStepValue(Entity, Entity) || formulaHelper.UseThresholdAsProductionMinimum(Entity, Entity))
            {
                var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, null);
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
                var formulaCache = Entity.FormulaRelatedData.FormulaCache;
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, formulaCache);
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity, null);
                formulaHelper.SetOptimizationInvalid(Entity);
            }

            var formulaCalculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);
            // Passes ApplyProductionParameters when the formula is a RecipeBase, and null
            // otherwise.
            await formulaCalculateProductionPropertiesHelper.CalculateRoundedWeights((Entity as RecipeBase)?.ApplyProductionParameters);

            return FunctionResponse.Ok();
        }
    }
}
