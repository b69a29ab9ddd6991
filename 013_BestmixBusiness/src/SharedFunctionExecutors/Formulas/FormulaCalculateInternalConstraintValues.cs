using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(SharedFunction.FormulaCalculateInternalConstraintValues))]
public sealed class FormulaCalculateInternalConstraintValues : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Without a flag the consolidated rows path is used.
        bool isForConsolidatedRows = args.Bool ?? true;

        ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow> helper = new ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow>(BusinessServices);
        List<ConsolidatedCompositionRow> consolidatedCompositionRows = await helper.ConsolidateCompositionWithHasExtraConstraints(Entity, isForConsolidatedRows);

        Dictionary<string, ConsolidatedCompositionRow> compositionRowsByDomainKey = consolidatedCompositionRows.ToDictionary(x => x.DomainKey);

        // Consolidated composition rows can't contain recipe materials, so only the constraint calculation is needed.
        // For the row quantity model (WEB-9559), also calculate the recipe's internal main constraints so that
        // loading sheet / quantities (flavor, etc.) can be exposed against main constraint limits.
        if (isForConsolidatedRows)
        {
            FormulaCalculateExtraConstraintValuesHelper.CalculateInternalConstraintValues(compositionRowsByDomainKey, Entity.InternalMaterialConstraints);
        }
        else
        {
            FormulaHelper formulaHelper = new FormulaHelper(BusinessServices);

            double applyCompositionDisplayFactor = formulaHelper.ApplyCompositionDisplayFactor(Entity, Entity);

            UnitConverterComposition unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

            // When no factor is returned, 1 is used so values stay unscaled.
            double applyFactor100 = formulaHelper.ApplyFactor100(Entity, Entity, 1, true) ?? 1;
            // The factor that turns one display unit into the base unit, used to scale the main
            // constraint values.
            double compositionUnitFactor = unitConverter.ConvertValueFromUnitSystemToBase(1d)!.Value;

            FormulaCalculateCompositionAmountsHelper compositionAmountHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);

            Dictionary<int, IngredientAnalysisValues> ingredientAnalysisValues = (await compositionAmountHelper.GetIngredientAnalysisFromComposition(Entity,
                                                                                      Entity.FormulaRelatedData.FormulaCache, true, false, true))
                                                                                  .DistinctBy(x => x.IngredientId)
                                                                                  .ToDictionary(x => x.IngredientId);

            // Recalculate the recipe's own internal main constraint final values so that the
            // quantity model (loading sheet / material quantities) can be compared against
            // main constraints (e.g. total loading sheet).
            FormulaCalculateExtraConstraintValuesHelper.CalculateInternalMainConstraintValues(Entity,
                compositionRowsByDomainKey,
                Entity.InternalMaterialConstraints,
                applyCompositionDisplayFactor,
                compositionUnitFactor,
                applyFactor100,
                ingredientAnalysisValues,
                ApplicationSettings);
        }

        return FunctionResponse.Ok();
    }
}
