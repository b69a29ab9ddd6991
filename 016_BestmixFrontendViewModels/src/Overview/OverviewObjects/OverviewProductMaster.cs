/*
 * Holds one product master row for an overview list as plain property values: code and
 * descriptions, display text for the folder, recipe and related records, article data, and
 * created/modified audit data. Each setter compares the incoming value with its backing field and
 * returns if they are equal. Otherwise it stores the value and passes the matching
 * OverviewPropertyName key to the inherited NotifyPropertyChanged. No property reads or derives
 * another, so properties can be set in any order and each assignment reports at most one key.
 * Strings are compared ordinally and the two timestamps with DateTime.Equals.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewProductMaster : Norrorel.Framework.Frontend.ViewModels.Base.OverviewObject
{
	/// <summary>
	/// Backing fields start as null for strings and as default(DateTime) for the two timestamps, so
	/// assigning those same values to a fresh instance reports nothing.
	/// </summary>
	private string? code;
	private string? description;
	private string? extendedDescription;
	private string? folderDisplayValue;
	private string? domainSubType;
	private string? siteDescriptionOrNoDescription;
	private string? customerDescriptionOrNoDescription;
	private string? animalTypeDescriptionOrNoDescription;
	private string? statusDescriptionOrNoDescription;
	private string? recipeDisplayValue;
	private string? productMasterTemplateDescriptionOrNoDescription;
	private string? modifiedByUserName;
	private DateTime modifiedOnLocalTime;
	private string? createdByUserName;
	private DateTime createdOnLocalTime;
	private string? articleCode;
	private string? articleDescription;
	private string? debugValue;
	public string? Code
	{
		get
		{
			return this.code;
		}
		set
		{
			// Ordinal comparison counts any character difference: changing "ab12" to "AB12" stores
			// and notifies, null to null does nothing, and null to an empty string counts as a
			// change.
			if (!string.Equals(this.code, value, StringComparison.Ordinal))
			{
				// The field is written before the notification, so anything reacting to the key
				// reads the new value through the getter.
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

	/// <summary>
	/// Properties whose names end in OrNoDescription are stored exactly as given; this setter picks
	/// no fallback text itself.
	/// </summary>
	public string? SiteDescriptionOrNoDescription
	{
		get
		{
			return this.siteDescriptionOrNoDescription;
		}
		set
		{
			if (!string.Equals(this.siteDescriptionOrNoDescription, value, StringComparison.Ordinal))
			{
				this.siteDescriptionOrNoDescription = value;
				this.NotifyPropertyChanged(OverviewPropertyName.SiteDescriptionOrNoDescription);
			}
		}
	}

	public string? CustomerDescriptionOrNoDescription
	{
		get
		{
			return this.customerDescriptionOrNoDescription;
		}
		set
		{
			if (!string.Equals(this.customerDescriptionOrNoDescription, value, StringComparison.Ordinal))
			{
				this.customerDescriptionOrNoDescription = value;
				this.NotifyPropertyChanged(OverviewPropertyName.CustomerDescriptionOrNoDescription);
			}
		}
	}

	public string? AnimalTypeDescriptionOrNoDescription
	{
		get
		{
			return this.animalTypeDescriptionOrNoDescription;
		}
		set
		{
			if (!string.Equals(this.animalTypeDescriptionOrNoDescription, value, StringComparison.Ordinal))
			{
				this.animalTypeDescriptionOrNoDescription = value;
				this.NotifyPropertyChanged(OverviewPropertyName.AnimalTypeDescriptionOrNoDescription);
			}
		}
	}

	public string? StatusDescriptionOrNoDescription
	{
		get
		{
			return this.statusDescriptionOrNoDescription;
		}
		set
		{
			if (!string.Equals(this.statusDescriptionOrNoDescription, value, StringComparison.Ordinal))
			{
				this.statusDescriptionOrNoDescription = value;
				this.NotifyPropertyChanged(OverviewPropertyName.StatusDescriptionOrNoDescription);
			}
		}
	}

	/// <summary>
	/// Display values are stored as ready text; nothing in this class builds them from codes or
	/// descriptions.
	/// </summary>
	public string? RecipeDisplayValue
	{
		get
		{
			return this.recipeDisplayValue;
		}
		set
		{
			if (!string.Equals(this.recipeDisplayValue, value, StringComparison.Ordinal))
			{
				this.recipeDisplayValue = value;
				this.NotifyPropertyChanged(OverviewPropertyName.RecipeDisplayValue);
			}
		}
	}

	public string? ProductMasterTemplateDescriptionOrNoDescription
	{
		get
		{
			return this.productMasterTemplateDescriptionOrNoDescription;
		}
		set
		{
			if (!string.Equals(this.productMasterTemplateDescriptionOrNoDescription, value, StringComparison.Ordinal))
			{
				this.productMasterTemplateDescriptionOrNoDescription = value;
				this.NotifyPropertyChanged(OverviewPropertyName.ProductMasterTemplateDescriptionOrNoDescription);
			}
		}
	}

	/// <summary>
	/// User names are compared ordinally too, so a change only in letter case is reported.
	/// </summary>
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
			// DateTime.Equals compares ticks only, so a value with the same ticks but a different
			// Kind counts as unchanged: the old Kind stays in the field and no key is reported.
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
			// The value is stored as passed, with no time-zone conversion, and the same tick-only
			// comparison applies.
			if (!DateTime.Equals(this.createdOnLocalTime, value))
			{
				this.createdOnLocalTime = value;
				this.NotifyPropertyChanged(OverviewPropertyName.CreatedOnLocalTime);
			}
		}
	}

	/// <summary>
	/// ArticleCode and ArticleDescription are independent fields; setting one neither updates nor
	/// reports the other.
	/// </summary>
	public string? ArticleCode
	{
		get
		{
			return this.articleCode;
		}
		set
		{
			if (!string.Equals(this.articleCode, value, StringComparison.Ordinal))
			{
				this.articleCode = value;
				this.NotifyPropertyChanged(OverviewPropertyName.ArticleCode);
			}
		}
	}

	public string? ArticleDescription
	{
		get
		{
			return this.articleDescription;
		}
		set
		{
			if (!string.Equals(this.articleDescription, value, StringComparison.Ordinal))
			{
				this.articleDescription = value;
				this.NotifyPropertyChanged(OverviewPropertyName.ArticleDescription);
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
			// DebugValue follows the same compare, store and notify pattern; assigning an equal
			// string again reports nothing.
			if (!string.Equals(this.debugValue, value, StringComparison.Ordinal))
			{
				this.debugValue = value;
				this.NotifyPropertyChanged(OverviewPropertyName.DebugValue);
			}
		}
	}
}
