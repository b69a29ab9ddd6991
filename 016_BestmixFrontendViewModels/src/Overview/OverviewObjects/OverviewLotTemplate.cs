/*
 * Holds the display values for one lot template row in an overview: code, descriptions, folder
 * label, a domain sub-type string and audit fields. Every property follows one pattern: compare
 * the new value with the stored field, return early if they are equal, otherwise assign the field
 * and then call NotifyOfPropertyChange with the matching Key entry.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewLotTemplate : OverviewObject
{
    private string code;
    public string Code
    {
        get => code;
        set
        {
            // With ordinal comparison a null code and an empty code are different values, so
            // switching between them notifies, while re-assigning the same string does not.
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
    private string domainSubType;
    public string DomainSubType
    {
        get => domainSubType;
        set
        {
            // DomainSubType is kept as plain text and compared ordinally, so its format is up to
            // the caller and a value that differs only in letter case is treated as new.
            if (string.Equals(domainSubType, value, StringComparison.Ordinal))
                return;
            domainSubType = value;
            NotifyOfPropertyChange(Key.DomainSubType);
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
            // DateTime.Equals looks only at ticks, so two values that differ only in DateTimeKind
            // count as equal and raise no notification.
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
            // Writing the field first means any handler that reads CreatedByUserName back while
            // being notified sees the new name.
            NotifyOfPropertyChange(Key.CreatedByUserName);
        }
    }
    private DateTime createdOnLocalTime;
    public DateTime CreatedOnLocalTime
    {
        get => createdOnLocalTime;
        set
        {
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
            // DebugValue uses the same guard as the other strings, and no other property here
            // reads or depends on it.
            if (string.Equals(debugValue, value, StringComparison.Ordinal))
                return;
            debugValue = value;
            NotifyOfPropertyChange(Key.DebugValue);
        }
    }
}
