/*
 * Holds the display values for one lot packaging row in an overview: code, descriptions, folder
 * label, unit description and audit fields. Each setter assigns the field and then calls
 * NotifyOfPropertyChange with the matching Key entry only when the new value differs from the
 * stored one, judged by ordinal string comparison or by DateTime.Equals.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewLotPackaging : OverviewObject
{
    private string code;
    public string Code
    {
        get => code;
        set
        {
            // Ordinal comparison makes a case-only edit such as "box" to "Box" count as a change,
            // while assigning identical text again, or null over null, returns before any
            // notification.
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
    private string unitDescriptionOrNoDescription;
    public string UnitDescriptionOrNoDescription
    {
        get => unitDescriptionOrNoDescription;
        set
        {
            // The text is stored as given; this class does not substitute anything when the unit
            // has no description.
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
            // Ticks are compared without regard to DateTimeKind, and until a caller sets the
            // property the field holds default(DateTime), which is DateTime.MinValue.
            if (DateTime.Equals(modifiedOnLocalTime, value))
                return;
            modifiedOnLocalTime = value;
            NotifyOfPropertyChange(Key.ModifiedOnLocalTime);
        }
    }
    private string debugValue;
    public string DebugValue
    {
        get => debugValue;
        set
        {
            // DebugValue follows the same guard; nothing in this class reads it back or feeds it
            // into another property.
            if (string.Equals(debugValue, value, StringComparison.Ordinal))
                return;
            debugValue = value;
            NotifyOfPropertyChange(Key.DebugValue);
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
            // The assignment comes before the notification so that handlers reading
            // CreatedOnLocalTime during it get the value just written.
            if (DateTime.Equals(createdOnLocalTime, value))
                return;
            createdOnLocalTime = value;
            NotifyOfPropertyChange(Key.CreatedOnLocalTime);
        }
    }
}
