/*
 * Models one equation as shown in an overview, with its code, descriptions, folder display value,
 * DomainSubType, Model, creating and modifying user names and times, and a debug value. Each is a
 * property that notifies when it changes. Every setter tests the new value against its private
 * field and returns if equal. Otherwise it writes the field and then passes the property name to
 * NotifyOfPropertyChange from OverviewObject. Strings use ordinal equality and the two DateTime
 * properties use DateTime.Equals.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{

    public class OverviewEquation : OverviewObject
    {
        private string code;
        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }
                code = value;
                // Each setter announces only its own property name; no setter here raises a
                // notification for any other property.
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

        private string domainSubType;
        public string DomainSubType
        {
            get => domainSubType;
            set
            {
                // DomainSubType is checked the same way as Model; the two are independent, and
                // setting one never raises a change for the other.
                if (string.Equals(domainSubType, value, StringComparison.Ordinal))
                {
                    return;
                }
                domainSubType = value;
                NotifyOfPropertyChange(nameof(DomainSubType));
            }
        }

        /// <summary>
        /// Model holds a string, and the class keeps nothing beyond the text it is given.
        /// </summary>
        private string model;
        public string Model
        {
            get => model;
            set
            {
                // With Model at "M", assigning "M" returns here, while "M " with a trailing space
                // notifies, since ordinal equality does no trimming.
                if (string.Equals(model, value, StringComparison.Ordinal))
                {
                    return;
                }
                model = value;
                NotifyOfPropertyChange(nameof(Model));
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
                // Two values with the same ticks but a different Kind compare equal, so such an
                // assignment is dropped and the field keeps its original Kind.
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
        /// Like ModifiedOnLocalTime, this begins at DateTime.MinValue; assigning DateTime.MinValue
        /// first does not notify, and any other instant does.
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
                // A null field and a null value match here without an exception, so clearing an
                // already null DebugValue is silent, while null to empty notifies.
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
