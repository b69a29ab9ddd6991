/*
 * Holds the analysis of one nutrient for one ingredient as a list of overlay display values, keyed
 * by ingredient and nutrient. The nutrient, its unit-system formatter and the analysis base are
 * resolved on read from the stored ids and name and kept out of JSON. The setters announce those
 * derived values whenever their source changes.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    using System.Collections.Generic;
    using Norrorel.Framework.NorrorelEnums;
    using Blobs;
    using ListObjects;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Bestmix.Domain.NorrorelEnums;
    using Newtonsoft.Json;

    public class BatchProcessingIngredientAnalysisPerIngredientRow : BatchProcessingRowBase
    {
        #region declaration

        private int mIngredientId;
        private int mNutrientId;
        private List<OverlayAnalysisDisplayValue> mDisplayValues;
        private int mUnitSystemId;
        private string mAnalysisBaseName;

        #endregion declaration

        #region constructor/destructor

        public BatchProcessingIngredientAnalysisPerIngredientRow()
        {
            // Starts with an empty list, so DisplayValues can be enumerated right after
            // construction.
            DisplayValues = new List<OverlayAnalysisDisplayValue>();
        }

        #endregion constructor/destructor

        #region properties

        public int IngredientId
        {
            get => mIngredientId;
            set
            {
                if (mIngredientId == value)
                {
                    return;
                }

                mIngredientId = value;

                // Only Id depends on the ingredient id in this row, since no ingredient lookup is
                // exposed here.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange();
            }
        }

        public int NutrientId
        {
            get => mNutrientId;
            set
            {
                if (mNutrientId == value)
                {
                    return;
                }

                mNutrientId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Nutrient));
                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Two-part key. For example, ingredient 12 and nutrient 34 give "12|34".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}|{NutrientId}";

        public List<OverlayAnalysisDisplayValue> DisplayValues
        {
            get => mDisplayValues;
            set
            {
                // Compares list references, so replacing the list notifies but adding to or
                // removing from the current list does not.
                if (Equals(mDisplayValues, value))
                {
                    return;
                }

                mDisplayValues = value;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListNutrient Nutrient => GetListObject<ListNutrient>(NutrientId);

        public int UnitSystemId
        {
            get => mUnitSystemId;
            set
            {
                if (mUnitSystemId == value)
                {
                    return;
                }

                mUnitSystemId = value;

                NotifyOfPropertyChange(nameof(NutrientDisplayFormatter));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looked up through the unit system chosen by UnitSystemId and keyed by NutrientId, which
        /// is why both setters announce it.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter NutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(NutrientId);

        [EnumNameField("AnalysisBase")]
        public string AnalysisBaseName
        {
            get => mAnalysisBaseName;
            set
            {
                if (string.Equals(mAnalysisBaseName, value))
                {
                    return;
                }

                mAnalysisBaseName = value;

                // AnalysisBase is resolved from this name by GetByName, so it is re-announced
                // whenever the name changes.
                NotifyOfPropertyChange(nameof(AnalysisBase));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        #endregion properties
    }
}
