/*
 * Saves a loading sheet rounding factor for one composition row and recalculates the formula's
 * loading sheet. The visual value from the JSON request is converted to its saved form and stored
 * on the row and on the per-material info, which is added if missing. Manual flags are then
 * cleared, weights recomputed, production properties applied, visual amounts recalculated when
 * rounding or threshold overrules apply, and rounded weights computed.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetLoadingSheetCompositionFormulaRoundingFactor", false)]
public class FormulaSetLoadingSheetCompositionFormulaRoundingFactor
    : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var request = args.Json.FromJson<SetFormulaLoadingSheetRoundingFactorDecimals>();
        // Ensure.NotNull stops the call before any converter is built or the formula is changed
        // when the JSON yields no request.
        Ensure.NotNull(request, "Missing SetFormulaLoadingSheetRoundingFactorDecimals argument for the function executor!");

        var unitConvertor = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        var convertor = new RoundingFactorConverter(unitConvertor);

        // A missing row is not an error: the factor is then stored nowhere, but every
        // recalculation below still runs on the whole formula.
        var composition = Entity.LoadingSheetComposition.GetByDomainKey(request.DomainKey);
        if (composition != null)
        {
            composition.FormulaRoundingFactor = convertor.ConvertValueFromVisualToSave(request.VisualValue);
        }

        if (composition != null)
        {
            // Material info is keyed by material id and concentrate flag, so the concentrate and
            // non-concentrate uses of one material keep separate factors.
            var materialInfo = Entity.FormulaMaterialInfos.GetByDomainKey(new MaterialInfo(composition.MaterialTypedId, composition.IsConcentrate).DomainKey);
            if (materialInfo != null)
            {
                materialInfo.LoadingSheetRoundingFactor = convertor.ConvertValueFromVisualToSave(request.VisualValue);
            }
            else
            {
                Entity.FormulaMaterialInfos.Add(new MaterialInfo(composition.MaterialTypedId, composition.IsConcentrate)
                {
                    LoadingSheetRoundingFactor = convertor.ConvertValueFromVisualToSave(request.VisualValue),
                });
            }
        }

        // This touches every row, not only the changed one, so weights typed earlier through the
        // weight executor lose their manual flag before weights are recalculated.
        Entity.LoadingSheetComposition.ForEach(c => c.ManualInputByUser = false);

        await new FormulaCalculateLoadingSheetCompositionWeightsHelper(BusinessServices).CalculateLoadingSheetCompositionWeights(Entity);

        var formulaHelper = new FormulaHelper(BusinessServices);

        formulaHelper.ApplyProductionProperties2Integer(new List<Formula>() {
            Entity
        });

        // enforce weight rounding and overrules - a recalculation is needed!
        if (formulaHelper.UseRoundingFactorAsStepValue(Entity, Entity)
            || formulaHelper.UseThresholdAsProductionMinimum(Entity, Entity))
        {
            var helper = new FormulaCalculateCompositionAmountsHelper(BusinessServices);
            await helper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
            
            var cache = Entity.FormulaRelatedData.FormulaCache;
            await helper.CalculateVisualAmountsMain(Entity, cache, true);
            await helper.CalculateVisualAmountsExternalSumFormula(Entity);

            formulaHelper.SetOptimizationInvalid(Entity);
        }

        var formulaCalculateProductionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(
            BusinessServices, Entity, Entity);
        // The as cast yields null when the formula is not a RecipeBase, and null is then passed
        // for the production parameters.
        await formulaCalculateProductionPropertiesHelper.CalculateRoundedWeights((Entity as RecipeBase)?.ApplyProductionParameters);

        if (composition != null)
        {
            // The visual factor is rebuilt from the saved value rather than copied from the
            // request, using 4 decimals when the request gives none.
            composition.VisualFormulaRoundingFactor =
                convertor.ConvertValueFromSavedToVisual(
                    composition.FormulaRoundingFactor,
                    request.CompostionDecimals ?? 4);
        }

        return FunctionResponse.Ok();
    }
}
