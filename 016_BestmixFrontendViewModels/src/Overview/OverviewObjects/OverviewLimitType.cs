/*
 * Holds seven strings and two timestamps for one overview entry and signals changes through
 * NotifyOfPropertyChange, inherited from OverviewObject. Setters skip all work when the incoming
 * value equals the stored one; otherwise they update the field and then notify under the
 * property's name. Fields start at their defaults, null or DateTime.MinValue, and each property
 * stands alone, so no call order is required.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewLimitType : OverviewObject
    {
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        private string createdByUserName;
        private DateTime createdOnLocalTime;
        private string debugValue;

        public string Code
        {
            get => code;

            set
            {
                // Returns before any write or notification when the value matches code ordinally,
                // so reassigning the same text leaves state and listeners untouched; "A1" and "a1"
                // are different and would notify.
                if (string.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                // Follows the write, so anything reacting to this notification reads the updated
                // Code.
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description
        {
            get => description;

            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string ExtendedDescription
        {
            get => extendedDescription;

            set
            {
                if (string.Equals(extendedDescription, value, StringComparison.Ordinal)) return;
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string FolderDisplayValue
        {
            get => folderDisplayValue;

            set
            {
                if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal)) return;
                folderDisplayValue = value;
                NotifyOfPropertyChange(nameof(FolderDisplayValue));
            }
        }

        public string ModifiedByUserName
        {
            get => modifiedByUserName;

            set
            {
                if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal)) return;
                modifiedByUserName = value;
                NotifyOfPropertyChange(nameof(ModifiedByUserName));
            }
        }

        public DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;

            set
            {
                // DateTime.Equals checks ticks alone: two values for the same instant with
                // different Kind compare equal, so the new Kind is never stored.
                if (DateTime.Equals(modifiedOnLocalTime, value)) return;
                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
            }
        }

        public string CreatedByUserName
        {
            get => createdByUserName;

            set
            {
                if (string.Equals(createdByUserName, value, StringComparison.Ordinal)) return;
                createdByUserName = value;
                NotifyOfPropertyChange(nameof(CreatedByUserName));
            }
        }

        public DateTime CreatedOnLocalTime
        {
            get => createdOnLocalTime;

            set
            {
                // A fresh object holds DateTime.MinValue here, so assigning MinValue first is
                // ignored and no notification fires.
                if (DateTime.Equals(createdOnLocalTime, value)) return;
                createdOnLocalTime = value;
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            }
        }

        public string DebugValue
        {
            get => debugValue;

            set
            {
                if (string.Equals(debugValue, value, StringComparison.Ordinal)) return;
                debugValue = value;
                // As elsewhere, notification comes last, so listeners never see the old
                // DebugValue.
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }
    }
}
