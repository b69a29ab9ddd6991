/*
 * Holds the values shown for one push-pull framework entry in an overview, as an OverviewObject
 * subclass. These values are a code, descriptions, folder text, a sub-type, the creating and
 * modifying user names with their local times, and a debug string. Every setter follows one
 * pattern: compare the incoming value with the backing field and return at once when they match.
 * Otherwise it stores the value and then calls the inherited NotifyOfPropertyChange with the
 * property's name. Nothing is validated or trimmed, so null and empty strings are stored as given,
 * and properties can be set in any order.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewPushPullFramework : OverviewObject
{
    /// <summary>
    /// All fields start at C# defaults: null for the strings and DateTime.MinValue for both times.
    /// Assigning null to a string or MinValue to a time on a fresh instance therefore returns early
    /// and raises no notification.
    /// </summary>
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    private string domainSubType;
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
            // Ordinal comparison matches code unit by code unit with no culture or case folding.
            // Changing "ab" to "AB" stores and notifies, and assigning the same text again returns
            // early. Replacing null with "" also counts as a change, because null equals only
            // null.
            if (string.Equals(this.code, value, System.StringComparison.Ordinal))
            {
                return;
            }

            // The field is written before the notification, so a handler that reads Code back
            // during that call sees the new value.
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

    public string DomainSubType
    {
        get { return this.domainSubType; }
        set
        {
            if (string.Equals(this.domainSubType, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.domainSubType = value;
            this.NotifyOfPropertyChange(nameof(DomainSubType));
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
            // DateTime.Equals compares ticks alone and ignores Kind. A value with the same ticks
            // but another Kind, for example Utc instead of Local, returns here: nothing is stored,
            // the old Kind stays and no notification is raised.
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
            // nameof ties the passed name to the property, so renaming DebugValue also renames the
            // string handed on.
            this.NotifyOfPropertyChange(nameof(DebugValue));
        }
    }
}
