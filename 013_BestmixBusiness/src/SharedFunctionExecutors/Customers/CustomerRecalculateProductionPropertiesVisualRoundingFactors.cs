/*
 * Recomputes the display rounding factor of each customer material production property that has a
 * saved rounding factor. Each one is converted with a rounding factor converter built on the unit
 * composition converter.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Customers;

namespace Bestmix.Business.SharedFunctionExecutors.Customers;

[ExecutesSharedFunction(nameof(CustomerRecalculateProductionPropertiesVisualRoundingFactors), false)]
public class CustomerRecalculateProductionPropertiesVisualRoundingFactors : BestmixSharedFunctionExecutor<Customer>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The argument's integer gives the number of composition decimals; 4 is used when none is
        // given.
        var compositionDecimals = args.Int ?? 4;

        var composition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        var roundingFactorConverter = new RoundingFactorConverter(composition);

        // Entries with a null or empty saved factor are skipped and keep their current visual
        // value.
        foreach (var materialProductionProperties in Entity.MaterialProductionProperties.Where(x => !string.IsNullOrEmpty(x.RoundingFactor)))
        {
            materialProductionProperties.VisualRoundingFactor = roundingFactorConverter.ConvertValueFromSavedToVisual(materialProductionProperties.RoundingFactor, compositionDecimals);
        }

        return FunctionResponse.Ok();
    }
}
