/*
 * Holds one material's consumption on a report, keyed by Id, MaterialTypeName and IsConcentrate,
 * and finds the material object on demand. The material comes from a concentrate recipe when
 * ConcentrateRecipeId is set, otherwise from Product, otherwise from a list lookup by type and Id.
 * Code, description, customer, site, version and folder are read from that material only when it
 * implements the matching interface, and are null otherwise. Each setter returns early on an
 * unchanged value; otherwise it raises a change for every derived property that depends on it, so
 * views bound to those derived values refresh too.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos.Report;

public class ReportMaterialCompositionConsumptionRow : BlobValue {
	private int _id;

	private string _materialTypeName;

	private bool _isConcentrate;

	private ListProduct _product;

	private int? _concentrateRecipeId;

	private string _ingredientOverlayDescription;

	private double? _consumptionWeight;

	[DomainKeyField(1)]
	[JsonProperty("Id")]
	public int Id {
		get => this._id;
		set {
			if (this._id == value) return;
			this._id = value;
			// An Id change alters both the DomainKey and the list lookup, so every
			// material-derived property is re-announced; MaterialType is not, because it depends
			// only on the type name.
			this.NotifyOfPropertyChange("DomainKey");
			this.NotifyOfPropertyChange(nameof(MaterialFromListCache));
			this.NotifyOfPropertyChange(nameof(Material));
			this.NotifyOfPropertyChange(nameof(MaterialCode));
			this.NotifyOfPropertyChange(nameof(MaterialDescription));
			this.NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
			this.NotifyOfPropertyChange(nameof(MaterialCustomer));
			this.NotifyOfPropertyChange(nameof(MaterialSite));
			this.NotifyOfPropertyChange(nameof(Version));
			this.NotifyOfPropertyChange(nameof(MaterialFolder));
			this.NotifyOfPropertyChange(nameof(Id));
		}
	}

	[DomainKeyField(2)]
	[JsonProperty("MTN")]
	public string MaterialTypeName {
		get => this._materialTypeName;
		set {
			// string.Equals treats two nulls as equal, so setting null again raises nothing.
			if (string.Equals(this._materialTypeName, value)) return;
			this._materialTypeName = value;
			this.NotifyOfPropertyChange("DomainKey");
			this.NotifyOfPropertyChange(nameof(MaterialType));
			this.NotifyOfPropertyChange(nameof(MaterialFromListCache));
			this.NotifyOfPropertyChange(nameof(Material));
			this.NotifyOfPropertyChange(nameof(MaterialCode));
			this.NotifyOfPropertyChange(nameof(MaterialDescription));
			this.NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
			this.NotifyOfPropertyChange(nameof(MaterialCustomer));
			this.NotifyOfPropertyChange(nameof(MaterialSite));
			this.NotifyOfPropertyChange(nameof(Version));
			this.NotifyOfPropertyChange(nameof(MaterialFolder));
			this.NotifyOfPropertyChange(nameof(MaterialTypeName));
		}
	}

	[DomainKeyField(3)]
	[JsonProperty("C")]
	public bool IsConcentrate {
		get => this._isConcentrate;
		set {
			if (this._isConcentrate == value) return;
			this._isConcentrate = value;
			// The concentrate flag feeds only the DomainKey and no material lookup, so no derived
			// property is announced.
			this.NotifyOfPropertyChange("DomainKey");
			this.NotifyOfPropertyChange(nameof(IsConcentrate));
		}
	}

	[JsonIgnore]
	public IMaterial Material {
		// Precedence is concentrate recipe, then Product, then list lookup: with
		// ConcentrateRecipeId = 5 the recipe is used even when Product is set. A recipe lookup
		// that is not an IMaterial yields null through the as cast and does not fall back to the
		// other two sources.
		get {
			if (this.ConcentrateRecipeId is not null)
				return this.GetListObject(BestmixDomainType.Recipe.ListObjectType, this.ConcentrateRecipeId) as IMaterial;
			return this.Product ?? (IMaterial)this.MaterialFromListCache;
		}
	}

	[IgnoreWhenDiffPatching]
	public ListProduct Product {
		get => this._product;
		set {
			if (Equals(this._product, value)) return;
			this._product = value;
			this.NotifyOfPropertyChange(nameof(Material));
			this.NotifyOfPropertyChange(nameof(MaterialCode));
			this.NotifyOfPropertyChange(nameof(MaterialDescription));
			this.NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
			this.NotifyOfPropertyChange(nameof(MaterialCustomer));
			this.NotifyOfPropertyChange(nameof(MaterialSite));
			this.NotifyOfPropertyChange(nameof(Version));
			this.NotifyOfPropertyChange(nameof(MaterialFolder));
			this.NotifyOfPropertyChange(nameof(Product));
		}
	}

	public int? ConcentrateRecipeId {
		get => this._concentrateRecipeId;
		set {
			// Lifted == on int? is true for null == null, so clearing an already-null id raises
			// nothing.
			if (this._concentrateRecipeId == value) return;
			this._concentrateRecipeId = value;
			this.NotifyOfPropertyChange(nameof(Material));
			this.NotifyOfPropertyChange(nameof(MaterialCode));
			this.NotifyOfPropertyChange(nameof(MaterialDescription));
			this.NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
			this.NotifyOfPropertyChange(nameof(MaterialCustomer));
			this.NotifyOfPropertyChange(nameof(MaterialSite));
			this.NotifyOfPropertyChange(nameof(Version));
			this.NotifyOfPropertyChange(nameof(MaterialFolder));
			this.NotifyOfPropertyChange(nameof(ConcentrateRecipeId));
		}
	}

	[JsonIgnore]
	public IMaterial MaterialFromListCache => this.GetListObject(this.MaterialType, this.Id) as IMaterial;

	[JsonIgnore]
	public string MaterialCode => this.Material is IHasCode ? (this.Material as IHasCode).Code : null;

	[JsonIgnore]
	public IMultiLanguageTextRead MaterialDescription {
		get {
			// A blank or whitespace-only overlay counts as absent and falls through to the
			// material's own description; any other overlay replaces it, wrapped as
			// language-independent text.
			if (!string.IsNullOrWhiteSpace(this.IngredientOverlayDescription))
				return new LanguageIndependentMultiLanguageTextRead(this.IngredientOverlayDescription);
			return this.Material is IHasDescription ? (this.Material as IHasDescription).Description : null;
		}
	}

	[JsonIgnore]
	public IMultiLanguageTextRead MaterialExtendedDescription =>
		this.Material is IHasExtendedDescription ? (this.Material as IHasExtendedDescription).ExtendedDescription : null;

	[JsonIgnore]
	public ListCustomer MaterialCustomer =>
		this.GetListObject<ListCustomer>(this.Material is IHasCustomer ? (this.Material as IHasCustomer).CustomerId : null);

	[JsonIgnore]
	public ListSite MaterialSite =>
		this.GetListObject<ListSite>(this.Material is IHasSite ? (this.Material as IHasSite).SiteId : null);

	[JsonIgnore]
	public int? Version => this.Material is IHasVersion ? (this.Material as IHasVersion).Version : null;

	[JsonIgnore]
	public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(this.MaterialTypeName);

	public string IngredientOverlayDescription {
		get => this._ingredientOverlayDescription;
		set {
			if (string.Equals(this._ingredientOverlayDescription, value)) return;
			this._ingredientOverlayDescription = value;
			this.NotifyOfPropertyChange(nameof(MaterialDescription));
			this.NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
		}
	}

	[JsonIgnore]
	public ListFolder MaterialFolder =>
		this.GetListObject<ListFolder>(this.Material is IHasFolder ? (this.Material as IHasFolder).FolderId : null);

	public double? ConsumptionWeight {
		get => this._consumptionWeight;
		set {
			if (this._consumptionWeight == value) return;
			this._consumptionWeight = value;
			this.NotifyOfPropertyChange(nameof(ConsumptionWeight));
		}
	}

	public ReportMaterialCompositionConsumptionRow() {
	}

	[JsonIgnore]
	public override string DomainKey => OverwritableObject.CreateDomainKey(this.Id, this.MaterialTypeName, this.IsConcentrate);
}
