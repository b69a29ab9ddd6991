/*
 * Removes the internal material constraint identified by subtype and id. It marks the formula's
 * optimization invalid and returns the refreshed constraint rows through
 * FormulaGetInternalConstraints, in the mode implied by the subtype.
 */
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [Norrorel.Framework.Attributes.ExecutesSharedFunctionAttribute("FormulaInternalMaterialConstraintRemove", false)]
    public class FormulaInternalMaterialConstraintRemove : BestmixSharedFunctionExecutor<Formula>
    {
        #region Execution methods
          public override async Task<Norrorel.Framework.Core.FunctionResponse> Execute(Norrorel.Framework.Core.FunctionArgument args)
        {
            RequireCondition(args.EnumName != null, "Extra constraint type must be provided");
            string extraConstraintTypeName = args.EnumName;
            string translatedEnumHelperToken = args.String;

            // The id arrives as the domain key string and must parse as an integer.
            RequireCondition(int.TryParse(args.DomainKey, out int id), "Extra constraint id must be provided" );
            // Both the subtype and the id must match, because ids repeat across subtypes.
            var extraConstraintToDelete = Entity.InternalMaterialConstraints.FirstOrDefault(x => x.DomainSubTypeName == extraConstraintTypeName && x.Id == id);
            
            // An unmatched id removes nothing, and the steps below still run.
            if (extraConstraintToDelete != null)
            {
                    Entity.InternalMaterialConstraints.Remove(extraConstraintToDelete);
            }

            FormulaHelper formulaHelper = new FormulaHelper(BusinessServices);
            // The optimization is invalidated even when no row was removed.
            formulaHelper.SetOptimizationInvalid(Entity, null);
            // The refreshed rows are returned in the same consolidated or main mode that the
            // subtype selects.
            var response = await ExecuteSharedFunction(Domain.SharedFunctions.SharedFunction.FormulaGetInternalConstraints, Entity, new Norrorel.Framework.Core.FunctionArgument().WithBool(BestmixInternalMaterialConstraintType.IsConsolidated(extraConstraintTypeName)).WithString(translatedEnumHelperToken));
            return response;
        }

        #endregion

    }
}
