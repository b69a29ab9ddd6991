/*
 * Holds the overview values for one ration project template: a code, descriptions, folder text,
 * creator and modifier names with local times, and a debug string. Every setter compares the new
 * value with its field, returns when they are equal, and otherwise assigns the value and then
 * calls the inherited NotifyOfPropertyChange with the property's name. No input is checked, so
 * null, empty or any date is accepted.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewRationProjectTemplate : OverviewObject
{
    /// <summary>
    /// Fields begin at C# defaults, null for strings and DateTime.MinValue for times. Setting those
    /// same values on a new instance triggers no notification.
    /// </summary>
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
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
            // Ordinal comparison: text differing only in case or whitespace is new and notifies,
            // identical text returns early, and null is equal only to null.
            if (string.Equals(this.code, value, System.StringComparison.Ordinal))
            {
                return;
            }

            // The store comes before the notification, so Code already reads the new value when it
            // is reported.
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
            // Only ticks are compared, so a value with equal ticks but a different Kind is treated
            // as unchanged and the old Kind is kept. A one-tick difference stores and notifies.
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
            // nameof keeps this reported name in step with the DebugValue property.
            this.NotifyOfPropertyChange(nameof(DebugValue));
        }
    }
}
