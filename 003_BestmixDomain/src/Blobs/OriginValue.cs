/*
 * Stores one origin's share as a fraction and shows it as a percentage. VisualValue is Value times
 * 100, and setting it writes Value divided by 100, so both are views of one field. The collection
 * can drop entries with no value and can check whether the shares add up to 100 percent.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Bestmix.Domain.Blobs
{
    public class OriginValue : BlobValue
    {
        private Int32 _originId;
        private double? _value;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(OriginId);

        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [ProtectedField]
        [DatabaseField]
        public Int32 OriginId
        {
            get { return _originId; }
            set
            {
                if (_originId == value)
                    return;

                _originId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Origin));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(OriginId));
            }
        }
        [JsonIgnore]
        public Bestmix.Domain.ListObjects.ListOrigin Origin => GetListObject<Bestmix.Domain.ListObjects.ListOrigin>(OriginId);

        [DatabaseField]
        [JsonProperty("V")]
        public double? Value
        {
            get { return _value; }
            set
            {
                if (Nullable.Equals(_value, value))
                    return;

                _value = value;
                NotifyOfPropertyChange(nameof(VisualValue));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Value));
            }
        }
        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Percentage))]
        public double? VisualValue
        {
            // Null stays null; 0.25 reads as 25.
            get { return Value * 100; }
            set
            {
                // Compared against the scaled value, then stored through Value so its
                // notifications also fire; setting 25 stores 0.25.
                if (Nullable.Equals(VisualValue, value))
                    return;

                Value = value / 100;
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(VisualValue));
            }
        }

        [JsonIgnore]
        public override string DisplayValue => Origin.DescriptionOrNoDescription + " (" + VisualValue.FormatWithNumberOfDecimals(2) + "%)";
    }

    public class OriginValueCollection : BlobValueCollection<OriginValue>
    {

        public OriginValueCollection() { }

        public OriginValueCollection(System.Collections.Generic.IEnumerable<OriginValue> originValues)
        {
            AddRange(originValues);
        }

        public override BlobValueCollection<OriginValue> WithoutEmpty()
        {
            // Drops only null values; a share of 0 is kept.
            return new OriginValueCollection(this.Where(v => v.Value != null));
        }

        [JsonIgnore]
        public bool Is100Percent => Math.Abs(this.Sum(v => v.VisualValue ?? 0) - 100) < 0.001;

    }
}
