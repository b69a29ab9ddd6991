/*
 * Carries the overview values for one query definition: a code, descriptions, folder text, a
 * sub-type, a public flag, creator and modifier names with local times, and a debug string. Each
 * property pairs a private field with a setter that skips equal values. When the value differs,
 * the setter assigns it first and then calls the inherited NotifyOfPropertyChange. A caller that
 * sets ten properties to new values therefore triggers ten separate calls, in the order of
 * assignment.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewQueryDefinition : OverviewObject
{
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    private string domainSubType;
    /// <summary>
    /// isPublic defaults to false, so a fresh instance given IsPublic = false returns early.
    /// Setting it to true stores and notifies once, and setting true again is silent.
    /// </summary>
    private bool isPublic;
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
            if (string.Equals(this.code, value, System.StringComparison.Ordinal))
            {
                return;
            }

            this.code = value;
            this.NotifyOfPropertyChange(nameof(Code));
        }
    }

    public string Description
    {
        get { return this.description; }
        set
        {
            // The ordinal check treats strings that differ only by case or by a trailing space as
            // different, so "Query " after "Query" stores and notifies.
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

    public bool IsPublic
    {
        get { return this.isPublic; }
        set
        {
            // Plain bool equality: only a flip between true and false reaches the assignment and
            // the notification.
            if (this.isPublic == value)
            {
                return;
            }

            this.isPublic = value;
            this.NotifyOfPropertyChange(nameof(IsPublic));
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
            // Only ticks are compared, so a value equal in ticks but marked with another Kind is
            // ignored and the stored Kind is kept. Any tick difference, even a single tick, stores
            // and notifies.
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
            // The name passed is this property's own. No setter here reports any other property,
            // so no dependent value is announced alongside it.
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

            // Assigning before notifying keeps DebugValue consistent for any handler that reads it
            // during the call.
            this.debugValue = value;
            this.NotifyOfPropertyChange(nameof(DebugValue));
        }
    }
}
