/*
 * Holds one nutrient nutritional-info group setting as a blob value. It stores a group ID that
 * forms its domain key, a multi-language description, graph type and model names, a show-values
 * flag, and two child collections of values and color settings. Each setter returns early when the
 * new value equals the stored one; otherwise it stores the value and calls NotifyOfPropertyChange.
 * The JsonProperty short keys fix the serialized field names, so renaming one stops existing JSON
 * from filling that property.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.FormulaTemplate
{
    public class NutrientNutritionalInfoSetting : BlobValue
    {
        private string groupId;
        private MultiLanguageText description;
        private string nutrientInfoGraphTypeName;
        private string nutrientInfoGraphModelName;
        private bool showValuesOnGraph;
        private NutrientNutritionalInfoValueCollection nutrientInfoValues;
        private NutrientNutritionalInfoColorSettingCollection nutrientPropertyColorSettings;

        /// <summary>
        /// Starts both child collections empty so a new setting never exposes null collections.
        /// NutrientNutritionalInfoSettingCollection.GetCustomBlobReferences reads
        /// NutrientInfoValues on every setting without a null check.
        /// </summary>
        public NutrientNutritionalInfoSetting()
        {
            NutrientInfoValues = new NutrientNutritionalInfoValueCollection();
            NutrientPropertyColorSettings = new NutrientNutritionalInfoColorSettingCollection();
        }

        /// <summary>
        /// Built from GroupId alone, matching its DomainKeyField(1) mark. JsonIgnore keeps this
        /// computed key out of the serialized form.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(GroupId);

        [DatabaseField]
        [RequiredField]
        [DomainKeyField(1)]
        [JsonProperty("GID")]
        public string GroupId
        {
            get => groupId;
            set
            {
                // Equals here is the static object.Equals, so two nulls count as equal and strings
                // compare ordinally and case-sensitively. Changing "a" to "A" still stores and
                // notifies.
                if (Equals(groupId, value)) return;
                groupId = value;
                // DomainKey is derived from GroupId, so it is announced as changed too. Without
                // this, listeners on DomainKey would keep a stale key.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(GroupId));
            }
        }

        [DatabaseField]
        [JsonProperty("INFD")]
        public MultiLanguageText Description
        {
            get => description;
            set
            {
                // This early return uses == on MultiLanguageText, where the string and collection
                // setters use Equals.
                if (description == value) return;
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [JsonProperty("NIGTN")]
        public string NutrientInfoGraphTypeName
        {
            get => nutrientInfoGraphTypeName;
            set
            {
                if (Equals(nutrientInfoGraphTypeName, value)) return;
                nutrientInfoGraphTypeName = value;
                NotifyOfPropertyChange(nameof(NutrientInfoGraphTypeName));
            }
        }

        [DatabaseField]
        [RequiredField]
        [ProtectedField]
        [JsonProperty("NIGMN")]
        public string NutrientInfoGraphModelName
        {
            get => nutrientInfoGraphModelName;
            set
            {
                if (Equals(nutrientInfoGraphModelName, value)) return;
                nutrientInfoGraphModelName = value;
                NotifyOfPropertyChange(nameof(NutrientInfoGraphModelName));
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

        [DatabaseField]
        [JsonProperty("NIV")]
        public NutrientNutritionalInfoValueCollection NutrientInfoValues
        {
            get => nutrientInfoValues;
            set
            {
                // Only assigning a different collection instance passes this check. Adding items
                // to or removing items from the existing collection never runs this setter or its
                // notification.
                if (Equals(nutrientInfoValues, value)) return;
                nutrientInfoValues = value;
                NotifyOfPropertyChange(nameof(NutrientInfoValues));
            }
        }

        [DatabaseField]
        [JsonProperty("NCS")]
        public NutrientNutritionalInfoColorSettingCollection NutrientPropertyColorSettings
        {
            get => nutrientPropertyColorSettings;
            set
            {
                if (Equals(nutrientPropertyColorSettings, value)) return;
                nutrientPropertyColorSettings = value;
                NotifyOfPropertyChange(nameof(NutrientPropertyColorSettings));
            }
        }
    }
}
