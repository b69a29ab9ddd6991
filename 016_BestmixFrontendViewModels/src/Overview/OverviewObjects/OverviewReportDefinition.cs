/*
 * Represents one report definition row in an overview as ten properties on OverviewObject, each
 * raising a change notification only when its value actually changes. Setters compare against the
 * backing field (ordinally for strings, by DateTime.Equals for time stamps), assign on a
 * difference, and then call OnPropertyChanged with the corresponding OverviewPropertyNames key.
 */
using System;

using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewReportDefinition : OverviewObject
{
    /// <summary>
    /// The fields are private and written only by their own setter; strings start null and the two
    /// time stamps default(DateTime).
    /// </summary>
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    private string domainSubType;
    private string modifiedByUserName;
    private DateTime modifiedOnLocalTime;
    private string createdByUserName;
    private DateTime createdOnLocalTime;
    private string debugValue;
    public string Code
    {
        get
        {
            return code;
        }
        set
        {
            // With ordinal equality, null matches only null and "" matches only "". For example,
            // going from null to "" notifies once, and setting "" again does nothing.
            if (string.Equals(code, value, StringComparison.Ordinal))
            {
                return;
            }
            code = value;
            // The assignment precedes the notification so that listeners reading Code inside
            // OnPropertyChanged see the new value.
            OnPropertyChanged(OverviewPropertyNames.Code);
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
        set
        {
            if (string.Equals(description, value, StringComparison.Ordinal))
            {
                return;
            }
            description = value;
            OnPropertyChanged(OverviewPropertyNames.Description);
        }
    }

    public string ExtendedDescription
    {
        get
        {
            return extendedDescription;
        }
        set
        {
            if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
            {
                return;
            }
            extendedDescription = value;
            OnPropertyChanged(OverviewPropertyNames.ExtendedDescription);
        }
    }

    public string FolderDisplayValue
    {
        get
        {
            return folderDisplayValue;
        }
        set
        {
            if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
            {
                return;
            }
            folderDisplayValue = value;
            OnPropertyChanged(OverviewPropertyNames.FolderDisplayValue);
        }
    }

    public string DomainSubType
    {
        get
        {
            return domainSubType;
        }
        set
        {
            if (string.Equals(domainSubType, value, StringComparison.Ordinal))
            {
                return;
            }
            domainSubType = value;
            // DomainSubType is a plain string with no validation here; it raises its own key and
            // leaves every other property untouched.
            OnPropertyChanged(OverviewPropertyNames.DomainSubType);
        }
    }

    public string ModifiedByUserName
    {
        get
        {
            return modifiedByUserName;
        }
        set
        {
            if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
            {
                return;
            }
            modifiedByUserName = value;
            OnPropertyChanged(OverviewPropertyNames.ModifiedByUserName);
        }
    }

    public DateTime ModifiedOnLocalTime
    {
        get
        {
            return modifiedOnLocalTime;
        }
        set
        {
            // Only ticks are compared, so a value that differs from the stored one solely in Kind
            // is ignored and the old Kind stays in the field.
            if (DateTime.Equals(modifiedOnLocalTime, value))
            {
                return;
            }
            modifiedOnLocalTime = value;
            OnPropertyChanged(OverviewPropertyNames.ModifiedOnLocalTime);
        }
    }

    public string CreatedByUserName
    {
        get
        {
            return createdByUserName;
        }
        set
        {
            if (string.Equals(createdByUserName, value, StringComparison.Ordinal))
            {
                return;
            }
            createdByUserName = value;
            OnPropertyChanged(OverviewPropertyNames.CreatedByUserName);
        }
    }

    public DateTime CreatedOnLocalTime
    {
        get
        {
            return createdOnLocalTime;
        }
        set
        {
            if (DateTime.Equals(createdOnLocalTime, value))
            {
                return;
            }
            createdOnLocalTime = value;
            OnPropertyChanged(OverviewPropertyNames.CreatedOnLocalTime);
        }
    }

    public string DebugValue
    {
        get
        {
            return debugValue;
        }
        set
        {
            if (string.Equals(debugValue, value, StringComparison.Ordinal))
            {
                return;
            }
            debugValue = value;
            OnPropertyChanged(OverviewPropertyNames.DebugValue);
        }
    }
}
