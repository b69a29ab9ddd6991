/*
 * Builds a HasFeedingSheetHelper from the shared business services. It loads the cached parameter
 * list, fills in each parameter's unit id, and passes the parameters, keyed by id, to the helper
 * along with a composition converter and a weight/volume/other converter.
 */
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers;

public class HasFeedingSheetHelperFactory
{
    public static async Task<HasFeedingSheetHelper> Create(IBestmixSharedBusinessServices businessServices)
    {
        var parameterConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(businessServices);
        var parameters = businessServices.ListObjectCache.Get<ListParameter>().ToList();

        var parameterUnitHelper = await ParameterUnitHelperFactory.Create(businessServices);
        // Runs before ToDictionary so the dictionary holds parameters that already have their unit
        // ids set.
        parameterUnitHelper.FillParametersUnitId(parameters);

        return new HasFeedingSheetHelper(
            await UnitConverterFactory.BuildUnitCompositionConverter(businessServices),
            parameterConverter,
            parameters.ToDictionary(p => p.Id, p => (IParameter)p)
        );
    }
}
