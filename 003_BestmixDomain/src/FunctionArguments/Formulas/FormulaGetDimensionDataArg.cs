/*
 * Carries a dimension id, a formula id and a domain type name for a dimension data request.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaGetDimensionDataArg: CustomFunctionArgument
    {
        public FormulaGetDimensionDataArg(int dimensionId, int formulaId, string domainTypeName)
        {
            DimensionId = dimensionId;
            FormulaId = formulaId;
            DomainTypeName = domainTypeName;
        }

        /// <summary>
        /// The setters are private, so values are fixed at construction, and the type name is not
        /// checked for null.
        /// </summary>
        public int DimensionId { get; private set; }
        public int FormulaId { get; private set; }
        public string DomainTypeName { get; private set; }
    }
}
