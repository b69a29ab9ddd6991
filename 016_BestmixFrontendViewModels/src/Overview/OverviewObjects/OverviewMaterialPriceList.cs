/*
 * Holds the display values for one material price list row in an overview: code, descriptions,
 * folder label, customer and unit descriptions, and audit fields. Each property keeps its own
 * field; its setter ignores an assignment equal to the stored value and otherwise stores the value
 * before calling NotifyOfPropertyChange with the matching Key entry. Strings are compared
 * ordinally and dates with DateTime.Equals, and no property is computed from another.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewMaterialPriceList : OverviewObject
{
    private string code;
    public string Code
    {
        get => code;
        set
        {
            // Ordinal comparison matches char codes exactly, so "pl1" replacing "PL1" notifies,
            // while null over null or identical text is a no-op.
            if (string.Equals(code, value, StringComparison.Ordinal))
                return;
            code = value;
            NotifyOfPropertyChange(Key.Code);
        }
    }
    private string description;
    public string Description
    {
        get => description;
        set
        {
            if (string.Equals(description, value, StringComparison.Ordinal))
                return;
            description = value;
            NotifyOfPropertyChange(Key.Description);
        }
    }
    private string extendedDescription;
    public string ExtendedDescription
    {
        get => extendedDescription;
        set
        {
            if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
                return;
            extendedDescription = value;
            NotifyOfPropertyChange(Key.ExtendedDescription);
        }
    }
    private string folderDisplayValue;
    public string FolderDisplayValue
    {
        get => folderDisplayValue;
        set
        {
            if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
                return;
            folderDisplayValue = value;
            NotifyOfPropertyChange(Key.FolderDisplayValue);
        }
    }
    private string customerDescriptionOrNoDescription;
    public string CustomerDescriptionOrNoDescription
    {
        get => customerDescriptionOrNoDescription;
        set
        {
            // The customer text is stored as the caller gives it; this class supplies no fallback
            // when the customer has no description.
            if (string.Equals(customerDescriptionOrNoDescription, value, StringComparison.Ordinal))
                return;
            customerDescriptionOrNoDescription = value;
            NotifyOfPropertyChange(Key.CustomerDescriptionOrNoDescription);
        }
    }
    private string unitDescriptionOrNoDescription;
    public string UnitDescriptionOrNoDescription
    {
        get => unitDescriptionOrNoDescription;
        set
        {
            // Like the customer text, the unit text is neither checked nor changed here, and it is
            // independent of CustomerDescriptionOrNoDescription.
            if (string.Equals(unitDescriptionOrNoDescription, value, StringComparison.Ordinal))
                return;
            unitDescriptionOrNoDescription = value;
            NotifyOfPropertyChange(Key.UnitDescriptionOrNoDescription);
        }
    }
    private string modifiedByUserName;
    public string ModifiedByUserName
    {
        get => modifiedByUserName;
        set
        {
            if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
                return;
            modifiedByUserName = value;
            NotifyOfPropertyChange(Key.ModifiedByUserName);
        }
    }
    private DateTime modifiedOnLocalTime;
    public DateTime ModifiedOnLocalTime
    {
        get => modifiedOnLocalTime;
        set
        {
            // DateTime.Equals compares ticks only, ignoring Kind, so a Local and an Unspecified
            // value with equal ticks count as no change; before the first set the field is
            // DateTime.MinValue.
            if (DateTime.Equals(modifiedOnLocalTime, value))
                return;
            modifiedOnLocalTime = value;
            NotifyOfPropertyChange(Key.ModifiedOnLocalTime);
        }
    }
    private string createdByUserName;
    public string CreatedByUserName
    {
        get => createdByUserName;
        set
        {
            if (string.Equals(createdByUserName, value, StringComparison.Ordinal))
                return;
            createdByUserName = value;
            NotifyOfPropertyChange(Key.CreatedByUserName);
        }
    }
    private DateTime createdOnLocalTime;
    public DateTime CreatedOnLocalTime
    {
        get => createdOnLocalTime;
        set
        {
            // The field is assigned before the notification so that listeners reading
            // CreatedOnLocalTime in response see the new date, not the old one.
            if (DateTime.Equals(createdOnLocalTime, value))
                return;
            createdOnLocalTime = value;
            NotifyOfPropertyChange(Key.CreatedOnLocalTime);
        }
    }
    private string debugValue;
    public string DebugValue
    {
        get => debugValue;
        set
        {
            // DebugValue follows the same ordinal guard; nothing in this class reads it back.
            if (string.Equals(debugValue, value, StringComparison.Ordinal))
                return;
            debugValue = value;
            NotifyOfPropertyChange(Key.DebugValue);
        }
    }
}
