/*
 * Holds one record of nullable reference figures for a formula: total, net and DM weights, basis
 * and concentrate weights, total, basis and concentrate amounts, two concentrate percentages, and
 * a feeding rate value with its type name. It is a blob object that serializes each value under a
 * short JSON key. Every setter compares the incoming value with its stored field and, only when
 * they differ, stores it and raises a property-change notification named after that property. The
 * Visual properties carry no DatabaseField attribute, while their non-Visual counterparts and the
 * percentage and feeding rate properties do. No setter reads or updates another field.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Attributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// All twenty backing fields start as null, so an instance built with the default constructor
    /// reports no reference figures until values are assigned or deserialized.
    /// </summary>
    public class FormulaReferenceValuesOnTop : BlobObject
    {
        #region Fields
        
        /// <summary>
        /// Null means no reference value has been set, which is distinct from a value of zero.
        /// </summary>
        private double? _referenceTotalWeight;
        private double? _referenceNetWeight;
        private double? _referenceVisualTotalWeight;
        private double? _referenceVisualNetWeight;
        private double? _referenceTotalWeightDM;
        private double? _referenceVisualTotalWeightDM;
        private double? _referenceBasisWeight;
        private double? _referenceVisualBasisWeight;
        private double? _referenceConcentrateWeight;
        private double? _referenceVisualConcentrateWeight;
        private double? _referenceTotalAmount;
        private double? _referenceVisualTotalAmount;
        private double? _referenceBasisAmount;
        private double? _referenceVisualBasisAmount;
        private double? _referenceConcentrateAmount;
        private double? _referenceVisualConcentrateAmount;
        private double? _referencePercentageConcentrateOnProduct;
        private double? _referencePercentageConcentrateInDM;
        private double? _referenceFeedingRateValue;
        /// <summary>
        /// The only non-numeric value; its setter compares ordinally instead of through Nullable
        /// equality.
        /// </summary>
        private string _referenceFeedingRateTypeName;
        #endregion

        #region Properties

        /// <summary>
        /// Newtonsoft matches stored JSON by this key, so changing the key would leave the property
        /// null when older blobs are deserialized.
        /// </summary>
        [JsonProperty("TW")]
        [DatabaseField]
        public double? ReferenceTotalWeight
        {
            get => _referenceTotalWeight;

            set
            {
                // Nullable<double>.Equals treats two nulls as equal and, through double.Equals,
                // treats NaN as equal to NaN and 0.0 as equal to -0.0. Assigning null over null,
                // NaN over NaN or -0.0 over 0.0 therefore returns early, keeps the stored value
                // and raises nothing.
                if (_referenceTotalWeight.Equals(value)) return;
                _referenceTotalWeight = value;
                // The field is updated before notifying, so a listener that reads the property
                // inside its handler sees the new value.
                NotifyOfPropertyChange(nameof(ReferenceTotalWeight));
            }
        }


        [JsonProperty("NW")]
        [DatabaseField]
        public double? ReferenceNetWeight
        {
            get => _referenceNetWeight;

            set
            {
                // For example, with 12.5 stored, assigning 12.5 returns here, while assigning null
                // stores null and notifies.
                if (_referenceNetWeight.Equals(value)) return;
                _referenceNetWeight = value;
                NotifyOfPropertyChange(nameof(ReferenceNetWeight));
            }
        }


        /// <summary>
        /// The Visual value is stored independently of ReferenceTotalWeight; setting one never
        /// changes the other, and only this one lacks the DatabaseField mark.
        /// </summary>
        [JsonProperty("VTW")]
        public double? ReferenceVisualTotalWeight
        {
            get => _referenceVisualTotalWeight;

            set
            {
                if (_referenceVisualTotalWeight.Equals(value)) return;
                _referenceVisualTotalWeight = value;
                NotifyOfPropertyChange(nameof(ReferenceVisualTotalWeight));
            }
        }


        [JsonProperty("VNW")]
        public double? ReferenceVisualNetWeight
        {
            get => _referenceVisualNetWeight;

            set
            {
                if (_referenceVisualNetWeight.Equals(value)) return;
                _referenceVisualNetWeight = value;
                NotifyOfPropertyChange(nameof(ReferenceVisualNetWeight));
            }
        }


        [JsonProperty("TWDM")]
        [DatabaseField]
        public double? ReferenceTotalWeightDM
        {
            get => _referenceTotalWeightDM;

            set
            {
                // No relation to the other weights is enforced, so a DM total larger than the
                // total weight is accepted as given.
                if (_referenceTotalWeightDM.Equals(value)) return;
                _referenceTotalWeightDM = value;
                NotifyOfPropertyChange(nameof(ReferenceTotalWeightDM));
            }
        }


        [JsonProperty("VTWDM")]
        public double? ReferenceVisualTotalWeightDM
        {
            get => _referenceVisualTotalWeightDM;

            set
            {
                if (_referenceVisualTotalWeightDM.Equals(value)) return;
                _referenceVisualTotalWeightDM = value;
                NotifyOfPropertyChange(nameof(ReferenceVisualTotalWeightDM));
            }
        }


        [JsonProperty("BW")]
        [DatabaseField]
        public double? ReferenceBasisWeight
        {
            get => _referenceBasisWeight;

            set
            {
                if (_referenceBasisWeight.Equals(value)) return;
                _referenceBasisWeight = value;
                NotifyOfPropertyChange(nameof(ReferenceBasisWeight));
            }
        }



        [JsonProperty("VBW")]
        public double? ReferenceVisualBasisWeight
        {
            get => _referenceVisualBasisWeight;

            set
            {
                if (_referenceVisualBasisWeight.Equals(value)) return;
                _referenceVisualBasisWeight = value;
                NotifyOfPropertyChange(nameof(ReferenceVisualBasisWeight));
            }
        }


        /// <summary>
        /// Basis and concentrate weights are separate values; nothing here checks that they add up
        /// to the total weight.
        /// </summary>
        [JsonProperty("CW")]
        [DatabaseField]
        public double? ReferenceConcentrateWeight
        {
            get => _referenceConcentrateWeight;

            set
            {
                if (_referenceConcentrateWeight.Equals(value)) return;
                _referenceConcentrateWeight = value;
                NotifyOfPropertyChange(nameof(ReferenceConcentrateWeight));
            }
        }


        [JsonProperty("VCW")]
        public double? ReferenceVisualConcentrateWeight
        {
            get => _referenceVisualConcentrateWeight;

            set
            {
                if (_referenceVisualConcentrateWeight.Equals(value)) return;
                _referenceVisualConcentrateWeight = value;
                NotifyOfPropertyChange(nameof(ReferenceVisualConcentrateWeight));
            }
        }


        /// <summary>
        /// The amount properties repeat the weight pattern: each one has a database-marked value
        /// plus a Visual value that is only serialized.
        /// </summary>
        [JsonProperty("TA")]
        [DatabaseField]
        public double? ReferenceTotalAmount
        {
            get => _referenceTotalAmount;

            set
            {
                if (_referenceTotalAmount.Equals(value)) return;
                _referenceTotalAmount = value;
                NotifyOfPropertyChange(nameof(ReferenceTotalAmount));
            }
        }


        [JsonProperty("VTA")]
        public double? ReferenceVisualTotalAmount
        {
            get => _referenceVisualTotalAmount;

            set
            {
                if (_referenceVisualTotalAmount.Equals(value)) return;
                _referenceVisualTotalAmount = value;
                NotifyOfPropertyChange(nameof(ReferenceVisualTotalAmount));
            }
        }


        [JsonProperty("BA")]
        [DatabaseField]
        public double? ReferenceBasisAmount
        {
            get => _referenceBasisAmount;

            set
            {
                if (_referenceBasisAmount.Equals(value)) return;
                _referenceBasisAmount = value;
                NotifyOfPropertyChange(nameof(ReferenceBasisAmount));
            }
        }


        [JsonProperty("VBA")]
        public double? ReferenceVisualBasisAmount
        {
            get => _referenceVisualBasisAmount;

            set
            {
                if (_referenceVisualBasisAmount.Equals(value)) return;
                _referenceVisualBasisAmount = value;
                NotifyOfPropertyChange(nameof(ReferenceVisualBasisAmount));
            }
        }


        /// <summary>
        /// Like every numeric setter here, this accepts any double, negatives included, without a
        /// range check.
        /// </summary>
        [JsonProperty("CA")]
        [DatabaseField]
        public double? ReferenceConcentrateAmount
        {
            get => _referenceConcentrateAmount;

            set
            {
                if (_referenceConcentrateAmount.Equals(value)) return;
                _referenceConcentrateAmount = value;
                NotifyOfPropertyChange(nameof(ReferenceConcentrateAmount));
            }
        }


        [JsonProperty("VCA")]
        public double? ReferenceVisualConcentrateAmount
        {
            get => _referenceVisualConcentrateAmount;

            set
            {
                if (_referenceVisualConcentrateAmount.Equals(value)) return;
                _referenceVisualConcentrateAmount = value;
                NotifyOfPropertyChange(nameof(ReferenceVisualConcentrateAmount));
            }
        }


        /// <summary>
        /// No range check is applied to either percentage; values below zero or above one hundred
        /// are stored as given.
        /// </summary>
        [JsonProperty("PCOP")]
        [DatabaseField]
        public double? ReferencePercentageConcentrateOnProduct
        {
            get => _referencePercentageConcentrateOnProduct;

            set
            {
                if (_referencePercentageConcentrateOnProduct.Equals(value)) return;
                _referencePercentageConcentrateOnProduct = value;
                NotifyOfPropertyChange(nameof(ReferencePercentageConcentrateOnProduct));
            }
        }


        [JsonProperty("PCIDM")]
        [DatabaseField]
        public double? ReferencePercentageConcentrateInDM
        {
            get => _referencePercentageConcentrateInDM;

            set
            {
                if (_referencePercentageConcentrateInDM.Equals(value)) return;
                _referencePercentageConcentrateInDM = value;
                NotifyOfPropertyChange(nameof(ReferencePercentageConcentrateInDM));
            }
        }


        /// <summary>
        /// The numeric feeding rate and its type name are set independently, so the value can be
        /// present while the type name is still null.
        /// </summary>
        [JsonProperty("FR")]
        [DatabaseField]
        public double? ReferenceFeedingRateValue
        {
            get => _referenceFeedingRateValue;

            set
            {
                if (_referenceFeedingRateValue.Equals(value)) return;
                _referenceFeedingRateValue = value;
                NotifyOfPropertyChange(nameof(ReferenceFeedingRateValue));
            }
        }


        [JsonProperty("FRDM")]
        [DatabaseField]
        public string ReferenceFeedingRateTypeName
        {
            get => _referenceFeedingRateTypeName;

            set
            {
                // Ordinal comparison works character by character, so replacing "Abc" with "abc"
                // counts as a change and notifies. Null over null returns early, and an empty
                // string over null is a change.
                if (string.Equals(_referenceFeedingRateTypeName, value, System.StringComparison.Ordinal)) return;
                _referenceFeedingRateTypeName = value;
                // Only this property's name is raised; no dependent property is notified.
                NotifyOfPropertyChange(nameof(ReferenceFeedingRateTypeName));
            }
        }

        
        #endregion
    }
}
