/*
 * Holds one editable row pairing an ingredient with a parameter, plus a unit, a number of decimals
 * and two typed values. The parameter supplies the data type, list values and field-list flag, and
 * the row passes these through. The values themselves live in two CachedTypedValue instances, each
 * readable either as an object or as a JSON string. Only the ids, unit, decimals and the two JSON
 * strings are serialized; the object views, list objects and parameter-derived properties are
 * ignored by the serializer. Setters return on unchanged input and otherwise announce each derived
 * property that depends on what changed.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingIngredientParameterRow : BatchProcessingRowBase, ITypedValueWithListValues
    {
        /// <summary>
        /// Backs both Value and PersistedValue, so the two properties are two views of the same
        /// cache. The row itself is handed to the cache on reads and writes.
        /// </summary>
        private readonly CachedTypedValue _cachedValue = new CachedTypedValue();
        /// <summary>
        /// A separate cache for VisualValue and SerializedVisualValue, kept apart from the stored
        /// value.
        /// </summary>
        private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue();
        private int _ingredientId;
        private int _parameterId;

        private int? _unitId;
        private int _numberOfDecimals;


        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value)
                {
                    return;
                }

                _ingredientId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Ingredient));
                // Status is read through Ingredient, so it changes with the ingredient id.
                NotifyOfPropertyChange(nameof(Status));
                NotifyOfPropertyChange();
            }
        }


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

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Parameter));
                NotifyOfPropertyChange(nameof(ListValues));
                // ListValues is also implemented explicitly for IHasListValues. Listeners bound
                // through the interface see that member under its qualified name, so it is
                // announced separately.
                NotifyOfPropertyChange("Norrorel.Framework.Blobs.IHasListValues.ListValues");
                NotifyOfPropertyChange(nameof(IsFieldList));
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Composite key of ingredient and parameter: ingredient 5 and parameter 17 give "5|17".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}|{ParameterId}";


        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);


        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);


        /// <summary>
        /// Null when Ingredient is null or its list object does not implement IHasStatus.
        /// </summary>
        [JsonIgnore]
        public ListStatus Status => (Ingredient as IHasStatus)?.Status;


        [FieldToken("Field_Unit")]
        public int? UnitId
        {
            get => _unitId;
            set
            {
                if (_unitId == value)
                {
                    return;
                }

                _unitId = value;

                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListUnit Unit => GetListObject<ListUnit>(UnitId);

        /// <summary>
        /// Forwarded from Parameter without a null check, so this and the other parameter-backed
        /// properties need ParameterId to resolve to a list object.
        /// </summary>
        [JsonIgnore]
        public ParameterListValueCollection ListValues => Parameter.ListValues;

        [JsonIgnore]
        IEnumerable<ITypedListValue> IHasListValues.ListValues => ListValues;

        [JsonIgnore]
        public bool IsFieldList => Parameter.IsFieldList;

        [JsonIgnore]
        [FieldToken("Value")]
        public object Value
        {
            get => _cachedValue.GetValue(this);
            set
            {
                // Compares against the cached value through the getter, so setting an equal value
                // raises nothing.
                if (Equals(Value, value))
                {
                    return;
                }

                _cachedValue.SetValue(value, this);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Serialized form of Value. JSON carries this string rather than the object, and
        /// deserializing writes it back into the shared cache through SetJson.
        /// </summary>
        public string PersistedValue
        {
            get => _cachedValue.GetJson(this);
            set
            {
                if (PersistedValue == value)
                {
                    return;
                }

                _cachedValue.SetJson(value);

                // Value reads the same cache, so it must be re-announced when the JSON is
                // replaced.
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange();
            }
        }


        [JsonIgnore]
        [FieldToken("Value")]
        public object VisualValue
        {
            get => _cachedVisualValue.GetValue(this);
            set
            {
                if (Equals(VisualValue, value))
                {
                    return;
                }

                _cachedVisualValue.SetValue(value, this);
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The same string-and-object pairing as PersistedValue, applied to the visual value cache.
        /// </summary>
        public string SerializedVisualValue
        {
            get => _cachedVisualValue.GetJson(this);
            set
            {
                if (SerializedVisualValue == value)
                {
                    return;
                }

                _cachedVisualValue.SetJson(value);

                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange();
            }
        }


        [JsonIgnore]
        public NorrorelDataType DataType => Parameter.DataType;

        /// <summary>
        /// Read-only in practice: assigning the parameter's current name is a no-op, and any other
        /// value throws a domain exception.
        /// </summary>
        [JsonIgnore]
        public string DataTypeName
        {
            get => Parameter.DataTypeName;
            set
            {
                if (DataTypeName == value)
                {
                    return;
                }

                throw new NorrorelException(NorrorelExceptionCode.DomainException,
                    "Cannot set DataTypeName of BatchProcessingIngredientParameterRow");
            }
        }

        [FieldToken("Field_Decimals")]
        public int NumberOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value)
                {
                    return;
                }

                _numberOfDecimals = value;

                NotifyOfPropertyChange();
            }
        }
    }
}
