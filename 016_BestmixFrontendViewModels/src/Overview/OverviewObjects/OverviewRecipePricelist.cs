/*
 * Holds the display values of one price-list row as ten change-notifying properties built on
 * OverviewObject. Each setter compares the incoming value with its backing field and returns early
 * when the two match. Otherwise it stores the value and calls the inherited OnPropertyChanged with
 * a key from OverviewPropertyNames. No property reads or updates another, so callers can fill them
 * in any order.
 */
using System;

using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewRecipePricelist : OverviewObject
{
    /// <summary>
    /// Backing fields start as null for the strings and default(DateTime) for the two time stamps,
    /// and only the setters below write them, so reading a property before it is set returns those
    /// defaults.
    /// </summary>
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    private string unitDescriptionOrNoDescription;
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
            // Ordinal comparison is case-sensitive and ignores culture. Changing "abc" to "ABC"
            // raises a notification, while assigning the same text again does not; null equals
            // null but not the empty string, so null to "" notifies.
            if (string.Equals(code, value, StringComparison.Ordinal))
            {
                return;
            }
            // The field is written before the notification is raised, so anything reacting to
            // OnPropertyChanged and reading Code already sees the new value.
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

    public string UnitDescriptionOrNoDescription
    {
        get
        {
            return unitDescriptionOrNoDescription;
        }
        set
        {
            if (string.Equals(unitDescriptionOrNoDescription, value, StringComparison.Ordinal))
            {
                return;
            }
            unitDescriptionOrNoDescription = value;
            // The key passed comes from OverviewPropertyNames rather than nameof, so listeners
            // receive that constant's value, and renaming this property does not change what is
            // raised.
            OnPropertyChanged(OverviewPropertyNames.UnitDescriptionOrNoDescription);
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
            // DateTime.Equals compares ticks only and ignores Kind. A value with the same ticks
            // but a different Kind therefore returns here, raises nothing and leaves the
            // previously stored Kind in place.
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
