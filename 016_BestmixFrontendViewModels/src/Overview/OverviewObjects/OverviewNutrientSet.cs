/*
 * Holds nine values for one nutrient set as change-notifying properties of an OverviewObject:
 * seven strings (code, descriptions, folder, creator, modifier, debug text) and two DateTime
 * stamps. Every setter compares the incoming value with its backing field, stores it only if it
 * differs, then raises a change notification through the inherited NotifyOfPropertyChange, so
 * assigning an unchanged value is silent.
 */
using System;
using System.Windows;
using Norrorel.Framework.Frontend.ViewModels.Base;


namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;


public class OverviewNutrientSet
    : OverviewObject
{
    public string Code
    {
        get => _code;
        set
        {
            // Ordinal comparison is case-sensitive and culture-independent, so "abc" to "ABC"
            // notifies; two nulls count as equal and return early, but null to an empty string
            // counts as a change and notifies.
            if (string.Equals(_code, value, StringComparison.Ordinal))
                return;
            _code = value;
            // The field is written before the notification so a handler that reads Code back sees
            // the new value; nameof keeps the reported name in step if the property is renamed.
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
            // DateTime equality compares ticks only and ignores Kind, so assigning the same
            // instant with a different Kind returns here, raises nothing and keeps the old Kind in
            // the field.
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
    /// Until assigned, the string fields are null and both DateTime fields are DateTime.MinValue,
    /// so setting those defaults first raises no notification.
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
