/*
 * Holds one overview row like its sibling classes but adds DomainSubType and SubType, giving
 * eleven properties. Each setter returns early when the new value equals the stored one, comparing
 * strings ordinally and the two DateTime stamps by ticks. Otherwise it assigns the field and calls
 * the inherited NotifyOfPropertyChange with the matching OverviewFieldNames key.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

public class OverviewApprovalRole : OverviewObject
{
    /// <summary>
    /// Null until first assignment, so assigning null first raises no notification.
    /// </summary>
    private string _code = null!;
    public string Code
    {
        get => _code;
        set { if (string.Equals(_code,value,StringComparison.Ordinal)) { return; }; _code=value; NotifyOfPropertyChange(OverviewFieldNames.Code); }
    }

    private string _description = null!;
    public string Description
    {
        get => _description;
        set { if (string.Equals(_description,value,StringComparison.Ordinal)) { return; }; _description=value; NotifyOfPropertyChange(OverviewFieldNames.Description); }
    }

    private string _extendedDescription = null!;
    public string ExtendedDescription
    {
        get => _extendedDescription;
        set { if (string.Equals(_extendedDescription,value,StringComparison.Ordinal)) { return; }; _extendedDescription=value; NotifyOfPropertyChange(OverviewFieldNames.ExtendedDescription); }
    }

    private string _folderDisplayValue = null!;
    public string FolderDisplayValue
    {
        get => _folderDisplayValue;
        set { if (string.Equals(_folderDisplayValue,value,StringComparison.Ordinal)) { return; }; _folderDisplayValue=value; NotifyOfPropertyChange(OverviewFieldNames.FolderDisplayValue); }
    }

    /// <summary>
    /// DomainSubType and SubType are independent fields; nothing here keeps them in step, and
    /// writing one does not notify for the other.
    /// </summary>
    private string _domainSubType = null!;
    public string DomainSubType
    {
        get => _domainSubType;
        // Notifies under OverviewFieldNames.DomainSubType, so listeners must watch that key to see
        // this field change.
        set { if (string.Equals(_domainSubType,value,StringComparison.Ordinal)) { return; }; _domainSubType=value; NotifyOfPropertyChange(OverviewFieldNames.DomainSubType); }
    }

    private string _subType = null!;
    public string SubType
    {
        get => _subType;
        // A change from "A" to "a" counts as a change under ordinal comparison and notifies.
        set { if (string.Equals(_subType,value,StringComparison.Ordinal)) { return; }; _subType=value; NotifyOfPropertyChange(OverviewFieldNames.SubType); }
    }

    private string _modifiedByUserName = null!;
    public string ModifiedByUserName
    {
        get => _modifiedByUserName;
        set { if (string.Equals(_modifiedByUserName,value,StringComparison.Ordinal)) { return; }; _modifiedByUserName=value; NotifyOfPropertyChange(OverviewFieldNames.ModifiedByUserName); }
    }

    private DateTime _modifiedOnLocalTime;
    public DateTime ModifiedOnLocalTime
    {
        get => _modifiedOnLocalTime;
        // Ticks decide equality, so a change of Kind alone is not reported.
        set { if (DateTime.Equals(_modifiedOnLocalTime,value)) { return; }; _modifiedOnLocalTime=value; NotifyOfPropertyChange(OverviewFieldNames.ModifiedOnLocalTime); }
    }

    private string _createdByUserName = null!;
    public string CreatedByUserName
    {
        get => _createdByUserName;
        set { if (string.Equals(_createdByUserName,value,StringComparison.Ordinal)) { return; }; _createdByUserName=value; NotifyOfPropertyChange(OverviewFieldNames.CreatedByUserName); }
    }

    private DateTime _createdOnLocalTime;
    public DateTime CreatedOnLocalTime
    {
        get => _createdOnLocalTime;
        // As with the modified stamp, the field is written before notifying, so readers during the
        // callback see the new time.
        set { if (DateTime.Equals(_createdOnLocalTime,value)) { return; }; _createdOnLocalTime=value; NotifyOfPropertyChange(OverviewFieldNames.CreatedOnLocalTime); }
    }

    private string _debugValue = null!;
    public string DebugValue
    {
        get => _debugValue;
        // Reassigning the current text does nothing.
        set { if (string.Equals(_debugValue,value,StringComparison.Ordinal)) { return; }; _debugValue=value; NotifyOfPropertyChange(OverviewFieldNames.DebugValue); }
    }

}
