/*
 * Holds what an overview shows for one declaration set as properties that notify on change, built
 * on OverviewObject. Every setter compares the incoming value with its private field and returns
 * early on a match. Otherwise it stores the value and then calls the inherited
 * NotifyOfPropertyChange with the property's name. Strings compare ordinally and the two
 * timestamps through DateTime.Equals, so only an actual change produces a notification.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{

    public class OverviewDeclarationSet : OverviewObject
    {
        /// <summary>
        /// Like every string field here it starts as null, so assigning null to a fresh instance
        /// matches and raises nothing, whereas assigning an empty string counts as a change.
        /// </summary>
        private string code;
        public string Code
        {
            get => code;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "ab" to "AB" notifies;
                // string.Equals accepts null on either side and treats two nulls as equal.
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }
                code = value;
                // The field is written before the notification, so a handler that reads Code
                // during it already gets the new value.
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        private string description;
        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        private string extendedDescription;
        public string ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        private string folderDisplayValue;
        public string FolderDisplayValue
        {
            get => folderDisplayValue;
            set
            {
                if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                folderDisplayValue = value;
                NotifyOfPropertyChange(nameof(FolderDisplayValue));
            }
        }

        private string modifiedByUserName;
        public string ModifiedByUserName
        {
            get => modifiedByUserName;
            set
            {
                if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
                {
                    return;
                }
                modifiedByUserName = value;
                NotifyOfPropertyChange(nameof(ModifiedByUserName));
            }
        }

        /// <summary>
        /// Defaults to DateTime.MinValue, so setting default(DateTime) on a fresh instance does
        /// nothing.
        /// </summary>
        private DateTime modifiedOnLocalTime;
        public DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;
            set
            {
                // DateTime.Equals looks only at ticks and ignores Kind, so a value with equal
                // ticks but another Kind is skipped and the stored Kind is kept.
                if (DateTime.Equals(modifiedOnLocalTime, value))
                {
                    return;
                }
                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
            }
        }

        private string createdByUserName;
        public string CreatedByUserName
        {
            get => createdByUserName;
            set
            {
                if (string.Equals(createdByUserName, value, StringComparison.Ordinal))
                {
                    return;
                }
                createdByUserName = value;
                NotifyOfPropertyChange(nameof(CreatedByUserName));
            }
        }

        private DateTime createdOnLocalTime;
        public DateTime CreatedOnLocalTime
        {
            get => createdOnLocalTime;
            set
            {
                if (DateTime.Equals(createdOnLocalTime, value))
                {
                    return;
                }
                createdOnLocalTime = value;
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            }
        }

        private string debugValue;
        public string DebugValue
        {
            get => debugValue;
            set
            {
                if (string.Equals(debugValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                debugValue = value;
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }

    }
}
