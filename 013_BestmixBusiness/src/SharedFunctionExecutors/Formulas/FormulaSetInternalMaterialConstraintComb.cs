/*
 * Adds or removes one material as a numerator term of a combination-type internal material
 * constraint, identified by subtype name and id within the formula. When no matching constraint
 * exists, one is created and appended to the formula. The material term is found by a domain key
 * built from material type, id and concentrate flag. After the change, the optimization is
 * invalidated and the constraint values are recalculated through a nested shared function.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetInternalMaterialConstraintComb))]
    public class FormulaSetInternalMaterialConstraintComb : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var arg = args.Json.FromJson<FormulaSetInternalMaterialConstraintCombArg>();

            var extraConstraintTypeName = arg.BestmixInternalMaterialConstraintTypeName;
            RequireCondition(extraConstraintTypeName != null, "Extra constraint type must be provided");
            // Only the main combination subtype is accepted here; the factor variant takes any
            // subtype together with a numeric factor.
            RequireCondition(extraConstraintTypeName == BestmixInternalMaterialConstraintType.MainComb.Name, "Extra constraint should be a combination");

            var extraMaterialConstraintId = arg.InternalMaterialConstraintId;

            var materialId = arg.MaterialId;
            var materialTypeName = arg.MaterialTypeName;
            var isConcentrate = arg.IsConcentrate;
            var value = arg.Value;

            var internalMaterialConstraint = Entity.InternalMaterialConstraints.FirstOrDefault(x => x.DomainSubTypeName == extraConstraintTypeName && x.Id == extraMaterialConstraintId);
            // A missing constraint is created even when the request is a removal, so an empty
            // constraint can remain on the formula.
            if (internalMaterialConstraint == null)
            {
                internalMaterialConstraint = new Domain.Blobs.InternalMaterialConstraint { Id = extraMaterialConstraintId, DomainSubTypeName = extraConstraintTypeName };
                Entity.InternalMaterialConstraints.Add(internalMaterialConstraint);
            }

            ExtraConstraintValue? constraintValue = internalMaterialConstraint.Constraints.NumeratorConstraints.GetByDomainKey(new ExtraConstraintValue(materialTypeName, materialId, isConcentrate).DomainKey);
            // A true value on an absent term adds it, while a false value on an absent term
            // changes nothing.
            if (constraintValue == null && value) //set material by id
            {
                constraintValue = new ExtraConstraintValue(materialTypeName, materialId, isConcentrate);
                internalMaterialConstraint.Constraints.NumeratorConstraints.Add(constraintValue);
            }
            if (constraintValue != null)
            {
                // Selected terms always get factor 1, also when they already existed with another
                // factor.
                if (value)//set factor by id
                {
                    constraintValue.Factor = 1;
                }
                else//remove
                {
                    internalMaterialConstraint.Constraints.NumeratorConstraints.Remove(constraintValue);
                }
            }

            var formulaHelper = new FormulaHelper(BusinessServices);
            formulaHelper.SetOptimizationInvalid(Entity);
            // The recalculation receives, as its bool argument, whether the subtype is
            // consolidated, and it runs only after the invalidation.
            await ExecuteSharedFunction(SharedFunction.FormulaCalculateInternalConstraintValues, Entity, new FunctionArgument().WithBool(BestmixInternalMaterialConstraintType.IsConsolidated(extraConstraintTypeName)));

            return FunctionResponse.Ok();
        }
    }
}
