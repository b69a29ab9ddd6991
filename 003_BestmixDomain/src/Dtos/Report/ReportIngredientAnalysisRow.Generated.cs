/*
 * Holds one report row of a nutrient analysis for an ingredient at a site: the unit text, the
 * value on the product and on dry matter, a unit system id and an optional sequence. The row's
 * DomainKey joins the ingredient, nutrient and site ids, and each of those three setters announces
 * DomainKey together with the list object resolved from its id. NutrientDisplayFormatter is
 * computed from the unit system and the nutrient together, so both of those setters announce it.
 * Setters return early on equal values and notify only on a real change.
 */
using System;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.Report
{
	/// <summary>
	/// ValueTypeName: ReportIngredientAnalysisRow
	/// </summary>
    public class ReportIngredientAnalysisRow : Norrorel.Framework.Blobs.BlobValue
    {	
		private int _ingredientId;
		private int _nutrientId;
		private int _siteId;
		private System.String _nutrientUnitDescription;
		private System.Nullable<System.Double> _nutrientValueOnProduct;
		private System.Nullable<System.Double> _nutrientValueOnDryMatter;
		private int _unitSystemId;
		private System.Nullable<System.Int32> _sequence;
		
		/// <summary>
		/// Leaves every id at 0 and the text and nullable values null; there is no key constructor
		/// here, so callers set the ids through the properties.
		/// </summary>
		public ReportIngredientAnalysisRow()
		{
		}

			
		/// <summary>
		/// Lager
		/// Key: 1
		/// </summary>
		[DomainKeyField(1)]
		public int IngredientId
		{
			get
			{
				return this._ingredientId;
			}
			set
			{					
				if (this._ingredientId == value)
					return;
					
				this._ingredientId = value;
				NotifyOfPropertyChange("Ingredient");
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange(() => IngredientId);
			}
		}		

		/// <summary>
		/// Lager
		/// Key: 1
		/// Reference from: IngredientId
		/// </summary>
		[JsonIgnore]
		public Bestmix.Domain.ListObjects.ListIngredient Ingredient
		{
			get
			{
				return GetListObject<Bestmix.Domain.ListObjects.ListIngredient>(IngredientId);
			}
		}
			
		/// <summary>
		/// Næringsstof
		/// </summary>
		public int NutrientId
		{
			get
			{
				return this._nutrientId;
			}
			set
			{					
				if (this._nutrientId == value)
					return;
					
				this._nutrientId = value;
				NotifyOfPropertyChange("Nutrient");
				NotifyOfPropertyChange("DomainKey");
				// The formatter is chosen per nutrient, so a new NutrientId makes the previously
				// read formatter out of date.
				NotifyOfPropertyChange("NutrientDisplayFormatter");
				NotifyOfPropertyChange(() => NutrientId);
			}
		}		

		/// <summary>
		/// Næringsstof
		/// Reference from: NutrientId
		/// </summary>
		[JsonIgnore]
		public Bestmix.Domain.ListObjects.ListNutrient Nutrient
		{
			get
			{
				return GetListObject<Bestmix.Domain.ListObjects.ListNutrient>(NutrientId);
			}
		}
			
		/// <summary>
		/// Site
		/// </summary>
		public int SiteId
		{
			get
			{
				return this._siteId;
			}
			set
			{					
				if (this._siteId == value)
					return;
					
				this._siteId = value;
				NotifyOfPropertyChange("Site");
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange(() => SiteId);
			}
		}		

		/// <summary>
		/// Site
		/// Reference from: SiteId
		/// </summary>
		[JsonIgnore]
		public Bestmix.Domain.ListObjects.ListSite Site
		{
			get
			{
				return GetListObject<Bestmix.Domain.ListObjects.ListSite>(SiteId);
			}
		}
			
		/// <summary>
		/// Enhed
		/// </summary>
		public System.String NutrientUnitDescription
		{
			get
			{
				return this._nutrientUnitDescription;
			}
			set
			{					
				if (this._nutrientUnitDescription == value)
					return;
					
				this._nutrientUnitDescription = value;
				NotifyOfPropertyChange(() => NutrientUnitDescription);
			}
		}			
			
		/// <summary>
		/// Som produkt
		/// </summary>
		public System.Nullable<System.Double> NutrientValueOnProduct
		{
			get
			{
				return this._nutrientValueOnProduct;
			}
			set
			{					
				if (System.Nullable.Equals(this._nutrientValueOnProduct, value))
					return;
					
				this._nutrientValueOnProduct = value;
				NotifyOfPropertyChange(() => NutrientValueOnProduct);
			}
		}			
			
		/// <summary>
		/// Tørstof
		/// </summary>
		public System.Nullable<System.Double> NutrientValueOnDryMatter
		{
			get
			{
				return this._nutrientValueOnDryMatter;
			}
			set
			{					
				if (System.Nullable.Equals(this._nutrientValueOnDryMatter, value))
					return;
					
				this._nutrientValueOnDryMatter = value;
				NotifyOfPropertyChange(() => NutrientValueOnDryMatter);
			}
		}		

        public override string DomainKey
        {
	        // Made from three ids in the order ingredient, nutrient, site, so a change to any one
	        // of them changes the key.
	        get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(IngredientId, NutrientId, SiteId); }
	    }

			
		/// <summary>
		/// UnitSystemId
		/// </summary>
		public int UnitSystemId
		{
			get
			{
				return this._unitSystemId;
			}
			set
			{					
				if (this._unitSystemId == value)
					return;
					
				this._unitSystemId = value;
				// A different unit system can yield a different formatter, so the formatter is
				// announced. DomainKey is not announced, because the unit system is not part of
				// the key.
				NotifyOfPropertyChange("NutrientDisplayFormatter");
				NotifyOfPropertyChange(() => UnitSystemId);
			}
		}		

		[JsonIgnore]
		public Bestmix.Domain.Blobs.NutrientDisplayFormatter NutrientDisplayFormatter
		{
			get
			{
				// Looks up the unit system for UnitSystemId and asks it for the formatter of
				// NutrientId; the result is recomputed on every read.
				return GetListObject<Bestmix.Domain.ListObjects.ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);
			}
		}
			
		/// <summary>
		/// Sequence
		/// </summary>
		public System.Nullable<System.Int32> Sequence
		{
			get
			{
				return this._sequence;
			}
			set
			{					
				// This is lifted == on int?, so null equals null and assigning null to a null
				// sequence raises nothing.
				if (this._sequence == value)
					return;
					
				this._sequence = value;
				NotifyOfPropertyChange(() => Sequence);
			}
		}		
    }
}
