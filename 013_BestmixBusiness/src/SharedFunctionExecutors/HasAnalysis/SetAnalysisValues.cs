/*
 * Writes a set of nutrient analysis values onto an entity and refreshes its display values. The
 * analysis base is looked up by enum name. The JSON argument maps nutrient ids to nullable values,
 * and each pair is passed to the calculator with a true flag. Display values are recalculated once
 * after all values are set, and ingredients and ingredient overlays are then marked dirty for
 * analysis.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;

namespace Bestmix.Business.SharedFunctionExecutors.HasAnalysis;

[ExecutesSharedFunction("SetAnalysisValues")]
public class SetAnalysisValues : BestmixSharedFunctionExecutor<IHasAnalysis>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var analysisBase = BestmixAnalysisBase.GetByName(args.EnumName);
        var nutrientIds = args.Json.FromJson<Dictionary<int, double?>>();

        AnalysisCalculator analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices);

        foreach (var nutrientId in nutrientIds)
        {
            analysisCalculator.SetAnalysisValue(analysisBase, nutrientId.Key, nutrientId.Value, true);
        }

        // This runs after the loop, so display values are computed once from the complete set of
        // new values.
        analysisCalculator.CalculateAnalysisDisplayValues();
        // Other IHasAnalysis types get no dirty flag here.
        if (Entity is Ingredient ingredient)
        {
            ingredient.Changes.MakeDirty(IngredientChanges.Analysis);
        }
        else if (Entity is IngredientOverlay ingredientOverlay)
        {
            ingredientOverlay.Changes.MakeDirty(IngredientOverlayChanges.Analysis);
        }

        return FunctionResponse.Ok();
    }
}
