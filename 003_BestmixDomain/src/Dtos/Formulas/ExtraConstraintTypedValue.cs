/*
 * A typed extra-constraint value that has a data type, an id and domain key, and a list of allowed
 * ExtraConstraintListValue entries. The value itself is kept in a CachedTypedValue. Value and
 * VisualValue read it and are left out of JSON. SerializedVisualValue is the property that takes
 * the value in and out of JSON. Change notification is added by the PropertyChanged attribute.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using PropertyChanged;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Formulas
{
    [AddINotifyPropertyChangedInterface]
    public class ExtraConstraintTypedValue:ITypedValueWithListValues, IMetaModelObject
    {

        /// <summary>
        /// Shared store behind VisualValue and SerializedVisualValue, so both views stay in step.
        /// Each call passes this object to the store.
        /// </summary>
        private readonly CachedTypedValue _cachedVisualValue = new CachedTypedValue();
        

        public ExtraConstraintTypedValue()
        {
            
        }

        public ExtraConstraintTypedValue(NorrorelDataType dataType, int id, string domainKey )
        {
            // Only the name is stored, and DataType looks it up again on each read.
            DataTypeName = dataType.Name;
            Id = id;
            DomainKey = domainKey;
        }

        public int Id { get; set; }
        
        public string DomainKey { get; set; }

        
       
        [JsonIgnore]
        public object Value {
            get
            {
                return VisualValue;
            }
            set
            {
                // Writing the current value back is allowed, so binding or copying the same value
                // does not throw. Any other value raises a domain exception, and changes must go
                // through VisualValue.
                if (Equals(Value, value)) return;
                throw new NorrorelException(NorrorelExceptionCode.DomainException, "Cannot set Value directly for VariableType");
            }

        }
        public string DataTypeName { get; set; }

        [JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);
    
     
        
        public List<ExtraConstraintListValue> ListValues { get; set;}

        [JsonIgnore]
        public object VisualValue
        {
            get
            {
                return _cachedVisualValue.GetValue(this);
            }
            set
            {
                // Skipping equal values avoids rewriting the cache when nothing changed.
                if (Equals(VisualValue, value)) return;
                _cachedVisualValue.SetValue(value, this);
            }
        }

        public string SerializedVisualValue
        {
            get { return _cachedVisualValue.GetJson(this); }
            set
            {
                // An ordinal comparison means that only text exactly equal to the current JSON is
                // skipped.
                if (string.Equals(SerializedVisualValue, value, StringComparison.Ordinal)) return;
                _cachedVisualValue.SetJson(value);
            }
        }

        [JsonIgnore]
        IEnumerable<ITypedListValue> IHasListValues.ListValues => ListValues;
    }
}
