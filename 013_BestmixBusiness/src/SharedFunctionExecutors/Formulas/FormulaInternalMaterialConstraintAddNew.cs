/*
 * Appends a new internal material constraint of the requested subtype to the formula. It then
 * returns the regenerated constraint rows by calling FormulaGetInternalConstraints. The
 * consolidated flag for that call is derived from the subtype, and the translation token is passed
 * through.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [Norrorel.Framework.Attributes.ExecutesSharedFunctionAttribute("FormulaInternalMaterialConstraintAddNew", false)]
    public sealed class FormulaInternalMaterialConstraintAddNew : BestmixSharedFunctionExecutor<Formula>
    {
        #region Execution methods


        public override async Task<Norrorel.Framework.Core.FunctionResponse> Execute(Norrorel.Framework.Core.FunctionArgument args)
        {
            RequireCondition(args.EnumName != null, "Extra constraint type must be provided");
            string extraConstraintTypeName = args.EnumName;
            string translatedEnumHelperToken = args.String;
            // The nutrient id is optional and stored as given, null included.
            int? nutrientId = args.Int;

            // Ids are unique only within one subtype, so only rows of this subtype are considered.
            var allPrevRows = Entity.InternalMaterialConstraints.Where(x => x.DomainSubTypeName == extraConstraintTypeName).ToList();

            // For example, existing ids 1 and 4 give a new id of 5, and no existing rows give 1.
            // Gaps are never reused.
            int id = allPrevRows.Any() ? allPrevRows.Max(x => x.Id) + 1 : 1;


            Entity.InternalMaterialConstraints.Add(new InternalMaterialConstraint()
            {
                DomainSubTypeName = extraConstraintTypeName,
                Id = id,
                ConstraintTypeName = (extraConstraintTypeName == BestmixInternalMaterialConstraintType.Ratio.Name || extraConstraintTypeName == BestmixInternalMaterialConstraintType.MainRatio.Name) ? BestmixFormulaExtraMaterialConstraintType.Absolute.Name : BestmixFormulaExtraMaterialConstraintType.AmountMain.Name,
                NutrientId = nutrientId
            });

            // The caller receives the whole refreshed row list for the matching mode, not only the
            // new row.
            var response = await ExecuteSharedFunction(Domain.SharedFunctions.SharedFunction.FormulaGetInternalConstraints, Entity, new Norrorel.Framework.Core.FunctionArgument().WithBool(BestmixInternalMaterialConstraintType.IsConsolidated(extraConstraintTypeName)).WithString(translatedEnumHelperToken));
            return response;
        }

        #endregion
    }
}
