/*
 * Stores code, descriptions, folder text and created/modified audit values for a security role as
 * properties on an OverviewObject. Each setter skips equal values. Otherwise it writes the backing
 * field before calling OnPropertyChanged with the property's PropertyKeys member, so listeners
 * hear only real changes and read the new value.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
public class OverviewSecurityRole: OverviewObject
{
	private string code;
	private string description;
	private string extendedDescription;
	private string folderDisplayValue;
	private string modifiedByUserName;
	/// <summary>
	/// Defaults to DateTime.MinValue until set.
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
			// Equality is ordinal, so a change in letter case alone counts as a change and
			// notifies.
			if(string.Equals(code, value, System.StringComparison.Ordinal)) return;

			code = value;
		
			// Assigning two different values in a row notifies twice, while setting the same value
			// again notifies nothing.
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
			// Same ticks with a different DateTimeKind compare equal here, so the swap goes
			// unannounced and the stored Kind stays as it was.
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
			// A null and an empty string are different under this check, so moving between them
			// notifies.
			if(string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;

			debugValue = value;
		
			OnPropertyChanged(PropertyKeys.DebugValue);
		}
	}
}
}
