/*
 * Holds the nutrient display values of one ingredient, keyed by the ingredient id alone, with the
 * ingredient itself resolved from that id on read and kept out of JSON.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    using System.Collections.Generic;
    using ListObjects;
    using Newtonsoft.Json;

    public class BatchProcessingIngredientBaseAnalysisPerIngredientRow : BatchProcessingRowBase
    {
        #region declaration

        private int mIngredientId;
        private List<NutrientAnalysisDisplayValue> mDisplayValues;

        #endregion declaration

        #region constructor/destructor

        public BatchProcessingIngredientBaseAnalysisPerIngredientRow()
        {
            // An empty list keeps DisplayValues non-null from construction.
            DisplayValues = new List<NutrientAnalysisDisplayValue>();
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

                // Id and Ingredient both derive from the ingredient id, so both are announced
                // before the property itself.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Example: ingredient 12 gives "12".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}";

        public List<NutrientAnalysisDisplayValue> DisplayValues
        {
            get => mDisplayValues;
            set
            {
                // Compares references, so only assigning a different list object notifies.
                if (Equals(mDisplayValues, value))
                {
                    return;
                }

                mDisplayValues = value;

                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        #endregion properties
    }
}
