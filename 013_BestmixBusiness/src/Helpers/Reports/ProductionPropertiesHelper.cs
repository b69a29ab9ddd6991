using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.Reports;

/// <summary>
/// Converts the base "saved" values for the properties of a production item to the values in the <see cref="IUnitSystem"/>
/// </summary>
internal class ProductionPropertiesHelper
{
    /// <summary> Repository object for provider access </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="businessServices"> Repository object for provider access </param>
    public ProductionPropertiesHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }


    /// <summary> Converts the <see cref="IHasProductionProperties.Threshold"/>,  <see cref="IHasProductionProperties.Capacity"/> and <see cref="IHasProductionProperties.RoundingFactor"/> to the values used in the <see cref="IUnitSystem"/> </summary>
    public async Task SetProductionPropertyVisualValues(IEnumerable<IHasProductionProperties> productionProperties)
    {
        // The converter is built once per call and shared by every item, so all items use the same
        // unit system.
        UnitConverterComposition converter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

        RoundingFactorConverter roundingFactorConverter = new RoundingFactorConverter(converter);

        // An empty sequence still builds the converter but changes nothing.
        foreach (var production in productionProperties)
        {
            production.VisualThreshold = converter.ConvertValueFromBaseToUnitSystem(production.Threshold);
            production.VisualCapacity = converter.ConvertValueFromBaseToUnitSystem(production.Capacity);
            // Rounding factor goes through its own converter with 4 decimals rather than the plain
            // base-to-unit conversion used for threshold and capacity.
            production.VisualRoundingFactor = roundingFactorConverter.ConvertValueFromSavedToVisual(production.RoundingFactor, 4);
        }
    }
}
