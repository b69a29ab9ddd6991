/*
 * Handles a user edit of one bound of an existing internal material constraint on the formula. The
 * typed value is stored unchanged in the visual field and, divided by a reference factor, in the
 * matching stored field. The factor comes from the composition helpers: the formula's reference
 * value is converted from base units, turned into a constraint factor for the constraint's subtype
 * and type, and then passed through ApplyFactor100. After the bound is set, the formula's
 * optimization is marked invalid.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
	[ExecutesSharedFunction(nameof(SharedFunction.FormulaSetInternalConstraintValue))]
	public class FormulaSetInternalConstraintValue : BestmixSharedFunctionExecutor<Formula>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
            // The domain key selects the constraint and the string names the bound to change; the
            // double itself is not checked here.
            RequireCondition(args.DomainKey != null, "Extra material constraint domainkey must be provided");
            RequireCondition(args.String != null, "Extra constraint field name must be provided");

            var domainKey = args.DomainKey;
            var fieldName = args.String;
            var value = args.Double;

            // The constraint is looked up by domain key only; unlike the material-level setters,
            // this path never creates a missing constraint.
            var internalMaterialConstraint = Entity.InternalMaterialConstraints.GetByDomainKey(domainKey);

            var formulaHelper = new FormulaHelper(BusinessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
            var unitConverterComposition = await Calculation.UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            var convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(Entity);
            var globalReferenceValue = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(Entity, Entity, internalMaterialConstraint.DomainSubTypeName, internalMaterialConstraint.ConstraintType, convertReferenceValueFromBase, unitConverterComposition);
            // When ApplyFactor100 yields null, the divisor falls back to 1 and the stored bound
            // equals the visual one; otherwise, for example, a visual minimum of 50 with a factor
            // of 100 stores Minimum 0.5.
            double one = formulaHelper.ApplyFactor100(Entity, Entity, globalReferenceValue, BestmixFormulaExtraMaterialConstraintTypeExt.IsAbsOrDmConstraint(internalMaterialConstraint.ConstraintType)) ?? 1;

			// Each accepted name is a Visual property, and its paired raw bound is always written
			// in the same branch so the two stay in step.
			switch (fieldName)
			{
                case nameof(InternalMaterialConstraint.VisualMinimum):
                    internalMaterialConstraint.VisualMinimum = value;
                    internalMaterialConstraint.Minimum = value / one;
                    break;
                case nameof(InternalMaterialConstraint.VisualMaximum):
                    internalMaterialConstraint.VisualMaximum = value;
                    internalMaterialConstraint.Maximum = value / one;
                    break;
                case nameof(InternalMaterialConstraint.VisualLowerLimit):
                    internalMaterialConstraint.VisualLowerLimit = value;
                    internalMaterialConstraint.LowerLimit = value / one;
                    break;
                case nameof(InternalMaterialConstraint.VisualUpperLimit):
                    internalMaterialConstraint.VisualUpperLimit = value;
                    internalMaterialConstraint.UpperLimit = value / one;
                    break;
                case nameof(InternalMaterialConstraint.VisualRootMinimum):
                    internalMaterialConstraint.VisualRootMinimum = value;
                    internalMaterialConstraint.RootMinimum = value / one;
                    break;
                case nameof(InternalMaterialConstraint.VisualRootMaximum):
                    internalMaterialConstraint.VisualRootMaximum = value;
                    internalMaterialConstraint.RootMaximum = value / one;
                    break;
                // Any other field name throws before the optimization is invalidated, and no bound
                // has been assigned at that point.
                default:
                    throw new Exception("Unknow fieldName: " + fieldName);
            }

            formulaHelper.SetOptimizationInvalid(Entity);

			return FunctionResponse.Ok();
		}
	}
}
