/*
 * Represents one workflow row in an overview grid, with the shared text, audit and folder
 * properties plus an IsActive flag. Each setter ignores an assignment of an equal value, and
 * otherwise stores it and calls RaisePropertyChanged. So mapping the same list object again into
 * an existing instance notifies only for the values that changed.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewWorkflow : OverviewObject
{
    public string Code
    {
        get;
        set
        {
            // Ordinal means "Draft" and "draft" count as different, so the second of those
            // assignments notifies.
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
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
    /// Unlike OverviewUserSettingsTable, this class has no DomainSubTypeName property; the default
    /// type field binds to DomainSubType.
    /// </summary>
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

    public bool IsActive
    {
        get;
        set
        {
            // A bool has only two values, so plain == is enough. Setting true twice raises one
            // notification, not two.
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged(nameof(IsActive));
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
            // Only ticks are compared, so two values with equal ticks but a different Kind count
            // as equal.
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

    /// <summary>
    /// DebugValue is not among the default grid fields in the extensions, yet its setter still
    /// notifies like the others.
    /// </summary>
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
}
