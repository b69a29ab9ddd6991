/*
 * Wraps a material object for reporting and exposes its code, descriptions, customer, site,
 * article, folder and version through optional interfaces. Each derived property tests Material
 * with `as`, so a material that lacks an interface yields null rather than throwing. The Material
 * setter is the single source of change for all of these properties and notifies each one. The
 * DomainKey is built from the material object alone.
 */
using System;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

public class ReportMaterial : BlobValue
{
	private IMaterial _material;
	private string _ingredientOverlayDescription;
	private int? _sequence;

	[JsonIgnore]
	public override string DomainKey => CreateDomainKey(Material);

	[DomainKeyField(1)]
	public IMaterial Material
	{
		get => _material;
		set
		{
			// Static object.Equals handles null on either side and otherwise calls the material's
			// own Equals.
			if (Equals(_material, value)) return;
			_material = value;
			NotifyOfPropertyChange(nameof(DomainKey));
			NotifyOfPropertyChange(nameof(MaterialCode));
			NotifyOfPropertyChange(nameof(MaterialDescription));
			NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
			NotifyOfPropertyChange(nameof(MaterialCustomer));
			NotifyOfPropertyChange(nameof(MaterialSite));
			NotifyOfPropertyChange(nameof(MaterialArticle));
			NotifyOfPropertyChange(nameof(Version));
			NotifyOfPropertyChange(nameof(MaterialFolder));
			NotifyOfPropertyChange(nameof(Material));
		}
	}

	[JsonIgnore]
	public string MaterialCode => (Material as IHasCode)?.Code;

	[JsonIgnore]
	public IMultiLanguageTextRead MaterialDescription
	{
		get
		{
			// A non-blank overlay replaces the material's own description and is wrapped so it
			// reads the same in every language. A whitespace-only overlay falls through to the
			// material description.
			if (!string.IsNullOrWhiteSpace(IngredientOverlayDescription)) return new LanguageIndependentMultiLanguageTextRead(IngredientOverlayDescription);
			return (Material as IHasDescription)?.Description;
		}
	}

	[JsonIgnore]
	public IMultiLanguageTextRead MaterialExtendedDescription => (Material as IHasExtendedDescription)?.ExtendedDescription;

	[JsonIgnore]
	public ListCustomer MaterialCustomer => GetListObject<ListCustomer>((Material as IHasCustomer)?.CustomerId);

	[JsonIgnore]
	public ListSite MaterialSite => GetListObject<ListSite>((Material as IHasSite)?.SiteId);

	[JsonIgnore]
	public ListArticle MaterialArticle => GetListObject<ListArticle>((Material as IHasArticle)?.ArticleId);

	[JsonIgnore]
	public int? Version => (Material as IHasVersion)?.Version;

	public string IngredientOverlayDescription
	{
		get => _ingredientOverlayDescription;
		set
		{
			// Only the casing of the overlay changing is treated as no change.
			if (string.Equals(_ingredientOverlayDescription, value, StringComparison.OrdinalIgnoreCase)) return;
			_ingredientOverlayDescription = value;
			NotifyOfPropertyChange(nameof(MaterialDescription));
			NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
		}
	}

	[JsonIgnore]
	public ListFolder MaterialFolder => GetListObject<ListFolder>((Material as IHasFolder)?.FolderId);

	/// <summary>
	/// Sequence is excluded from JSON here, unlike the Sequence in the lot-analysis row.
	/// </summary>
	[JsonIgnore]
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
