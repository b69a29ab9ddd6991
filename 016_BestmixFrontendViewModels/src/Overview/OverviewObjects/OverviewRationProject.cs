/*
 * Holds the overview values for one ration project: a code, descriptions, folder text, and the
 * customer, report customer and ration project template descriptions. It also holds creator and
 * modifier names with local times, and a debug string. Each setter returns early when the new
 * value equals the backing field. Otherwise it assigns the value and calls the inherited
 * NotifyOfPropertyChange with the property's name, so assigning the same data again raises nothing
 * after the first change.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewRationProject : OverviewObject
{
    /// <summary>
    /// Strings start as null and the two times as DateTime.MinValue. Assigning those same defaults
    /// first is silent, while any other first value notifies.
    /// </summary>
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    private string customerDescriptionOrNoDescription;
    private string reportCustomerDescriptionOrNoDescription;
    private string rationProjectTemplateDescriptionOrNoDescription;
    private string modifiedByUserName;
    private System.DateTime modifiedOnLocalTime;
    private string createdByUserName;
    private System.DateTime createdOnLocalTime;
    private string debugValue;

    public string Code
    {
        get { return this.code; }
        set
        {
            // The comparison is ordinal, so "P1" then "p1" counts as a change, "P1" twice does
            // not, and null versus "" differs.
            if (string.Equals(this.code, value, System.StringComparison.Ordinal))
            {
                return;
            }

            // The field is set before NotifyOfPropertyChange runs, so handlers reading Code see
            // the value just assigned.
            this.code = value;
            this.NotifyOfPropertyChange(nameof(Code));
        }
    }

    public string Description
    {
        get { return this.description; }
        set
        {
            if (string.Equals(this.description, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.description = value;
            this.NotifyOfPropertyChange(nameof(Description));
        }
    }

    public string ExtendedDescription
    {
        get { return this.extendedDescription; }
        set
        {
            if (string.Equals(this.extendedDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.extendedDescription = value;
            this.NotifyOfPropertyChange(nameof(ExtendedDescription));
        }
    }

    public string FolderDisplayValue
    {
        get { return this.folderDisplayValue; }
        set
        {
            if (string.Equals(this.folderDisplayValue, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.folderDisplayValue = value;
            this.NotifyOfPropertyChange(nameof(FolderDisplayValue));
        }
    }

    public string CustomerDescriptionOrNoDescription
    {
        get { return this.customerDescriptionOrNoDescription; }
        set
        {
            // The customer text is stored exactly as passed; nothing here replaces null or empty
            // input with another value.
            if (string.Equals(this.customerDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.customerDescriptionOrNoDescription = value;
            this.NotifyOfPropertyChange(nameof(CustomerDescriptionOrNoDescription));
        }
    }

    public string ReportCustomerDescriptionOrNoDescription
    {
        get { return this.reportCustomerDescriptionOrNoDescription; }
        set
        {
            if (string.Equals(this.reportCustomerDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.reportCustomerDescriptionOrNoDescription = value;
            this.NotifyOfPropertyChange(nameof(ReportCustomerDescriptionOrNoDescription));
        }
    }

    public string RationProjectTemplateDescriptionOrNoDescription
    {
        get { return this.rationProjectTemplateDescriptionOrNoDescription; }
        set
        {
            if (string.Equals(this.rationProjectTemplateDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.rationProjectTemplateDescriptionOrNoDescription = value;
            // The notified name comes from nameof, so it always matches this property even after a
            // rename.
            this.NotifyOfPropertyChange(nameof(RationProjectTemplateDescriptionOrNoDescription));
        }
    }

    public string ModifiedByUserName
    {
        get { return this.modifiedByUserName; }
        set
        {
            if (string.Equals(this.modifiedByUserName, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.modifiedByUserName = value;
            this.NotifyOfPropertyChange(nameof(ModifiedByUserName));
        }
    }

    public System.DateTime ModifiedOnLocalTime
    {
        get { return this.modifiedOnLocalTime; }
        set
        {
            // Equality is by ticks, with Kind ignored. A Local and a Utc value holding the same
            // ticks count as equal, so the setter returns and keeps the existing Kind.
            if (System.DateTime.Equals(this.modifiedOnLocalTime, value))
            {
                return;
            }

            this.modifiedOnLocalTime = value;
            this.NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
        }
    }

    public string CreatedByUserName
    {
        get { return this.createdByUserName; }
        set
        {
            if (string.Equals(this.createdByUserName, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.createdByUserName = value;
            this.NotifyOfPropertyChange(nameof(CreatedByUserName));
        }
    }

    public System.DateTime CreatedOnLocalTime
    {
        get { return this.createdOnLocalTime; }
        set
        {
            // This uses the same tick-only check as ModifiedOnLocalTime, and the two dates are set
            // and reported independently.
            if (System.DateTime.Equals(this.createdOnLocalTime, value))
            {
                return;
            }

            this.createdOnLocalTime = value;
            this.NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
        }
    }

    public string DebugValue
    {
        get { return this.debugValue; }
        set
        {
            // The debug text follows the same ordinal skip-or-store rule as every other string
            // here.
            if (string.Equals(this.debugValue, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.debugValue = value;
            this.NotifyOfPropertyChange(nameof(DebugValue));
        }
    }
}
