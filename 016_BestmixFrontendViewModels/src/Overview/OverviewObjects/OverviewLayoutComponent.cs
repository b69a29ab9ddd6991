/*
 * Stores eight strings and two timestamps for a single overview entry and reports each change
 * through the inherited NotifyOfPropertyChange. Every setter compares the new value with its
 * backing field and returns early when they match. Otherwise it writes the field first and then
 * notifies with the property's own name. Nothing is set at construction, so strings begin as null
 * and timestamps as DateTime.MinValue, and because the properties are independent, callers may
 * assign them in any order.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewLayoutComponent : OverviewObject
    {
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string domainSubType;
        private string modifiedByUserName;
        /// <summary>
        /// A DateTime field cannot be null, so until it is assigned it holds DateTime.MinValue
        /// rather than an empty marker.
        /// </summary>
        private DateTime modifiedOnLocalTime;
        private string createdByUserName;
        private DateTime createdOnLocalTime;
        private string debugValue;

        public string Code
        {
            get => code;

            set
            {
                // Ordinal equality is case-sensitive and ignores culture: "ab" replaced by "AB" is
                // stored and notified, null over null is skipped, and null versus the empty string
                // counts as a change.
                if (string.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                // Called only after the field is written, so a handler that reads Code during the
                // notification already gets the new value.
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

        public string DomainSubType
        {
            get => domainSubType;

            set
            {
                if (string.Equals(domainSubType, value, StringComparison.Ordinal)) return;
                domainSubType = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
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
                // DateTime.Equals compares ticks and ignores Kind, so a value that differs only in
                // Kind is discarded and the old Kind is kept; setting DateTime.MinValue on a fresh
                // object is likewise skipped.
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
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }
    }
}
