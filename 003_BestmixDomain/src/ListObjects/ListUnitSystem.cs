/*
 * Holds a unit system's display and unit settings. These are per-parameter decimal and unit
 * entries, nutrient display formatters, base unit ids copied from application settings, and local
 * unit ids that resolve to ListUnit objects when read. Each setter ignores a value equal to the
 * current one; otherwise it notifies the id and any derived property that reads it. Parameter
 * lookups try ParameterDecimalsValues by the id as text and fall back to the base unit id for the
 * parameter's unit type. Those fallbacks give 0 for weight, currency and other until SetBaseUnits
 * has run.
 */
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;
using Bestmix.Domain.Blobs;
namespace Bestmix.Domain.ListObjects;

public sealed class ListUnitSystem : ListObjectWithCodeDescFolder<DomainObjects.UnitSystem>, IUnitSystem
{
	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Code);

	[JsonIgnore]
	public override string SecurityKey => CreateSecurityKey(FolderId);

	#region parameterDecimalsValues

	private ParameterDecimalsValueCollection _parameterDecimalsValues;
	public ParameterDecimalsValueCollection ParameterDecimalsValues
	{
		get => _parameterDecimalsValues;
		set
		{
			// Equals on the collections means assigning the same instance again raises no
			// notification.
			if (Equals(_parameterDecimalsValues, value))
			{
				return;
			}
			_parameterDecimalsValues = value;
			NotifyOfPropertyChange(nameof(ParameterDecimalsValues));
		}
	}

	private NutrientDisplayFormatterCollection _nutrientDisplayFormatters;
	public NutrientDisplayFormatterCollection NutrientDisplayFormatters
	{
		get => _nutrientDisplayFormatters;
		set
		{
			if (Equals(_nutrientDisplayFormatters, value))
			{
				return;
			}
			_nutrientDisplayFormatters = value;
			NotifyOfPropertyChange(nameof(NutrientDisplayFormatters));
		}
	}

	#endregion

	#region baseUnits

	private int _baseUnitWeightId;
	public int BaseUnitWeightId
	{
		get => _baseUnitWeightId;
		set
		{
			if (_baseUnitWeightId == value)
			{
				return;
			}
			_baseUnitWeightId = value;
			NotifyOfPropertyChange(nameof(BaseUnitWeightId));
		}
	}

	private int? _baseUnitVolumeId;

	public int? BaseUnitVolumeId
	{
		get => _baseUnitVolumeId;
		set
		{
			if (_baseUnitVolumeId == value)
			{
				return;
			}
			_baseUnitVolumeId = value;
			NotifyOfPropertyChange(nameof(BaseUnitVolumeId));
		}
	}

	private int _baseUnitCurrencyId;

	public int BaseUnitCurrencyId
	{
		get => _baseUnitCurrencyId;
		set
		{
			if (_baseUnitCurrencyId == value)
			{
				return;
			}
			_baseUnitCurrencyId = value;
			NotifyOfPropertyChange(nameof(BaseUnitCurrencyId));
		}
	}

	private int _baseUnitOtherId;

	public int BaseUnitOtherId
	{
		get => _baseUnitOtherId;
		set
		{
			if (_baseUnitOtherId == value)
			{
				return;
			}
			_baseUnitOtherId = value;
			NotifyOfPropertyChange(nameof(BaseUnitOtherId));
		}
	}

	/// <summary>
	/// A missing weight, currency or other id becomes 0 through GetValueOrDefault, while a missing
	/// volume id stays null; each assignment goes through its setter, so only changed ids notify.
	/// </summary>
	public void SetBaseUnits(ApplicationSettings applicationSettings)
	{
		BaseUnitWeightId = applicationSettings.BaseUnitWeightId.GetValueOrDefault();
		BaseUnitVolumeId = applicationSettings.BaseUnitVolumeId;
		BaseUnitCurrencyId = applicationSettings.BaseUnitCurrencyId.GetValueOrDefault();
		BaseUnitOtherId = applicationSettings.BaseUnitOtherId.GetValueOrDefault();
	}

	#endregion

	#region localUnits

	private int _weightBaseForAnalysisUnitId;

	public int WeightBaseForAnalysisUnitId
	{
		get => _weightBaseForAnalysisUnitId;
		set
		{
			if (_weightBaseForAnalysisUnitId == value)
			{
				return;
			}
			_weightBaseForAnalysisUnitId = value;
			// The resolved WeightBaseForAnalysis is notified as well because it looks the unit up
			// from this id on every read.
			NotifyOfPropertyChange(nameof(WeightBaseForAnalysis));
			NotifyOfPropertyChange(nameof(WeightBaseForAnalysisUnitId));
		}
	}

	[JsonIgnore]
	public ListUnit WeightBaseForAnalysis => GetListObject<ListUnit>(WeightBaseForAnalysisUnitId);

	private int _compositionUnitId;

	public int CompositionUnitId
	{
		get => _compositionUnitId;
		set
		{
			if (_compositionUnitId == value)
			{
				return;
			}
			_compositionUnitId = value;
			NotifyOfPropertyChange(nameof(CompositionUnit));
			NotifyOfPropertyChange(nameof(CompositionUnitId));
		}
	}

	[JsonIgnore]
	public ListUnit CompositionUnit => GetListObject<ListUnit>(CompositionUnitId);

	private int? _compositionVolumeUnitId;

	public int? CompositionVolumeUnitId
	{
		get => _compositionVolumeUnitId;
		set
		{
			// Nullable.Equals treats two nulls as equal, so clearing an id that is already null
			// raises nothing.
			if (Nullable.Equals(_compositionVolumeUnitId, value))
			{
				return;
			}
			_compositionVolumeUnitId = value;
			NotifyOfPropertyChange(nameof(CompositionVolumeUnit));
			NotifyOfPropertyChange(nameof(CompositionVolumeUnitId));
		}
	}

	[JsonIgnore]
	public ListUnit CompositionVolumeUnit => GetListObject<ListUnit>(CompositionVolumeUnitId);

	private int? _analysisVolumeUnitId;

	public int? AnalysisVolumeUnitId
	{
		get => _analysisVolumeUnitId;
		set
		{
			if (Nullable.Equals(_analysisVolumeUnitId, value))
			{
				return;
			}
			_analysisVolumeUnitId = value;
			NotifyOfPropertyChange(nameof(AnalysisVolumeUnit));
			NotifyOfPropertyChange(nameof(AnalysisVolumeUnitId));
		}
	}

	[JsonIgnore]
	public ListUnit AnalysisVolumeUnit => GetListObject<ListUnit>(AnalysisVolumeUnitId);

	private int? _densityUnitId;

	public int? DensityUnitId
	{
		get => _densityUnitId;
		set
		{
			if (Nullable.Equals(_densityUnitId, value))
			{
				return;
			}

			_densityUnitId = value;
			NotifyOfPropertyChange(nameof(DensityUnit));
			NotifyOfPropertyChange(nameof(DensityUnitId));
		}
	}

	[JsonIgnore]
	public ListUnit DensityUnit => GetListObject<ListUnit>(DensityUnitId);

	private Dictionary<int, INutrient> _nutrientById;
	public Dictionary<int, INutrient> NutrientById
	{
		get => _nutrientById;
		set
		{
			if (Equals(_nutrientById, value))
			{
				return;
			}
			_nutrientById = value;
			NotifyOfPropertyChange(nameof(NutrientGetter));
			NotifyOfPropertyChange(nameof(NutrientById));
		}
	}

	/// <summary>
	/// With at least one entry in NutrientById, lookup uses the dictionary's indexer and never
	/// falls back, so an id absent from it throws KeyNotFoundException; a null or empty dictionary
	/// sends every id to GetListObject&lt;ListNutrient&gt;.
	/// </summary>
	private Func<int, INutrient> NutrientGetter => nutrientId =>
		NutrientById != null && NutrientById.Any()
			? NutrientById[nutrientId]
			: GetListObject<ListNutrient>(nutrientId);

	public NutrientDisplayFormatter GetFormatter(int? nutrientId)
	{
		return FormatterHelper.GetFormatter(this, nutrientId, NutrientGetter);
	}
	

	#endregion

	#region local methods

	/// <summary>
	/// For id 42 the stored entry with key "42" is returned. If there is none, or the collection is
	/// null, a new entry is returned instead. It has 2 decimals on screen and on report and the
	/// base unit id matching the parameter's UnitTypeName, or null for any other name. That new
	/// entry is not added to ParameterDecimalsValues.
	/// </summary>
	public ParameterDecimalsValue GetParameterDecimalValue(int? parameterId)
	{
		if (!parameterId.HasValue)
		{
			return null;
		}

		return ParameterDecimalsValues?.GetByDomainKey($"{parameterId}") ??
		       new ParameterDecimalsValue
		       {
			       ParameterId = parameterId.Value,
			       NumberOfDecimals = 2,
			       NumberOfDecimalsOnReport = 2,
			       ParameterUnitId = GetListObject<ListParameter>(parameterId).UnitTypeName switch
			       {
				       "WeightUnit" => BaseUnitWeightId,
				       "VolumeUnit" => BaseUnitVolumeId,
				       "OtherUnit" => BaseUnitOtherId,
				       "CurrencyUnit" => BaseUnitCurrencyId,
				       _ => null
			       }
		       };
	}

	/// <summary>
	/// A stored entry wins even when its ParameterUnitId is null; the base unit mapping applies
	/// only when no entry exists for the id.
	/// </summary>
	public int? GetParameterUnitId(int parameterId)
    {
        var pd = ParameterDecimalsValues?.GetByDomainKey($"{parameterId}");
		
        if (pd == null)
        {
            return GetListObject<ListParameter>(parameterId).UnitTypeName switch
            {
                "WeightUnit" => BaseUnitWeightId,
                "VolumeUnit" => BaseUnitVolumeId,
                "OtherUnit" => BaseUnitOtherId,
                "CurrencyUnit" => BaseUnitCurrencyId,
                _ => null
            };
        }

        return pd.ParameterUnitId;
    }

    /// <summary>
    /// The report's base name overwrites AnalysisBaseName on whatever formatter the int? overload
    /// returns.
    /// </summary>
    public NutrientDisplayFormatter GetFormatter(int nutrientId, string reportAnalysisBaseName)
	{
		var result = GetFormatter(nutrientId);
		result.AnalysisBaseName = reportAnalysisBaseName;
		return result;
	}

	#endregion
}
