/*
 * Holds nine values for one packaging group as change-notifying properties of an OverviewObject:
 * seven strings for code, descriptions, folder, user names and debug text, and two DateTime
 * stamps. Each setter does nothing when the value equals the backing field; otherwise it stores
 * the value and then raises a notification through the inherited NotifyOfPropertyChange, naming
 * the property with nameof.
 */
using System;
using System.Windows;
using Norrorel.Framework.Frontend.ViewModels.Base;


namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;


public class OverviewPackagingGroup
    : OverviewObject
{
    public string Code
    {
        get => _code;
        set
        {
            // Ordinal means exact character match, so "ab" to "AB" is a change; null to null
            // returns early, null to "" does not.
            if (string.Equals(_code, value, StringComparison.Ordinal))
                return;
            _code = value;
            // The notification follows the store, so any listener that reads Code in response gets
            // the new value rather than the old one.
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
            // DateTime.Equals ignores Kind and compares ticks, so assigning the same ticks with
            // another Kind is skipped and the field keeps its original Kind.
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
    /// String fields default to null and the DateTime fields to DateTime.MinValue; setting those
    /// defaults before any other value raises no notification.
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
