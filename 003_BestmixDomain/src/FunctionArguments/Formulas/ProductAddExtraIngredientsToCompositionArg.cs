/*
 * Pairs a product master with the default constraint type name used when extra ingredients are
 * added to its composition; both properties stay settable after construction.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class ProductAddExtraIngredientsToCompositionArg : CustomFunctionArgument
    {
        public ProductAddExtraIngredientsToCompositionArg(ProductMaster productMaster, string defaultConstraintTypeName)
        {
            ProductMaster = productMaster;
            DefaultConstraintTypeName = defaultConstraintTypeName;
        }

        public ProductMaster ProductMaster { get; set; }
        public string DefaultConstraintTypeName { get; set; }
    }
}
