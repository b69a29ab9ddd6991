/*
 * Gives a dosing place its overview form: text and timestamp properties that a view can observe,
 * derived from OverviewObject. Setting a property to what it already holds does nothing. Any other
 * value is stored first and then announced by calling NotifyOfPropertyChange with the property's
 * name. No setter checks its input, so null, empty or any other string is accepted as is.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{

    public class OverviewDosingPlace : OverviewObject
    {
        /// <summary>
        /// No constructor sets the fields, so a new instance reports null for every string and
        /// DateTime.MinValue for both times until they are assigned.
        /// </summary>
        private string code;
        public string Code
        {
            get => code;
            set
            {
                // Starting from null, setting "P1", "P1" and then "P2" gives two notifications,
                // because the repeat in the middle returns here.
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }
                code = value;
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
                // Notification follows the assignment, so a handler reading ExtendedDescription
                // sees the value just set, not the previous one.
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

        /// <summary>
        /// The user-name properties accept any string, including null and empty, without trimming
        /// or checking.
        /// </summary>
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

        private DateTime modifiedOnLocalTime;
        public DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;
            set
            {
                // DateTime.Equals compares ticks only, so a Utc and a Local value with identical
                // ticks are equal here even though they mark different instants, and the second is
                // not stored.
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
                // Raised only after createdOnLocalTime changes; the name passed is that of the
                // public property CreatedOnLocalTime, not of the field.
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
