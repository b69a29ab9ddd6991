/*
 * Bundles the settings used when a formula is initialized: a constraint parameter code, whether
 * the call comes from a recipe or from a project, and whether the requirements and financial
 * equations are run.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class InitializeFormulaFromIntermediateScreenArg : CustomFunctionArgument
    {
        public InitializeFormulaFromIntermediateScreenArg(
            string constraintParameterCode,
            bool calledFromRecipe,
            bool calledFromProject,
            bool executeRequirementsEquation,
            bool executeFinancialEquation)
        {
            ConstraintParameterCode = constraintParameterCode;
            CalledFromRecipe = calledFromRecipe;
            CalledFromProject = calledFromProject;
            ExecuteRequirementsEquation = executeRequirementsEquation;
            ExecuteFinancialEquation = executeFinancialEquation;
        }

        /// <summary>
        /// Every property has a private setter, so the values fixed by the constructor cannot be
        /// changed from outside the class.
        /// </summary>
        public string ConstraintParameterCode { get; private set; }

        public bool CalledFromRecipe { get; private set; }

        public bool CalledFromProject { get; private set; }

        public bool ExecuteRequirementsEquation { get; private set; }

        public bool ExecuteFinancialEquation { get; private set; }
    }
}
