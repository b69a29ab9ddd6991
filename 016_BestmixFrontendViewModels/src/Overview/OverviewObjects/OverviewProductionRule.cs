/*
 * Carries one production rule row for an overview list: code, descriptions, subtype and folder
 * text, audit user names and timestamps, and a debug string. Every setter follows one rule:
 * compare with the backing field and return when equal. Otherwise it stores the value and passes
 * the property's OverviewPropertyName key to the inherited NotifyPropertyChanged. Nothing is
 * computed from other properties, so assignments can come in any order.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewProductionRule : Norrorel.Framework.Frontend.ViewModels.Base.OverviewObject
{
	/// <summary>
	/// Fields start as null or as DateTime.MinValue, so a fresh instance reports nothing until a
	/// different value is assigned.
	/// </summary>
	private string? code;
	private string? description;
	private string? extendedDescription;
	private string? domainSubType;
	private string? folderDisplayValue;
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
			// Equality is ordinal: "R1" against "r1" is a change, while null against null is not.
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

	public string? DomainSubType
	{
		get
		{
			return this.domainSubType;
		}
		set
		{
			// DomainSubType is declared ahead of FolderDisplayValue here, but the order has no
			// effect because the setters are independent.
			if (!string.Equals(this.domainSubType, value, StringComparison.Ordinal))
			{
				this.domainSubType = value;
				this.NotifyPropertyChanged(OverviewPropertyName.DomainSubType);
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
			// DateTime.Equals compares ticks alone, so the Kind of an equal instant is not
			// updated.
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
			if (!DateTime.Equals(this.createdOnLocalTime, value))
			{
				// The field is written before the notification, so a listener reading
				// CreatedOnLocalTime sees the new time.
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
			// This uses the same ordinal test as the other strings, so clearing an already null
			// DebugValue reports nothing.
			if (!string.Equals(this.debugValue, value, StringComparison.Ordinal))
			{
				this.debugValue = value;
				this.NotifyPropertyChanged(OverviewPropertyName.DebugValue);
			}
		}
	}
}
