/*
 * Handles the shared function that chooses which product master supplies a formula's active
 * product, then has FormulaHelper refresh the active product from that choice.
 */
namespace Bestmix.Business.SharedFunctionExecutors.Formulas;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.DomainObjects.Formulas;

/// <summary>
/// Note that this function can also be applied by user 'Use product specification'
/// </summary>
[ExecutesSharedFunction("FormulaSetActiveProductProductMaster")]
public class FormulaSetActiveProductProductMaster : BestmixSharedFunctionExecutor<Formula>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // A null argument clears the chosen product master.
        int? productMasterId = args.Int;
        // Only a Recipe stores the id; for any other Formula the argument is dropped, but the
        // refresh below still runs.
        if (Entity is Recipe entityProduct)
        {
            entityProduct.ActiveProductProductMasterId = productMasterId;
        }

        FormulaHelper helper = new FormulaHelper(BusinessServices);
        await helper.RefreshActiveProduct(Entity);
        return FunctionResponse.Ok();
    }
}
