/*
 * Builds the rows of nutrient conditions shown for a query definition. Existing conditions come
 * from the JSON argument, or none if it is absent. Nutrients come from the list cache, filtered to
 * those the user may read. Each nutrient gets three rows, one each for the OnDM, OnProduct and
 * Absolute value types. A row takes its minimum, maximum and requirement name from the matching
 * existing condition, converted into the unit system for display, and leaves them null when there
 * is no match.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.QueryDefinitions;

[ExecutesSharedFunction("CalculateNutrientConditionsRows")]
public class CalculateNutrientConditionsRows : BestmixSharedFunctionExecutor<QueryDefinition>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The empty default means missing JSON still yields every row, each without values.
        var existingNutrientConditions = new List<NutrientCondition>();
        if (args?.Json is not null)
        {
            existingNutrientConditions = args.Json.FromJson<List<NutrientCondition>>();
        }

        var nutrientsAll = BusinessServices.ListObjectCache.Get<ListNutrient>();
        var nutrients = Permissions.FilterAllowedListObjects(nutrientsAll, EntityPermission.Read);

        return FunctionResponse.Ok(await this.CreateNutrientConditionRows(nutrients, existingNutrientConditions));
    }

    public async Task<List<NutrientConditionsRow>> CreateNutrientConditionRows(List<ListNutrient> nutrients, List<NutrientCondition> existingNutrientConditions)
    {
        // The key is the pair of nutrient id and value type name, and ToDictionary throws
        // ArgumentException if two conditions share a pair. A condition whose nutrient is not
        // readable, or whose type is not one of the three, gets no row.
        var nutrientConditionsByNutrientIdAndNutrientTypeName = existingNutrientConditions
            .ToDictionary(nc => (nc.NutrientId, nc.NutrientValueTypeName), nc => nc);
        // The working data set must have a unit system; otherwise Value throws. The id is stamped
        // on every row.
        var unitSystemId = WorkingDataSet.UnitSystemId!.Value;

        var unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices);
        var nutrientConditionsRows = new List<NutrientConditionsRow>();

        // Rows follow the nutrient order, three per nutrient, so 2 nutrients give 6 rows ordered
        // OnDM, OnProduct, Absolute.
        foreach (var nutrient in nutrients)
        {
            var nutrientConditionRowOnDM = CreateNutrientConditionsRow(nutrient.Id, unitSystemId, BestmixFormulaNutrientValueType.OnDM.Name, unitNutrientConverter, nutrientConditionsByNutrientIdAndNutrientTypeName);
            var nutrientConditionRowOnProduct = CreateNutrientConditionsRow(nutrient.Id, unitSystemId, BestmixFormulaNutrientValueType.OnProduct.Name, unitNutrientConverter, nutrientConditionsByNutrientIdAndNutrientTypeName);
            var nutrientConditionRowAbsolute = CreateNutrientConditionsRow(nutrient.Id, unitSystemId, BestmixFormulaNutrientValueType.Absolute.Name, unitNutrientConverter, nutrientConditionsByNutrientIdAndNutrientTypeName);

            nutrientConditionsRows.Add(nutrientConditionRowOnDM);
            nutrientConditionsRows.Add(nutrientConditionRowOnProduct);
            nutrientConditionsRows.Add(nutrientConditionRowAbsolute);
        }
        return nutrientConditionsRows;
    }

    /// <summary>
    /// Builds one row for a nutrient and value type, looking up an existing condition by the same
    /// key pair used to build the dictionary.
    /// </summary>
    public NutrientConditionsRow CreateNutrientConditionsRow(int nutrientId, int unitSystemId, string nutrientValueTypeName, UnitConverterNutrient unitNutrientConverter, Dictionary<(int NutrientId, string NutrientValueTypeName), NutrientCondition> nutrientConditionsByNutrientIdAndNutrientTypeName)
    {
        var hasCondition = nutrientConditionsByNutrientIdAndNutrientTypeName.TryGetValue((nutrientId, nutrientValueTypeName), out var nutrientCondition);
        // When no condition matches, VisualMinimum, VisualMaximum and RequirementName all stay
        // null and only the identifying fields are set.
        var nutrientConditionRow = new NutrientConditionsRow
        {
            NutrientId = nutrientId,
            UnitSystemId = unitSystemId,
            VisualMinimum = hasCondition is false ? null : unitNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(nutrientCondition!.Minimum, nutrientId, true),
            VisualMaximum = hasCondition is false ? null : unitNutrientConverter.ConvertValueFromBaseToUnitSystemWeightBase(nutrientCondition!.Maximum, nutrientId, true),
            RequirementName = hasCondition ? nutrientCondition!.RequirementName : null,
            NutrientValueTypeName = nutrientValueTypeName,
        };
        return nutrientConditionRow;
    }
}
