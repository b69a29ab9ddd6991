/*
 * Records one change to an ingredient's analysis value for a nutrient, with old and new values as
 * nullable numbers. Setters skip unchanged values and raise change notifications. The nutrient
 * object is looked up from its id when read and is not serialized.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;

public class AuditIngredientAnalysisChange : OverwritableObjectWithListObjects
{
    private int _nutrientId;
    private double? _oldValue;
    private double? _newValue;

    public int NutrientId
    {
        get => _nutrientId;
        set
        {
            if (_nutrientId == value)
            {
                return;
            }

            _nutrientId = value;
            // Nutrient is derived from this id, so its notification is raised as well.
            NotifyOfPropertyChange(nameof(Nutrient));
            NotifyOfPropertyChange(nameof(NutrientId));
        }
    }

    public double? OldValue
    {
        get => _oldValue;
        set
        {
            // Nullable.Equals treats two nulls as equal and null against a number as different, so
            // clearing a value to null still notifies.
            if (Nullable.Equals(_oldValue, value))
            {
                return;
            }

            _oldValue = value;
            NotifyOfPropertyChange(nameof(OldValue));
        }
    }

    public double? NewValue
    {
        get => _newValue;
        set
        {
            if (Nullable.Equals(_newValue, value))
            {
                return;
            }

            _newValue = value;
            NotifyOfPropertyChange(nameof(NewValue));
        }
    }


    [JsonIgnore]
    public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId, true);


    public AuditIngredientAnalysisChange()
    {
    }
}
