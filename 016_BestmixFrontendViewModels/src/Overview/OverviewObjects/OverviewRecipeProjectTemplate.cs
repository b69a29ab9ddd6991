/*
 * Exposes ten change-notifying values for one recipe project template row through the
 * OverviewObject base. Every setter does the same three steps in order: compare with the stored
 * value, store the new one only when it differs, then call OnPropertyChanged with the matching
 * OverviewPropertyNames key. Strings are compared ordinally and the two time stamps with
 * DateTime.Equals.
 */
using System;

using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewRecipeProjectTemplate : OverviewObject
{
    /// <summary>
    /// Strings start null and the time stamps default(DateTime); only the property setters below
    /// change these fields.
    /// </summary>
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    private string projectType;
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
            // Ordinal equality is exact character by character, so "code" and "code " (trailing
            // space) differ and raise a notification, while an identical string is ignored.
            if (string.Equals(code, value, StringComparison.Ordinal))
            {
                return;
            }
            // Storing before notifying means a listener that reads Code during the notification
            // gets the updated value.
            code = value;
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

    public string ProjectType
    {
        get
        {
            return projectType;
        }
        set
        {
            // ProjectType is a plain string, so it is compared ordinally like any text; "A"
            // replacing "a" counts as a change.
            if (string.Equals(projectType, value, StringComparison.Ordinal))
            {
                return;
            }
            projectType = value;
            OnPropertyChanged(OverviewPropertyNames.ProjectType);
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
            // Two values with equal ticks count as equal even when their Kind differs, so such an
            // assignment is dropped and the earlier Kind is kept.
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
