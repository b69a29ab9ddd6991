/*
 * Carries what a parametrics validation needs about the parent formula: its typed id, two product
 * flags and an enzyme type name.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaOptimizeParametricsValidationArg : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves every property null or false. All setters are public, so a serializer or caller
        /// can fill them in afterwards.
        /// </summary>
        public FormulaOptimizeParametricsValidationArg()
        {
        }

        public FormulaOptimizeParametricsValidationArg(NorrorelTypedId parentFormulaTypedId, bool isProduct, bool isProductOnlyMaterial, string enzymeTypeName)
        {
            ParentFormulaTypedId = parentFormulaTypedId;
            IsProduct = isProduct;
            IsProductOnlyMaterial = isProductOnlyMaterial;
            EnzymeTypeName = enzymeTypeName;
        }
        
        public NorrorelTypedId ParentFormulaTypedId { get; set; }
        
        public bool IsProduct { get; set; }
        
        public bool IsProductOnlyMaterial { get; set; }
        
        public string EnzymeTypeName { get; set; }
    }
}
