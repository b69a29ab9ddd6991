/*
 * Records one sample chosen for an ingredient, together with an optional weighing factor. The key
 * is SampleId alone, passed to OverwritableObject.CreateDomainKey. Sample and the sample
 * customer's description are looked up from that id each time they are read. The id constructor
 * turns a missing factor into 1, but the parameterless constructor and the setter both allow null.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.Attributes;
using System;

namespace Bestmix.Domain.Blobs
{
    public class IngredientSampleSelectionValue : BlobValue
    {
        public IngredientSampleSelectionValue()
        {
        }

        /// <summary>
        /// Omitting the factor gives weight 1: new IngredientSampleSelectionValue(7) has
        /// WeighingFactor 1.0, and passing 2.5 keeps 2.5.
        /// </summary>
        public IngredientSampleSelectionValue(int sampleId, double? weighingFactor = null)
        {
            SampleId = sampleId;
            // A pattern match against object succeeds only when the nullable has a value, so the
            // cast below cannot fail.
            if (weighingFactor is object)
            {
                WeighingFactor = (double)weighingFactor;
            }
            else
            {
                WeighingFactor = 1d;
            }
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return OverwritableObject.CreateDomainKey(SampleId);
            }
        }

        private int sampleId;
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Sample")]
        public int SampleId
        {
            get
            {
                return sampleId;
            }
            set
            {
                if (sampleId == value) return;
                sampleId = value;
                // DomainKey, Sample and the customer description all depend on this id, so each is
                // notified.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Sample));
                NotifyOfPropertyChange(nameof(SampleCustomerDescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(SampleId));
            }
        }

        [JsonIgnore]
        public ListSample Sample
        {
            get
            {
                return GetListObject<ListSample>(SampleId, true);
            }
        }

        private double? weighingFactor;
        [JsonProperty("F")]
        [DatabaseField]
        [FieldToken("Value")]
        public double? WeighingFactor
        {
            get
            {
                return weighingFactor;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal, so assigning null when the factor is
                // already null raises nothing.
                if (Nullable.Equals(weighingFactor, value)) return;
                weighingFactor = value;
                NotifyOfPropertyChange(nameof(WeighingFactor));
            }
        }

        [JsonIgnore]
        public string SampleCustomerDescriptionOrNoDescription
        {
            get
            {
                // Returns null rather than throwing when the sample or its customer lookup yields
                // null.
                return Sample?.Customer?.DescriptionOrNoDescription;
            }
        }
    }
}
