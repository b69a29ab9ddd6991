/*
 * Holds nine values for one nutrient tolerance table as change-notifying properties of an
 * OverviewObject: seven strings and two DateTime stamps for creation and modification. Each setter
 * returns early when the new value equals the backing field, otherwise stores it and then calls
 * the inherited NotifyOfPropertyChange with the property's name, so repeated assignments of one
 * value produce a single notification.
 */
using System;
using System.Windows;
using Norrorel.Framework.Frontend.ViewModels.Base;


namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;


public class OverviewNutrientToleranceTable
    : OverviewObject
{
    public string Code
    {
        get => _code;
        set
        {
            // StringComparison.Ordinal matches exact characters, so a change of case alone, such
            // as "x1" to "X1", still notifies; null equals null and is skipped, while null and ""
            // differ and notify.
            if (string.Equals(_code, value, StringComparison.Ordinal))
                return;
            _code = value;
            // Storing before notifying matters: listeners that read Code from inside the
            // notification get the value just assigned.
            NotifyOfPropertyChange(nameof(Code));
        }
    }

    public string Description
    {
        get => _description;
        set
        {
            if (string.Equals(_description, value, StringComparison.Ordinal))
                return;
            _description = value;
            NotifyOfPropertyChange(nameof(Description));
        }
    }

    public string ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (string.Equals(_extendedDescription, value, StringComparison.Ordinal))
                return;
            _extendedDescription = value;
            NotifyOfPropertyChange(nameof(ExtendedDescription));
        }
    }

    public string FolderDisplayValue
    {
        get => _folderDisplayValue;
        set
        {
            if (string.Equals(_folderDisplayValue, value, StringComparison.Ordinal))
                return;
            _folderDisplayValue = value;
            NotifyOfPropertyChange(nameof(FolderDisplayValue));
        }
    }

    public string ModifiedByUserName
    {
        get => _modifiedByUserName;
        set
        {
            if (string.Equals(_modifiedByUserName, value, StringComparison.Ordinal))
                return;
            _modifiedByUserName = value;
            NotifyOfPropertyChange(nameof(ModifiedByUserName));
        }
    }

    public DateTime ModifiedOnLocalTime
    {
        get => _modifiedOnLocalTime;
        set
        {
            // DateTime.Equals looks only at ticks, not Kind, so a Local and an Unspecified value
            // of the same ticks compare equal and the second assignment is dropped.
            if (DateTime.Equals(_modifiedOnLocalTime, value))
                return;
            _modifiedOnLocalTime = value;
            NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
        }
    }

    public string CreatedByUserName
    {
        get => _createdByUserName;
        set
        {
            if (string.Equals(_createdByUserName, value, StringComparison.Ordinal))
                return;
            _createdByUserName = value;
            NotifyOfPropertyChange(nameof(CreatedByUserName));
        }
    }

    public DateTime CreatedOnLocalTime
    {
        get => _createdOnLocalTime;
        set
        {
            if (DateTime.Equals(_createdOnLocalTime, value))
                return;
            _createdOnLocalTime = value;
            NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
        }
    }

    public string DebugValue
    {
        get => _debugValue;
        set
        {
            if (string.Equals(_debugValue, value, StringComparison.Ordinal))
                return;
            _debugValue = value;
            NotifyOfPropertyChange(nameof(DebugValue));
        }
    }

    /// <summary>
    /// Unassigned, strings start as null and the DateTime fields as DateTime.MinValue; assigning
    /// those defaults first raises nothing.
    /// </summary>
    private string _code;
    private string _description;
    private string _extendedDescription;
    private string _folderDisplayValue;
    private string _modifiedByUserName;
    private DateTime _modifiedOnLocalTime;
    private string _createdByUserName;
    private DateTime _createdOnLocalTime;
    private string _debugValue;
}
