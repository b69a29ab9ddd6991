/*
 * Holds one row of a snapshot's analysis grid. A nutrient id and a nutrient type name together
 * form the row's domain key, next to display settings such as unit, decimals and sequence, and the
 * per-column values in AnalysisValues. Each setter stores a value only when it differs from the
 * current one. It then raises change notifications for the property itself and for every computed
 * property that reads it, so Description, DataType and BlockedBySecurity refresh along with their
 * inputs. The nutrient and unit are looked up through GetListObject from the stored ids on each
 * read, and those computed members are marked to be skipped in JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.CodeGenerationAttributes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
// The DataType property gives the framework's data type; the code-generation attributes name their own enum of that name.
using NorrorelDataType = Norrorel.Framework.NorrorelEnums.NorrorelDataType;

namespace Bestmix.Domain.Dtos.HasSnapshots
{
    public class SnapshotAnalysisRow : BlobValue, ICanBeBlockedBySecurity, IHasDisplaySequence
    {
        private int nutrientId;
        private string nutrientTypeName;
        private int unitId;
        private int? nrOfDecimals;
        private bool hasConstraints;
        private bool toggleDecoration;
        private bool isOptimizationStatusRow;
        private double? displaySequence;

        /// <summary>
        /// Starts as an empty list, so a newly built row reports IsEmptyOrDefault as true.
        /// </summary>
        private List<SnapshotAnalysisValue> analysisValues = new List<SnapshotAnalysisValue>();

        public SnapshotAnalysisRow(){}

        /// <summary>
        /// Sets both domain-key parts through the properties, so each one raises its notifications;
        /// all other settings keep their field defaults.
        /// </summary>
        public SnapshotAnalysisRow(int nutrientId, string nutrientTypeName)
        {
            NutrientId = nutrientId;
            NutrientTypeName = nutrientTypeName;
        }

        /// <summary>
        /// Built from NutrientId then NutrientTypeName, matching DomainKeyField order 1 and 2; two
        /// rows for the same nutrient with different type names get different keys.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                return CreateDomainKey(NutrientId, NutrientTypeName);
            }
        }

        [ProtectedField]
        [DomainKeyField(1)]
        public int NutrientId
        {
            get
            {
                return nutrientId;
            }
            set
            {
                // Besides NutrientId itself, this notifies the key, the looked-up Nutrient and the
                // two members that read Nutrient, BlockedBySecurity and Description, since all of
                // them change with the id.
                if (nutrientId != value)
                {
                    nutrientId = value;
                    NotifyOfPropertyChange("DomainKey");
                    NotifyOfPropertyChange("Nutrient");
                    NotifyOfPropertyChange("BlockedBySecurity");
                    NotifyOfPropertyChange("Description");
                    NotifyOfPropertyChange("NutrientId");
                }
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient
        {
            get
            {
                // Resolved from NutrientId on every read rather than cached, so it always follows
                // the current id.
                return GetListObject<ListNutrient>(NutrientId);
            }
        }

        [DomainKeyField(2)]
        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.String, DefaultPropertyValue = "String.Empty")]
        public string NutrientTypeName
        {
            get
            {
                return nutrientTypeName;
            }
            set
            {
                // The ordinal comparison is case-sensitive, so changing only the letter case still
                // counts as a change and updates the key.
                if (!string.Equals(nutrientTypeName, value, StringComparison.Ordinal))
                {
                    nutrientTypeName = value;
                    NotifyOfPropertyChange("DomainKey");
                    NotifyOfPropertyChange("NutrientType");
                    NotifyOfPropertyChange("NutrientTypeName");
                }
            }
        }

        [JsonIgnore]
        public BestmixFormulaNutrientValueType NutrientType
        {
            get
            {
                // Looked up by name each time it is read; the row stores only the name.
                return BestmixFormulaNutrientValueType.GetByName(NutrientTypeName);
            }
        }

        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.Numeric, DefaultPropertyValue = "Int32.MinValue")]
        public int UnitId
        {
            get
            {
                return unitId;
            }
            set
            {
                if (unitId != value)
                {
                    unitId = value;
                    NotifyOfPropertyChange("Unit");
                    NotifyOfPropertyChange("UnitId");
                }
            }
        }

        [JsonIgnore]
        public ListUnit Unit
        {
            get
            {
                return GetListObject<ListUnit>(UnitId);
            }
        }

        [CanBeNull]
        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.Numeric, DefaultPropertyValue = "null")]
        public int? NrOfDecimals
        {
            get
            {
                return nrOfDecimals;
            }
            set
            {
                if (nrOfDecimals != value)
                {
                    nrOfDecimals = value;
                    NotifyOfPropertyChange("NrOfDecimals");
                }
            }
        }

        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.Boolean, DefaultPropertyValue = "false")]
        public bool HasConstraints
        {
            get
            {
                return hasConstraints;
            }
            set
            {
                if (hasConstraints != value)
                {
                    hasConstraints = value;
                    NotifyOfPropertyChange("HasConstraints");
                }
            }
        }

        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.Boolean, DefaultPropertyValue = "false")]
        public bool ToggleDecoration
        {
            get
            {
                return toggleDecoration;
            }
            set
            {
                if (toggleDecoration != value)
                {
                    toggleDecoration = value;
                    NotifyOfPropertyChange("ToggleDecoration");
                }
            }
        }

        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.Boolean, DefaultPropertyValue = "false")]
        public bool IsOptimizationStatusRow
        {
            get
            {
                return isOptimizationStatusRow;
            }
            set
            {
                // DataType and Description both branch on this flag, so they are notified along
                // with it.
                if (isOptimizationStatusRow != value)
                {
                    isOptimizationStatusRow = value;
                    NotifyOfPropertyChange("DataType");
                    NotifyOfPropertyChange("Description");
                    NotifyOfPropertyChange("IsOptimizationStatusRow");
                }
            }
        }

        [JsonIgnore]
        public NorrorelDataType DataType
        {
            get
            {
                // A status row holds text and every other row holds numeric values; for example, a
                // row with IsOptimizationStatusRow true reports Text.
                return IsOptimizationStatusRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;
            }
        }

        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.BlobValueCollection, DefaultPropertyValue = "collection")]
        public List<SnapshotAnalysisValue> AnalysisValues
        {
            get
            {
                return analysisValues;
            }
            set
            {
                // List does not override Equals, so this is a reference comparison. Assigning a
                // new list instance raises the notifications, but adding to or changing items in
                // the current list does not. IsEmptyOrDefault and BlockedBySecurity read the list
                // and are notified with it.
                if (!Equals(analysisValues,value))
                {
                    analysisValues = value;
                    NotifyOfPropertyChange("IsEmptyOrDefault");
                    NotifyOfPropertyChange("BlockedBySecurity");
                    NotifyOfPropertyChange("AnalysisValues");
                }
            }
        }

        [JsonIgnore]
        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.Boolean, DefaultPropertyValue = "true")]
        public bool BlockedBySecurity
        {
            get
            {
                // A row is blocked only when the nutrient was found, explicitly lacks read
                // permission and the row carries no values. When Nutrient is null the comparison
                // with false yields false, so the row is not blocked. Example: HasReadPermission
                // false with values [null, null] gives true; the same row with one value 3.2 gives
                // false.
                return Nutrient?.HasReadPermission == false && IsEmptyOrDefault;
            }
            set
            {
                // The value is computed, so an assignment is accepted only as a no-op when it
                // equals the current result; any other value throws NotSupportedException.
                if (BlockedBySecurity != value)
                {
                    throw new NotSupportedException();
                }
            }
        }

        [JsonIgnore]
        public bool IsEmptyOrDefault
        {
            get
            {
                // True when every value is null, and also for an empty list, because All returns
                // true when there are no elements.
                return AnalysisValues.All(x => x.Value == null);
            }
        }
        
        [CanBeNull]
        [CodeGeneration(CodeGenerationAttributes.NorrorelDataType.Numeric, DefaultPropertyValue = "null")]
        public double? DisplaySequence
        {
            get
            {
                return displaySequence;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null and a number as different,
                // so clearing the sequence raises one notification and clearing it again raises
                // none.
                if (!Nullable.Equals(displaySequence, value))
                {
                    displaySequence = value;
                    NotifyOfPropertyChange("DisplaySequence");
                }
           }
        }

        [JsonIgnore]
        public string Description
        {
            get
            {
                // Status rows show the translated optimization-status caption; all other rows show
                // the description text of the nutrient looked up from NutrientId.
                return IsOptimizationStatusRow ? (string)BestmixToken.Field_OptimizationStatus : Nutrient.DescriptionText;
            }
        }
    }
}
