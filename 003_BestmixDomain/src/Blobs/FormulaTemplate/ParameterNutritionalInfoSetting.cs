/*
 * Holds one parameter nutritional-info setting as a blob value. It stores a group ID, the
 * parameter it shows, a description, graph type and argument scale type names, a show-values flag
 * and a collection of parameter chart color settings. DomainKey is computed from GroupId. The
 * parameter and the info type are exposed through JsonIgnore properties resolved on each read.
 * Setters store only changed values and then call NotifyOfPropertyChange for the property and any
 * value derived from it.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Charting;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.FormulaTemplate
{
    public class ParameterNutritionalInfoSetting : BlobValue
    {
        private string groupId;
        private int parameterId;
        private MultiLanguageText description;
        private string parameterInfoGraphTypeName;
        private string parameterInfoGraphArgumentScaleTypeName;
        private bool showValuesOnGraph;
        private ParameterChartColorSettingCollection parameterNutritionalInfoColorSettings;

        /// <summary>
        /// Only the color settings collection is created here. The other reference-typed fields
        /// start as null until assigned.
        /// </summary>
        public ParameterNutritionalInfoSetting()
        {
            ParameterNutritionalInfoColorSettings = new ParameterChartColorSettingCollection();
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(GroupId);

        [DatabaseField]
        [RequiredField]
        [JsonProperty("GID")]
        public string GroupId
        {
            get => groupId;
            set
            {
                // Ordinal, case-sensitive comparison, so a change of letter case counts as a new
                // group ID.
                if (string.Equals(groupId, value)) return;
                groupId = value;
                // DomainKey depends on GroupId, so it is notified along with GroupId itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(GroupId));
            }
        }

        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Parameter")]
        public int ParameterId
        {
            get => parameterId;
            set
            {
                if (parameterId == value) return;
                parameterId = value;
                // Parameter is resolved from ParameterId on each read, so it is notified whenever
                // the ID changes.
                NotifyOfPropertyChange(nameof(Parameter));
                NotifyOfPropertyChange(nameof(ParameterId));
            }
        }

        [JsonIgnore]
        public ListParameter Parameter => GetListObject<ListParameter>(ParameterId);

        /// <summary>
        /// Fixed at TableParameterComparison for every setting. It is neither stored nor
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixAdvancedNutritionalInformationType InfoType => BestmixAdvancedNutritionalInformationType.TableParameterComparison;

        [DatabaseField]
        [JsonProperty("INFD")]
        public MultiLanguageText Description
        {
            get => description;
            set
            {
                if (description == value) return;
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [JsonProperty("PIGTN")]
        public string ParameterInfoGraphTypeName
        {
            get => parameterInfoGraphTypeName;
            set
            {
                // The static object.Equals treats two nulls as equal and compares strings
                // ordinally, so only a real change notifies.
                if (Equals(parameterInfoGraphTypeName, value)) return;
                parameterInfoGraphTypeName = value;
                NotifyOfPropertyChange(nameof(ParameterInfoGraphTypeName));
            }
        }

        /// <summary>
        /// Required like ParameterInfoGraphTypeName, but without the ProtectedField mark.
        /// </summary>
        [DatabaseField]
        [RequiredField]
        [JsonProperty("PIGASTN")]
        public string ParameterInfoGraphArgumentScaleTypeName
        {
            get => parameterInfoGraphArgumentScaleTypeName;
            set
            {
                if (Equals(parameterInfoGraphArgumentScaleTypeName, value)) return;
                parameterInfoGraphArgumentScaleTypeName = value;
                NotifyOfPropertyChange(nameof(ParameterInfoGraphArgumentScaleTypeName));
            }
        }

        [DatabaseField]
        [JsonProperty("SVOG")]
        public bool ShowValuesOnGraph
        {
            get => showValuesOnGraph;
            set
            {
                if (showValuesOnGraph == value) return;
                showValuesOnGraph = value;
                NotifyOfPropertyChange(nameof(ShowValuesOnGraph));
            }
        }

        /// <summary>
        /// ParameterNutritionalInfoSettingCollection reads this collection when listing and
        /// removing parameter references, so it needs to be non-null when those methods run.
        /// </summary>
        [DatabaseField]
        [JsonProperty("PCS")]
        public ParameterChartColorSettingCollection ParameterNutritionalInfoColorSettings
        {
            get => parameterNutritionalInfoColorSettings;
            set
            {
                // Only replacing the collection instance runs this check. Editing its items does
                // not notify ParameterNutritionalInfoColorSettings.
                if (Equals(parameterNutritionalInfoColorSettings, value)) return;
                parameterNutritionalInfoColorSettings = value;
                NotifyOfPropertyChange(nameof(ParameterNutritionalInfoColorSettings));
            }
        }
    }
}
