/*
 * Holds one ingredient's analysis of one nutrient as a list of overlay display values, keyed by
 * ingredient and nutrient, and reports whether any of those values has been persisted. The
 * ingredient, nutrient, unit-system formatter and analysis base are derived on read and kept out
 * of JSON. Setters re-announce them when their source id or name changes.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    using System.Collections.Generic;
    using System.Linq;
    using Norrorel.Framework.NorrorelEnums;
    using Blobs;
    using ListObjects;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Bestmix.Domain.NorrorelEnums;
    using Newtonsoft.Json;

    public class BatchProcessingIngredientAnalysisPerNutrientRow : BatchProcessingRowBase
    {
        #region declaration

        private int mIngredientId;
        private int mNutrientId;
        private List<OverlayAnalysisDisplayValue> mDisplayValues;
        private int mUnitSystemId;
        private string mAnalysisBaseName;

        #endregion declaration

        #region constructor/destructor

        public BatchProcessingIngredientAnalysisPerNutrientRow()
        {
            // An empty list makes HasPersistedValue false on a fresh row instead of failing on
            // null.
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

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Ingredient));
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
        /// Example: ingredient 12 and nutrient 34 give "12|34". Site and customer are not part of
        /// this key.
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}|{NutrientId}";

        public List<OverlayAnalysisDisplayValue> DisplayValues
        {
            get => mDisplayValues;
            set
            {
                if (Equals(mDisplayValues, value))
                {
                    return;
                }

                mDisplayValues = value;

                // HasPersistedValue is computed from this list, so it is announced when the list
                // is replaced. Changing items inside the current list raises neither notification,
                // because the equality check compares references.
                NotifyOfPropertyChange(nameof(HasPersistedValue));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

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
        /// Depends on both UnitSystemId and NutrientId, and each of their setters announces it.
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

                // Refreshes AnalysisBase, which is looked up by this name.
                NotifyOfPropertyChange(nameof(AnalysisBase));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        /// <summary>
        /// True when at least one entry has a persisted value on product or on dry matter. Example:
        /// two entries where only the second has a dry-matter persisted value give true. An empty
        /// list, or entries with no persisted values, give false.
        /// </summary>
        [JsonIgnore]
        public bool HasPersistedValue =>
            DisplayValues.Any(x => x.DisplayValueOnProduct.ActualPersistedValue.HasValue)
            || DisplayValues.Any(x => x.DisplayValueOnDryMatter.ActualPersistedValue.HasValue);

        #endregion properties
    }
}
