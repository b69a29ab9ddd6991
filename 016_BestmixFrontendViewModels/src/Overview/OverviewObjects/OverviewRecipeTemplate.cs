/*
 * Stores the overview values for one recipe template in twelve properties that notify through the
 * inherited OnPropertyChanged. Each setter first tests the new value against the backing field,
 * using ordinal comparison for strings and DateTime.Equals for the two time stamps. On a match it
 * returns without effect; otherwise it writes the field and raises one key from
 * OverviewPropertyNames. The properties share no state beyond OverviewObject, so no setting order
 * is required.
 */
using System;

using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewRecipeTemplate : OverviewObject
{
    /// <summary>
    /// Each field backs exactly one property and is written only by that property's setter; strings
    /// begin null and the two DateTime fields begin at default(DateTime).
    /// </summary>
    private string code;
    private string description;
    private string extendedDescription;
    private string folderDisplayValue;
    private string domainSubType;
    private string modelAnimalGroup;
    private string modifiedByUserName;
    private DateTime modifiedOnLocalTime;
    private string createdByUserName;
    private DateTime createdOnLocalTime;
    private string debugValue;
    private string userSettingsTableDescriptionOrNoDescription;
    public string Code
    {
        get
        {
            return code;
        }
        set
        {
            // Comparison is ordinal. For example, "Abc" to "abc" raises the Code notification
            // once; setting "abc" a second time is skipped. A null value matches only null.
            if (string.Equals(code, value, StringComparison.Ordinal))
            {
                return;
            }
            // Because the field already holds the new value before notifying, a handler that sets
            // Code back to the same value hits the equality check and returns, which avoids a
            // repeated notification loop.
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
            // DomainSubType and ModelAnimalGroup are held as plain strings and compared ordinally
            // like the other text properties; nothing here checks their content.
            OnPropertyChanged(OverviewPropertyNames.DomainSubType);
        }
    }

    public string ModelAnimalGroup
    {
        get
        {
            return modelAnimalGroup;
        }
        set
        {
            if (string.Equals(modelAnimalGroup, value, StringComparison.Ordinal))
            {
                return;
            }
            modelAnimalGroup = value;
            OnPropertyChanged(OverviewPropertyNames.ModelAnimalGroup);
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
            // DateTime.Equals looks only at ticks, so a value differing from the stored one only
            // in Kind is treated as unchanged and raises nothing.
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

    public string UserSettingsTableDescriptionOrNoDescription
    {
        get
        {
            return userSettingsTableDescriptionOrNoDescription;
        }
        set
        {
            // The value is stored as supplied, with no derivation from other fields; a change to
            // it raises only its own OverviewPropertyNames key.
            if (string.Equals(userSettingsTableDescriptionOrNoDescription, value, StringComparison.Ordinal))
            {
                return;
            }
            userSettingsTableDescriptionOrNoDescription = value;
            OnPropertyChanged(OverviewPropertyNames.UserSettingsTableDescriptionOrNoDescription);
        }
    }
}
