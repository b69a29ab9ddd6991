/*
 * Holds the nutrient display values of one ingredient for one overlay entity, where the overlay's
 * list object type is a generic parameter. The key joins the ingredient and overlay ids.
 * Ingredient and Overlay are resolved on read from those ids and kept out of JSON.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    using System.Collections.Generic;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.ListObjects;
    using ListObjects;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Bestmix.Domain.NorrorelEnums;
    using Newtonsoft.Json;

    /// <summary>
    /// The constraints let any list object class serve as the overlay type, which Overlay resolves
    /// by OverlayId through GetListObject.
    /// </summary>
    public class BatchProcessingIngredientAnalysisPerOverlayRow<TOverlay> : BatchProcessingRowBase
        where TOverlay : class, IListObject, new()
    { 
        #region declaration

        private int mIngredientId;
        private int mOverlayId;
        private List<NutrientAnalysisDisplayValue> mDisplayValues;

        #endregion declaration

        #region constructor/destructor

        public BatchProcessingIngredientAnalysisPerOverlayRow()
        {
            // Starts with an empty list, so a fresh row has no null DisplayValues.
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
                
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange();
            }
        }

        public int OverlayId
        {
            get => mOverlayId;
            set
            {
                if (mOverlayId == value)
                {
                    return;
                }

                mOverlayId = value;

                // OverlayId feeds both the key and the Overlay lookup, so both are announced.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Overlay));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Example: ingredient 12 and overlay 3 give "12|3".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}|{OverlayId}";

        public List<NutrientAnalysisDisplayValue> DisplayValues
        {
            get => mDisplayValues;
            set
            {
                // List references are compared, so in-place edits to DisplayValues raise no
                // notification.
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

        [JsonIgnore]
        public TOverlay Overlay => GetListObject<TOverlay>(OverlayId);

        #endregion properties
    }
}
