/*
 * Records one change to an ingredient's allergen: which allergen, which field, and the old and new
 * values as text. Each setter returns early when the value is unchanged and otherwise raises
 * change notifications. The allergen object itself is looked up from its id when read and is kept
 * out of JSON.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;

public class AuditIngredientAllergenChange : OverwritableObjectWithListObjects
{
    private int _allergenId;
    private string _fieldName;
    private string _oldValue;
    private string _newValue;

    public int AllergenId
    {
        get => _allergenId;
        set
        {
            // Setting the id also notifies Allergen, because that property is derived from the id
            // and bound views must refresh it too.
            if (_allergenId == value)
            {
                return;
            }

            _allergenId = value;
            NotifyOfPropertyChange(nameof(Allergen));
            NotifyOfPropertyChange(nameof(AllergenId));
        }
    }

    public string FieldName
    {
        get => _fieldName;
        set
        {
            // Comparison ignores case, so changing only letter case, for example "milk" to "Milk",
            // is ignored and the stored text keeps its old casing.
            if (string.Equals(_fieldName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _fieldName = value;
            NotifyOfPropertyChange(nameof(FieldName));
        }
    }
    public string OldValue
    {
        get => _oldValue;
        set
        {
            if (string.Equals(_oldValue, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _oldValue = value;
            NotifyOfPropertyChange(nameof(OldValue));
        }
    }

    public string NewValue
    {
        get => _newValue;
        set
        {
            if (string.Equals(_newValue, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _newValue = value;
            NotifyOfPropertyChange(nameof(NewValue));
        }
    }


    /// <summary>
    /// Resolved from AllergenId on every read rather than stored, and excluded from JSON so only
    /// the id is serialized.
    /// </summary>
    [JsonIgnore]
    public ListAllergen Allergen => GetListObject<ListAllergen>(AllergenId, true);
}
