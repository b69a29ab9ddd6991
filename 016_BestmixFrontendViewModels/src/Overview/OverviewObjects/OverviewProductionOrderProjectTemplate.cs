/*
 * Represents one production order project template in an overview list with ten plain values:
 * code, descriptions, folder and subtype text, audit names and times, and a debug string. Each
 * setter returns early when the value is unchanged. Otherwise it stores the value and passes its
 * own OverviewPropertyName key to the inherited NotifyPropertyChanged.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewProductionOrderProjectTemplate : Norrorel.Framework.Frontend.ViewModels.Base.OverviewObject
{
	/// <summary>
	/// Fields start as null or as default(DateTime), which is DateTime.MinValue, so assigning those
	/// values first reports nothing.
	/// </summary>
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
	public string? Code
	{
		get
		{
			return this.code;
		}
		set
		{
			// Comparison is ordinal: "PO-1" to "po-1" is a change, and null to "" is also a change
			// because string.Equals treats them as different.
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
			// Subtype text is stored as given; no check against known subtypes is done here.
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
			// Only ticks are compared, so changing just the Kind of an equal instant neither
			// stores nor notifies.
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
				// Created and modified user names are separate fields, and setting one never
				// reports the other's key.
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
			// The write happens before the notify call, so listeners that read DebugValue get the
			// new string.
			if (!string.Equals(this.debugValue, value, StringComparison.Ordinal))
			{
				this.debugValue = value;
				this.NotifyPropertyChanged(OverviewPropertyName.DebugValue);
			}
		}
	}
}
