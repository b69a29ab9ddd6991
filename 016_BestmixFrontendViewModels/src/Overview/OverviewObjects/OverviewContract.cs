/*
 * Describes a contract as an overview row. It has the common text and audit properties plus a
 * linked ListIngredient, an optional quantity and two description strings. All setters share one
 * rule: they return when the new value equals the stored one, and otherwise store it and call
 * NotifyOfPropertyChange with the key from OverviewPropertyNames. What counts as equal depends on
 * the type: ordinal comparison for strings, ticks for dates, Equals for the ingredient and boxed
 * comparison for the quantity.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
	public class OverviewContract : OverviewObject
    {
		#region Private Fields

		string code;
		string description;
		string extendedDescription;
		string folderDisplayValue;

		/// <summary>
		/// A ListIngredient reference that this class only stores and compares in the setter; it
		/// never reads the ingredient's contents.
		/// </summary>
		ListIngredient ingredient;
		string contractTemplateDescriptionOrNoDescription;
		/// <summary>
		/// Nullable so a contract can have no quantity; it starts as null.
		/// </summary>
		double? visualQuantity;
		string statusDescriptionOrNoDescription;
		string modifiedByUserName;
		System.DateTime modifiedOnLocalTime;
		string createdByUserName;
		System.DateTime createdOnLocalTime;
		string debugValue;
		#endregion

		#region Properties
		public string Code
		{
			get { return code; }
			set
			{
				// Ordinal comparison is case-sensitive: two nulls return early, while null versus
				// an empty string stores and notifies.
				if (string.Equals(code, value, System.StringComparison.Ordinal)) { return; }
				code = value; this.NotifyOfPropertyChange(OverviewPropertyNames.Code);
			}
		}
		public string Description
		{
			get { return description; }
			set
			{
				if (string.Equals(description, value, System.StringComparison.Ordinal)) { return; }
				description = value; this.NotifyOfPropertyChange(OverviewPropertyNames.Description);
			}
		}
		public string ExtendedDescription
		{
			get { return extendedDescription; }
			set
			{
				if (string.Equals(extendedDescription, value, System.StringComparison.Ordinal)) { return; }
				extendedDescription = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ExtendedDescription);
			}
		}
		public string FolderDisplayValue
		{
			get { return folderDisplayValue; }
			set
			{
				if (string.Equals(folderDisplayValue, value, System.StringComparison.Ordinal)) { return; }
				folderDisplayValue = value; this.NotifyOfPropertyChange(OverviewPropertyNames.FolderDisplayValue);
			}
		}
		public ListIngredient Ingredient { get => ingredient; set { 
				// object.Equals returns true for the same reference or two nulls and otherwise
				// calls ListIngredient's Equals. A different instance that compares equal
				// therefore leaves the old reference in place and raises no notification.
				if(object.Equals(ingredient, value)) { return; }
				ingredient = value; this.NotifyOfPropertyChange(OverviewPropertyNames.Ingredient); 
			} }
		public string ContractTemplateDescriptionOrNoDescription { get => contractTemplateDescriptionOrNoDescription; set { 
				if(string.Equals(contractTemplateDescriptionOrNoDescription, value, System.StringComparison.Ordinal)) { return; }
				contractTemplateDescriptionOrNoDescription = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ContractTemplateDescriptionOrNoDescription); 
			} }
		public double? VisualQuantity { get => visualQuantity; set { 
				// double.Equals resolves to the static object.Equals here, which boxes both
				// nullables. Null matches null, null and a number differ, and two NaN values count
				// as equal, so setting NaN again does not notify.
				if(double.Equals(visualQuantity, value)) { return; }
				visualQuantity = value; this.NotifyOfPropertyChange(OverviewPropertyNames.VisualQuantity);
            } }
		public string StatusDescriptionOrNoDescription { get => statusDescriptionOrNoDescription; set { 
				if(string.Equals(statusDescriptionOrNoDescription, value, System.StringComparison.Ordinal)) { return; }
				statusDescriptionOrNoDescription = value; this.NotifyOfPropertyChange(OverviewPropertyNames.StatusDescriptionOrNoDescription); 
			} }
		public string ModifiedByUserName { get => modifiedByUserName; set { 
				if(string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) { return; }
				modifiedByUserName = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ModifiedByUserName); 
			} }
		public System.DateTime ModifiedOnLocalTime { get => modifiedOnLocalTime; set { 
				// Ticks alone decide equality, so a value that differs only in Kind is not stored.
				if(System.DateTime.Equals(modifiedOnLocalTime, value)) { return; }
				modifiedOnLocalTime = value; this.NotifyOfPropertyChange(OverviewPropertyNames.ModifiedOnLocalTime); 
			} }
		public string CreatedByUserName { get => createdByUserName; set { 
				if(string.Equals(createdByUserName, value, System.StringComparison.Ordinal)) { return; }
				createdByUserName = value; this.NotifyOfPropertyChange(OverviewPropertyNames.CreatedByUserName); 
			} }
		public System.DateTime CreatedOnLocalTime { get => createdOnLocalTime; set { 
				if(System.DateTime.Equals(createdOnLocalTime, value)) { return; }
				createdOnLocalTime = value; this.NotifyOfPropertyChange(OverviewPropertyNames.CreatedOnLocalTime); 
			} }
		public string DebugValue { get => debugValue; set { 
				if(string.Equals(debugValue, value, System.StringComparison.Ordinal)) { return; }
				debugValue = value; this.NotifyOfPropertyChange(OverviewPropertyNames.DebugValue); 
			} }
		#endregion
	}
}
