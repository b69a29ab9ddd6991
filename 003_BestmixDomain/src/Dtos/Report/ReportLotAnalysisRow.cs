/*
 * Holds one analysis figure of a lot for a report: a nutrient value expressed on product and on
 * dry matter, keyed by lot, nutrient and optional site. Only the ids are stored and serialized.
 * Lot, Nutrient, Site and the display formatter are looked up with GetListObject on each read and
 * are marked JsonIgnore. Each setter skips unchanged values and then notifies every derived
 * property that reads the changed id.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

public class ReportLotAnalysisRow : BlobValue
{
	private int _lotId;
	private int _nutrientId;
	private int? _siteId;
	private double? _nutrientValueOnProduct;
	private double? _nutrientValueOnDryMatter;
	private int _unitSystemId;
	private int? _sequence;

	/// <summary>
	/// UnitSystemId, the two nutrient values and Sequence are outside the key, so changing them
	/// leaves DomainKey unchanged.
	/// </summary>
	public override string DomainKey => CreateDomainKey(LotId, NutrientId, SiteId);

	[DomainKeyField(1)]
	public int LotId
	{
		get => _lotId;
		set
		{
			if (_lotId == value) return;
			_lotId = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(Lot));
			NotifyOfPropertyChange(nameof(LotId));
		}
	}

	[JsonIgnore]
	public ListLot Lot => GetListObject<ListLot>(LotId);

	[DomainKeyField(2)]
	public int NutrientId
	{
		get => _nutrientId;
		set
		{
			if (_nutrientId == value) return;
			_nutrientId = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(Nutrient));
			// The formatter depends on both NutrientId and UnitSystemId, so this setter and the
			// UnitSystemId setter both announce it.
			NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
			NotifyOfPropertyChange(nameof(NutrientId));
		}
	}

	[JsonIgnore]
	public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

	[DomainKeyField(3)]
	public int? SiteId
	{
		get => _siteId;
		set
		{
			// Nullable Equals makes a null-to-null assignment a no-op.
			if (_siteId.Equals(value)) return;
			_siteId = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(Site));
			NotifyOfPropertyChange(nameof(SiteId));
		}
	}

	[JsonIgnore]
	public ListSite Site => GetListObject<ListSite>(SiteId);

	public double? NutrientValueOnProduct
	{
		get => _nutrientValueOnProduct;
		set
		{
			if (_nutrientValueOnProduct.Equals(value)) return;
			_nutrientValueOnProduct = value;
			NotifyOfPropertyChange();
		}
	}

	public double? NutrientValueOnDryMatter
	{
		get => _nutrientValueOnDryMatter;
		set
		{
			if (_nutrientValueOnDryMatter.Equals(value)) return;
			_nutrientValueOnDryMatter = value;
			NotifyOfPropertyChange();
		}
	}

	public int UnitSystemId
	{
		get => _unitSystemId;
		set
		{
			if (_unitSystemId == value) return;
			_unitSystemId = value;
			NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
			NotifyOfPropertyChange(nameof(UnitSystemId));
		}
	}

	/// <summary>
	/// Resolves the unit system list object on each read and asks it for the formatter of this
	/// row's nutrient.
	/// </summary>
	[JsonIgnore]
	public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);

	public int? Sequence
	{
		get => _sequence;
		set
		{
			if (_sequence.Equals(value)) return;
			_sequence = value;
			NotifyOfPropertyChange();
		}
	}
}
