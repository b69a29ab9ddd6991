using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.FunctionArguments.Labeling;
using Bestmix.Domain.DomainObjects;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;

namespace Bestmix.Business.SharedFunctionExecutors.NutrientSets
{
    /// <summary>
    /// Sets one reference id on a per-animal-type value, chosen by ForeignKeyName matching a
    /// property name.
    /// </summary>
    [ExecutesSharedFunction(nameof(SetForeignKeyForPerSelectedAnimalTypeValue))]
    public class SetForeignKeyForPerSelectedAnimalTypeValue : BestmixSharedFunctionExecutor<NutrientSet>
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
            SetForeignKeyForPerSelectedAnimalTypeValueArg funcArgs = args?.Json?.FromJson<SetForeignKeyForPerSelectedAnimalTypeValueArg>();
            Ensure.NotNull(funcArgs, "Missing SetForeignKeyForPerSelectedAnimalTypeValueArg argument for the function executor!");

            var perSelectedAnimalTypeValue = Entity.PerSelectedAnimalTypeValues.GetByDomainKey(funcArgs.DomainKey);
            // Unknown names throw NotImplementedException, so each new reference field needs its
            // own case here.
            switch (funcArgs.ForeignKeyName)
            {
                case nameof(perSelectedAnimalTypeValue.AltThresholdNutrientId):
                    await SetBlobValueForeignKey(perSelectedAnimalTypeValue, x => x.AltThresholdNutrientId, funcArgs.ForeignKeyId);
                    break;
                case nameof(perSelectedAnimalTypeValue.VolumeUnitId):
                    await SetBlobValueForeignKey(perSelectedAnimalTypeValue, x => x.VolumeUnitId, funcArgs.ForeignKeyId);
                    break;
                case nameof(perSelectedAnimalTypeValue.AbsoluteUnitId):
                    await SetBlobValueForeignKey(perSelectedAnimalTypeValue, x => x.AbsoluteUnitId, funcArgs.ForeignKeyId);
                    break;
                case nameof(perSelectedAnimalTypeValue.UnitId):
                    // The id must be set before the conversion below, because the visual values
                    // are derived from the new UnitId.
                    await SetBlobValueForeignKey(perSelectedAnimalTypeValue, x => x.UnitId, funcArgs.ForeignKeyId);
                    // Update visual values when UnitId changes
                    UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
                    // Base values stay unchanged and only the displayed values are recomputed. The
                    // stored quantity is therefore kept while the unit shown changes.
                    perSelectedAnimalTypeValue.VisualThreshold = unitConverter.ConvertValueFromBaseToUnit(perSelectedAnimalTypeValue.Threshold, perSelectedAnimalTypeValue.UnitId);
                    perSelectedAnimalTypeValue.VisualMinimumGuaranteedDeviation = unitConverter.ConvertValueFromBaseToUnit(perSelectedAnimalTypeValue.MinimumGuaranteedDeviation, perSelectedAnimalTypeValue.UnitId);
                    perSelectedAnimalTypeValue.VisualMaximumGuaranteedDeviation = unitConverter.ConvertValueFromBaseToUnit(perSelectedAnimalTypeValue.MaximumGuaranteedDeviation, perSelectedAnimalTypeValue.UnitId);
                    break;
                default:
                    throw new System.NotImplementedException("Field was not recognized. Function executor should be extended to handle this calculation.");
            }
            return FunctionResponse.Ok();
        }
    }
}
