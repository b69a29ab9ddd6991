/*
 * Holds the values shown for one ration in an overview. These are a code, descriptions, folder
 * text, and the site, customer, animal type, status, livestock stage, template and report customer
 * descriptions. They also include a short sub-type, an integer version, creator and modifier names
 * with local times, and a debug string. All properties share one setter shape: skip when equal,
 * otherwise store and then call the inherited NotifyOfPropertyChange with the property's own name.
 * The class holds no logic linking properties, so setting one never changes or reports another.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewRation : OverviewObject
{
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    /// <summary>
    /// The fields ending in OrNoDescription are plain strings with no fallback logic in this class.
    /// Each returns exactly what was last assigned, null included, and their setters compare and
    /// store them like any other text.
    /// </summary>
    private string siteDescriptionOrNoDescription;
    private string customerDescriptionOrNoDescription;
    private string domainSubTypeShort;
    /// <summary>
    /// version starts at 0 and is compared with ==. Assigning 0 first is therefore silent, while
    /// assigning 3 then 4 stores and notifies once each; negative numbers are accepted as well.
    /// </summary>
    private int version;
    private string animalTypeDescriptionOrNoDescription;
    private string statusDescriptionOrNoDescription;
    private string livestockStageDescriptionOrNoDescription;
    private string rationTemplateDescriptionOrNoDescription;
    private string reportCustomerDescriptionOrNoDescription;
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
            // Ordinal equality: "R-01" to "r-01" is a change and notifies, while "R-01" again
            // returns early. null equals only null, so going from null to "" notifies.
            if (string.Equals(this.code, value, System.StringComparison.Ordinal))
            {
                return;
            }

            // The value is stored before notifying, so a handler that reads Code during the
            // notification gets the new value.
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

    public string SiteDescriptionOrNoDescription
    {
        get { return this.siteDescriptionOrNoDescription; }
        set
        {
            // Same check as Code: assigning identical site text repeatedly produces no
            // notification after the first change.
            if (string.Equals(this.siteDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.siteDescriptionOrNoDescription = value;
            this.NotifyOfPropertyChange(nameof(SiteDescriptionOrNoDescription));
        }
    }

    public string CustomerDescriptionOrNoDescription
    {
        get { return this.customerDescriptionOrNoDescription; }
        set
        {
            if (string.Equals(this.customerDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.customerDescriptionOrNoDescription = value;
            this.NotifyOfPropertyChange(nameof(CustomerDescriptionOrNoDescription));
        }
    }

    public string DomainSubTypeShort
    {
        get { return this.domainSubTypeShort; }
        set
        {
            if (string.Equals(this.domainSubTypeShort, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.domainSubTypeShort = value;
            this.NotifyOfPropertyChange(nameof(DomainSubTypeShort));
        }
    }

    public int Version
    {
        get { return this.version; }
        set
        {
            if (this.version == value)
            {
                return;
            }

            this.version = value;
            // Notification follows the assignment, so Version already holds the new number when it
            // is reported.
            this.NotifyOfPropertyChange(nameof(Version));
        }
    }

    public string AnimalTypeDescriptionOrNoDescription
    {
        get { return this.animalTypeDescriptionOrNoDescription; }
        set
        {
            if (string.Equals(this.animalTypeDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.animalTypeDescriptionOrNoDescription = value;
            this.NotifyOfPropertyChange(nameof(AnimalTypeDescriptionOrNoDescription));
        }
    }

    public string StatusDescriptionOrNoDescription
    {
        get { return this.statusDescriptionOrNoDescription; }
        set
        {
            if (string.Equals(this.statusDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            // Status text is stored as given, and a change only in letter case still counts as new
            // under the ordinal comparison.
            this.statusDescriptionOrNoDescription = value;
            this.NotifyOfPropertyChange(nameof(StatusDescriptionOrNoDescription));
        }
    }

    public string LivestockStageDescriptionOrNoDescription
    {
        get { return this.livestockStageDescriptionOrNoDescription; }
        set
        {
            if (string.Equals(this.livestockStageDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.livestockStageDescriptionOrNoDescription = value;
            this.NotifyOfPropertyChange(nameof(LivestockStageDescriptionOrNoDescription));
        }
    }

    public string RationTemplateDescriptionOrNoDescription
    {
        get { return this.rationTemplateDescriptionOrNoDescription; }
        set
        {
            if (string.Equals(this.rationTemplateDescriptionOrNoDescription, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.rationTemplateDescriptionOrNoDescription = value;
            this.NotifyOfPropertyChange(nameof(RationTemplateDescriptionOrNoDescription));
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
            // DateTime.Equals compares ticks only and ignores Kind. A value equal in ticks but of
            // another Kind leaves the field unchanged, old Kind included, while a value even one
            // tick later stores and notifies.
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
            // This uses the same tick comparison as ModifiedOnLocalTime. The two times are
            // independent, and neither setter touches the other.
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
            if (string.Equals(this.debugValue, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.debugValue = value;
            // nameof keeps the reported name equal to DebugValue if the property is renamed.
            this.NotifyOfPropertyChange(nameof(DebugValue));
        }
    }
}
