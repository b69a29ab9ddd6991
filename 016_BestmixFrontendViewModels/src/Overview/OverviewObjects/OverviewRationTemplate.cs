/*
 * Holds one ration template's display values as a flat row of strings and timestamps, derived from
 * OverviewObject. Each setter compares the incoming value with its backing field and returns early
 * when they match. Otherwise it stores the value and only then calls NotifyOfPropertyChange with
 * the property's own name. No property reads another or shares a field, so they can be set in any
 * order. A new instance starts with null strings and DateTime.MinValue timestamps, and assigning
 * those same defaults raises no notification.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewRationTemplate: OverviewObject
    {
        #region Public Props

        public string? Code
        {
            get => code;
            set
            {
                // The static string.Equals compares ordinally, case-sensitively and null-safely.
                // Null to null is a match and returns early, but null to an empty string, or "abc"
                // to "ABC", counts as a change and notifies.
                if (string.Equals(code, value))
                {
                    return ;
                }

                code = value;
                // The field is written before the notification, so anything that reads Code in
                // response already sees the new value. nameof keeps the passed name in step if the
                // property is renamed.
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string? Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value))
                {
                    return ;
                }

                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string? ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                if (string.Equals(extendedDescription, value))
                {
                    return ;
                }

                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string? FolderDisplayValue
        {
            get => folderDisplayValue;
            set
            {
                if (string.Equals(folderDisplayValue, value))
                {
                    return ;
                }

                folderDisplayValue = value;
                NotifyOfPropertyChange(nameof(FolderDisplayValue));
            }
        }

        public string? DomainSubType
        {
            get => domainSubType;
            set
            {
                if (string.Equals(domainSubType, value))
                {
                    return ;
                }

                domainSubType = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
            }
        }

        public string? ModelAnimalGroup
        {
            get => modelAnimalGroup;
            set
            {
                if (string.Equals(modelAnimalGroup, value))
                {
                    return ;
                }

                modelAnimalGroup = value;
                NotifyOfPropertyChange(nameof(ModelAnimalGroup));
            }
        }

        public string? ModifiedByUserName
        {
            get => modifiedByUserName;
            set
            {
                if (string.Equals(modifiedByUserName, value))
                {
                    return ;
                }

                modifiedByUserName = value;
                NotifyOfPropertyChange(nameof(ModifiedByUserName));
            }
        }

        public DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;
            set
            {
                // Equals(object, object) boxes both DateTimes and compares their ticks only,
                // ignoring Kind. A Utc value with the same ticks as the stored local one is
                // therefore treated as unchanged and is neither stored nor announced.
                if (Equals(modifiedOnLocalTime, value))
                {
                    return ;
                }

                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(nameof(ModifiedOnLocalTime));
            }
        }

        public string CreatedByUserName
        {
            get => createdByUserName;
            set
            {
                if (string.Equals(createdByUserName, value))
                {
                    return ;
                }

                createdByUserName = value;
                NotifyOfPropertyChange(nameof(CreatedByUserName));
            }
        }

        public DateTime CreatedOnLocalTime
        {
            get => createdOnLocalTime;
            set
            {
                // This uses the same tick-only comparison as ModifiedOnLocalTime. Assigning
                // default(DateTime), which is DateTime.MinValue, to a new instance returns here
                // without notifying.
                if (Equals(createdOnLocalTime, value))
                {
                    return ;
                }

                createdOnLocalTime = value;
                NotifyOfPropertyChange(nameof(CreatedOnLocalTime));
            }
        }

        public string? DebugValue
        {
            get => debugValue;
            set
            {
                if (string.Equals(debugValue, value))
                {
                    return ;
                }

                debugValue = value;
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }

        public string? UserSettingsTableDescriptionOrNoDescription
        {
            get => userSettingsTableDescriptionOrNoDescription;
            set
            {
                if (string.Equals(userSettingsTableDescriptionOrNoDescription, value))
                {
                    return ;
                }

                userSettingsTableDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(nameof(UserSettingsTableDescriptionOrNoDescription));
            }
        }

        #endregion
        #region Private Fields

        /// <summary>
        /// Backing fields start at null or DateTime.MinValue. Write them only through the
        /// properties, because a direct assignment skips both the equality guard and the
        /// notification.
        /// </summary>
        private string? code;
        private string? description;
        private string? extendedDescription;
        private string? folderDisplayValue;
        private string? domainSubType;
        private string? modelAnimalGroup;
        private string? modifiedByUserName;
        private DateTime modifiedOnLocalTime;
        private DateTime createdOnLocalTime;
        private string debugValue;
        private string userSettingsTableDescriptionOrNoDescription;
        private string createdByUserName;

        #endregion
    }
}
