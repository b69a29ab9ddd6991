/*
 * Holds one unit row's display values, such as the code, descriptions, subtype, folder, a nullable
 * factor, a base-unit flag and audit data. Each is exposed as a property that raises a change
 * notification through the inherited OnPropertyChanged. Every setter compares the new value with
 * its backing field using a check that fits the type: ordinal for strings, Nullable.Equals for the
 * factor, DateTime.Equals for timestamps and == for the flag. It stores and notifies only when
 * they differ. No property reads or adjusts another.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewUnit : OverviewObject
    {
        #region Properties

        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _folderDisplayValue;
        private string _domainSubType;
        /// <summary>
        /// Being nullable, the factor keeps "no factor" (null, the starting value) apart from a
        /// factor of 0.
        /// </summary>
        private double? _factor;
        private bool _isBaseUnit;
        private string _modifiedByUserName;
        private DateTime _modifiedOnLocalTime;
        private string _createdByUserName;
        private DateTime _createdOnLocalTime;
        private string _debugValue;


        public string Code
        {
            get => _code;
            set
            {
                // The ordinal match is case-sensitive, so a code that differs only in letter case
                // still replaces the stored one and notifies.
                if (string.Equals(_code, value, StringComparison.Ordinal)) return;
                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.Ordinal)) return;
                _extendedDescription = value;
                OnPropertyChanged(nameof(ExtendedDescription));
            }
        }

        public string FolderDisplayValue
        {
            get => _folderDisplayValue;
            set
            {
                if (string.Equals(_folderDisplayValue, value, StringComparison.Ordinal)) return;
                _folderDisplayValue = value;
                OnPropertyChanged(nameof(FolderDisplayValue));
            }
        }

        public string DomainSubType
        {
            get => _domainSubType;
            set
            {
                if (string.Equals(_domainSubType, value, StringComparison.Ordinal)) return;
                _domainSubType = value;
                OnPropertyChanged(nameof(DomainSubType));
            }
        }

        public double? Factor
        {
            get => _factor;
            set
            {
                // Nullable.Equals treats two nulls as equal and null against 0.0 as different. For
                // two values it uses double.Equals, so NaN replacing NaN counts as unchanged, and
                // 0.0 replacing -0.0 also counts as unchanged and keeps the old sign.
                if (Nullable.Equals(_factor, value)) return;
                _factor = value;
                OnPropertyChanged(nameof(Factor));
            }
        }

        public bool IsBaseUnit
        {
            get => _isBaseUnit;
            set
            {
                // IsBaseUnit and Factor are set on their own. Setting one neither changes nor
                // checks the other, so any agreement between them has to come from whoever fills
                // the row.
                if (_isBaseUnit == value) return;
                _isBaseUnit = value;
                OnPropertyChanged(nameof(IsBaseUnit));
            }
        }

        public string ModifiedByUserName
        {
            get => _modifiedByUserName;
            set
            {
                if (string.Equals(_modifiedByUserName, value, StringComparison.Ordinal)) return;
                _modifiedByUserName = value;
                OnPropertyChanged(nameof(ModifiedByUserName));
            }
        }

        public DateTime ModifiedOnLocalTime
        {
            get => _modifiedOnLocalTime;
            set
            {
                if (DateTime.Equals(_modifiedOnLocalTime, value)) return;
                _modifiedOnLocalTime = value;
                OnPropertyChanged(nameof(ModifiedOnLocalTime));
            }
        }

        public string CreatedByUserName
        {
            get => _createdByUserName;
            set
            {
                if (string.Equals(_createdByUserName, value, StringComparison.Ordinal)) return;
                _createdByUserName = value;
                OnPropertyChanged(nameof(CreatedByUserName));
            }
        }

        public DateTime CreatedOnLocalTime
        {
            get => _createdOnLocalTime;
            set
            {
                // Like the other timestamp, this compares ticks and ignores Kind, so re-setting
                // the same instant with a different Kind raises nothing.
                if (DateTime.Equals(_createdOnLocalTime, value)) return;
                _createdOnLocalTime = value;
                OnPropertyChanged(nameof(CreatedOnLocalTime));
            }
        }

        public string DebugValue
        {
            get => _debugValue;
            set
            {
                // Notification comes after the assignment, so a listener reading DebugValue inside
                // the handler already sees the new value.
                if (string.Equals(_debugValue, value, StringComparison.Ordinal)) return;
                _debugValue = value;
                OnPropertyChanged(nameof(DebugValue));
            }
        }

        #endregion
    }
}
