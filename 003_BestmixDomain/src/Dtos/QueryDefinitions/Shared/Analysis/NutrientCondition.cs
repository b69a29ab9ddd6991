/*
 * Stores one nutrient condition as a blob value: an optional minimum and maximum for a nutrient.
 * The condition is identified by three fields: nutrient id, value type name and requirement name.
 * These feed DomainKey in the order of their DomainKeyField indices, and each of their setters
 * also raises a change for DomainKey, so holders keyed by it see the new identity. Minimum and
 * Maximum are marked for the database and JSON. The visual bounds lack those attributes.
 * IsForEndProduct is derived from the requirement name.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Attributes;
using Norrorel.Framework;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Analysis
{
    public class NutrientCondition : BlobValue
    {
        /// <summary>
        /// Recomputed on every read from nutrient id, value type name and requirement name, in that
        /// order.
        /// </summary>
        [JsonIgnore]
        public override string
            DomainKey => CreateDomainKey(NutrientId, NutrientValueTypeName, RequirementName);

        private int _nutrientId;

        [DomainKeyField(0), DatabaseField, JsonProperty]
        public int NutrientId
        {
            get
            {
                return _nutrientId;
            }

            set
            {
                // An unchanged id returns early, so DomainKey is not re-announced.
                if (_nutrientId == value)
                    return;
                _nutrientId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(NutrientId));
            }
        }

        private double? _minimum;

        [DatabaseField, JsonProperty]
        public double? Minimum
        {
            get
            {
                return _minimum;
            }

            set
            {
                // Nullable equality treats null == null as true but null and 0 as different, so
                // clearing a bound to null still notifies.
                if (_minimum == value)
                    return;
                _minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        /// <summary>
        /// Unlike Minimum and Maximum, the two visual bounds carry no DatabaseField or JsonProperty
        /// attribute.
        /// </summary>
        private double? _visualMinimum;

        public double? VisualMinimum
        {
            get
            {
                return _visualMinimum;
            }

            set
            {
                if (_visualMinimum == value)
                    return;
                _visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        private double? _maximum;

        [DatabaseField, JsonProperty]
        public double? Maximum
        {
            get
            {
                return _maximum;
            }

            set
            {
                if (_maximum == value)
                    return;
                _maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        private double? _visualMaximum;

        public double? VisualMaximum
        {
            get
            {
                return _visualMaximum;
            }

            set
            {
                if (_visualMaximum == value)
                    return;
                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        private string _nutrientValueTypeName;

        [DomainKeyField(1), DatabaseField, JsonProperty]
        public string NutrientValueTypeName
        {
            get
            {
                return _nutrientValueTypeName;
            }

            set
            {
                // The check ignores case, so a change in casing alone keeps the old string and
                // leaves DomainKey unchanged.
                if (string.Equals(_nutrientValueTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _nutrientValueTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(NutrientValueTypeName));
            }
        }

        private string _requirementName;

        [DomainKeyField(2), DatabaseField, JsonProperty]
        public string RequirementName {
            get
            {
                return _requirementName;
            }
            set
            {
                if (string.Equals(_requirementName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _requirementName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                // IsForEndProduct reads RequirementName, so it is notified together with
                // DomainKey.
                NotifyOfPropertyChange(nameof(IsForEndProduct));
                NotifyOfPropertyChange(nameof(RequirementName));
            }
        }

        /// <summary>
        /// True only when RequirementName equals one of the six end-product names under plain ==
        /// comparison, which is case-sensitive; a null name gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsForEndProduct => RequirementName == NutrientRequirement.ValueOnEndProduct.Name
                                       || RequirementName == NutrientRequirement.TargetOnEndProduct.Name
                                       || RequirementName == NutrientRequirement.MinimumOnEndProduct.Name
                                       || RequirementName == NutrientRequirement.MaximumOnEndProduct.Name
                                       || RequirementName == NutrientRequirement.LowerLimitOnEndProduct.Name
                                       || RequirementName == NutrientRequirement.UpperLimitOnEndProduct.Name;
    }
}
