/*
 * Exposes a coefficient's overview-row data as bindable properties of an OverviewObject, adding a
 * unit description and an optional sequence number to the code, description, folder and audit
 * fields. Every setter compares the incoming value with its field, returns early when equal, and
 * otherwise assigns the field before calling the inherited NotifyOfPropertyChange with a lambda
 * naming the property. Equality follows the type: ordinal for strings, ticks for DateTime and
 * Nullable.Equals for the sequence. Properties do not depend on each other, so assignment order
 * does not matter.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects
{
    public class OverviewCoefficient : OverviewObject
    {
        private string code;
        private string description;
        private string extendedDescription;
        private string folderDisplayValue;
        private string unitDescriptionOrNoDescription;
        /// <summary>
        /// Nullable so a coefficient can carry no sequence at all; the field starts null.
        /// </summary>
        private int? sequence;
        private string modifiedByUserName;
        private System.DateTime modifiedOnLocalTime;
        private string createdByUserName;
        private System.DateTime createdOnLocalTime;
        private string debugValue;

        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, System.StringComparison.Ordinal)) return;
                code = value;
                NotifyOfPropertyChange(() => Code);
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, System.StringComparison.Ordinal)) return;
                description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        public string ExtendedDescription
        {
            get => extendedDescription;
            set
            {
                if (string.Equals(extendedDescription, value, System.StringComparison.Ordinal)) return;
                extendedDescription = value;
                NotifyOfPropertyChange(() => ExtendedDescription);
            }
        }

        public string FolderDisplayValue
        {
            get => folderDisplayValue;
            set
            {
                if (string.Equals(folderDisplayValue, value, System.StringComparison.Ordinal)) return;
                folderDisplayValue = value;
                NotifyOfPropertyChange(() => FolderDisplayValue);
            }
        }

        public string UnitDescriptionOrNoDescription
        {
            get => unitDescriptionOrNoDescription;
            set
            {
                // Only an ordinal mismatch stores the new unit text; null and an empty string
                // count as different values.
                if (string.Equals(unitDescriptionOrNoDescription, value, System.StringComparison.Ordinal)) return;
                unitDescriptionOrNoDescription = value;
                NotifyOfPropertyChange(() => UnitDescriptionOrNoDescription);
            }
        }

        public int? Sequence
        {
            get => sequence;
            set
            {
                // Nullable.Equals treats two nulls as equal and null as unequal to any number, so
                // going from null to 0 notifies while null to null does not; with both set, 3 to 3
                // returns early and 3 to 4 notifies.
                if (System.Nullable.Equals(sequence, value)) return;
                sequence = value;
                NotifyOfPropertyChange(() => Sequence);
            }
        }

        public string ModifiedByUserName
        {
            get => modifiedByUserName;
            set
            {
                if (string.Equals(modifiedByUserName, value, System.StringComparison.Ordinal)) return;
                modifiedByUserName = value;
                NotifyOfPropertyChange(() => ModifiedByUserName);
            }
        }

        public System.DateTime ModifiedOnLocalTime
        {
            get => modifiedOnLocalTime;
            set
            {
                // Ticks alone decide equality here, so a Kind-only difference is dropped and the
                // stored Kind is kept.
                if (System.DateTime.Equals(modifiedOnLocalTime, value)) return;
                modifiedOnLocalTime = value;
                NotifyOfPropertyChange(() => ModifiedOnLocalTime);
            }
        }

        public string CreatedByUserName
        {
            get => createdByUserName;
            set
            {
                if (string.Equals(createdByUserName, value, System.StringComparison.Ordinal)) return;
                createdByUserName = value;
                NotifyOfPropertyChange(() => CreatedByUserName);
            }
        }

        public System.DateTime CreatedOnLocalTime
        {
            get => createdOnLocalTime;
            set
            {
                // The field starts at DateTime.MinValue, so assigning MinValue before any other
                // value raises nothing.
                if (System.DateTime.Equals(createdOnLocalTime, value)) return;
                createdOnLocalTime = value;
                NotifyOfPropertyChange(() => CreatedOnLocalTime);
            }
        }

        public string DebugValue
        {
            get => debugValue;
            set
            {
                // Field first, then notification, so a listener reading DebugValue sees the new
                // text.
                if (string.Equals(debugValue, value, System.StringComparison.Ordinal)) return;
                debugValue = value;
                NotifyOfPropertyChange(() => DebugValue);
            }
        }
    }
}
