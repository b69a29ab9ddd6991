/*
 * Stores one nutrient selected in a livestock feeding configuration as a blob value, keyed only by
 * NutrientId. The optimization type is stored as an enum name string ("OT" in JSON), and the typed
 * property reads and writes it through that name. Each setter skips a value equal to the current
 * one; otherwise it raises notifications for the property itself and for every property derived
 * from it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// A nutrient selected in a configuration for livestock feeding, with the optimization applied
    /// to it and whether it shows in the calculated result.
    /// </summary>
    public class FeedingLivestockNutrient : BlobValue
    {
        /// <summary>
        /// Built from NutrientId alone, so two rows with the same nutrient share a key whatever
        /// their optimization type.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(NutrientId);

        private int _nutrientId;

        [JsonProperty("Id")]
        [ProtectedField]
        [DomainKeyField(1)]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Nutrient")]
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
                // DomainKey and Nutrient are derived from the id, so both must be announced as
                // well.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => Nutrient);
                NotifyOfPropertyChange(() => NutrientId);
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        private string _feedingLivestockOptimizationTypeName;

        [JsonProperty("OT")]
        [DatabaseField]
        [EnumNameField(nameof(FeedingLivestockOptimizationType))]
        public string FeedingLivestockOptimizationTypeName
        {
            get => _feedingLivestockOptimizationTypeName;
            set
            {
                // Static string.Equals is ordinal and accepts null, so setting null on a fresh
                // object raises no notification.
                if (string.Equals(_feedingLivestockOptimizationTypeName, value))
                {
                    return;
                }

                _feedingLivestockOptimizationTypeName = value;
                // The typed property is computed from this name, so it is announced too.
                NotifyOfPropertyChange(() => FeedingLivestockOptimizationType);
                NotifyOfPropertyChange(() => FeedingLivestockOptimizationTypeName);
            }
        }

        [JsonIgnore]
        public BestmixFeedingSheetNutrientConstraint FeedingLivestockOptimizationType
        {
            // Resolved from the stored name on each read.
            get => NorrorelEnum.GetByName<BestmixFeedingSheetNutrientConstraint>(FeedingLivestockOptimizationTypeName);
            // A null enum writes a null name through the name setter; if the name is already null,
            // nothing is raised.
            set => FeedingLivestockOptimizationTypeName = value?.Name;
        }

        private bool _showInCalculatedResult;

        [JsonProperty("SCR")]
        [DatabaseField]
        [FieldToken("Field_ShowInCalculatedResult")]
        public bool ShowInCalculatedResult
        {
            get => _showInCalculatedResult;
            set
            {
                if (_showInCalculatedResult == value)
                {
                    return;
                }

                _showInCalculatedResult = value;
                NotifyOfPropertyChange(() => ShowInCalculatedResult);
            }
        }
    }
}
