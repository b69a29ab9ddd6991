/*
 * Holds one row of the user settings table overview as bindable properties. Each setter compares
 * the new value with the stored one and returns early when they are equal, so change notification
 * happens only on real changes. Otherwise the setter stores the value in the property's
 * compiler-provided field and calls RaisePropertyChanged with the property's own name.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewUserSettingsTable : OverviewObject
{
    public string Code
    {
        get;
        set
        {
            // Ordinal comparison is case-sensitive and ignores culture. Changing "ab" to "AB"
            // notifies, null to null does not, and null to an empty string does.
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            // nameof keeps the notified name in step with the property if it is renamed. Grid
            // binding paths such as "Code" in the default field extensions are plain strings and
            // do not follow a rename.
            RaisePropertyChanged(nameof(Code));
        }
    }

    public string Description
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(Description));
        }
    }

    public string ExtendedDescription
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(ExtendedDescription));
        }
    }

    public string FolderDisplayValue
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(FolderDisplayValue));
        }
    }

    /// <summary>
    /// DomainSubTypeName is separate from DomainSubType further down; each has its own field and
    /// its own notification.
    /// </summary>
    public string DomainSubTypeName
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(DomainSubTypeName));
        }
    }

    public string ModifiedByUserName
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(ModifiedByUserName));
        }
    }

    public DateTime ModifiedOnLocalTime
    {
        get;
        set
        {
            // DateTime.Equals compares ticks only and ignores Kind, so assigning the same tick
            // value with a different Kind raises no notification.
            if (DateTime.Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(ModifiedOnLocalTime));
        }
    }

    public string CreatedByUserName
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(CreatedByUserName));
        }
    }

    public DateTime CreatedOnLocalTime
    {
        get;
        set
        {
            if (DateTime.Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(CreatedOnLocalTime));
        }
    }

    public string DebugValue
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(DebugValue));
        }
    }

    public string DomainSubType
    {
        get;
        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(DomainSubType));
        }
    }
}
