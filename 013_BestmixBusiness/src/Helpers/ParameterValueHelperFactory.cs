/*
 * Builds a ParameterValueHelper from the price and weight/volume/other unit converters and every
 * cached ListParameter, with each parameter's unit id filled by a ParameterUnitHelper. Both
 * overloads first make sure the parameter list is cached, then read it. The single-argument
 * overload fills unit ids directly on the cached parameters, with change notification switched off
 * around the fill. The overload taking a ParameterUnitOverride passes the override's unit system
 * to the converters and the unit helper, and fills wrapper objects instead of the cached
 * parameters.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers;

public static class ParameterValueHelperFactory
{
    public static async Task<ParameterValueHelper> Create(IBestmixSharedBusinessServices businessServices)
    {
        var weightOrVolumeOrOtherConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(businessServices, null);
        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(businessServices, null);
        await businessServices.ListObjectCache.CacheListObjects<ListParameter>();
        // ToList fixes one list of instances, so the objects switched off, filled and switched
        // back on are the same ones.
        var parameters = businessServices.ListObjectCache.Get<ListParameter>().ToList();
        
        //Interceptors need to be disabled since we don't have a Unitsystem and are setting parametervalues that we do not actually mean to store
        try
        {
            parameters.ForEach(x => x.DisableUnitIdChangeNotification = true);
            var parameterUnitHelper = await ParameterUnitHelperFactory.Create(businessServices, null);
            parameterUnitHelper.FillParametersUnitId(parameters);
        }
        finally
        {
            // Runs even when building or filling throws, so no cached parameter is left with
            // notification disabled.
            parameters.ForEach(x => x.DisableUnitIdChangeNotification = false);
        }

        return new(priceConverter, weightOrVolumeOrOtherConverter, parameters);
    }

    public static async Task<ParameterValueHelper> Create(IBestmixSharedBusinessServices businessServices, ParameterUnitOverride? parameterUnitOverride)
    {
        // A null override yields a null unit system id here, just as in the single-argument
        // overload.
        var weightOrVolumeOrOtherConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(businessServices, parameterUnitOverride?.UnitSystemId);
        var priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(businessServices, parameterUnitOverride?.UnitSystemId);
        
        await businessServices.ListObjectCache.CacheListObjects<ListParameter>();
        var parameters = businessServices.ListObjectCache.Get<ListParameter>().ToList();
        // Each wrapper keeps its own UnitId, so unit ids filled below stay off the cached
        // ListParameter objects, and notification needs no switching.
        var wrappedParameters = parameters
            .Select(p => new ParameterWithOverridableUnit(p, businessServices.ListObjectCache))
            .ToList();
        var parameterUnitHelper = await ParameterUnitHelperFactory.Create(businessServices, parameterUnitOverride);
        parameterUnitHelper.FillParametersUnitId(wrappedParameters);
        return new ParameterValueHelper(priceConverter, weightOrVolumeOrOtherConverter, wrappedParameters);
    }
}
