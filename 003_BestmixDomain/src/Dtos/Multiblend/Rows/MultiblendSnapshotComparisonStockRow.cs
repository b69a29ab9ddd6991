/*
 * Holds one stock row of a multiblend snapshot comparison, built from a material plus its snapshot
 * values for one dimension and site. The material constructor copies identity and display
 * attributes into properties. Every setter ignores an unchanged value; otherwise it raises change
 * notifications for itself and for each computed property that reads it (DomainKey,
 * MaterialTypedId, MaterialType, Image, DataType), so bound views refresh derived values. The
 * companion collection type is an observable list of these rows that can be seeded from a
 * sequence.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
	public class MultiblendSnapshotComparisonStockRow : OverwritableObject, IMultiblendSnapshotRow, IHasDisplaySequence
	{
		private int _id;
		private string _materialTypeName;
		private int _siteId;
		private string _stockTypeName;
		private int _dimensionId;
		private string _code;
		private string _description;
		private string _extendedDescription;
		private string _materialSite;
		private string _materialCustomer;
		private int? _materialVersion;
		private bool _isIngredient;
		private bool _isEnzyme;
		private bool _isRecipeBase;
		private bool _isRecipe;
		private bool _isProduct;
		private bool _activeVersion;
		private string _priceBaseName;
		private bool _isFixedRecipe;
		private bool _isManualRecipe;
		private string _materialDomainKey;
		private List<RecipeMultiblendSnapshotValue> _snapshotValues;
		private bool _isTopRow;
		private List<string> _customColors;
		private double? _displaySequence;

		/// <summary>
		/// Leaves every field at its default so Json.NET can fill the public properties afterwards;
		/// SetMaterial does not run here, so the type flags come only from the serialized data.
		/// </summary>
		[JsonConstructor]
		public MultiblendSnapshotComparisonStockRow()
		{
		}

		/// <summary>
		/// The material must not be null, since it is dereferenced immediately. StockTypeName is
		/// not set here and stays null in DomainKey until assigned. The row keeps the caller's list
		/// reference rather than a copy.
		/// </summary>
		public MultiblendSnapshotComparisonStockRow(
			IMaterial material, 
			List<RecipeMultiblendSnapshotValue> materialValues, 
			int dimensionId, 
			int siteId)
		{
			Id = material.Id;
			MaterialTypeName = material.MaterialTypeName;

			DimensionId = dimensionId;
			SiteId = siteId;

			SetMaterial(material);
			
			SnapshotValues = materialValues;
		}

		/// <summary>
		/// Recomputed on every read from the five fields marked DomainKeyField 1 to 5, which is why
		/// each of those setters also notifies DomainKey.
		/// </summary>
		public string DomainKey => CreateDomainKey(Id, MaterialTypeName, SiteId, StockTypeName, DimensionId);

		[DomainKeyField(1)]
		[ProtectedField]
		public int Id
		{
			get { return _id; }
			set
			{
				// Returning early on an equal value suppresses redundant notifications.
				if (_id == value) return;
				_id = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => MaterialTypedId);
				NotifyOfPropertyChange(() => Id);
			}
		}

		[RequiredField]
		[DomainKeyField(2)]
		[ProtectedField]
		public string MaterialTypeName
		{
			get { return _materialTypeName; }
			set
			{
				// The static string.Equals treats two nulls as equal and compares ordinally, so
				// names that differ only in case count as a change.
				if (string.Equals(_materialTypeName, value)) return;
				_materialTypeName = value;
				NotifyOfPropertyChange(() => DomainKey);
				// MaterialType, Image and MaterialTypedId are all derived from the type name, so
				// each must be re-announced.
				NotifyOfPropertyChange(() => MaterialType);
				NotifyOfPropertyChange(() => Image);
				NotifyOfPropertyChange(() => MaterialTypedId);
				NotifyOfPropertyChange(() => MaterialTypeName);
			}
		}

		[JsonIgnore]
		public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

		[JsonIgnore]
		public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

		[RequiredField]
		[DomainKeyField(3)]
		[ProtectedField]
		public int SiteId
		{
			get { return _siteId; }
			set
			{
				if (_siteId == value) return;
				_siteId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => SiteId);
			}
		}

		[DomainKeyField(4)]
		public string StockTypeName
		{
			get { return _stockTypeName; }
			set
			{
				if (string.Equals(_stockTypeName, value)) return;
				_stockTypeName = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => StockTypeName);
			}
		}

		[DomainKeyField(5)]
		[ProtectedField]
		public int DimensionId
		{
			get { return _dimensionId; }
			set
			{
				if (_dimensionId == value) return;
				_dimensionId = value;
				NotifyOfPropertyChange(() => DomainKey);
				NotifyOfPropertyChange(() => DimensionId);
			}
		}

		/// <summary>
		/// Optional traits are probed with `as`, so a material without a site, customer, version or
		/// domain key leaves that property null. The direct casts below are guarded by the type
		/// flags through `&amp;&amp;` or `?:`. A material flagged as a product that is not a
		/// ListProduct would throw InvalidCastException.
		/// </summary>
		private void SetMaterial(IMaterial material)
		{
			Code = material.Code;
			Description = material.DescriptionText;
			ExtendedDescription = material.ExtendedDescriptionText;
			MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
			MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
			MaterialVersion = (material as IHasVersion)?.Version;

			IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
			IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);
			IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
			IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);

			// For a non-product, short-circuiting yields false without attempting the cast.
			ActiveVersion = IsProduct && ((ListProduct) material).ActiveVersion;
			// Non-ingredients get a null price base name.
			PriceBaseName = IsIngredient ? ((ListIngredient)material).PriceBaseName : default(string);
			// A recipe whose composition state is neither Fixed nor Manual leaves both flags
			// false.
			IsFixedRecipe = IsRecipe && ((ListRecipe)material).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
			IsManualRecipe = IsRecipe && ((ListRecipe)material).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
			MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;

			// IsEnzyme is assigned only for ingredients; for other materials it keeps its current
			// value, which is false on a freshly constructed row.
			if (IsIngredient)
			{
				var enzymeType = EnzymeType.EnzymeTypeFromBestmixEnzymeType(((ListIngredient)material).EnzymeType);
				IsEnzyme = EnzymeType.IsEnzyme(enzymeType);
			}
		}

		public string Code
		{
			get { return _code; }
			set
			{
				if (string.Equals(_code, value)) return;
				_code = value;
				NotifyOfPropertyChange(() => Code);
			}
		}

		public string Description
		{
			get { return _description; }
			set
			{
				if (string.Equals(_description, value)) return;
				_description = value;
				NotifyOfPropertyChange(() => Description);
			}
		}

		public string ExtendedDescription
		{
			get { return _extendedDescription; }
			set
			{
				if (string.Equals(_extendedDescription, value)) return;
				_extendedDescription = value;
				NotifyOfPropertyChange(() => ExtendedDescription);
			}
		}

		public string MaterialSite
		{
			get { return _materialSite; }
			set
			{
				if (string.Equals(_materialSite, value)) return;
				_materialSite = value;
				NotifyOfPropertyChange(() => MaterialSite);
			}
		}

		public string MaterialCustomer
		{
			get { return _materialCustomer; }
			set
			{
				if (string.Equals(_materialCustomer, value)) return;
				_materialCustomer = value;
				NotifyOfPropertyChange(() => MaterialCustomer);
			}
		}

		public int? MaterialVersion
		{
			get { return _materialVersion; }
			set
			{
				if (_materialVersion == value) return;
				_materialVersion = value;
				NotifyOfPropertyChange(() => MaterialVersion);
			}
		}

		public bool IsIngredient
		{
			get { return _isIngredient; }
			set
			{
				if (_isIngredient == value) return;
				_isIngredient = value;
				NotifyOfPropertyChange(() => IsIngredient);
			}
		}

		public bool IsEnzyme
		{
			get { return _isEnzyme; }
			set
			{
				if (_isEnzyme == value) return;
				_isEnzyme = value;
				// Image checks IsEnzyme first, so this change can alter the displayed icon.
				NotifyOfPropertyChange(() => Image);
				NotifyOfPropertyChange(() => IsEnzyme);
			}
		}

		public bool IsRecipeBase
		{
			get { return _isRecipeBase; }
			set
			{
				if (_isRecipeBase == value) return;
				_isRecipeBase = value;
				NotifyOfPropertyChange(() => IsRecipeBase);
			}
		}

		public bool IsRecipe
		{
			get { return _isRecipe; }
			set
			{
				if (_isRecipe == value) return;
				_isRecipe = value;
				NotifyOfPropertyChange(() => IsRecipe);
			}
		}

		public bool IsProduct
		{
			get { return _isProduct; }
			set
			{
				if (_isProduct == value) return;
				_isProduct = value;
				NotifyOfPropertyChange(() => Image);
				NotifyOfPropertyChange(() => IsProduct);
			}
		}

		public bool ActiveVersion
		{
			get { return _activeVersion; }
			set
			{
				if (_activeVersion == value) return;
				_activeVersion = value;
				NotifyOfPropertyChange(() => Image);
				NotifyOfPropertyChange(() => ActiveVersion);
			}
		}


		public string PriceBaseName
		{
			get { return _priceBaseName; }
			set
			{
				if (string.Equals(_priceBaseName, value)) return;
				_priceBaseName = value;
				NotifyOfPropertyChange(() => PriceBaseName);
			}
		}

		
		public bool IsFixedRecipe
		{
			get { return _isFixedRecipe; }
			set
			{
				if (_isFixedRecipe == value) return;
				_isFixedRecipe = value;
				NotifyOfPropertyChange(() => Image);
				NotifyOfPropertyChange(() => IsFixedRecipe);
			}
		}

		public bool IsManualRecipe
		{
			get { return _isManualRecipe; }
			set
			{
				if (_isManualRecipe == value) return;
				_isManualRecipe = value;
				NotifyOfPropertyChange(() => Image);
				NotifyOfPropertyChange(() => IsManualRecipe);
			}
		}

		public string MaterialDomainKey
		{
			get { return _materialDomainKey; }
			set
			{
				if (string.Equals(_materialDomainKey, value)) return;
				_materialDomainKey = value;
				NotifyOfPropertyChange(() => MaterialDomainKey);
			}
		}

		[JsonIgnore]
		public NorrorelImage Image
		{
			// Checks run in priority order: enzyme, then product, then fixed recipe, then manual
			// recipe, then the material type's own image. For example, a product with
			// ActiveVersion true returns ActiveProduct, and with false returns Product. The result
			// is null when MaterialType is null.
			get
			{
				if (IsEnzyme) return BestmixImage.Enzyme;
				if (IsProduct) return ActiveVersion ? BestmixImage.ActiveProduct : BestmixImage.Product;
				if (IsFixedRecipe) return BestmixImage.FixedRecipe;
				if (IsManualRecipe) return BestmixImage.RecipeManual;

				return MaterialType?.Image;
			}
		}

		public List<RecipeMultiblendSnapshotValue> SnapshotValues
		{
			get { return _snapshotValues; }
			set
			{
				// Equals on two lists compares references. Assigning a different list with
				// identical items still notifies, while adding to or removing from the current
				// list in place raises nothing.
				if (Equals(_snapshotValues, value)) return;
				_snapshotValues = value;
				NotifyOfPropertyChange(() => SnapshotValues);
			}
		}

		public bool IsTopRow
		{
			get { return _isTopRow; }
			set
			{
				if (_isTopRow == value) return;
				_isTopRow = value;
				// DataType is derived from IsTopRow, so it is re-announced here.
				NotifyOfPropertyChange(() => DataType);
				NotifyOfPropertyChange(() => IsTopRow);
			}
		}

		public List<string> CustomColors
		{
			get { return _customColors; }
			set
			{
				// Same reference comparison as SnapshotValues: in-place edits to the color list
				// are not announced.
				if (Equals(_customColors, value)) return;
				_customColors = value;
				NotifyOfPropertyChange(() => CustomColors);
			}
		}

		public double? DisplaySequence
		{
			get { return _displaySequence; }
			set
			{
				// Lifted nullable comparison: null equals null, and null against any number counts
				// as a change.
				if (_displaySequence == value) return;
				_displaySequence = value;
				NotifyOfPropertyChange(() => DisplaySequence);
			}
		}

		[JsonIgnore]
		public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;
	}

	/// <summary>
	/// Observable collection of comparison stock rows, with no behavior beyond its base.
	/// </summary>
	public class MultiblendSnapshotComparisonStockRowCollection : NorrorelObservableCollection<MultiblendSnapshotComparisonStockRow>
	{
		public MultiblendSnapshotComparisonStockRowCollection() { }

		/// <summary>
		/// Seeds the collection from the given rows through the inherited AddRange.
		/// </summary>
		public MultiblendSnapshotComparisonStockRowCollection(IEnumerable<MultiblendSnapshotComparisonStockRow> items)
		{
			AddRange(items);
		}
	}
}
