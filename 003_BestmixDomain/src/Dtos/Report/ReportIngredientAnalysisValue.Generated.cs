/*
 * Presents one nutrient's analysis result for a report in two parallel sets, the main values and
 * an overlay, each on dry matter and on product. Built from an AnalysisValue, it copies the
 * nutrient, unit system, base name and display values, and the overlay starts as a copy of the
 * main pair until HydrateOverlaySetValues replaces it. Formatted text is computed on each read
 * from a stored display value and the report decimal count of a formatter picked by unit system,
 * nutrient and base name. Each setter announces every computed property that reads the changed
 * value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.Report
{
	/// <summary>
	/// ValueTypeName: ReportIngredientAnalysisValue
	/// </summary>
    public class ReportIngredientAnalysisValue : Norrorel.Framework.Blobs.BlobValue
    {	
		/// <summary>
		/// The display values are AnalysisDisplayValue objects, and any of them may be null, which
		/// makes the matching report values null.
		/// </summary>
		private System.Nullable<System.Int32> _unitSystemId;
		private int _nutrientId;
		private System.String _reportAnalysisBaseName;
		private Bestmix.Domain.Blobs.AnalysisDisplayValue _displayValueOnDryMatter;
		private Bestmix.Domain.Blobs.AnalysisDisplayValue _displayOverlayValueOnDryMatter;
		private Bestmix.Domain.Blobs.AnalysisDisplayValue _displayValueOnProduct;
		private Bestmix.Domain.Blobs.AnalysisDisplayValue _displayOverlayValueOnProduct;
		
		/// <summary>
		/// Leaves NutrientId at 0 and everything else null, so until a unit system is set,
		/// NutrientDisplayFormatter looks one up with a null id.
		/// </summary>
		public ReportIngredientAnalysisValue()
		{
		}

		public ReportIngredientAnalysisValue(Bestmix.Domain.Blobs.AnalysisValue analysisValue)
		{
			// Copies through the setters, so on a fresh object any copied value equal to its
			// default (0 for NutrientId, null for the rest) raises no notification.
			HydrateSetValues(analysisValue);
		}

	    [JsonIgnore]
        public override string DomainKey
        {
	        // The key is the nutrient alone, so two values for the same nutrient share a key; that
	        // is why NutrientId's setter announces DomainKey.
	        get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(NutrientId); }
	    }

			
		/// <summary>
		/// ValuationUnitSystem
		/// </summary>
		public System.Nullable<System.Int32> UnitSystemId
		{
			get
			{
				return this._unitSystemId;
			}
			set
			{					
				// This is lifted == on int?: going from null to null returns here, while going
				// from null to 3 stores the value and notifies.
				if (this._unitSystemId == value)
					return;
					
				this._unitSystemId = value;
				// The formatter depends on the unit system, and the unit description and every
				// formatted value read the formatter, so all of them are announced. The
				// unformatted values are left out because they never read the formatter.
				NotifyOfPropertyChange("NutrientDisplayFormatter");
				NotifyOfPropertyChange("UnitDescription");
				NotifyOfPropertyChange("ReportValueOnDryMatterFormatted");
				NotifyOfPropertyChange("ReportValueOptionFormatted");
				NotifyOfPropertyChange("ReportValueOnProductFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOnDryMatterFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOnProductFormatted");
				NotifyOfPropertyChange(() => UnitSystemId);
			}
		}			
			
		/// <summary>
		/// Næringsstof
		/// Key: 1
		/// </summary>
		[DomainKeyField(1)]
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
				// Every property that reads NutrientId, directly or through Nutrient,
				// AnalysisMethod or the formatter, is announced. The unformatted values are not,
				// because they read only the stored display values.
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("Nutrient");
				NotifyOfPropertyChange("AnalysisMethodId");
				NotifyOfPropertyChange("AnalysisMethod");
				NotifyOfPropertyChange("AnalysisMethodDescription");
				NotifyOfPropertyChange("HasReadPermission");
				NotifyOfPropertyChange("NutrientCode");
				NotifyOfPropertyChange("NutrientDescription");
				NotifyOfPropertyChange("NutrientExtendedDescription");
				NotifyOfPropertyChange("NutrientDisplayFormatter");
				NotifyOfPropertyChange("UnitDescription");
				NotifyOfPropertyChange("ReportValueOnDryMatterFormatted");
				NotifyOfPropertyChange("ReportValueOptionFormatted");
				NotifyOfPropertyChange("ReportValueOnProductFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOnDryMatterFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOnProductFormatted");
				NotifyOfPropertyChange(() => NutrientId);
			}
		}		

		/// <summary>
		/// Næringsstof
		/// Key: 1
		/// Reference from: NutrientId
		/// </summary>
		[JsonIgnore]
		[ReportProperty(@"Nutrient", ReportPropertyAttribute.ShowReportProperty.YesTableOnly)]
		public Bestmix.Domain.ListObjects.ListNutrient Nutrient
		{
			get
			{
				return GetListObject<Bestmix.Domain.ListObjects.ListNutrient>(NutrientId);
			}
		}


		/// <summary>
		/// Nutrient.Code
		/// </summary>
		[JsonIgnore]
		public string NutrientCode {
			// The ?. makes these text properties null instead of throwing when no nutrient is
			// found for the id.
			get { return Nutrient?.Code; }
		}

		/// <summary>
		/// Nutrient.Description
		/// </summary>
		[JsonIgnore]
		public Norrorel.Framework.Blobs.IMultiLanguageTextRead NutrientDescription {
			get { return Nutrient?.Description; }
		}

		/// <summary>
		/// Nutrient.ExtendedDescription
		/// </summary>
		[JsonIgnore]
		public Norrorel.Framework.Blobs.IMultiLanguageTextRead NutrientExtendedDescription {
			get { return Nutrient?.ExtendedDescription; }
		}

		/// <summary>
		/// NutrientDisplayFormatter.WeightBaseUnit.Description
		/// </summary>
		[JsonIgnore]
		public Norrorel.Framework.Blobs.IMultiLanguageTextRead UnitDescription {
			// Null when there is no formatter or the formatter has no weight base unit.
			get { return NutrientDisplayFormatter?.WeightBaseUnit?.Description; }
		}
			
		/// <summary>
		/// Value on dry matter
		/// </summary>
		[JsonIgnore]
		[ReportProperty(@"Value on dry matter (formatted)")]
		public string ReportValueOnDryMatterFormatted
		{
			get
			{
			    // When DisplayValueOnDryMatter is null the whole chain is null and
			    // FormatWithNumberOfDecimals is not called. Otherwise the report decimal count is
			    // passed, and that count is itself null when no formatter is found.
			    return DisplayValueOnDryMatter?.Value.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
			}
		}
		/// <summary>
		/// Unformatted value on dry matter
		/// </summary>
		[JsonIgnore]
		[ReportProperty(@"Value on dry matter (unformatted)")]
		public double? ReportValueOnDryMatterUnformatted
		{
			get
			{
			    return DisplayValueOnDryMatter?.Value;
			}
		}
		/// <summary>
		/// Value on product
		/// </summary>
		[JsonIgnore]
		[ReportProperty(@"Value on product (formatted)")]
		public string ReportValueOnProductFormatted
		{
			get
			{
			    return DisplayValueOnProduct?.Value.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
			}
		}
		/// <summary>
		/// Unformatted value on product
		/// </summary>
		[JsonIgnore]
		[ReportProperty(@"Value on product (unformatted)")]
		public double? ReportValueOnProductUnformatted
		{
			get
			{
			    return DisplayValueOnProduct?.Value;
			}
		}
		/// <summary>
		/// NutrientDisplayFormatter
		/// </summary>
		[JsonIgnore]
		[ReportProperty(@"Notation", ReportPropertyAttribute.ShowReportProperty.YesTableOnly)]
		public Bestmix.Domain.Blobs.NutrientDisplayFormatter NutrientDisplayFormatter
		{
			get
			{
				// With a nullable unit system id, the ?. on the lookup result yields null instead
				// of throwing. The base name is passed to GetFormatter along with the nutrient,
				// which is why ReportAnalysisBaseName's setter announces the formatter.
				return GetListObject<Bestmix.Domain.ListObjects.ListUnitSystem>(UnitSystemId)?.GetFormatter(NutrientId, ReportAnalysisBaseName);
			}
		}
			
		/// <summary>
		/// ReportAnalysisBaseName
		/// </summary>
		public System.String ReportAnalysisBaseName
		{
			get
			{
				return this._reportAnalysisBaseName;
			}
			set
			{					
				if (this._reportAnalysisBaseName == value)
					return;
					
				this._reportAnalysisBaseName = value;
				// The base name feeds both the formatter and ReportOptionHelper, so besides the
				// formatted values it announces both unformatted option values.
				NotifyOfPropertyChange("NutrientDisplayFormatter");
				NotifyOfPropertyChange("UnitDescription");
				NotifyOfPropertyChange("ReportValueOnDryMatterFormatted");
				NotifyOfPropertyChange("ReportValueOptionFormatted");
				NotifyOfPropertyChange("ReportValueOnProductFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOnDryMatterFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOnProductFormatted");
				NotifyOfPropertyChange("ReportValueOptionUnformatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionUnformatted");
				NotifyOfPropertyChange(() => ReportAnalysisBaseName);
			}
		}			
			
		/// <summary>
		/// Report value on dry matter
		/// </summary>
		public Bestmix.Domain.Blobs.AnalysisDisplayValue DisplayValueOnDryMatter
		{
			get
			{
				return this._displayValueOnDryMatter;
			}
			set
			{					
				// Static object.Equals returns early for the same reference or for two nulls;
				// otherwise the display value type's own Equals decides.
				if (Equals(this._displayValueOnDryMatter, value))
					return;
					
				this._displayValueOnDryMatter = value;
				// The option properties take the dry-matter value as one of their candidates, so
				// both main option values are announced along with the dry-matter values.
				NotifyOfPropertyChange("ReportValueOnDryMatterFormatted");
				NotifyOfPropertyChange("ReportValueOptionFormatted");
				NotifyOfPropertyChange("ReportValueOnDryMatterUnformatted");
				NotifyOfPropertyChange("ReportValueOptionUnformatted");
				NotifyOfPropertyChange(() => DisplayValueOnDryMatter);
			}
		}			
			
		/// <summary>
		/// Report Overlay value on dry matter
		/// </summary>
		public Bestmix.Domain.Blobs.AnalysisDisplayValue DisplayOverlayValueOnDryMatter
		{
			get
			{
				return this._displayOverlayValueOnDryMatter;
			}
			set
			{					
				if (Equals(this._displayOverlayValueOnDryMatter, value))
					return;
					
				this._displayOverlayValueOnDryMatter = value;
				NotifyOfPropertyChange("ReportOverlayValueOnDryMatterFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOnDryMatterUnformatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionUnformatted");
				NotifyOfPropertyChange(() => DisplayOverlayValueOnDryMatter);
			}
		}			
			
		/// <summary>
		/// Report value on product
		/// </summary>
		public Bestmix.Domain.Blobs.AnalysisDisplayValue DisplayValueOnProduct
		{
			get
			{
				return this._displayValueOnProduct;
			}
			set
			{					
				// The overlay option's unformatted value is also announced here.
				if (Equals(this._displayValueOnProduct, value))
					return;
					
				this._displayValueOnProduct = value;
				// The product value fills most candidate slots of the main option properties, so
				// both of those are announced with the product values.
				NotifyOfPropertyChange("ReportValueOnProductFormatted");
				NotifyOfPropertyChange("ReportValueOptionFormatted");
				NotifyOfPropertyChange("ReportValueOnProductUnformatted");
				NotifyOfPropertyChange("ReportValueOptionUnformatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionUnformatted");
				NotifyOfPropertyChange(() => DisplayValueOnProduct);
			}
		}			
			
		/// <summary>
		/// Report Overlay value on product
		/// </summary>
		public Bestmix.Domain.Blobs.AnalysisDisplayValue DisplayOverlayValueOnProduct
		{
			get
			{
				return this._displayOverlayValueOnProduct;
			}
			set
			{					
				if (Equals(this._displayOverlayValueOnProduct, value))
					return;
					
				this._displayOverlayValueOnProduct = value;
				// Overlay counterpart of the product setter: it announces the overlay product
				// values and both overlay option values.
				NotifyOfPropertyChange("ReportOverlayValueOnProductFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionFormatted");
				NotifyOfPropertyChange("ReportOverlayValueOnProductUnformatted");
				NotifyOfPropertyChange("ReportOverlayValueOptionUnformatted");
				NotifyOfPropertyChange(() => DisplayOverlayValueOnProduct);
			}
		}

		/// <summary>
		/// Nutrient.AnalysisMethodId
		/// </summary>
		[JsonIgnore]
		public int? AnalysisMethodId {
			// Read straight from Nutrient. NutrientId's setter announces it, together with
			// AnalysisMethod, which is resolved from this id.
			get { return Nutrient.AnalysisMethodId; }
		}

		/// <summary>
		/// HasReadPermission
		/// </summary>
		[JsonIgnore]
		public bool HasReadPermission {
			get { return Nutrient.HasReadPermission; }
		}
			
		/// <summary>
		/// Formatteret værdi på tørstof (overlay)
		/// </summary>
		[JsonIgnore]
		public string ReportOverlayValueOnDryMatterFormatted
		{
			get
			{
			    return DisplayOverlayValueOnDryMatter?.Value.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
			}
		}
		/// <summary>
		/// Uformateret værdi på tørstof (overlay)
		/// </summary>
		[JsonIgnore]
		public double? ReportOverlayValueOnDryMatterUnformatted
		{
			get
			{
			    return DisplayOverlayValueOnDryMatter?.Value;
			}
		}
		/// <summary>
		/// Formatteret værdi på produkt (overlay)
		/// </summary>
		[JsonIgnore]
		public string ReportOverlayValueOnProductFormatted
		{
			get
			{
			    return DisplayOverlayValueOnProduct?.Value.FormatWithNumberOfDecimals(NutrientDisplayFormatter?.WeightBaseNumberOfDecimalsOnReport);
			}
		}
		/// <summary>
		/// Uformateret værdi på produkt (overlay)
		/// </summary>
		[JsonIgnore]
		public double? ReportOverlayValueOnProductUnformatted
		{
			get
			{
			    return DisplayOverlayValueOnProduct?.Value;
			}
		}
		/// <summary>
		/// ReportValueOptionFormatted
		/// </summary>
		[JsonIgnore]
		[ReportProperty(@"Value (option) (formatted)")]
		public string ReportValueOptionFormatted
		{
			get
			{
				// Passes the base name and five candidates to ReportOptionHelper. The third
				// candidate is the formatted dry-matter value and the other four are the formatted
				// product value, so each of the helper's five slots holds one of these two values.
				return Bestmix.Domain.Helpers.ReportOptionHelper.GetReportOptionValue(ReportAnalysisBaseName, ReportValueOnProductFormatted, ReportValueOnProductFormatted, ReportValueOnDryMatterFormatted, ReportValueOnProductFormatted, ReportValueOnProductFormatted);
			    
			}
		}
		/// <summary>
		/// ReportValueOptionUnformatted
		/// </summary>
		[JsonIgnore]
		[ReportProperty(@"Value (option) (unformatted)")]
		public double? ReportValueOptionUnformatted
		{
			get
			{
				// Uses the same slot layout with unformatted numbers: slot three holds dry matter
				// and the rest hold product.
				return Bestmix.Domain.Helpers.ReportOptionHelper.GetReportOptionValue(ReportAnalysisBaseName, ReportValueOnProductUnformatted, ReportValueOnProductUnformatted, ReportValueOnDryMatterUnformatted, ReportValueOnProductUnformatted, ReportValueOnProductUnformatted);
			    
			}
		}
		/// <summary>
		/// ReportOverlayValueOptionFormatted
		/// </summary>
		[JsonIgnore]
		public string ReportOverlayValueOptionFormatted
		{
			get
			{
				// Overlay counterpart of the formatted option value, with the same slot layout:
				// the third slot holds dry matter and the others hold product.
				return Bestmix.Domain.Helpers.ReportOptionHelper.GetReportOptionValue(ReportAnalysisBaseName, ReportOverlayValueOnProductFormatted, ReportOverlayValueOnProductFormatted, ReportOverlayValueOnDryMatterFormatted, ReportOverlayValueOnProductFormatted, ReportOverlayValueOnProductFormatted);
			    
			}
		}
		/// <summary>
		/// ReportOverlayValueOptionUnformatted
		/// </summary>
		[JsonIgnore]
		public double? ReportOverlayValueOptionUnformatted
		{
			get
			{
				return Bestmix.Domain.Helpers.ReportOptionHelper.GetReportOptionValue(ReportAnalysisBaseName, ReportOverlayValueOnProductUnformatted, ReportOverlayValueOnProductUnformatted, ReportOverlayValueOnDryMatterUnformatted, ReportOverlayValueOnProductUnformatted, ReportOverlayValueOnProductUnformatted);
			    
			}
		}

		/// <summary>
		/// Analysis method
		/// Reference from: AnalysisMethodId
		/// </summary>
		[JsonIgnore]
		[FieldToken(@"Field_AnalysisMethod")]
		public Bestmix.Domain.ListObjects.ListAnalysisMethod AnalysisMethod
		{
			get
			{
				// Resolved from the nullable AnalysisMethodId on each read.
				// AnalysisMethodDescription reads this and gives null when no method is found.
				return GetListObject<Bestmix.Domain.ListObjects.ListAnalysisMethod>(AnalysisMethodId);
			}
		}


		/// <summary>
		/// AnalysisMethod.DescriptionOrNoDescriptionWithoutWhitespaces
		/// </summary>
		[JsonIgnore]
		public string AnalysisMethodDescription {
			get { return AnalysisMethod?.DescriptionOrNoDescriptionWithoutWhitespaces; }
		}
		/// <summary>
		/// Replaces only the overlay pair and leaves the main values, nutrient, unit system and
		/// base name untouched. Because the constructor starts the overlay as a copy of the main
		/// values, calling this afterwards is what lets the two sets differ.
		/// </summary>
		public void HydrateOverlaySetValues(Bestmix.Domain.Blobs.AnalysisValue analysisValue)
		{
			DisplayOverlayValueOnDryMatter = analysisValue.DisplayValueOnDryMatter;
			DisplayOverlayValueOnProduct = analysisValue.DisplayValueOnProduct;

		}

		private void HydrateSetValues(Bestmix.Domain.Blobs.AnalysisValue analysisValue)
		{
			// Every setter here only stores and notifies, and the report values are computed on
			// read. The order of these assignments therefore changes only the order of
			// notifications, not the resulting values.
			NutrientId = analysisValue.NutrientId;
			UnitSystemId = analysisValue.UnitSystemId;
			ReportAnalysisBaseName = analysisValue.ReportAnalysisBaseName;
			DisplayValueOnDryMatter = analysisValue.DisplayValueOnDryMatter;
			DisplayValueOnProduct = analysisValue.DisplayValueOnProduct;
			// The overlay starts as the same display value objects as the main pair, so main and
			// overlay report values match until HydrateOverlaySetValues is called.
			DisplayOverlayValueOnProduct = analysisValue.DisplayValueOnProduct;
			DisplayOverlayValueOnDryMatter = analysisValue.DisplayValueOnDryMatter;
		}
    }
}
