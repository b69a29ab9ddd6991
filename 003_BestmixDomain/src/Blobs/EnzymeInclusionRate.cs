/*
 * Models the enzyme inclusion rate for one step as an observable blob value, keyed by StepId, that
 * carries a nested collection of per-nutrient raises. Each setter returns early when the new value
 * equals the stored one. Otherwise it stores the value and raises change notifications, including
 * for properties derived from it, so bound views refresh DomainKey and Percent too. The collection
 * type filters out rates that have no InclusionRate.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// EnzymeInclusionRate class
    /// </summary>
    public class EnzymeInclusionRate : BlobValue
    {
        #region Fields
        private int _stepId;
        private double? _inclusionRate;
        private double? _gramPerTon;
        private double? _amount;
        private double? _visualInclusionRate;
        private EnzymeInclusionRateNutritionalRaiseCollection _nutritionalRaises;

        #endregion Fields


        /// <summary>
        /// Built from StepId alone, so two rates for the same step share a key; StepId's setter
        /// therefore announces DomainKey before StepId.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.StepId);
        

        #region Ctor
        public EnzymeInclusionRate()
        {
            // Starts with an empty raise collection, so NutritionalRaises is non-null on a newly
            // constructed instance.
            this.NutritionalRaises = new EnzymeInclusionRateNutritionalRaiseCollection();
        }
        #endregion Ctor

        #region Properties

        /// <summary>
        /// Gets or sets the StepId
        /// </summary>
        [ProtectedField, FieldToken("Field_Step"), DatabaseField, RequiredField, DomainKeyField(1), JsonProperty("StepId")]
        public int StepId
        {
            get => _stepId;
            set
            {
                if (_stepId == value)
                {
                    return;
                }
                _stepId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(StepId));
            }
        }

        /// <summary>
        /// Property InclusionRate
        /// </summary>
        [FieldToken("UiLabel_InclusionRate"), DatabaseField, JsonProperty("InclRate")]
        public double? InclusionRate
        {
            get => _inclusionRate;
            set
            {
                // Lifted equality on double?: null equals null and a number never equals null, so
                // clearing an already empty rate raises no notification.
                if (_inclusionRate == value)
                {
                    return;
                }
                _inclusionRate = value;
                NotifyOfPropertyChange(nameof(InclusionRate));
            }
        }

        /// <summary>
        /// Property GramPerTon
        /// </summary>
        public double? GramPerTon
        {
            get => _gramPerTon;
            set
            {
                if (_gramPerTon == value)
                {
                    return;
                }
                _gramPerTon = value;
                NotifyOfPropertyChange(nameof(GramPerTon));
            }
        }

        /// <summary>
        /// The amount of the enzymes
        /// </summary>
        public double? Amount
        {
            get => _amount;
            set
            {
                if (_amount == value)
                {
                    return;
                }
                _amount = value;
                // Percent is computed from Amount, so it is announced here, otherwise a bound
                // Percent would keep its old value; e.g. Amount 0.025 gives Percent 2.5, and a
                // null Amount gives null.
                NotifyOfPropertyChange(nameof(Percent));
                NotifyOfPropertyChange(nameof(Amount));
            }
        }

        /// <summary>
        /// Unlike InclusionRate, this property carries no DatabaseField or JsonProperty attribute.
        /// </summary>
        public double? VisualInclusionRate
        {
            get => _visualInclusionRate;
            set
            {
                if (_visualInclusionRate == value)
                {
                    return;
                }
                _visualInclusionRate = value;
                NotifyOfPropertyChange(nameof(VisualInclusionRate));
            }
        }

        /// <summary>
        /// Result in percentage, used for simple view
        /// </summary>
        [JsonIgnore]
        public double? Percent => Amount*100;

        [JsonIgnore]
        public string LessThan => "<";

        [DatabaseField, JsonProperty("NutritionalRaises")]
        /// <summary>
        /// Gets or sets the NutritionalRaises
        /// </summary>
        public EnzymeInclusionRateNutritionalRaiseCollection NutritionalRaises
        {
            get => _nutritionalRaises;
            set
            {
                // Static Equals copes with null on either side; reassigning the same instance
                // returns without notifying.
                if (Equals(_nutritionalRaises, value))
                {
                    return;
                }
                _nutritionalRaises = value;
                NotifyOfPropertyChange(nameof(NutritionalRaises));
            }
        }
        #endregion Properties
    }

    /// <summary>
    /// EnzymeInclusionRateCollection ...
    /// </summary>
    public class EnzymeInclusionRateCollection : BlobValueCollection<EnzymeInclusionRate>
    {
        #region Ctor
        public EnzymeInclusionRateCollection()
        {
        }

        public EnzymeInclusionRateCollection(IEnumerable<EnzymeInclusionRate> content)
        {
            AddRange(content);
        }
        #endregion Ctor

        /// <summary>
        /// Gets all items which have a rate set
        /// </summary>
        /// <returns></returns>
        public override BlobValueCollection<EnzymeInclusionRate> WithoutEmpty()
        {
            // Keeps only items whose InclusionRate has a value; Amount, GramPerTon and
            // NutritionalRaises are not consulted, so a rate with raises but no InclusionRate is
            // dropped. The result is a new collection and this one is left as it is.
            return new EnzymeInclusionRateCollection(this.Where(x => x.InclusionRate.HasValue ));
        }
    }
}
