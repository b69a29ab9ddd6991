/*
 * Carries one row of an overview list as seven text values and two DateTime stamps, inheriting
 * from OverviewObject. Each setter compares the incoming value with the stored one and returns
 * early when they match. Otherwise it stores the value and calls the inherited
 * NotifyOfPropertyChange with a key from OverviewFieldNames. Values are only held here; nothing in
 * the class computes or validates them.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

public class OverviewAllergenSelectionTable : OverviewObject
{
    /// <summary>
    /// Starts as null despite the non-nullable type, so a first assignment of null matches it and
    /// raises no notification.
    /// </summary>
    private string _code = null!;
    public string Code
    {
        get => _code;
        // Ordinal comparison works character by character and is case-sensitive: changing "ab" to
        // "AB" notifies, while reassigning "ab" does not.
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

    private string _modifiedByUserName = null!;
    public string ModifiedByUserName
    {
        get => _modifiedByUserName;
        set { if (string.Equals(_modifiedByUserName,value,StringComparison.Ordinal)) { return; }; _modifiedByUserName=value; NotifyOfPropertyChange(OverviewFieldNames.ModifiedByUserName); }
    }

    /// <summary>
    /// Defaults to DateTime.MinValue, so setting MinValue before any other value is treated as no
    /// change.
    /// </summary>
    private DateTime _modifiedOnLocalTime;
    public DateTime ModifiedOnLocalTime
    {
        get => _modifiedOnLocalTime;
        // DateTime.Equals compares ticks only, so a value with equal ticks but a different Kind is
        // skipped without notification.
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
        set { if (DateTime.Equals(_createdOnLocalTime,value)) { return; }; _createdOnLocalTime=value; NotifyOfPropertyChange(OverviewFieldNames.CreatedOnLocalTime); }
    }

    private string _debugValue = null!;
    public string DebugValue
    {
        get => _debugValue;
        set { if (string.Equals(_debugValue,value,StringComparison.Ordinal)) { return; }; _debugValue=value; NotifyOfPropertyChange(OverviewFieldNames.DebugValue); }
    }

}
