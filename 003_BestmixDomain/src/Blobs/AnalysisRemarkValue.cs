/*
 * Stores one free-text remark for a nutrient and a named nutrient constraint, identified by the
 * pair of nutrient id and constraint name. Changing either part raises a DomainKey notification,
 * and a nutrient id change also refreshes the looked-up Nutrient. The two-argument constructor
 * builds a key-only instance, which is enough to compute a DomainKey for lookups.
 */
#pragma warning disable IDE1006 // "Naming rules violation is in een compilatie upgraden als een waarschuwing."
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs
{
    public class AnalysisRemarkValue : BlobValue
    {
        #region Private Members

        private int _nutrientId;
        /// <summary>
        /// null! only silences nullable warnings; a default-constructed instance holds null here
        /// until a name is assigned.
        /// </summary>
        private string _nutrientConstraintName = null!;
        private string _value = null!;

        #endregion Private Members

        /// <summary>
        /// Formed from NutrientId then NutrientConstraintName, matching DomainKeyField order 1 and
        /// 2.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(NutrientId, NutrientConstraintName);

        public AnalysisRemarkValue()
        { }

        public AnalysisRemarkValue(int nutrientId, string nutrientConstraintName)
        {
            NutrientId = nutrientId;
            NutrientConstraintName = nutrientConstraintName;
        }

        /// <summary>
        /// Chains to the key constructor, so both key setters run before Value is assigned.
        /// </summary>
        public AnalysisRemarkValue(int nutrientId, string nutrientConstraintName, string value) : this(
            nutrientId,
            nutrientConstraintName)
        {
            Value = value;
        }

        [DomainKeyField(1)]
        [JsonProperty("NutId")]
        [DatabaseField]
        public int NutrientId
        {
            get => _nutrientId;
            set
            {
                if (_nutrientId == value)
                {
                    return;
                }

                _nutrientId = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(Nutrient));
                this.NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        [JsonIgnore]
        public ListNutrient? Nutrient => GetListObject<ListNutrient>(NutrientId, true)!;

        [DomainKeyField(2)]
        [JsonProperty("NutConstr")]
        [DatabaseField]
        public string NutrientConstraintName
        {
            get => _nutrientConstraintName;
            set
            {
                // Ordinal comparison, so constraint names that differ only in case produce
                // different domain keys.
                if (string.Equals(_nutrientConstraintName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nutrientConstraintName = value;
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(NutrientConstraintName));
            }
        }

        [JsonProperty("V")]
        [DatabaseField]
        public string Value
        {
            get => _value;
            set
            {
                if (string.Equals(_value, value, StringComparison.Ordinal))
                {
                    return;
                }

                _value = value;
                this.NotifyOfPropertyChange(nameof(Value));
            }
        }
    }
}
