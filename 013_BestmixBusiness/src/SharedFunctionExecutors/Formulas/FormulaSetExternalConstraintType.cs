/*
 * Changes the type of one external material constraint, found by id, on a formula. It validates
 * the id and type name, and it allows AmountConcentrate only when the formula is formulated as a
 * concentrate. For Sum constraints, the stored limits are then recomputed from their visual
 * counterparts by dividing by a factor. That factor comes from the unit converter or the
 * composition display factor, and then passes through ApplyFactor100. Optimization is marked
 * invalid before returning.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetExternalConstraintType", false)]
public class FormulaSetExternalConstraintType : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        int? id = args.Int;
        string? constraintTypeName = args.EnumName;

        RequireCondition(id.HasValue, "Constraint id must be provided!");
        RequireCondition(constraintTypeName != null, "Constraint type must be provided!");
        RequireCondition(args.EnumName != BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name || Entity.FormulateAsConcentrate, "Constraint type is only possible in combination with concentrate ration");

        BestmixFormulaExtraMaterialConstraintType constraintType =
            BestmixFormulaExtraMaterialConstraintType.GetByName(constraintTypeName!)!;

        // First throws an InvalidOperationException when no constraint has this id.
        var constraint = Entity.ExternalMaterialConstraints.First(x => x.Id == id);
        constraint.ConstraintType = constraintType;

        FormulaHelper formulaParamHelper = new(BusinessServices);
        
        // Only Sum constraints get rescaled. Other constraints keep their stored limits and only
        // change type.
        if (constraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
        {
            // Absolute types take the unit-system value of 1.0 base unit as the factor. Other
            // types take the composition display factor.
            double? factor = Bestmix.Domain.NorrorelEnums.BestmixFormulaExtraMaterialConstraintTypeExt.IsAbsoluteConstraint(constraintType)
                ? (await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices)).ConvertValueFromBaseToUnitSystem(1.0)
                : (double?)formulaParamHelper.ApplyCompositionDisplayFactor(Entity, Entity);

            // The last argument tells ApplyFactor100 whether the type is absolute or dry-matter.
            factor = formulaParamHelper.ApplyFactor100(Entity, Entity, factor, BestmixFormulaExtraMaterialConstraintTypeExt.IsAbsOrDmConstraint(constraintType));

            // A null or zero factor skips the division and leaves the stored limits as they were.
            // For example, a factor of 10 and a VisualMinimum of 50 give a Minimum of 5.
            if (factor.GetValueOrDefault() != 0)
            {
                constraint.Minimum = constraint.VisualMinimum / factor;
                constraint.Maximum = constraint.VisualMaximum / factor;
                constraint.LowerLimit = constraint.VisualLowerLimit / factor;
                constraint.UpperLimit = constraint.VisualUpperLimit / factor;
                constraint.RootMinimum = constraint.VisualRootMinimum / factor;
                constraint.RootMaximum = constraint.VisualRootMaximum / factor;
            }
        }

        // Runs for every constraint type, rescaled or not.
        formulaParamHelper.SetOptimizationInvalid(Entity);

        return FunctionResponse.Ok();
    }
}
