/*
 * Sets the saved rounding factor of one customer material production property, found by domain
 * key, from a visual value in the JSON argument. It then derives the visual rounding factor back
 * from the saved one.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.FunctionArguments.Customers;

namespace Bestmix.Business.SharedFunctionExecutors.Customers;

[ExecutesSharedFunction(nameof(CustomerSetMaterialRoundingFactor), false)]
public class CustomerSetMaterialRoundingFactor : BestmixSharedFunctionExecutor<Customer>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        SetCustomerProductionParametersSheetRoundingFactorDecimals? arg = args?.Json.FromJson<SetCustomerProductionParametersSheetRoundingFactorDecimals>();
        Ensure.NotNull(arg, "Missing SetCustomerProductionParametersSheetRoundingFactorDecimals argument for the function executor!");

        var materialProductionProperties = Entity.MaterialProductionProperties.GetByDomainKey(arg.DomainKey);
        // An unknown domain key stops the function before any conversion or change.
        RequireCondition(materialProductionProperties != null, $"No MaterialProductionProperties found for DomainKey {arg.DomainKey}");

        var composition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        var roundingCalculator = new RoundingFactorConverter(composition);

        // Converting from visual to saved and back makes the displayed factor show what was
        // stored. It is rendered with the argument's composition decimals, or with 4 when none are
        // given.
        materialProductionProperties.RoundingFactor = roundingCalculator.ConvertValueFromVisualToSave(arg.VisualValue);
        materialProductionProperties.VisualRoundingFactor = roundingCalculator.ConvertValueFromSavedToVisual(materialProductionProperties.RoundingFactor, arg.CompostionDecimals ?? 4);

        return FunctionResponse.Ok();
    }
}
