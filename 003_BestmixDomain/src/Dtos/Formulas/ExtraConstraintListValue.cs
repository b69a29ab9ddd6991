/*
 * A selectable list entry for an extra constraint. It pairs a constraint type name, used as both
 * code and value, with the text shown to the user. Change notification is added by the
 * PropertyChanged attribute.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using JetBrains.Annotations;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Domain.Dtos.Formulas
{
    [AddINotifyPropertyChangedInterface]
    public class ExtraConstraintListValue : ITypedListValue, IHasCode
    {
        /// <summary>
        /// Equality looks only at Value, so entries with the same type name but different display
        /// text are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherObj = obj as ExtraConstraintListValue;
            return otherObj != null && Equals(otherObj.Value, Value);
        }

        public override int GetHashCode()
        {
            // A constant hash agrees with Equals whatever type Value holds. As a result, every
            // instance lands in the same hash bucket.
            return 0;
        }

        public ExtraConstraintListValue()
        {
        }
        

        public string ConstraintTypeName { get; set; }
        public string DisplayValue { get; set; }


        
        public ExtraConstraintListValue(string constraintTypeName, string displayValue)
        {
            ConstraintTypeName = constraintTypeName;
            DisplayValue = displayValue;
            // Value and Code are both set to the type name, so equality and the
            // CodeValueDisplayValue prefix come from it, not from the display text.
            Value = Code = ConstraintTypeName;
        }
        
        public bool IsDefault { get; set; }
        
        [CanBeNull, JsonIgnore]
        public string CodeValueDisplayValue =>
            $"{Code} - {VisualValue}";
        

        
        public string DataTypeName { get; set; }
        [JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);
        public IEnumerable<ITypedListValue> ListValues {
            get
            {
                // Entries never have nested list values.
                return null;
            }
             
        }
        public string Code { get; set; }
        
        public object Value { get; set; }
        [CanBeNull, JsonIgnore]
        public object VisualValue
        {
            get { return DisplayValue; }
            // Assignments are ignored, because the shown value always comes from DisplayValue.
            set { }
        }

        public override string ToString()
        {
            return VisualValue?.ToString();
        }
    }
}
