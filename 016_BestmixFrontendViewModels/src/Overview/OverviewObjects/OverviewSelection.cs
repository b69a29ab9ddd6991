/*
 * Stores code, descriptions, folder text, a domain sub-type, a public flag and audit values for a
 * selection as properties on an OverviewObject. All setters share one pattern: return on an equal
 * value, or else assign the field and then call OnPropertyChanged with the property's PropertyKeys
 * member. Strings compare ordinally, the flag compares with ==, and the two timestamps compare
 * with DateTime.Equals.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
public class OverviewSelection: OverviewObject
{
	private string code;
	private string description;
	private string extendedDescription;
	private string folderDisplayValue;
	private string domainSubType;
	/// <summary>
	/// Starts false, so assigning false to a new instance raises no notification.
	/// </summary>
	private bool isPublic;
	private string modifiedByUserName;
	/// <summary>
	/// Holds DateTime.MinValue until first assigned, so setting MinValue on a fresh instance does
	/// not notify.
	/// </summary>
	private System.DateTime modifiedOnLocalTime;
	private string createdByUserName;
	private System.DateTime createdOnLocalTime;
	private string debugValue;
	public string Code 
	{
	 	get { return code; }
		set
		{
			if(string.Equals(code, value, System.StringComparison.Ordinal)) return;

			code = value;
		
			OnPropertyChanged(PropertyKeys.Code);
		}
	}
	public string Description 
	{
	 	get { return description; }
		set
		{
			if(string.Equals(description, value, System.StringComparison.Ordinal)) return;

			description = value;
		
			OnPropertyChanged(PropertyKeys.Description);
		}
	}
	public string ExtendedDescription 
	{
	 	get { return extendedDescription; }
		set
		{
			if(string.Equals(extendedDescription, value, System.StringComparison.Ordinal)) return;

			extendedDescription = value;
		
			OnPropertyChanged(PropertyKeys.ExtendedDescription);
		}
	}
	public string FolderDisplayValue 
	{
	 	get { return folderDisplayValue; }
		set
		{
			if(string.Equals(folderDisplayValue, value, System.StringComparison.Ordinal)) return;

			folderDisplayValue = value;
		
			OnPropertyChanged(PropertyKeys.FolderDisplayValue);
		}
	}
	public string DomainSubType 
	{
	 	get { return domainSubType; }
		set
		{
			// Ordinal comparison: "X" and "x" differ and notify, while two nulls are equal and do
			// not.
			if(string.Equals(domainSubType, value, System.StringComparison.Ordinal)) return;

			domainSubType = value;
		
			OnPropertyChanged(PropertyKeys.DomainSubType);
		}
	}
	public bool IsPublic 
	{
	 	get { return isPublic; }
		set
		{
			// Only a real flip from false to true, or back, reaches the notification.
			if(isPublic == value) return;

			isPublic = value;
		
			// Assignment happens first, so handlers reading IsPublic get the new value.
			OnPropertyChanged(PropertyKeys.IsPublic);
		}
	}
	public string ModifiedByUserName 
	{
	 	get { return modifiedByUserName; }
		set
		{
			if(string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) return;

			modifiedByUserName = value;
		
			OnPropertyChanged(PropertyKeys.ModifiedByUserName);
		}
	}
	public System.DateTime ModifiedOnLocalTime 
	{
	 	get { return modifiedOnLocalTime; }
		set
		{
			// Kind is ignored in this check, so assigning a Utc value with the same ticks over a
			// Local value keeps the old Kind and stays silent.
			if(System.DateTime.Equals(modifiedOnLocalTime, value)) return;

			modifiedOnLocalTime = value;
		
			OnPropertyChanged(PropertyKeys.ModifiedOnLocalTime);
		}
	}
	public string CreatedByUserName 
	{
	 	get { return createdByUserName; }
		set
		{
			if(string.Equals(createdByUserName, value, System.StringComparison.Ordinal)) return;

			createdByUserName = value;
		
			OnPropertyChanged(PropertyKeys.CreatedByUserName);
		}
	}
	public System.DateTime CreatedOnLocalTime 
	{
	 	get { return createdOnLocalTime; }
		set
		{
			if(System.DateTime.Equals(createdOnLocalTime, value)) return;

			createdOnLocalTime = value;
		
			OnPropertyChanged(PropertyKeys.CreatedOnLocalTime);
		}
	}
	public string DebugValue 
	{
	 	get { return debugValue; }
		set
		{
			if(string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;

			debugValue = value;
		
			OnPropertyChanged(PropertyKeys.DebugValue);
		}
	}
}
}
