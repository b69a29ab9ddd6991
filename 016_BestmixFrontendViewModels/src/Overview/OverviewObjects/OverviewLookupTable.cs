/*
 * Stores seven strings and two timestamps for one overview entry and announces changes via
 * NotifyOfPropertyChange from OverviewObject. Every setter compares against its backing field and
 * exits early on equality; otherwise it assigns the field before notifying with the property name.
 * Declaration order has no effect because no property depends on another, and all start at null or
 * DateTime.MinValue until assigned.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewLookupTable : OverviewObject
    {
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        /// <summary>
        /// Backing field for DebugValue; like the others it starts null and is written only through
        /// its setter's guard.
        /// </summary>
        private string debugValue;
        private string createdByUserName;
        private DateTime createdOnLocalTime;

        public string Code
        {
            get => code;

            set
            {
                // Ordinal check with exact case and no culture rules, so "T1" to "t1" notifies
                // while setting "T1" again does not; null and "" are treated as different.
                if (string.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                // Comes after the write, so handlers reading Code during the notification see the
                // new text.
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
                // Since DateTime.Equals ignores Kind and compares ticks, a change in Kind alone is
                // skipped and the stored Kind remains.
                if (DateTime.Equals(modifiedOnLocalTime, value)) return;
                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
            }
        }

        public string DebugValue
        {
            get => debugValue;

            set
            {
                if (string.Equals(debugValue, value, StringComparison.Ordinal)) return;
                debugValue = value;
                NotifyOfPropertyChange(nameof(DebugValue));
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
                // A new object holds DateTime.MinValue, so a first assignment of MinValue is
                // ignored with no notification.
                if (DateTime.Equals(createdOnLocalTime, value)) return;
                createdOnLocalTime = value;
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            }
        }
    }
}
