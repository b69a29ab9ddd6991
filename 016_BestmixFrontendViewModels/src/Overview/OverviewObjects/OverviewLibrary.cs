/*
 * Carries eight strings and two timestamps describing one overview entry, built on OverviewObject
 * for change notification. Each setter follows one guard: compare the incoming value with the
 * field and leave at once if they are equal. Otherwise it stores the value and passes the property
 * name to NotifyOfPropertyChange. With no constructor, the fields keep their language defaults,
 * null for strings and DateTime.MinValue for timestamps, until something assigns them, and no
 * property reads another, so assignment order does not matter.
 */
using System;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewLibrary : OverviewObject
    {
        private string code;
        private string folderDisplayValue;
        private string description;
        private string domainSubType;
        private string codeText;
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
                // The early return means that assigning the current value again raises no
                // notification; under ordinal comparison a change only in letter case, such as
                // "lib" to "LIB", does count.
                if (string.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                // Uses nameof so the reported name stays in step with the property if it is
                // renamed.
                NotifyOfPropertyChange(nameof(Code));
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

        public string CodeText
        {
            get => codeText;

            set
            {
                // Null and the empty string differ under this comparison, so switching from either
                // form to the other stores the value and notifies.
                if (string.Equals(codeText, value, StringComparison.Ordinal)) return;
                codeText = value;
                NotifyOfPropertyChange(nameof(CodeText));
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
                // Equality here looks only at ticks, not Kind, so assigning the same instant
                // tagged with another Kind keeps the earlier Kind and sends nothing.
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
                // Same as the other string setters: write first, then notify, so listeners read
                // DebugValue's new value.
                NotifyOfPropertyChange(nameof(DebugValue));
            }
        }
    }
}
