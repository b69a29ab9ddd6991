/*
 * Records one change to an ingredient parameter: which parameter, which field, and the old and new
 * values as text. Setters return early on equal values and raise change notifications otherwise.
 * The parameter object is looked up from its id when read and is kept out of JSON.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;

public class AuditIngredientParameterChange : OverwritableObjectWithListObjects
{
    private int _parameterId;
    private string _fieldName;
    private string _oldValue;
    private string _newValue;


    public int ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value)
            {
                return;
            }

            _parameterId = value;
            // Parameter is derived from ParameterId, so it is notified along with the id.
            NotifyOfPropertyChange(nameof(Parameter));
            NotifyOfPropertyChange(nameof(ParameterId));
        }
    }

    public string FieldName
    {
        get => _fieldName;
        set
        {
            // Ignores case, so changing only casing leaves the stored name unchanged and raises no
            // notification.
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
            // The same case-insensitive rule applies to values: "ON" to "on" is not recorded.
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
    /// Resolved from ParameterId on every read; only the id goes into JSON.
    /// </summary>
    [JsonIgnore]
    public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);
}
