/*
 * Describes one material in a report's analysis section. The material is identified by Id and
 * MaterialTypeName, resolved on demand into a list object, and paired with an
 * AnalysisValueCollection. Descriptions come in two forms: string properties resolved in
 * ReportLanguageId, and IMultiLanguageTextRead properties that leave the language choice to the
 * caller. An ingredient may carry an overlay description that replaces its own. Every setter
 * notifies the derived properties that read it, which is why the Id and MaterialTypeName setters
 * raise long lists.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

public class ReportMaterialAnalysisValue : BlobValue, IHasIngredientOverlayDescription
{
	private int _reportLanguageId;
	private int _id;
	private string _materialTypeName;
	private string _ingredientOverlayDescription;
	private AnalysisValueCollection _analysis;

	/// <summary>
	/// Selects the language for the string descriptions only. The IMultiLanguageTextRead variants
	/// do not read it, so they are not notified.
	/// </summary>
	public int ReportLanguageId
	{
		get => _reportLanguageId;
		set
		{
			if (_reportLanguageId == value) return;
			_reportLanguageId = value;
			NotifyOfPropertyChange(nameof(MaterialDescription));
			NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
			NotifyOfPropertyChange(nameof(ReportLanguageId));
		}
	}

	/// <summary>
	/// ReportLanguageId, the overlay and Analysis are outside the key, so changing them leaves the
	/// DomainKey as it was.
	/// </summary>
	public override string DomainKey => CreateDomainKey(Id, MaterialTypeName);

	[DomainKeyField(1)]
	public int Id
	{
		get => _id;
		set
		{
			if (_id == value) return;
			_id = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(MaterialTypedId));
			NotifyOfPropertyChange(nameof(Material));
			NotifyOfPropertyChange(nameof(MaterialCode));
			NotifyOfPropertyChange(nameof(MaterialDescription));
			NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
			NotifyOfPropertyChange(nameof(ReportMaterialDescription));
			NotifyOfPropertyChange(nameof(ReportMaterialExtendedDescription));
			NotifyOfPropertyChange(nameof(MaterialCustomer));
			NotifyOfPropertyChange(nameof(MaterialSite));
			NotifyOfPropertyChange(nameof(MaterialArticle));
			NotifyOfPropertyChange(nameof(MaterialFolder));
			NotifyOfPropertyChange(nameof(Version));
			NotifyOfPropertyChange(nameof(IngredientId));
			NotifyOfPropertyChange(nameof(Id));
		}
	}

	/// <summary>
	/// EnumNameField ties this name to the MaterialType enumeration; it must match a name that
	/// NorrorelDomainType.GetByName resolves.
	/// </summary>
	[EnumNameField("MaterialType")]
	[DomainKeyField(2)]
	public string MaterialTypeName
	{
		get => _materialTypeName;
		set
		{
			// A case-only change returns early, so the stored casing is the one later compared
			// with == in IngredientId and the description getters.
			if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
			_materialTypeName = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(MaterialTypedId));
			NotifyOfPropertyChange(nameof(IngredientId));
			NotifyOfPropertyChange(nameof(MaterialDescription));
			NotifyOfPropertyChange(nameof(ReportMaterialDescription));
			NotifyOfPropertyChange(nameof(MaterialType));
			NotifyOfPropertyChange(nameof(Material));
			NotifyOfPropertyChange(nameof(MaterialCode));
			NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
			NotifyOfPropertyChange(nameof(ReportMaterialExtendedDescription));
			NotifyOfPropertyChange(nameof(MaterialCustomer));
			NotifyOfPropertyChange(nameof(MaterialSite));
			NotifyOfPropertyChange(nameof(MaterialArticle));
			NotifyOfPropertyChange(nameof(MaterialFolder));
			NotifyOfPropertyChange(nameof(Version));
			NotifyOfPropertyChange(nameof(MaterialTypeName));
		}
	}

	public string IngredientOverlayDescription
	{
		get => _ingredientOverlayDescription;
		set
		{
			if (string.Equals(_ingredientOverlayDescription, value, StringComparison.OrdinalIgnoreCase)) return;
			_ingredientOverlayDescription = value;
			NotifyOfPropertyChange(nameof(MaterialDescription));
			NotifyOfPropertyChange(nameof(ReportMaterialDescription));
			NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
		}
	}

	[JsonIgnore]
	public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

	/// <summary>
	/// MaterialType comes from GetByName on the stored name, so Material depends on both key
	/// fields, and the lookup is repeated on every read.
	/// </summary>
	[JsonIgnore]
	public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

	/// <summary>
	/// Yields Id only for ingredients and int.MinValue otherwise. For example, Id 42 with the
	/// ingredient type name gives 42, while any other type gives int.MinValue.
	/// </summary>
	[JsonIgnore]
	public int IngredientId => MaterialTypeName == BestmixDomainType.Ingredient.Name ? Id : int.MinValue;

	/// <summary>
	/// Requires a non-null Material that implements IHasCode; the direct cast throws otherwise,
	/// unlike the as-based properties below.
	/// </summary>
	[JsonIgnore]
	public string MaterialCode => ((IHasCode)Material).Code;

	[JsonIgnore]
	public string MaterialDescription
	{
		get
		{
			// The overlay applies only to ingredients and only when it is not blank. Other types
			// always use the material description read in ReportLanguageId, or null when Material
			// lacks IHasDescription.
			if (MaterialTypeName == BestmixDomainType.Ingredient.Name && !string.IsNullOrWhiteSpace(IngredientOverlayDescription)) return IngredientOverlayDescription;
			return (Material as IHasDescription)?.Description.GetText(ReportLanguageId);
		}
	}

	/// <summary>
	/// Like MaterialCode, this requires Material to implement IHasExtendedDescription.
	/// </summary>
	[JsonIgnore]
	public string MaterialExtendedDescription => ((IHasExtendedDescription)Material).ExtendedDescription.GetText(ReportLanguageId);


	[JsonIgnore]
	public IMultiLanguageTextRead ReportMaterialDescription
	{
		get
		{
			// Makes the same choice as MaterialDescription but returns the multi-language text
			// itself, wrapping the overlay so that any language gives the same string.
			if (MaterialTypeName == BestmixDomainType.Ingredient.Name && !string.IsNullOrWhiteSpace(IngredientOverlayDescription)) return new LanguageIndependentMultiLanguageTextRead(IngredientOverlayDescription);
			return (Material as IHasDescription)?.Description;
		}
	}

	[JsonIgnore]
	public IMultiLanguageTextRead ReportMaterialExtendedDescription => ((IHasExtendedDescription)Material).ExtendedDescription;

	[JsonIgnore]
	public ListCustomer MaterialCustomer => GetListObject<ListCustomer>((Material as IHasCustomer)?.CustomerId);

	[JsonIgnore]
	public ListSite MaterialSite => GetListObject<ListSite>((Material as IHasSite)?.SiteId);

	[JsonIgnore]
	public ListArticle MaterialArticle => GetListObject<ListArticle>((Material as IHasArticle)?.ArticleId);

	[JsonIgnore]
	public ListFolder MaterialFolder => GetListObject<ListFolder>((Material as IHasFolder)?.FolderId);

	[JsonIgnore]
	public int? Version => (Material as IHasVersion)?.Version;

	[JsonIgnore]
	public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

	public AnalysisValueCollection Analysis
	{
		get => _analysis;
		set
		{
			// Static Equals avoids a null dereference when either collection is null.
			if (Equals(_analysis, value)) return;
			_analysis = value;
			NotifyOfPropertyChange();
		}
	}
}
