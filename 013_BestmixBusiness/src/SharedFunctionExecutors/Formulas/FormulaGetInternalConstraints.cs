/*
 * Builds the internal material constraint rows shown for a formula and returns them as a JSON
 * object. It first runs the FormulaCalculateInternalConstraintValues shared function on the same
 * entity with the same mode flag. A helper then produces either the consolidated material rows or
 * the main rows, depending on that flag.
 */
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [Norrorel.Framework.Attributes.ExecutesSharedFunctionAttribute("FormulaGetInternalConstraints", false)]
    public sealed class FormulaGetInternalConstraints : BestmixSharedFunctionExecutor<Formula>
    {

        #region Execution methods

        public override async Task<Norrorel.Framework.Core.FunctionResponse> Execute(Norrorel.Framework.Core.FunctionArgument args)
        {
            // The mode defaults to consolidated rows when no flag is supplied. The same flag
            // drives the value calculation and the row selection, so both use one mode.
            bool isForConsolidatedRows = args.Bool ?? true;
            string translatedEnumHelperToken = args.String;

            await ExecuteSharedFunction(Domain.SharedFunctions.SharedFunction.FormulaCalculateInternalConstraintValues, Entity, new Norrorel.Framework.Core.FunctionArgument().WithBool(isForConsolidatedRows));

            InternalMaterialConstraintRowCollection constraintsRowCollection = new InternalMaterialConstraintRowCollection();
            // The helper also receives whether the user holds the root optimization option
            // permission.
            FormulaGetInternalConstraintsHelper getInternalConstraintsHelper = new FormulaGetInternalConstraintsHelper(BusinessServices, Entity, translatedEnumHelperToken, Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.Option_RootOptimization, false));

            if (isForConsolidatedRows)
            {
                // Material-to-material rows are added before constraint rows, and that order is
                // the order returned.
                constraintsRowCollection.AddRange(getInternalConstraintsHelper.GetInternalMaterialMaterialRows());
                constraintsRowCollection.AddRange(getInternalConstraintsHelper.GetInternalMaterialConstraintRows());
            }
            else
            {
                constraintsRowCollection.AddRange(getInternalConstraintsHelper.GetInternalMainMainRows());
                constraintsRowCollection.AddRange(getInternalConstraintsHelper.GetInternalMainConstraintRows());
            }

            var response = Norrorel.Framework.Core.FunctionResponse.Ok(new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(constraintsRowCollection));
            return response;
        }

        #endregion

    }
}
