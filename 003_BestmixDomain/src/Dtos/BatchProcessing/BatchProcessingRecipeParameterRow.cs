/*
 * Represents a batch processing row that pairs a recipe with one of its parameters. It carries the
 * parameter's value together with target, minimum and maximum values, each in a stored and a
 * visual form. Each of these eight values lives in its own CachedTypedValue and is exposed twice:
 * as an object property excluded from JSON and as a string property that is serialized. Writing
 * either form raises a notice for the object form. Parameter metadata such as list values and data
 * type is looked up from ParameterId on each read, so changing ParameterId notifies every derived
 * property. Unit, decimals, row colors and push/pull fields are plain stored values.
 */
using Norrorel.Framework.Extensions;
namespace Bestmix.Domain.Dtos.BatchProcessing;

using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Blobs;

public class BatchProcessingRecipeParameterRow : BatchProcessingRowBase, ITypedValueWithListValues, IHasCustomRowColor, IHasPushPullFrameworkParameterValue
{
    #region Public properties

    private int _recipeId;
    public int RecipeId
    {
        get => _recipeId;
        set
        {
            if (_recipeId == value) return;
            _recipeId = value;
            // Id and Recipe are both derived from RecipeId.
            this.NotifyOfPropertyChange("Id");
            this.NotifyOfPropertyChange("Recipe");
            this.NotifyOfPropertyChange("RecipeId");
        }
    }

    private int _parameterId;
    public int ParameterId
    {
        get => _parameterId;
        set
        {
            if (_parameterId == value) return;
            _parameterId = value;

            this.NotifyOfPropertyChange("Id");
            this.NotifyOfPropertyChange("Parameter");
            this.NotifyOfPropertyChange("ListValues");
            // IHasListValues.ListValues is implemented explicitly, so it is also notified under
            // its qualified name, because it depends on Parameter too.
            this.NotifyOfPropertyChange("Norrorel.Framework.Blobs.IHasListValues.ListValues");
            this.NotifyOfPropertyChange("DataType");
            this.NotifyOfPropertyChange("DataTypeName");
            this.NotifyOfPropertyChange("IsNotNumericAndNotPriceParameter");
            this.NotifyOfPropertyChange("IsNotFieldList");
            this.NotifyOfPropertyChange("VisualDataTypeName");
            this.NotifyOfPropertyChange("ParameterId");
        }
    }

    /// <summary>
    /// Example: RecipeId 12 and ParameterId 7 give Id "12|7".
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public override string Id => $"{RecipeId}|{ParameterId}";
    [Newtonsoft.Json.JsonIgnore] public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);
    [Newtonsoft.Json.JsonIgnore] public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);
    /// <summary>
    /// Reads Parameter, which is looked up again on each access rather than kept.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public ParameterListValueCollection ListValues => Parameter.ListValues;
    [Newtonsoft.Json.JsonIgnore] IEnumerable<ITypedListValue> IHasListValues.ListValues => ListValues;

    private int? _unitId;

    [FieldToken("Field_Unit")]
    public int? UnitId
    {
        get => _unitId;
        set
        {
            if (_unitId.Equals(value)) return;
            _unitId = value;
            this.NotifyOfPropertyChange(nameof(Unit));
            this.NotifyOfPropertyChange(nameof(UnitId));
        }
    }

    [Newtonsoft.Json.JsonIgnore] public ListUnit Unit => GetListObject<ListUnit>(UnitId);

    /// <summary>
    /// One cache serves both Value and PersistedValue. Both read and write the same cached content,
    /// and the getters are given this row as the typed value owner.
    /// </summary>
    private readonly CachedTypedValue _cachedValue = new CachedTypedValue();

    [Newtonsoft.Json.JsonIgnore] 
    [FieldToken("Value")]
    public object Value
    {
        get => _cachedValue.GetValue(this);
        set
        {
            // The static Equals handles nulls and compares boxed values by their own Equals, so
            // setting an equal value raises no notice.
            if (Equals(Value, value)) return;
            _cachedValue.SetValue(value, this);
            this.NotifyOfPropertyChange("Value");
        }
    }

    /// <summary>
    /// JSON string form of Value. Value is excluded from JSON, so this is the property that carries
    /// the value when the row is serialized.
    /// </summary>
    public string PersistedValue
    {
        get => _cachedValue.GetJson(this);
        set
        {
            // The comparison ignores case, so JSON text that differs only in letter case is
            // treated as unchanged and not stored.
            if (PersistedValue.EqualsIgnoreCase(value)) return;
            _cachedValue.SetJson(value);
            // Value reads the same cache, so it is notified along with the string form.
            this.NotifyOfPropertyChange("Value");
            this.NotifyOfPropertyChange("PersistedValue");
        }
    }

    /// <summary>
    /// Kept in a separate cache from Value, and nothing in this class converts one into the other,
    /// so the two must be set independently.
    /// </summary>
    private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue();

    [Newtonsoft.Json.JsonIgnore]
    [FieldToken("Value")]
    public object VisualValue
    {
        get => _cachedVisualValue.GetValue(this);
        set
        {
            if (Equals(VisualValue, value)) return;
            _cachedVisualValue.SetValue(value, this);
            this.NotifyOfPropertyChange("VisualValue");
        }
    }

    public string SerializedVisualValue
    {
        get => _cachedVisualValue.GetJson(this);
        set
        {
            if (SerializedVisualValue.EqualsIgnoreCase(value)) return;
            _cachedVisualValue.SetJson(value);
            this.NotifyOfPropertyChange("VisualValue");
            this.NotifyOfPropertyChange("SerializedVisualValue");
        }
    }
    
    /// <summary>
    /// Target, minimum and maximum values repeat the same pattern. Each has a stored and a visual
    /// cache, an object property excluded from JSON and a serialized string property.
    /// </summary>
    private readonly CachedTypedValue _cachedTargetValue = new CachedTypedValue();

    [Newtonsoft.Json.JsonIgnore]
    public object TargetValue
    {
        get => _cachedTargetValue.GetValue(this);
        set
        {
            if (Equals(TargetValue, value)) return;
            _cachedTargetValue.SetValue(value, this);
            this.NotifyOfPropertyChange("TargetValue");
        }
    }

    public string TargetPersistedValue
    {
        get => _cachedTargetValue.GetJson(this);
        set
        {
            // Same case-insensitive check as PersistedValue, so the target value's JSON is only
            // replaced when its text differs beyond letter case.
            if (TargetPersistedValue.EqualsIgnoreCase(value)) return;
            _cachedTargetValue.SetJson(value);
            this.NotifyOfPropertyChange("TargetValue");
            this.NotifyOfPropertyChange("TargetPersistedValue");
        }
    }
    
    private readonly CachedTypedValue _cachedTargetVisualValue = new CachedTypedValue();

    [Newtonsoft.Json.JsonIgnore]
    public object TargetVisualValue
    {
        get => _cachedTargetVisualValue.GetValue(this);
        set
        {
            if (Equals(TargetVisualValue, value)) return;
            _cachedTargetVisualValue.SetValue(value, this);
            this.NotifyOfPropertyChange("TargetVisualValue");
        }
    }

    public string TargetSerializedVisualValue
    {
        get => _cachedTargetVisualValue.GetJson(this);
        set
        {
            if (TargetSerializedVisualValue.EqualsIgnoreCase(value)) return;
            _cachedTargetVisualValue.SetJson(value);
            this.NotifyOfPropertyChange("TargetVisualValue");
            this.NotifyOfPropertyChange("TargetSerializedVisualValue");
        }
    }
    
    /// <summary>
    /// Minimum bound, stored form. It does not check against TargetValue or MaximumValue, so the
    /// bounds are not kept in order here.
    /// </summary>
    private readonly CachedTypedValue _cachedMinimumValue = new CachedTypedValue();

    [Newtonsoft.Json.JsonIgnore]
    public object MinimumValue
    {
        get => _cachedMinimumValue.GetValue(this);
        set
        {
            if (Equals(MinimumValue, value)) return;
            _cachedMinimumValue.SetValue(value, this);
            this.NotifyOfPropertyChange("MinimumValue");
        }
    }

    public string MinimumPersistedValue
    {
        get => _cachedMinimumValue.GetJson(this);
        set
        {
            if (MinimumPersistedValue.EqualsIgnoreCase(value)) return;
            _cachedMinimumValue.SetJson(value);
            this.NotifyOfPropertyChange("MinimumValue");
            this.NotifyOfPropertyChange("MinimumPersistedValue");
        }
    }
    
    /// <summary>
    /// Minimum bound, visual form. Like the other visual caches, it is set apart from its stored
    /// counterpart.
    /// </summary>
    private readonly CachedTypedValue _cachedMinimumVisualValue = new CachedTypedValue();

    [Newtonsoft.Json.JsonIgnore]
    public object MinimumVisualValue
    {
        get => _cachedMinimumVisualValue.GetValue(this);
        set
        {
            if (Equals(MinimumVisualValue, value)) return;
            _cachedMinimumVisualValue.SetValue(value, this);
            this.NotifyOfPropertyChange("MinimumVisualValue");
        }
    }

    public string MinimumSerializedVisualValue
    {
        get => _cachedMinimumVisualValue.GetJson(this);
        set
        {
            if (MinimumSerializedVisualValue.EqualsIgnoreCase(value)) return;
            _cachedMinimumVisualValue.SetJson(value);
            this.NotifyOfPropertyChange("MinimumVisualValue");
            this.NotifyOfPropertyChange("MinimumSerializedVisualValue");
        }
    }

    
    /// <summary>
    /// Maximum bound, stored form, serialized through MaximumPersistedValue.
    /// </summary>
    private readonly CachedTypedValue _cachedMaximumValue = new CachedTypedValue();

    [Newtonsoft.Json.JsonIgnore]
    public object MaximumValue
    {
        get => _cachedMaximumValue.GetValue(this);
        set
        {
            if (Equals(MaximumValue, value)) return;
            _cachedMaximumValue.SetValue(value, this);
            this.NotifyOfPropertyChange("MaximumValue");
        }
    }

    public string MaximumPersistedValue
    {
        get => _cachedMaximumValue.GetJson(this);
        set
        {
            if (MaximumPersistedValue.EqualsIgnoreCase(value)) return;
            _cachedMaximumValue.SetJson(value);
            this.NotifyOfPropertyChange("MaximumValue");
            this.NotifyOfPropertyChange("MaximumPersistedValue");
        }
    }
    
    /// <summary>
    /// Maximum bound, visual form, serialized through MaximumSerializedVisualValue.
    /// </summary>
    private readonly CachedTypedValue _cachedMaximumVisualValue = new CachedTypedValue();

    [Newtonsoft.Json.JsonIgnore]
    public object MaximumVisualValue
    { 
        get => _cachedMaximumVisualValue.GetValue(this);
        set
        {
            if (Equals(MaximumVisualValue, value)) return;
            _cachedMaximumVisualValue.SetValue(value, this);
            this.NotifyOfPropertyChange("MaximumVisualValue");
        }
    }

    public string MaximumSerializedVisualValue
    {
        get => _cachedMaximumVisualValue.GetJson(this);
        set 
        {
            if (MaximumSerializedVisualValue.EqualsIgnoreCase(value)) return;
            _cachedMaximumVisualValue.SetJson(value);
            this.NotifyOfPropertyChange("MaximumVisualValue");
            this.NotifyOfPropertyChange("MaximumSerializedVisualValue");
        }
    }
    
    /// <summary>
    /// The names are compared with a case-sensitive !=, unlike the case-insensitive check in the
    /// DataTypeName setter. Example: a Numeric or Price parameter gives false, and any other data
    /// type gives true.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public bool IsNotNumericAndNotPriceParameter => DataTypeName != NorrorelDataType.Numeric.Name && DataTypeName != NorrorelDataType.Price.Name;
    /// <summary>
    /// False for any of the four field list types and true for every other data type.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public bool IsNotFieldList => DataTypeName != NorrorelDataType.MultiLanguageTextFieldList.Name && DataTypeName != NorrorelDataType.TextFieldList.Name && DataTypeName != NorrorelDataType.NumericFieldList.Name && DataTypeName != NorrorelDataType.PriceFieldList.Name;
    [Newtonsoft.Json.JsonIgnore] public NorrorelDataType DataType => Parameter.DataType;

    /// <summary>
    /// The name is read from the parameter and cannot be changed through the row.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string DataTypeName
    {
        get => Parameter.DataTypeName;
        set
        {
            // Writing back the current name, in any letter case, does nothing. Any other name
            // throws a NorrorelException.
            if (DataTypeName.EqualsIgnoreCase(value)) return;
            throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set DataTypeName of BatchProcessingRecipeParameterRow");
        }
    }

    /// <summary>
    /// Casts the display token of the parameter's data type to a string, for showing the type in
    /// the UI.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public string VisualDataTypeName => (string)Parameter.DataType.DisplayToken;

    private int _numberOfDecimals;

    [FieldToken("Field_Decimals")]
    public int NumberOfDecimals
    {
        get => _numberOfDecimals;
        set
        {
            if (_numberOfDecimals == value) return;
            _numberOfDecimals = value;
            this.NotifyOfPropertyChange("NumberOfDecimals");
        }
    }

    /// <summary>
    /// Unlike the computed colors on substitution rows, these colors are stored exactly as
    /// assigned.
    /// </summary>
    private NorrorelColor _rowColor;

    [Newtonsoft.Json.JsonIgnore]
    public NorrorelColor RowColor
    {
        get => _rowColor;
        set
        {
            if (Equals(_rowColor, value)) return;
            _rowColor = value;
            this.NotifyOfPropertyChange("RowColor");
        }
    }

    private NorrorelColor _alternateRowColor;

    [Newtonsoft.Json.JsonIgnore]
    public NorrorelColor AlternateRowColor
    {
        get => _alternateRowColor;
        set
        {
            if (Equals(_alternateRowColor, value)) return;
            _alternateRowColor = value;
            this.NotifyOfPropertyChange("AlternateRowColor");
        }
    }

    private int? _pushPullCommandId;

    public int? PushPullCommandId
    {
        get => _pushPullCommandId;
        set
        {
            // Nullable == treats two nulls as equal, so clearing an already empty id raises no
            // notice.
            if (_pushPullCommandId == value) return;
            _pushPullCommandId = value;
            this.NotifyOfPropertyChange("PushPullCommandId");
        }
    }

    private bool _isFrameworkValueOverwritten;

    /// <summary>
    /// Plain stored flag with change notification. Nothing in this class sets it or reads it.
    /// </summary>
    public bool IsFrameworkValueOverwritten
    {
        get => _isFrameworkValueOverwritten;
        set
        {
            if (_isFrameworkValueOverwritten == value) return;
            _isFrameworkValueOverwritten = value;
            this.NotifyOfPropertyChange(nameof(IsFrameworkValueOverwritten));
        }
    }


    #endregion
}
