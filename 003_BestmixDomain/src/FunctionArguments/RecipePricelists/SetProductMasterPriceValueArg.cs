/*
 * Immutable argument naming a product master, a currency id and a nullable price value; a null
 * Value is accepted and stored unchanged.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.RecipePricelists;

public class SetProductMasterPriceValueArg : CustomFunctionArgument
{
    public SetProductMasterPriceValueArg(int productMasterId, int currencyId, double? value)
    {
        ProductMasterId = productMasterId;
        CurrencyId = currencyId;
        Value = value;
    }

    public int ProductMasterId { get; }
    public int CurrencyId { get; }
    public double? Value { get; }
}
