/*
 * Keeps the displayed values of one overview row and reports edits to them through the inherited
 * NotifyOfPropertyChange. A setter that receives the stored value returns before touching the
 * field, so only real changes reach listeners. For strings this is decided ordinally, and for the
 * two timestamps by tick count.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

public class OverviewAnimalType : OverviewObject
{
    private string _code = null!;
    public string Code
    {
        get => _code;
        // Sequence per write is equality check, field update, notification; if the notification
        // throws, the exception leaves the setter after the field already holds the new value.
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
        // "Abc" and "abc" differ ordinally, so a case-only edit notifies.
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
        // The user name is stored as passed; no lookup or normalisation of the name occurs here.
        set { if (string.Equals(_modifiedByUserName,value,StringComparison.Ordinal)) { return; }; _modifiedByUserName=value; NotifyOfPropertyChange(OverviewFieldNames.ModifiedByUserName); }
    }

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
        // A first write of DateTime.MinValue equals the default and is ignored.
        set { if (DateTime.Equals(_createdOnLocalTime,value)) { return; }; _createdOnLocalTime=value; NotifyOfPropertyChange(OverviewFieldNames.CreatedOnLocalTime); }
    }

    private string _debugValue = null!;
    public string DebugValue
    {
        get => _debugValue;
        // Null, empty and whitespace strings are all distinct values for this check.
        set { if (string.Equals(_debugValue,value,StringComparison.Ordinal)) { return; }; _debugValue=value; NotifyOfPropertyChange(OverviewFieldNames.DebugValue); }
    }

}
