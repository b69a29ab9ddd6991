/*
 * Sets one bound of a nutrient constraint from a value entered in the user's unit system. The JSON
 * argument names the constraint type, nutrient and field. The constraint is looked up on the
 * entity and, if it is missing, created with Use set to true and added. The named field, Target,
 * MinimumGuaranteed or MaximumGuaranteed, gets the value converted to base units by the nutrient
 * converter.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasNutrientConstraints;

using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.FunctionArguments.HasNutrientConstraints;
using System.Threading.Tasks;

[ExecutesSharedFunction("SetConstraintValue", false)]
public class SetConstraintValue : BestmixSharedFunctionExecutor<IHasNutrientConstraints>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // If args is null the whole null-conditional chain yields null, which Ensure.NotNull then
        // rejects.
        SetConstraintValueArg customArg = args?.Json.FromJson<SetConstraintValueArg>();
        Ensure.NotNull(customArg, "Missing SetConstraintValueArg argument for the function executor!");
        var converter = await UnitConverterFactory.BuildUnitNutrientConverter(this.BusinessServices);
        NutrientConstraint nutrientConstraint = this.Entity.NutrientConstraints.GetNutrientConstraint(
            customArg.ConstraintTypeName,
            customArg.NutrientId);
        // The constraint is added before the field name is checked, so an unrecognized field
        // throws only after the new constraint is already in the list.
        if (nutrientConstraint == null)
        {
            nutrientConstraint = new NutrientConstraint
                                 {
                                     ConstraintTypeName = customArg.ConstraintTypeName,
                                     NutrientId = customArg.NutrientId,
                                     Use = true
                                 };
            this.Entity.NutrientConstraints.Add(nutrientConstraint);
        }

        // FieldName must match a NutrientConstraint property name exactly; anything else throws
        // NotImplementedException.
        switch (customArg.FieldName)
        {
            case nameof(NutrientConstraint.Target):
                nutrientConstraint.Target = converter.ConvertValueFromUnitSystemWeightBaseToBase(
                    customArg.VisualValue,
                    customArg.NutrientId,
                    true);
                break;
            case nameof(NutrientConstraint.MinimumGuaranteed):
                nutrientConstraint.MinimumGuaranteed =
                    converter.ConvertValueFromUnitSystemWeightBaseToBase(customArg.VisualValue, customArg.NutrientId, true);
                break;
            case nameof(NutrientConstraint.MaximumGuaranteed):
                nutrientConstraint.MaximumGuaranteed = converter.ConvertValueFromUnitSystemWeightBaseToBase(
                    customArg.VisualValue,
                    customArg.NutrientId,
                    true);
                break;
            default:
                throw new System.NotImplementedException("Field was not recognized. Function executor should be extended to handle this calculation.");
        }

        return FunctionResponse.Ok();
    }
}
