/*
 * Entry of a typed list holding a code, a stored value and a display value, built either from
 * framework enums or from a formula constraint type; two entries are equal when their Value
 * objects are equal.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Dtos
{
    // ReSharper disable once InconsistentNaming
    public class ListValue : ITypedListValue, IHasDataType, IHasCode
    {
        public override bool Equals(object obj)
        {
            // Code, VisualValue and the flags play no part, and two entries with a null Value are
            // equal.
            return obj is ListValue other && object.Equals(other.Value, Value);
        }

        public override int GetHashCode()
        {
            // A constant keeps the hash in line with Equals whatever Value holds, even after Value
            // is reassigned.
            return 0;
        }

        public ListValue()
        {
        }

        public static List<ListValue> CreateFromEnum(IEnumerable<NorrorelEnum> enums)
        {
            var list = new List<ListValue>();

            foreach (var value in enums)
            {
                // Code and Value both take the enum name, and an empty input yields an empty list.
                var listValue = new ListValue
                {
                    Code = value.Name,
                    Value = value.Name,
                    VisualValue = value.DisplayToken.TokenTranslatedValue,
                    DataTypeName = NorrorelDataType.TextFieldList.Name
                };

                list.Add(listValue);
            }

            return list;
        }

        public ListValue(BestmixFormulaExtraMaterialConstraintType constraintType)
        {
            Value = constraintType.Name;
            // Here Code takes the translated text, not the name, so it matches VisualValue.
            VisualValue = Code = constraintType.DisplayToken.TokenTranslatedValue;
        }

        public bool IsDefault { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string CodeValueDisplayValue => $"{Code} - {VisualValue}";
        

        public string DataTypeName { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public NorrorelDataType DataType => NorrorelDataType.GetByName(DataTypeName);

        public IEnumerable<ITypedListValue> ListValues => null;


        public string Code { get; set; }
        public object Value { get; set; }
        public object VisualValue { get; set; }

        public override string ToString()
        {
            return VisualValue?.ToString();
        }
    }
}
