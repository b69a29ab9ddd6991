/*
 * Represents an enzyme model in an overview as a set of change-notifying properties over
 * OverviewObject. Each setter is guarded by an equality test against its backing field.
 * NotifyOfPropertyChange is therefore called only on a real change, and always after the new value
 * is stored. The members match the dimension and declaration set overview objects, plus
 * DomainSubType, which follows the same ordinal string rule.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{

    public class OverviewEnzymeModel : OverviewObject
    {
        private string code;
        public string Code
        {
            get => code;
            set
            {
                // Ordinal comparison checks the UTF-16 characters directly, with no culture rules
                // or case folding, so "E1" and "e1" are distinct codes here.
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
        /// DomainSubType is held as free text; any string, including null, is accepted and compared
        /// ordinally like the others.
        /// </summary>
        private string domainSubType;
        public string DomainSubType
        {
            get => domainSubType;
            set
            {
                if (string.Equals(domainSubType, value, StringComparison.Ordinal))
                {
                    return;
                }
                domainSubType = value;
                // Reached only when the text differs, for example null to "A" or "A" to "a"; the
                // same text set twice in a row notifies once.
                NotifyOfPropertyChange(nameof(DomainSubType));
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

        private DateTime modifiedOnLocalTime;
        public DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;
            set
            {
                // Ticks decide equality and Kind is ignored, so re-setting a time that differs
                // only in Kind leaves the existing value and its Kind in place.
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
        /// <summary>
        /// DateTime is a value type, so the field holds its own copy and starts at
        /// DateTime.MinValue rather than null.
        /// </summary>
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
                // As everywhere in this class, the notification comes after the field write, so a
                // handler reading DebugValue gets the new text.
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }

    }
}
