/*
 * A grid row for an allergen that notifies listeners only when a value really changes. Each
 * property setter compares the new value with its backing field, returns at once when they are
 * equal, and otherwise stores the value and calls OnPropertyChanged. Repeated mappings of
 * unchanged data therefore raise no change notifications. The user name properties carry the names
 * used by OverviewObjectFieldNames.ModifiedBy and CreatedBy.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewAllergen : OverviewObject
{
    private string _code;
    private string _description;
    private string _extendedDescription;
    private string _folderDisplayValue;
    private string _modifiedBy;
    private DateTime _modifiedOn;
    private string _createdBy;
    private DateTime _createdOn;
    private string _unitDescription;
    private string _debugValue;

    public string Code
    {
        get => _code;
        set
        {
            // The comparison is ordinal and case-sensitive, so changing "abc" to "ABC" counts as a
            // change and raises a notification, while two null values count as equal and raise
            // none.
            if (String.Equals(_code, value, StringComparison.Ordinal))
                return;

            _code = value;
            OnPropertyChanged();
        }
    }

    public string Description
    {
        get => _description;
        set
        {
            if (String.Equals(_description, value, StringComparison.Ordinal))
                return;

            _description = value;
            OnPropertyChanged();
        }
    }

    public string ExtendedDescription
    {
        get => _extendedDescription;
        set
        {
            if (String.Equals(_extendedDescription, value, StringComparison.Ordinal))
                return;

            _extendedDescription = value;
            OnPropertyChanged();
        }
    }

    public string FolderDisplayValue
    {
        get => _folderDisplayValue;
        set
        {
            if (String.Equals(_folderDisplayValue, value, StringComparison.Ordinal))
                return;

            _folderDisplayValue = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The property name, not the backing field name, is what OverviewObjectFieldNames.ModifiedBy
    /// refers to, so the two must stay in step.
    /// </summary>
    public string ModifiedByUserName
    {
        get => _modifiedBy;
        set
        {
            if (String.Equals(_modifiedBy, value, StringComparison.Ordinal))
                return;

            _modifiedBy = value;
            OnPropertyChanged();
        }
    }

    public DateTime ModifiedOnLocalTime
    {
        get => _modifiedOn;
        set
        {
            // DateTime.Equals compares ticks only and ignores Kind, so setting the same moment
            // with a different Kind is treated as no change and raises no notification.
            if (DateTime.Equals(_modifiedOn, value))
                return;

            _modifiedOn = value;
            OnPropertyChanged();
        }
    }

    public string CreatedByUserName
    {
        get => _createdBy;
        set
        {
            if (String.Equals(_createdBy, value, StringComparison.Ordinal))
                return;

            _createdBy = value;
            OnPropertyChanged();
        }
    }

    public DateTime CreatedOnLocalTime
    {
        get => _createdOn;
        set
        {
            if (DateTime.Equals(_createdOn, value))
                return;

            _createdOn = value;
            OnPropertyChanged();
        }
    }

    public string UnitDescription
    {
        get => _unitDescription;
        set
        {
            if (String.Equals(_unitDescription, value, StringComparison.Ordinal))
                return;

            _unitDescription = value;
            OnPropertyChanged();
        }
    }

    public string DebugValue
    {
        get => _debugValue;
        set
        {
            if (String.Equals(_debugValue, value, StringComparison.Ordinal))
                return;

            _debugValue = value;
            OnPropertyChanged();
        }
    }
}
