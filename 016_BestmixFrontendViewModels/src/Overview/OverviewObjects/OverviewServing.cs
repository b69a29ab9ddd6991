/*
 * Stores code, description, folder text, a portion description and audit values for a serving as
 * properties on an OverviewObject. Each setter returns when the value equals the stored one.
 * Otherwise it assigns the field and then calls OnPropertyChanged with the matching PropertyKeys
 * member. The properties are independent and can be set in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
public class OverviewServing: OverviewObject
{
	private string code;
	private string description;
	private string folderDisplayValue;
	private string portionDescriptionOrNoDescription;
	private string modifiedByUserName;
	private System.DateTime modifiedOnLocalTime;
	private string debugValue;
	private string createdByUserName;
	/// <summary>
	/// DateTime.MinValue until assigned.
	/// </summary>
	private System.DateTime createdOnLocalTime;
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
	public string PortionDescriptionOrNoDescription 
	{
	 	get { return portionDescriptionOrNoDescription; }
		set
		{
			// Ordinal equality: case-only edits notify, repeated identical strings do not, and
			// null versus "" counts as a change.
			if(string.Equals(portionDescriptionOrNoDescription, value, System.StringComparison.Ordinal)) return;

			portionDescriptionOrNoDescription = value;
		
			// The key names which property changed, so each setter passes its own PropertyKeys
			// member.
			OnPropertyChanged(PropertyKeys.PortionDescriptionOrNoDescription);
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
			// Ticks alone decide equality, so a value that differs only in DateTimeKind leaves the
			// old value and Kind in place without notifying.
			if(System.DateTime.Equals(modifiedOnLocalTime, value)) return;

			modifiedOnLocalTime = value;
		
			OnPropertyChanged(PropertyKeys.ModifiedOnLocalTime);
		}
	}
	public string DebugValue 
	{
	 	get { return debugValue; }
		set
		{
			// Same rule as the other strings: the field changes and notifies only when the ordinal
			// comparison finds a difference.
			if(string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;

			debugValue = value;
		
			OnPropertyChanged(PropertyKeys.DebugValue);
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
}
}
