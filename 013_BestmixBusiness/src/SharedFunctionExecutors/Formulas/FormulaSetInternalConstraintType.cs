/*
 * Changes the type of one internal material constraint, found by domain key, and recomputes its
 * stored bounds from its visual bounds for that type. The factor comes from the composition
 * helper, using the reference value converted from base and a unit composition converter.
 * ApplyFactor100 then adjusts it, and it is told whether the type is absolute or dry-matter based.
 * Each stored bound is the visual bound divided by that factor.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Business.Calculation;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetInternalConstraintType")]
public class FormulaSetInternalConstraintType : BestmixSharedFunctionExecutor<Formula>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		RequireCondition(args.DomainKey != null, "Extra constraint domainkey must be provided");
		RequireCondition(args.EnumName != null, "Extra constraint type must be provided");
		// AmountConcentrate is rejected unless the formula is formulated as a concentrate; every
		// other type name passes this check.
		RequireCondition(args.EnumName != BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name || Entity.FormulateAsConcentrate, "Extra constraint type is only possible in combination with concentrate ration");
		var domainKey = args.DomainKey;
		var enumName = args.EnumName;

		var constraint = Entity.InternalMaterialConstraints.GetByDomainKey(domainKey);
		// The new type name is assigned before the factor is computed, and the factor calculation
		// below reads constraint.ConstraintType.
		constraint.ConstraintTypeName = enumName;

		var helper = new FormulaHelper(BusinessServices);
		var compositionAmountHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, helper);
		var convertReferenceValueFromBase = await compositionAmountHelper.ConvertReferenceValueFromBase(Entity);
		var unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
		var factorWithoutMineralProduct = compositionAmountHelper.MaterialConstraintFactor(Entity, Entity, constraint.DomainSubTypeName, constraint.ConstraintType,  convertReferenceValueFromBase, unitConverter);
		var factor = helper.ApplyFactor100(Entity, Entity, factorWithoutMineralProduct, constraint.ConstraintType.IsAbsOrDmConstraint());
		// A null factor becomes 1, so the stored bounds then equal the visual bounds.
		factor = factor ?? 1;

		// Example: with a factor of 100, a VisualMinimum of 5 is stored as a Minimum of 0.05. Six
		// bounds are rewritten this way, and Target is left unchanged.
		constraint.Minimum = constraint.VisualMinimum / factor;
		constraint.Maximum = constraint.VisualMaximum / factor;
		constraint.LowerLimit = constraint.VisualLowerLimit / factor;
		constraint.UpperLimit = constraint.VisualUpperLimit / factor;
		constraint.RootMinimum = constraint.VisualRootMinimum / factor;
		constraint.RootMaximum = constraint.VisualRootMaximum / factor;
		// Marking the optimization invalid keeps the constraint change from being read against the
		// earlier solution.
		helper.SetOptimizationInvalid(Entity);
		return FunctionResponse.Ok();
	}
}
