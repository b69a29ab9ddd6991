/*
 * Holds one typed value for a single lookup-table nutrient constraint, and that constraint decides
 * everything else about it. A constraint on the Use field makes the value a boolean; any other
 * constraint makes it a number. The key and type properties all read through the constraint. The
 * value lives in a CachedTypedValue that both the object form and its JSON string go through, and
 * a second cache holds a separate visual value.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public class LookupTableNutrientConstraintValue : BlobValue, ITypedValue, IHasDataType
    {
        #region IDomainObject members

        /// <summary>
        /// Reads through NutrientConstraint, so the constraint must be set before the key is read.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => NutrientConstraintKey;

        #endregion IDomainObject members

        #region Constructors

        public LookupTableNutrientConstraintValue()
        {
        }

        public LookupTableNutrientConstraintValue(LookupTableNutrientConstraint nutrientConstraint) : this()
        {
            NutrientConstraint = nutrientConstraint;
        }

        #endregion Constructors

        #region Properties: model related

        private LookupTableNutrientConstraint _nutrientConstraint;

        [DatabaseField]
        [JsonProperty("NP")]
        public LookupTableNutrientConstraint NutrientConstraint {
            get => _nutrientConstraint;
            set {
                // The key, DomainKey, DataType and DataTypeName are all computed from the
                // constraint, so each is announced along with it.
                if (Equals(_nutrientConstraint, value)) return;
                _nutrientConstraint = value;
                NotifyOfPropertyChange(nameof(NutrientConstraintKey));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(DataTypeName));
                NotifyOfPropertyChange(nameof(NutrientConstraint));
            }
        }

        [DomainKeyField(1)]
        [JsonIgnore]
        public string NutrientConstraintKey => NutrientConstraint.DomainKey;

        #endregion Properties: model related

        #region Properties: ITypedValue

        /// <summary>
        /// Example: a constraint whose ConstraintFieldName equals
        /// BestmixNutrientConstraintProperty.Use.Name gives Bool, and any other field name gives
        /// Numeric.
        /// </summary>
        [JsonIgnore]
        public NorrorelDataType DataType =>
            NutrientConstraint.ConstraintFieldName == BestmixNutrientConstraintProperty.Use.Name  ? NorrorelDataType.Bool : NorrorelDataType.Numeric;

        [JsonIgnore]
        public string DataTypeName {
            get => DataType.Name;
            set {
                // Writing back the current name, in any letter case, is a no-op. Any other name
                // throws, since the type follows only from the constraint.
                if (string.Equals(DataTypeName, value, StringComparison.OrdinalIgnoreCase)) return;
                throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set DataTypeName of LookupTableNutrientConstraintValue");
            }
        }

        /// <summary>
        /// Always empty.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ITypedListValue> ListValues => Enumerable.Empty<ITypedListValue>();

        [JsonIgnore]
        public object Value {
            // Passes this instance to the cache. Setting Value announces only Value, although
            // PersistedValue reads the same cache.
            get => _cachedValue.GetValue(this);
            set {
                if (Equals(Value, value)) return;
                _cachedValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(Value));
            }
        }

        private readonly CachedTypedValue _cachedValue = new CachedTypedValue();

        [DatabaseField]
        [JsonProperty("V")]
        public string PersistedValue {
            // The JSON form of the same cached value, stored under "V". A string that differs only
            // in letter case counts as equal and is ignored.
            get => _cachedValue.GetJson(this);
            set {
                if (string.Equals(PersistedValue, value, StringComparison.OrdinalIgnoreCase)) return;
                _cachedValue.SetJson(value);
                NotifyOfPropertyChange(nameof(Value));
                NotifyOfPropertyChange(nameof(PersistedValue));
            }
        }

        [JsonIgnore]
        public object VisualValue {
            get => _cachedVisualValue.GetValue(this);
            set {
                if (Equals(VisualValue, value)) return;
                _cachedVisualValue.SetValue(value, this);
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue();

        /// <summary>
        /// Serialized under "SV" but, unlike PersistedValue, not marked as a DatabaseField. It is
        /// kept in its own cache, apart from Value.
        /// </summary>
        [JsonProperty("SV")]
        public string SerializedVisualValue {
            get => _cachedVisualValue.GetJson(this);
            set {
                if (string.Equals(SerializedVisualValue, value, StringComparison.OrdinalIgnoreCase)) return;
                _cachedVisualValue.SetJson(value);
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(SerializedVisualValue));
            }
        }

        #endregion Properties: ITypedValue
    }
}
