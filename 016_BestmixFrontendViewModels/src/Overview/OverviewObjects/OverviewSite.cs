/*
 * Stores code, descriptions, folder text and created/modified audit values for a site as
 * properties on an OverviewObject. Each setter compares the new value with the stored one and
 * stops on a match. Otherwise it assigns the field before calling OnPropertyChanged with that
 * property's PropertyKeys member.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
public class OverviewSite: OverviewObject
{
	private string code;
	private string description;
	private string extendedDescription;
	private string folderDisplayValue;
	private string modifiedByUserName;
	/// <summary>
	/// DateTime.MinValue until first set.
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
			// The check is case-sensitive and ordinal; null equals null but not "", so a switch
			// from null to empty notifies.
			if(string.Equals(code, value, System.StringComparison.Ordinal)) return;

			code = value;
		
			// Writing the field first means any handler reading Code during the notification gets
			// the new value.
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
			// Folder text is stored as given; no trimming or normalizing happens before the
			// comparison.
			if(string.Equals(folderDisplayValue, value, System.StringComparison.Ordinal)) return;

			folderDisplayValue = value;
		
			OnPropertyChanged(PropertyKeys.FolderDisplayValue);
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
			// Compares ticks without DateTimeKind, so only a difference in ticks counts as a
			// change.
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
			// Setting the same value repeatedly raises no further notifications after the first
			// change.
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
