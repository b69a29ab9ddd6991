/*
 * Wraps a single overview row for display binding with nine properties. Each property is backed by
 * a private field and raises a change notification only when a write actually alters the stored
 * value. String fields use ordinal comparison and the two timestamps use DateTime.Equals, and
 * these comparisons decide what counts as a change.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

public class OverviewAnalysisMethod : OverviewObject
{
    /// <summary>
    /// Read before any assignment, this field yields null even though the property type is
    /// non-nullable.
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
        // Comparison happens before assignment, so the old value is still in the field when
        // equality is checked; swapping the order would make every write look unchanged and
        // nothing would ever notify.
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

    private string _modifiedByUserName = null!;
    public string ModifiedByUserName
    {
        get => _modifiedByUserName;
        set { if (string.Equals(_modifiedByUserName,value,StringComparison.Ordinal)) { return; }; _modifiedByUserName=value; NotifyOfPropertyChange(OverviewFieldNames.ModifiedByUserName); }
    }

    /// <summary>
    /// Holds DateTime.MinValue until a setter assigns something else.
    /// </summary>
    private DateTime _modifiedOnLocalTime;
    public DateTime ModifiedOnLocalTime
    {
        get => _modifiedOnLocalTime;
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
        // Example: stored value 10:00:00 Local, new value 10:00:00 Utc with the same ticks;
        // DateTime.Equals returns true and no notification is raised.
        set { if (DateTime.Equals(_createdOnLocalTime,value)) { return; }; _createdOnLocalTime=value; NotifyOfPropertyChange(OverviewFieldNames.CreatedOnLocalTime); }
    }

    private string _debugValue = null!;
    public string DebugValue
    {
        get => _debugValue;
        // No side effect besides the notification follows the assignment.
        set { if (string.Equals(_debugValue,value,StringComparison.Ordinal)) { return; }; _debugValue=value; NotifyOfPropertyChange(OverviewFieldNames.DebugValue); }
    }

}
