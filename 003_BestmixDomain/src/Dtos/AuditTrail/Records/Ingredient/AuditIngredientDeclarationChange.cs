/*
 * Records one change to an ingredient's declaration, covering a field on the declaration, on a
 * declaration ingredient, or on a parameter. Nullable ids say which kind it is: the set and
 * ingredient ids together mark an ingredient field change, a parameter id marks a parameter
 * change, and otherwise it is a plain declaration field change. Setters skip equal values and
 * notify the lookup and classification properties that depend on each id. Lookups and flags are
 * computed on read and kept out of JSON.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;

public class AuditIngredientDeclarationChange : OverwritableObjectWithListObjects
{
    private int? _declarationSetId;
    private int? _declarationMethodId;
    private int? _declarationIngredientId;
    private int? _parameterId;
    private string _fieldName;
    private string _oldValue;
    private string _newValue;
    private string _actionName;

    public int? DeclarationSetId
    {
        get => _declarationSetId;
        set
        {
            if (_declarationSetId == value)
            {
                return;
            }

            // Changing the set id can flip both the ingredient-field and plain-field flags, so
            // both are notified along with the looked-up set.
            _declarationSetId = value;
            NotifyOfPropertyChange(nameof(DeclarationSet));
            NotifyOfPropertyChange(nameof(IsDeclarationIngredientFieldChange));
            NotifyOfPropertyChange(nameof(IsDeclarationFieldChange));
            NotifyOfPropertyChange(nameof(DeclarationSetId));
        }
    }

    public int? DeclarationMethodId
    {
        get => _declarationMethodId;
        set
        {
            if (_declarationMethodId == value)
            {
                return;
            }

            // The method id feeds no classification flag, so only its lookup and itself are
            // notified.
            _declarationMethodId = value;
            NotifyOfPropertyChange(nameof(DeclarationMethod));
            NotifyOfPropertyChange(nameof(DeclarationMethodId));
        }
    }

    public int? DeclarationIngredientId
    {
        get => _declarationIngredientId;
        set
        {
            if (_declarationIngredientId == value)
            {
                return;
            }

            // Like the set id, this id is half of the ingredient-field test, so both flags depend
            // on it.
            _declarationIngredientId = value;
            NotifyOfPropertyChange(nameof(DeclarationIngredient));
            NotifyOfPropertyChange(nameof(IsDeclarationIngredientFieldChange));
            NotifyOfPropertyChange(nameof(IsDeclarationFieldChange));
            NotifyOfPropertyChange(nameof(DeclarationIngredientId));
        }
    }

    public int? ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value)
            {
                return;
            }

            // A parameter id switches the record to a parameter change, which also turns off the
            // plain-field flag.
            _parameterId = value;
            NotifyOfPropertyChange(nameof(Parameter));
            NotifyOfPropertyChange(nameof(IsDeclarationIngredientParameterChange));
            NotifyOfPropertyChange(nameof(IsDeclarationFieldChange));
            NotifyOfPropertyChange(nameof(ParameterId));
        }
    }

    public string FieldName
    {
        get => _fieldName;
        set
        {
            // Case-insensitive, so a change only in casing is ignored and the old text is kept.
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
    /// Stored as free text; the comparison ignores case like the other text setters.
    /// </summary>
    public string ActionName
    {
        get => _actionName;
        set
        {
            // Returns without notifying when the new name matches the old one apart from case.
            if (string.Equals(_actionName, value, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            _actionName = value;
            NotifyOfPropertyChange(nameof(ActionName));
        }
    }


    [JsonIgnore]
    public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId, true);

    [JsonIgnore]
    public ListDeclarationMethod DeclarationMethod => GetListObject<ListDeclarationMethod>(DeclarationMethodId, true);

    [JsonIgnore]
    public ListDeclarationIngredient DeclarationIngredient => GetListObject<ListDeclarationIngredient>(DeclarationIngredientId, true);

    [JsonIgnore]
    public ListParameter Parameter => GetListObject<ListParameter>(ParameterId, true);

    /// <summary>
    /// True only when both ids are set: set 3 with ingredient 7 is true, set 3 with no ingredient
    /// is false.
    /// </summary>
    [JsonIgnore]
    public bool IsDeclarationIngredientFieldChange => DeclarationSetId != null && DeclarationIngredientId != null;

    /// <summary>
    /// Independent of the other ids, so a record with a parameter id and both set and ingredient
    /// ids is true for both flags.
    /// </summary>
    [JsonIgnore]
    public bool IsDeclarationIngredientParameterChange => ParameterId != null;

    /// <summary>
    /// Fallback case: with set 3, no ingredient and no parameter, both other flags are false, so
    /// this is true.
    /// </summary>
    [JsonIgnore]
    public bool IsDeclarationFieldChange => !IsDeclarationIngredientFieldChange && !IsDeclarationIngredientParameterChange;
}
