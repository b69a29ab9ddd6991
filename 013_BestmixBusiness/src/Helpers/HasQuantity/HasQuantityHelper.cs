/*
 * Converts each entity's stored base-unit ingoing and total quantities into the working data set's
 * composition unit and writes them to the visual properties. One unit converter is built per call
 * and reused for the whole list.
 */
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.HasQuantity;

public class HasQuantityHelper
{
    private IBestmixSharedBusinessServices SharedServices { get; }

    public HasQuantityHelper(IBestmixSharedBusinessServices sharedServices)
    {
        SharedServices = sharedServices;
    }

    public async Task VisualizeQuantity(List<IHasBasalQuantity> entities)
    {
        // The working data set supplies the unit system whose CompositionUnitId is the target unit
        // for both conversions.
        var wds = new WorkingDataSet(SharedServices.Context);
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(SharedServices);
        foreach (IHasBasalQuantity entity in entities)
        {
            entity.VisualIngoingQuantity = unitConverter.ConvertValueFromBaseToUnit(entity.IngoingQuantity, wds.UnitSystem.CompositionUnitId);
            entity.VisualQuantity = unitConverter.ConvertValueFromBaseToUnit(entity.Quantity, wds.UnitSystem.CompositionUnitId);
        }
    }
}
