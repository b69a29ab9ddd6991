/*
 * Sets, changes or removes the factor of one material term in an internal material constraint of
 * any subtype, located by subtype name and id within the formula. It follows the same flow as the
 * combination setter: find or create the constraint, find the term by its material domain key,
 * apply the change, invalidate the optimization, and recalculate the constraint values through a
 * nested shared function.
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
    [ExecutesSharedFunction(nameof(SharedFunction.FormulaSetInternalMaterialConstraintFactor))]
    public sealed class FormulaSetInternalMaterialConstraintFactor : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var arg = args.Json.FromJson<FormulaSetInternalMaterialConstraintFactorArg>();

            var extraConstraintTypeName = arg.BestmixInternalMaterialConstraintTypeName;
            RequireCondition(extraConstraintTypeName != null, "Extra constraint type must be provided");

            var extraMaterialConstraintId = arg.InternalMaterialConstraintId;

            var materialId = arg.MaterialId;
            var materialTypeName = arg.MaterialTypeName;
            var isConcentrate = arg.IsConcentrate;
            // This is a nullable double: a number sets the factor, and null removes the term.
            var value = arg.Value;

            var internalMaterialConstraint = Entity.InternalMaterialConstraints.FirstOrDefault(x => x.DomainSubTypeName == extraConstraintTypeName && x.Id == extraMaterialConstraintId);
            // The constraint is created whenever it is missing, including for a null value that
            // then removes nothing.
            if (internalMaterialConstraint == null)
            {
                internalMaterialConstraint = new Domain.Blobs.InternalMaterialConstraint { Id = extraMaterialConstraintId, DomainSubTypeName = extraConstraintTypeName };
                Entity.InternalMaterialConstraints.Add(internalMaterialConstraint);
            }
            ExtraConstraintValue? constraintValue = internalMaterialConstraint.Constraints.NumeratorConstraints.GetByDomainKey(new ExtraConstraintValue(materialTypeName, materialId, isConcentrate).DomainKey);
            // A new term is added only when a factor is supplied; for example, Value 0.25 on an
            // absent material adds it with factor 0.25.
            if (constraintValue == null && value.HasValue) //set material by id
            {
                constraintValue = new ExtraConstraintValue(materialTypeName, materialId, isConcentrate);
                internalMaterialConstraint.Constraints.NumeratorConstraints.Add(constraintValue);
            }
            if (constraintValue != null)
            {
                if (value.HasValue)//set factor by id
                {
                    constraintValue.Factor = (double)value;
                }
                else//remove
                {
                    internalMaterialConstraint.Constraints.NumeratorConstraints.Remove(constraintValue);
                }
            }

            var formulaHelper = new FormulaHelper(BusinessServices);
            formulaHelper.SetOptimizationInvalid(Entity);
            // Whether the subtype is consolidated is passed to the recalculation through the bool
            // argument, and the call comes after invalidating the optimization.
            await ExecuteSharedFunction(SharedFunction.FormulaCalculateInternalConstraintValues, Entity, new FunctionArgument().WithBool(BestmixInternalMaterialConstraintType.IsConsolidated(extraConstraintTypeName)));

            return FunctionResponse.Ok();
        }
    }
}
