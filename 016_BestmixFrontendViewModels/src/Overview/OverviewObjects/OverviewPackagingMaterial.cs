/*
 * Holds eleven values for one packaging material as change-notifying properties of an
 * OverviewObject: nine strings, including a status description and a packaging material template
 * description, and two DateTime stamps for creation and modification. Every setter compares the
 * incoming value with its backing field, returns when they match, otherwise stores the value and
 * then calls the inherited NotifyOfPropertyChange with the property's name, so assigning the same
 * value twice reports only once.
 */
using System;
using System.Windows;
using Norrorel.Framework.Frontend.ViewModels.Base;


namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;


public class OverviewPackagingMaterial
    : OverviewObject
{
    public string Code
    {
        get => _code;
        set
        {
            // Ordinal comparison is case-sensitive and culture-independent, so a case change alone
            // notifies; two nulls compare equal and return early, but null and "" differ and
            // notify.
            if (string.Equals(_code, value, StringComparison.Ordinal))
                return;
            _code = value;
            // Writing the field before notifying lets any handler that reads Code back see the new
            // value; nameof keeps the reported name tied to the property.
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

    public string StatusDescriptionOrNoDescription
    {
        get => _statusDescriptionOrNoDescription;
        set
        {
            // The value is stored exactly as given, null included; nothing in this setter
            // substitutes or derives text, so whatever string the caller supplies is what gets
            // reported.
            if (string.Equals(_statusDescriptionOrNoDescription, value, StringComparison.Ordinal))
                return;
            _statusDescriptionOrNoDescription = value;
            NotifyOfPropertyChange(nameof(StatusDescriptionOrNoDescription));
        }
    }

    public string PackagingMaterialTemplateDescriptionOrNoDescription
    {
        get => _packagingMaterialTemplateDescriptionOrNoDescription;
        set
        {
            // Same ordinal rule as the other strings: case-only changes notify, null to null is
            // skipped.
            if (string.Equals(_packagingMaterialTemplateDescriptionOrNoDescription, value, StringComparison.Ordinal))
                return;
            _packagingMaterialTemplateDescriptionOrNoDescription = value;
            NotifyOfPropertyChange(nameof(PackagingMaterialTemplateDescriptionOrNoDescription));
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
            // DateTime equality compares ticks and ignores Kind, so the same instant assigned with
            // a different Kind returns here and leaves the stored Kind unchanged.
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
    /// Unassigned, the nine string fields are null and both DateTime fields are DateTime.MinValue,
    /// so assigning those defaults first raises no notification.
    /// </summary>
    private string _code;
    private string _description;
    private string _extendedDescription;
    private string _folderDisplayValue;
    private string _statusDescriptionOrNoDescription;
    private string _packagingMaterialTemplateDescriptionOrNoDescription;
    private string _modifiedByUserName;
    private DateTime _modifiedOnLocalTime;
    private string _createdByUserName;
    private DateTime _createdOnLocalTime;
    private string _debugValue;
}
