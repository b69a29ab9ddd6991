using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.FunctionArguments.Labeling;
using Bestmix.Domain.DomainObjects;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientSets
{
    /// <summary>
    /// Converts a value typed in the display unit to the base unit and stores it in the field named
    /// by FieldName.
    /// </summary>
    [ExecutesSharedFunction(nameof(SetBaseValueForPerSelectedAnimalTypeValue))]
    public class SetBaseValueForPerSelectedAnimalTypeValue : BestmixSharedFunctionExecutor<NutrientSet>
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
            SetBaseValueForPerSelectedAnimalTypeValueArg funcArgs = args?.Json?.FromJson<SetBaseValueForPerSelectedAnimalTypeValueArg>();
            Ensure.NotNull(funcArgs, "Missing SetBaseValueForPerSelectedAnimalTypeValueArg argument for the function executor!");
            UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);

            var perSelectedAnimalTypeValue = Entity.PerSelectedAnimalTypeValues.GetByDomainKey(funcArgs.DomainKey);
            // FieldName must equal one of the property names below, since the cases use nameof.
            // Any other name throws instead of being ignored.
            switch (funcArgs.FieldName)
            {
                case nameof(perSelectedAnimalTypeValue.Threshold):
                    // The stored UnitId is the unit the visual value is read in. If the unit
                    // should change, set it first through
                    // SetForeignKeyForPerSelectedAnimalTypeValue.
                    perSelectedAnimalTypeValue.Threshold = unitConverter.ConvertValueFromUnitToBase(funcArgs.VisualValue, perSelectedAnimalTypeValue.UnitId);
                    break;
                case nameof(perSelectedAnimalTypeValue.MinimumGuaranteedDeviation):
                    perSelectedAnimalTypeValue.MinimumGuaranteedDeviation = unitConverter.ConvertValueFromUnitToBase(funcArgs.VisualValue, perSelectedAnimalTypeValue.UnitId);
                    break;
                case nameof(perSelectedAnimalTypeValue.MaximumGuaranteedDeviation):
                    perSelectedAnimalTypeValue.MaximumGuaranteedDeviation = unitConverter.ConvertValueFromUnitToBase(funcArgs.VisualValue, perSelectedAnimalTypeValue.UnitId);
                    break;
                default:
                    throw new System.NotImplementedException("Field was not recognized. Function executor should be extended to handle this calculation.");
            }
            return FunctionResponse.Ok();
        }
    }
}
