/*
 * Carries one product master template row for an overview list: code and descriptions, folder and
 * subtype text, audit user names and timestamps, a debug string, and a user settings table
 * description. Every setter skips work when the new value equals the stored one. Otherwise it
 * stores the value and hands the matching OverviewPropertyName key to the inherited
 * NotifyPropertyChanged. Properties are independent, so the order of assignment does not matter.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewProductMasterTemplate : Norrorel.Framework.Frontend.ViewModels.Base.OverviewObject
{
	private string? code;
	private string? description;
	private string? extendedDescription;
	private string? folderDisplayValue;
	private string? domainSubType;
	private string? modifiedByUserName;
	private DateTime modifiedOnLocalTime;
	private string? createdByUserName;
	private DateTime createdOnLocalTime;
	private string? debugValue;
	/// <summary>
	/// This is the one member not shared with the production order and production rule overview
	/// objects; its setter follows the same pattern.
	/// </summary>
	private string? userSettingsTableDescriptionOrNoDescription;
	public string? Code
	{
		get
		{
			return this.code;
		}
		set
		{
			// The test is ordinal: "X1" and "x1" differ, so switching between them stores and
			// notifies, while two nulls are equal, so clearing an already empty code reports
			// nothing.
			if (!string.Equals(this.code, value, StringComparison.Ordinal))
			{
				this.code = value;
				this.NotifyPropertyChanged(OverviewPropertyName.Code);
			}
		}
	}

	public string? Description
	{
		get
		{
			return this.description;
		}
		set
		{
			if (!string.Equals(this.description, value, StringComparison.Ordinal))
			{
				this.description = value;
				this.NotifyPropertyChanged(OverviewPropertyName.Description);
			}
		}
	}

	public string? ExtendedDescription
	{
		get
		{
			return this.extendedDescription;
		}
		set
		{
			if (!string.Equals(this.extendedDescription, value, StringComparison.Ordinal))
			{
				this.extendedDescription = value;
				this.NotifyPropertyChanged(OverviewPropertyName.ExtendedDescription);
			}
		}
	}

	public string? FolderDisplayValue
	{
		get
		{
			return this.folderDisplayValue;
		}
		set
		{
			if (!string.Equals(this.folderDisplayValue, value, StringComparison.Ordinal))
			{
				this.folderDisplayValue = value;
				this.NotifyPropertyChanged(OverviewPropertyName.FolderDisplayValue);
			}
		}
	}

	public string? DomainSubType
	{
		get
		{
			return this.domainSubType;
		}
		set
		{
			if (!string.Equals(this.domainSubType, value, StringComparison.Ordinal))
			{
				this.domainSubType = value;
				this.NotifyPropertyChanged(OverviewPropertyName.DomainSubType);
			}
		}
	}

	public string? ModifiedByUserName
	{
		get
		{
			return this.modifiedByUserName;
		}
		set
		{
			if (!string.Equals(this.modifiedByUserName, value, StringComparison.Ordinal))
			{
				this.modifiedByUserName = value;
				this.NotifyPropertyChanged(OverviewPropertyName.ModifiedByUserName);
			}
		}
	}

	public DateTime ModifiedOnLocalTime
	{
		get
		{
			return this.modifiedOnLocalTime;
		}
		set
		{
			// DateTime.Equals looks only at ticks, so sending the same moment again with another
			// Kind leaves the stored value and its Kind unchanged.
			if (!DateTime.Equals(this.modifiedOnLocalTime, value))
			{
				this.modifiedOnLocalTime = value;
				this.NotifyPropertyChanged(OverviewPropertyName.ModifiedOnLocalTime);
			}
		}
	}

	public string? CreatedByUserName
	{
		get
		{
			return this.createdByUserName;
		}
		set
		{
			if (!string.Equals(this.createdByUserName, value, StringComparison.Ordinal))
			{
				this.createdByUserName = value;
				this.NotifyPropertyChanged(OverviewPropertyName.CreatedByUserName);
			}
		}
	}

	public DateTime CreatedOnLocalTime
	{
		get
		{
			return this.createdOnLocalTime;
		}
		set
		{
			// The created timestamp uses the same tick-only comparison and is never derived from
			// the modified one.
			if (!DateTime.Equals(this.createdOnLocalTime, value))
			{
				this.createdOnLocalTime = value;
				this.NotifyPropertyChanged(OverviewPropertyName.CreatedOnLocalTime);
			}
		}
	}

	public string? DebugValue
	{
		get
		{
			return this.debugValue;
		}
		set
		{
			if (!string.Equals(this.debugValue, value, StringComparison.Ordinal))
			{
				// Storing before notifying keeps the getter consistent with the reported change.
				this.debugValue = value;
				this.NotifyPropertyChanged(OverviewPropertyName.DebugValue);
			}
		}
	}

	public string? UserSettingsTableDescriptionOrNoDescription
	{
		get
		{
			return this.userSettingsTableDescriptionOrNoDescription;
		}
		set
		{
			// The value is stored verbatim; this setter supplies no fallback text for a missing
			// description.
			if (!string.Equals(this.userSettingsTableDescriptionOrNoDescription, value, StringComparison.Ordinal))
			{
				this.userSettingsTableDescriptionOrNoDescription = value;
				this.NotifyPropertyChanged(OverviewPropertyName.UserSettingsTableDescriptionOrNoDescription);
			}
		}
	}
}
