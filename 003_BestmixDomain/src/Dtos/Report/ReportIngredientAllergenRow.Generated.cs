/*
 * Holds one report row that pairs an ingredient with an allergen, plus display values for
 * presence, concentration, cross contamination and particulates. The two integer ids form the
 * row's composite DomainKey, and the Ingredient and Allergen properties turn those ids into list
 * objects through the base class lookup each time they are read. Each setter stores a value only
 * when it differs from the current one, then announces the change, so repeated equal assignments
 * raise nothing. The key setters also announce DomainKey and the resolved reference, because both
 * are computed from the id rather than stored.
 */
using System;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.Report
{
	/// <summary>
	/// ValueTypeName: ReportIngredientAllergenRow
	/// </summary>
    public class ReportIngredientAllergenRow : Norrorel.Framework.Blobs.BlobValue
    {	
		/// <summary>
		/// In the shown code each backing field is written only by its own property setter, so
		/// every change goes through the equality check and the notification.
		/// </summary>
		private int _ingredientId;
		private int _allergenId;
		private System.String _presentName;
		private System.Nullable<System.Double> _displayPercentage;
		private System.Nullable<System.Double> _displayConcentrationValue;
		private System.String _crossContaminationName;
		private System.Nullable<System.Double> _displayMaxCcValue;
		private System.Nullable<System.Double> _displayParticulatePercentage;
		private System.Nullable<System.Double> _displayParticulateValue;
		
		/// <summary>
		/// Leaves both ids at 0 and every string and nullable value null, so a row built this way
		/// has a DomainKey made from 0 and 0 until its keys are set.
		/// </summary>
		public ReportIngredientAllergenRow()
		{
		}

		/// <summary>
		/// Assigns the keys through the properties, so the usual notifications fire; an argument of
		/// 0 raises nothing, because the field already holds 0.
		/// </summary>
		public ReportIngredientAllergenRow(int ingredientId, int allergenId)
		{
			this.IngredientId = ingredientId;
			this.AllergenId = allergenId;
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
				// Returning early on an equal value keeps repeated assignments from raising
				// notifications.
				if (this._ingredientId == value)
					return;
					
				this._ingredientId = value;
				// Ingredient and DomainKey are both computed from this id, so listeners are told
				// they changed before the id itself is announced.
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
				// Looked up on every read rather than kept in a field, so it always follows the
				// current IngredientId.
				return GetListObject<Bestmix.Domain.ListObjects.ListIngredient>(IngredientId);
			}
		}
			
		/// <summary>
		/// Allergen
		/// Key: 2
		/// </summary>
		[DomainKeyField(2)]
		public int AllergenId
		{
			get
			{
				return this._allergenId;
			}
			set
			{					
				if (this._allergenId == value)
					return;
					
				this._allergenId = value;
				NotifyOfPropertyChange("Allergen");
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange(() => AllergenId);
			}
		}		

		/// <summary>
		/// Allergen
		/// Key: 2
		/// Reference from: AllergenId
		/// </summary>
		[JsonIgnore]
		public Bestmix.Domain.ListObjects.ListAllergen Allergen
		{
			get
			{
				return GetListObject<Bestmix.Domain.ListObjects.ListAllergen>(AllergenId);
			}
		}
			
		/// <summary>
		/// Navn
		/// </summary>
		public System.String PresentName
		{
			get
			{
				return this._presentName;
			}
			set
			{					
				// String == compares contents, so assigning an equal but separate string instance
				// raises nothing, and null equals only null.
				if (this._presentName == value)
					return;
					
				this._presentName = value;
				NotifyOfPropertyChange(() => PresentName);
			}
		}			
			
		/// <summary>
		/// Display Native/Percentage
		/// </summary>
		public System.Nullable<System.Double> DisplayPercentage
		{
			get
			{
				return this._displayPercentage;
			}
			set
			{					
				// Nullable.Equals treats two nulls as equal and a null against a number as
				// different. Going from null to null, or from 1.5 to 1.5, returns here, while
				// going from null to 0 stores the value and notifies.
				if (System.Nullable.Equals(this._displayPercentage, value))
					return;
					
				this._displayPercentage = value;
				NotifyOfPropertyChange(() => DisplayPercentage);
			}
		}			
			
		/// <summary>
		/// Display Native/Concentration
		/// </summary>
		public System.Nullable<System.Double> DisplayConcentrationValue
		{
			get
			{
				return this._displayConcentrationValue;
			}
			set
			{					
				if (System.Nullable.Equals(this._displayConcentrationValue, value))
					return;
					
				this._displayConcentrationValue = value;
				NotifyOfPropertyChange(() => DisplayConcentrationValue);
			}
		}			
			
		/// <summary>
		/// Krydsforurening
		/// </summary>
		public System.String CrossContaminationName
		{
			get
			{
				return this._crossContaminationName;
			}
			set
			{					
				if (this._crossContaminationName == value)
					return;
					
				this._crossContaminationName = value;
				NotifyOfPropertyChange(() => CrossContaminationName);
			}
		}			
			
		/// <summary>
		/// Display Cross Contamination/Maximum Value
		/// </summary>
		public System.Nullable<System.Double> DisplayMaxCcValue
		{
			get
			{
				return this._displayMaxCcValue;
			}
			set
			{					
				if (System.Nullable.Equals(this._displayMaxCcValue, value))
					return;
					
				this._displayMaxCcValue = value;
				NotifyOfPropertyChange(() => DisplayMaxCcValue);
			}
		}		

        public override string DomainKey
        {
	        // Built from both key ids, IngredientId first and then AllergenId, which is why each
	        // of those two setters announces DomainKey.
	        get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(IngredientId, AllergenId); }
	    }

			
		/// <summary>
		/// Display Particulate/Percentage
		/// </summary>
		public System.Nullable<System.Double> DisplayParticulatePercentage
		{
			get
			{
				return this._displayParticulatePercentage;
			}
			set
			{					
				if (System.Nullable.Equals(this._displayParticulatePercentage, value))
					return;
					
				this._displayParticulatePercentage = value;
				NotifyOfPropertyChange(() => DisplayParticulatePercentage);
			}
		}			
			
		/// <summary>
		/// Display Particulate/Value
		/// </summary>
		public System.Nullable<System.Double> DisplayParticulateValue
		{
			get
			{
				return this._displayParticulateValue;
			}
			set
			{					
				if (System.Nullable.Equals(this._displayParticulateValue, value))
					return;
					
				this._displayParticulateValue = value;
				NotifyOfPropertyChange(() => DisplayParticulateValue);
			}
		}		
    }
}
