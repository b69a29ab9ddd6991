using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;

using Bestmix.Domain.DomainObjects;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientReferenceTable
{
    /// <summary>
    /// Stores a value entered in display units as a base-unit value on one reference entry, found
    /// by DomainKey.
    /// </summary>
    [ExecutesSharedFunction(nameof(SetBaseValueOfNutrientReferenceValues))]
    public class SetBaseValueOfNutrientReferenceValues : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.NutrientReferenceTable>
    {
        /// <summary>
        /// Executes the function executor
        /// </summary>
        /// <param name="args">Hint that some values are passed as KeyValue. e.g. {Domainkey:Value}, but the key is always "Domainkey". 
        /// If {MyValue:5} is passed, it is because in the FunctionArgument.FunctionArgumentType was set to FunctionArgumentType.Object, because the accompanying argument was wrong typed (Using the attribute DynamicObject(FunctionArgumentType.String)
        /// will make it a string!
        /// Args will also contain WorkingArgs (if defined on the function argument definition).</param>
        /// <returns>FunctionResult indicating if execution went ok</returns>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // args carries the DomainKey as String and the entered number as Double.
            var domainKey = args.String;
            var visualValue = args.Double;

            NutrientReferenceValue nutrientToUpdate = Entity.NutrientReferenceValues.GetByDomainKey(domainKey);
            UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);

            // A DomainKey that is not found stops execution here, before it is dereferenced below.
            RequireCondition(nutrientToUpdate != null, "No valid nutrientId provided");

            // The conversion uses the nutrient display formatter's absolute unit, not a unit
            // stored on the value itself.
            nutrientToUpdate.Value = unitConverter.ConvertValueFromUnitToBase(visualValue, nutrientToUpdate.NutrientDisplayFormatter.AbsoluteUnitId);
            return FunctionResponse.Ok();
        }
    }
}
