/*
 * Converts nutrient condition rows, as shown in the user's unit system, back into nutrient
 * conditions in base units. The JSON list of rows is checked first. Missing JSON, or any row
 * without conditions, fails with a translated error message. Otherwise each row maps one to one to
 * a condition, and the list is returned.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.QueryDefinitions;

[ExecutesSharedFunction("CalculateBackNutrientConditionsRows")]
public class CalculateBackNutrientConditionsRows : BestmixSharedFunctionExecutor<QueryDefinition>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        if (args?.Json is null)
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_NutrientConditionsRowsIsNull);
        }

        var nutrientConditionsRowsToCalculateBack = args.Json.FromJson<List<NutrientConditionsRow>>();
        // All is true for an empty list, so an empty list passes and gives an empty result.
        if (!nutrientConditionsRowsToCalculateBack.All(nc => nc.HasConditions))
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_NotAllNutrientConditionsRowsHaveCondtions);
        }

        return FunctionResponse.Ok(await MapNutrientConditionsRowsToNutrientsConditions(nutrientConditionsRowsToCalculateBack)); ;
    }

    private async Task<List<NutrientCondition>> MapNutrientConditionsRowsToNutrientsConditions(List<NutrientConditionsRow> nutrientConditionsRowsToCalculateBack)
    {
        // The converter is built once per call and reused for every row.
        var unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices);
        // Minimum and maximum are converted per nutrient, in the opposite direction to
        // ConvertValueFromBaseToUnitSystemWeightBase in CalculateNutrientConditionsRows.
        // Requirement and value type names are copied unchanged.
        return nutrientConditionsRowsToCalculateBack.Select(nc => new NutrientCondition
        {
            NutrientId = nc.NutrientId,
            Minimum = unitNutrientConverter.ConvertValueFromUnitSystemWeightBaseToBase(nc.VisualMinimum, nc.NutrientId),
            Maximum = unitNutrientConverter.ConvertValueFromUnitSystemWeightBaseToBase(nc.VisualMaximum, nc.NutrientId),
            RequirementName = nc.RequirementName,
            NutrientValueTypeName = nc.NutrientValueTypeName,
        }).ToList();
    }
}
