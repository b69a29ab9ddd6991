/*
 * Assigns display units to parameters from a selected unit system and the application's base
 * units. A factory resolves the unit system id and the price unit, preferring an explicit override
 * (such as one built from an equation) over the working data set. It loads the unit system into
 * the list cache and constructs the helper, which keeps a per-parameter lookup of the unit
 * system's settings. Filling a parameter picks a unit by data type and unit type, then stamps the
 * parameter with the helper's unit system id.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.Helpers;

public class ParameterUnitHelper
{
    private readonly Dictionary<int, ParameterDecimalsValue> _parameterUnitSystemDataMap;
    
    private readonly int? _baseUnitWeightId;
    private readonly int? _baseUnitOtherId;
    private readonly int? _baseUnitVolumeId;
    private readonly int? _baseCurrencyId;

    private readonly ListUnitSystem _unitSystem;
    private readonly int? _priceParameterUnitId;
    
    public ParameterUnitHelper(ListUnitSystem unitSystem, ApplicationSettings appSettings, int? priceParameterUnitId)
    {
        // Keyed by parameter id, so ToDictionary throws if the unit system lists the same
        // parameter twice.
        _parameterUnitSystemDataMap = unitSystem.ParameterDecimalsValues.ToDictionary(x => x.ParameterId);
        _baseUnitWeightId = appSettings.BaseUnitWeightId;
        _baseUnitOtherId = appSettings.BaseUnitOtherId;
        _baseUnitVolumeId = appSettings.BaseUnitVolumeId;
        _baseCurrencyId = appSettings.BaseUnitCurrencyId;
        _unitSystem = unitSystem;
        _priceParameterUnitId = priceParameterUnitId;
    }

   
    public void FillParametersUnitId(IEnumerable<IParameter> parameters)
    {
        // The list form always applies unit system data, so price parameters get the session price
        // unit rather than their own currency.
        parameters.ForEach(x => FillParameterUnitId(x, true));
    }

    public void FillParameterUnitId(IParameter parameter, bool applyParameterUnitSystemData = true)
    {
        int? parameterUnitId = null;

        if ((parameter.DataTypeName == NorrorelDataType.Price.Name) || (parameter.DataTypeName == NorrorelDataType.PriceFieldList.Name))
        {
            if (applyParameterUnitSystemData)
            {
                parameterUnitId = _priceParameterUnitId ?? _baseCurrencyId;
            }
            else
            {
                // Without unit system data, a price parameter takes its own currency as its unit.
                parameterUnitId = parameter.CurrencyId;
            }
        }
        else if ((parameter.DataTypeName == NorrorelDataType.Numeric.Name) || (parameter.DataTypeName == NorrorelDataType.NumericFieldList.Name))
        {
            // Passing false skips the lookup, so numeric parameters fall straight back to the base
            // unit for their unit type.
            ParameterDecimalsValue parameterUnitSystemData 
                = !applyParameterUnitSystemData
                    ? null
                    : _parameterUnitSystemDataMap.GetValueForKey(parameter.Id);
            
            // Any unit type other than weight or volume, including null, uses the base "other"
            // unit.
            parameterUnitId = parameter.UnitTypeName switch
            {
                "WeightUnit" =>   parameterUnitSystemData?.ParameterUnitId ?? _baseUnitWeightId ,
                "VolumeUnit" =>  parameterUnitSystemData?.ParameterUnitId ?? _baseUnitVolumeId,
                _ =>   parameterUnitSystemData?.ParameterUnitId ?? _baseUnitOtherId
            };
        }

        // Data types other than price and numeric leave parameterUnitId null, so their UnitId is
        // cleared here. The write happens only when the value actually differs.
        if (parameterUnitId != parameter.UnitId)
        {
            parameter.UnitId = parameterUnitId;
        }

        // Every parameter passed in is stamped with this helper's unit system, whichever branch
        // ran.
        if (_unitSystem.Id != parameter.CurrentUnitSystemId)
        {
            parameter.CurrentUnitSystemId = _unitSystem.Id;
        }
    }
}

/// <summary>
/// Factory to create a parameter unit helper for a unit system id given by current session semantics.
/// If no unit system is selected an NorrorelException will be thrown.
/// </summary>
public class ParameterUnitHelperFactory
{
    public static async Task<ParameterUnitHelper> Create(IBestmixSharedBusinessServices businessServices , ParameterUnitOverride parameterUnitOverride = null)
    {
        WorkingDataSet workingDataSet = businessServices.WorkingDataSet;

        // The override wins. With neither an override nor a working-set unit system, creation
        // throws.
        int? unitSystemId = parameterUnitOverride?.UnitSystemId ?? workingDataSet.UnitSystemId;
        
        if (!unitSystemId.HasValue) throw new NorrorelException(NorrorelExceptionCode.Internal, "No unitsystem selected yet");
        
        // Caching must complete before Get reads the unit system from the list cache.
        await businessServices.ListObjectCache.CacheListObjects<ListUnitSystem>(new List<int>() { unitSystemId.Value });
        ListUnitSystem unitSystem = businessServices.ListObjectCache.Get<ListUnitSystem>(unitSystemId.Value);
       
        ApplicationSettings appSettings = businessServices.ApplicationSettings;
        
        // An override whose PriceParameterUnitId is null still falls back to the working data
        // set's currency.
        int? priceParameterUnitId = (parameterUnitOverride?.PriceParameterUnitId) ?? workingDataSet.CurrencyId;
        
        return new ParameterUnitHelper(unitSystem, appSettings, priceParameterUnitId);
    }
}

/// <summary>
/// To use when need to use a specific unitsystem instead of the unitsystem in WorkingDataSet,
/// </summary>
public class ParameterUnitOverride
{
    public required int UnitSystemId { get; init; }
    public required int? PriceParameterUnitId { get; init; }
    
    public static ParameterUnitOverride CreateForEquation(Equation equation)
    {
        return new ParameterUnitOverride()
        {
            UnitSystemId = equation.UnitSystemId,
            PriceParameterUnitId = equation.CurrencyId
        };
    } 
}
