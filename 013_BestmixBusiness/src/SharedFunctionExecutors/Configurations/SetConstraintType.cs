/*
 * Converts an evaluation ingredient's visual minimum and maximum into stored limits for the named
 * constraint type. Absolute types divide by one base unit converted into the composition unit
 * system, and other types divide by 100.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Configurations;

[ExecutesSharedFunction("SetConstraintType")]
public class SetConstraintType : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var materialId = args.Int;
        var constraintTypeName = args.String;
        
        RequireCondition(materialId is not null, "materialId cannot be null!");

        // The type is resolved by name before the divisor is chosen, since the divisor depends on
        // it.
        var constraintType = BestmixFormulaMaterialConstraintType.GetByName(constraintTypeName);

        var unitConverterComposition =
            await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

        // Example: for a non-absolute type, a VisualMinimum of 25 is stored as a Minimum of 0.25.
        double? constant = constraintType.IsAbsoluteConstraint()
            ? unitConverterComposition.ConvertValueFromBaseToUnitSystem(1)
            : 100;

        var materialEvaluationIngredient =
            Entity.Settings.MaterialEvaluationIngredientCollection.GetByDomainKey(materialId.ToString());
        
        // A null visual value gives a null limit through lifted division.
        materialEvaluationIngredient.Minimum = materialEvaluationIngredient.VisualMinimum /
                                               constant;

        materialEvaluationIngredient.Maximum = materialEvaluationIngredient.VisualMaximum /
                                               constant;

        return FunctionResponse.Ok();
    }
}
