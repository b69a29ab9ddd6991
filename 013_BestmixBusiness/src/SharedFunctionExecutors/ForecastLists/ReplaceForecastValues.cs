/*
 * Applies one replace operation, chosen by option name, to the forecast value of each formula
 * listed in the JSON argument, and creates an entry for any formula that has none yet. Each result
 * is kept twice: as the visual value in the user's unit system, and converted by a consumption
 * unit converter into the stored base value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.Stocklists;

namespace Bestmix.Business.SharedFunctionExecutors.ForecastLists
{
    [ExecutesSharedFunction("ReplaceForecastValues", false)]
    public class ReplaceForecastValues : BestmixSharedFunctionExecutor<ForecastList>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var replaceArg = args.Json.FromJson<ReplaceForecastValuesArg>();
            // The null check comes first so that Count on the next line is never read from a null
            // list.
            RequireCondition(replaceArg.FormulaTypedIds != null, "FormulaTypedIds cannot be null");
            RequireCondition(replaceArg.FormulaTypedIds.Count > 0, "FormulaTypedIds must contain at least one item.");

            var unitConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(BusinessServices);

            foreach (var typedId in replaceArg.FormulaTypedIds)
            {
                var entry = Entity.ForecastValues.Find(typedId.DomainTypeName, typedId.Id);

                if (entry == null)
                {
                    // A formula without an entry gets one whose visual value is null, so the
                    // replace starts from null. Its weight unit is the data set's consumption
                    // weight unit, or the default when that is unset.
                    entry = new ForecastValue()
                    {
                        ConsumptionWeightUnitId = WorkingDataSet.ConsumptionWeightUnitId.GetValueOrDefault(),
                        FormulaId = typedId.Id,
                        FormulaTypeName = typedId.DomainTypeName,
                        VisualValue = null,
                    };

                    entry.MarkAsNew();
                    Entity.ForecastValues.Add(entry);
                }

                var newValue = GridValueReplaceLogicHelper.Replace(entry.VisualValue, replaceArg.SelectedReplaceOptionName, replaceArg.NumericDoubleInput, replaceArg.NumericDoubleOldValue);

                entry.VisualValue = newValue;
                // Value is always derived from the new visual value, so the two stay in step;
                // SetForecastVisualValues applies the reverse conversion.
                entry.Value = unitConverter.ConvertValueFromUnitSystemToBase(newValue);
            }

            return FunctionResponse.Ok();
        }
    }
}
