/*
 * Holds one nutrient row of a recipe comparison: the nutrient's identity and display data, one
 * source analysis value and a dictionary of target analysis values keyed by integer. The main
 * constructor copies identity from a ListNutrient and a value type and creates an empty target
 * dictionary, while the JSON constructor leaves the fields for Json.NET to fill. Setters raise
 * change notices only on a real change, and also for the computed properties that depend on them.
 * The HasAny flags scan the target values, so a view can tell which constraint columns hold any
 * data at all.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeDimensionAnalysisRow : OverwritableObject
    {
        int nutrientId;
        string nutrientValueTypeName;
        string nutrientCode;
        string nutrientDescription;
        string nutrientExtendedDescription;
        string constraintTypeDisplayValue;
        string nutrientUnitName;
        int numberOfDecimals;
        CompareRecipeDimensionAnalysisValue sourceAnalysisValue;
        /// <summary>
        /// Must be assigned before any HasAny property is read, since each of them dereferences it.
        /// </summary>
        Dictionary<int, CompareRecipeDimensionAnalysisValue> targetAnalysisValues;

        /// <summary>
        /// Sets nothing, so SourceAnalysisValue and TargetAnalysisValues stay null unless the JSON
        /// carries them.
        /// </summary>
        [JsonConstructor]
        public CompareRecipeDimensionAnalysisRow()
        {
        }

        /// <summary>
        /// Each HasAny property is true when at least one target value has that constraint set, and
        /// false for an empty dictionary. They are recomputed on every read and are not serialized.
        /// Their change notices fire only when TargetAnalysisValues is replaced as a whole, so
        /// adding, removing or editing entries in place does not raise them.
        /// </summary>
        [JsonIgnore]
        public bool HasAnyTargetValue
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintValue.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyTargetTarget
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintTarget.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyTargetMinimum
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintMinimum.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyTargetMaximum
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintMaximum.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyTargetLowerLimit
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintLowerLimit.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyTargetUpperLimit
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintUpperLimit.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyTargetSwingMinimum
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintSwingMinimum.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyTargetSwingMaximum
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintSwingMaximum.HasValue); }
        }

        /// <summary>
        /// Same pattern over the difference fields of each target value: targets whose differences
        /// are null, 1.5 and null give true, and all null gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasAnyDifferenceValue
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintValueDifference.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyDifferenceTarget
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintTargetDifference.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyDifferenceMinimum
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintMinimumDifference.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyDifferenceMaximum
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintMaximumDifference.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyDifferenceLowerLimit
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintLowerLimitDifference.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyDifferenceUpperLimit
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintUpperLimitDifference.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyDifferenceSwingMinimum
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintSwingMinimumDifference.HasValue); }
        }

        [JsonIgnore]
        public bool HasAnyDifferenceSwingMaximum
        {
            get { return TargetAnalysisValues.Values.Any(value => value.ConstraintSwingMaximumDifference.HasValue); }
        }

        /// <summary>
        /// NutrientUnitName and NumberOfDecimals are not set here and stay null and 0; the source
        /// value is handed a reference to this row.
        /// </summary>
        public CompareRecipeDimensionAnalysisRow(ListNutrient nutrient, BestmixFormulaNutrientValueType nutrientValueType)
        {
            NutrientId = nutrient.Id;
            NutrientCode = nutrient.Code;
            NutrientDescription = nutrient.DescriptionText;
            NutrientExtendedDescription = nutrient.ExtendedDescriptionText;
            NutrientValueTypeName = nutrientValueType.Name;
            ConstraintTypeDisplayValue = nutrientValueType.DisplayValue;
            SourceAnalysisValue = new CompareRecipeDimensionAnalysisValue(this);
            // Starts empty, so every HasAny property is false until entries are added.
            TargetAnalysisValues = new Dictionary<int, CompareRecipeDimensionAnalysisValue>();
        }

        /// <summary>
        /// Composite key built from the two DomainKeyField members, NutrientId then
        /// NutrientValueTypeName; it is rebuilt on each read, so both of those setters raise its
        /// notice.
        /// </summary>
        [JsonIgnore]
        public string DomainKey
        {
            get { return CreateDomainKey(NutrientId, NutrientValueTypeName); }
        }

        /// <summary>
        /// Recomputed from the id and value type on each read; without JsonIgnore Json.NET writes
        /// it out, but with no setter it is not read back.
        /// </summary>
        public int SequenceId
        {
            get { return NutrientSequenceHelper.CalculateSequenceId(NutrientId, NutrientValueType); }
        }

        /// <summary>
        /// Serialized under the name Id. An equal value returns early; otherwise DomainKey and
        /// SequenceId, which derive from it, are notified before the property itself.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        public int NutrientId
        {
            get { return nutrientId; }
            set
            {
                if (nutrientId == value) return;
                nutrientId = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("SequenceId");
                NotifyOfPropertyChange("NutrientId");
            }
        }

        /// <summary>
        /// Resolved by name on every read, so it follows NutrientValueTypeName without a field of
        /// its own.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientValueType
        {
            get { return BestmixFormulaNutrientValueType.GetByName(NutrientValueTypeName); }
        }

        /// <summary>
        /// Serialized under the name NVT. string.Equals compares ordinally and treats two nulls as
        /// equal, so assigning null over null raises nothing; a change notifies the three
        /// properties derived from it.
        /// </summary>
        [ProtectedField]
        [DomainKeyField(2)]
        [JsonProperty("NVT")]
        public string NutrientValueTypeName
        {
            get { return nutrientValueTypeName; }
            set
            {
                if (string.Equals(nutrientValueTypeName, value)) return;
                nutrientValueTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("NutrientValueType");
                NotifyOfPropertyChange("SequenceId");
                NotifyOfPropertyChange("NutrientValueTypeName");
            }
        }

        /// <summary>
        /// The descriptive setters from here on share one pattern: skip when equal, else store and
        /// notify only their own name, since no other member here reads them.
        /// </summary>
        public string NutrientCode
        {
            get { return nutrientCode; }
            set
            {
                if (string.Equals(nutrientCode, value)) return;
                nutrientCode = value;
                NotifyOfPropertyChange("NutrientCode");
            }
        }

        public string NutrientDescription
        {
            get { return nutrientDescription; }
            set
            {
                if (string.Equals(nutrientDescription, value)) return;
                nutrientDescription = value;
                NotifyOfPropertyChange("NutrientDescription");
            }
        }

        public string NutrientExtendedDescription
        {
            get { return nutrientExtendedDescription; }
            set
            {
                if (string.Equals(nutrientExtendedDescription, value)) return;
                nutrientExtendedDescription = value;
                NotifyOfPropertyChange("NutrientExtendedDescription");
            }
        }

        public string ConstraintTypeDisplayValue
        {
            get { return constraintTypeDisplayValue; }
            set
            {
                if (string.Equals(constraintTypeDisplayValue, value))
                {
                    return;
                }
                constraintTypeDisplayValue = value;
                NotifyOfPropertyChange("ConstraintTypeDisplayValue");
            }
        }

        public string NutrientUnitName
        {
            get { return nutrientUnitName; }
            set
            {
                if (string.Equals(nutrientUnitName, value))
                {
                    return;
                }
                nutrientUnitName = value;
                NotifyOfPropertyChange("NutrientUnitName");
            }
        }

        /// <summary>
        /// Stored as given, with no range check.
        /// </summary>
        public int NumberOfDecimals
        {
            get { return numberOfDecimals; }
            set
            {
                if (numberOfDecimals == value)
                {
                    return;
                }
                numberOfDecimals = value;
                NotifyOfPropertyChange("NumberOfDecimals");
            }
        }

        /// <summary>
        /// Static Equals returns early when both are null or the same instance, and otherwise
        /// defers to the value class's Equals.
        /// </summary>
        public CompareRecipeDimensionAnalysisValue SourceAnalysisValue
        {
            get { return sourceAnalysisValue; }
            set
            {
                if (Equals(sourceAnalysisValue, value))
                {
                    return;
                }
                sourceAnalysisValue = value;
                NotifyOfPropertyChange("SourceAnalysisValue");
            }
        }

        /// <summary>
        /// Static Equals on a Dictionary is reference equality, so assigning a different dictionary
        /// with identical entries still notifies.
        /// </summary>
        public Dictionary<int, CompareRecipeDimensionAnalysisValue> TargetAnalysisValues
        {
            get { return targetAnalysisValues; }
            set
            {
                if (Equals(targetAnalysisValues, value))
                {
                    return;
                }
                targetAnalysisValues = value;

                // Every flag reads the dictionary, so all sixteen are notified on replacement,
                // before the property's own notice.
                NotifyOfPropertyChange("HasAnyTargetValue");
                NotifyOfPropertyChange("HasAnyTargetTarget");
                NotifyOfPropertyChange("HasAnyTargetMinimum");
                NotifyOfPropertyChange("HasAnyTargetMaximum");
                NotifyOfPropertyChange("HasAnyTargetLowerLimit");
                NotifyOfPropertyChange("HasAnyTargetUpperLimit");
                NotifyOfPropertyChange("HasAnyTargetSwingMinimum");
                NotifyOfPropertyChange("HasAnyTargetSwingMaximum");
                NotifyOfPropertyChange("HasAnyDifferenceValue");
                NotifyOfPropertyChange("HasAnyDifferenceTarget");
                NotifyOfPropertyChange("HasAnyDifferenceMinimum");
                NotifyOfPropertyChange("HasAnyDifferenceMaximum");
                NotifyOfPropertyChange("HasAnyDifferenceLowerLimit");
                NotifyOfPropertyChange("HasAnyDifferenceUpperLimit");
                NotifyOfPropertyChange("HasAnyDifferenceSwingMinimum");
                NotifyOfPropertyChange("HasAnyDifferenceSwingMaximum");

                NotifyOfPropertyChange("TargetAnalysisValues");
            }
        }
    }
}
