/*
 * Holds one changed field of a recipe allergen for the audit trail: the allergen id, the name of
 * the field, and its old and new text. Each setter returns early when the value has not changed.
 * Otherwise it stores the value and raises a property-change notification through the base class.
 * The three string setters compare ignoring case.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe {
    public class AuditRecipeAllergenChange : OverwritableObjectWithListObjects {
        private int _allergenId;
        private string _fieldName;
        private string _oldValue;
        private string _newValue;
        public int AllergenId {
            get => _allergenId;
            set {
                if (_allergenId == value) return;
                _allergenId = value;
                NotifyOfPropertyChange(nameof(AllergenId));
            }
        }

        public string FieldName {
            get => _fieldName;
            set {
                if (string.Equals(_fieldName, value,System.StringComparison.OrdinalIgnoreCase)) return;
                _fieldName = value;
                NotifyOfPropertyChange(nameof(FieldName));
            }
        }

        public string OldValue {
            get => _oldValue;
            set {
                // Example: changing OldValue from "Yes" to "YES" keeps "Yes" and raises no
                // notification, because the values match when case is ignored.
                if (string.Equals(_oldValue, value,System.StringComparison.OrdinalIgnoreCase)) return;
                _oldValue = value;
                NotifyOfPropertyChange(nameof(OldValue));
            }
        }

        public string NewValue {
            get => _newValue;
            set {
                if (string.Equals(_newValue, value,System.StringComparison.OrdinalIgnoreCase)) return;
                _newValue = value;
                NotifyOfPropertyChange(nameof(NewValue));
            }
        }
    }
}
