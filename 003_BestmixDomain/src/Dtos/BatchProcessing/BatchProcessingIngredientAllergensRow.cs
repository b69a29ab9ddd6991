/*
 * Represents one ingredient's allergen entry in a batch edit, carrying the ingredient id, the
 * AllergenValue and the name of a BestmixChangeAllergenResult. The ingredient and the result enum
 * are derived on read from the stored id and name and are left out of JSON. Each setter also
 * raises notifications for the derived properties that depend on it, so listeners re-read them.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    using Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.NorrorelEnums;
    using Newtonsoft.Json;
    using NorrorelEnums;
    using ListObjects;

    public class BatchProcessingIngredientAllergensRow : OverwritableObjectWithListObjects
    {
        #region declaration

        private int mIngredientId;
        private AllergenValue mAllergenValue;
        private string mChangeAllergenResultName;

        #endregion declaration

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

                // Ingredient has no setter of its own, so it is announced here when the id it is
                // looked up by changes.
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        public AllergenValue AllergenValue
        {
            get => mAllergenValue;
            set
            {
                if (Equals(mAllergenValue, value))
                {
                    return;
                }

                mAllergenValue = value;

                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange();
            }
        }

        public string ChangeAllergenResultName
        {
            get => mChangeAllergenResultName;
            set
            {
                if (string.Equals(mChangeAllergenResultName, value))
                {
                    return;
                }

                mChangeAllergenResultName = value;

                // The name drives both ChangeCompositionResult and HasChanges, so both are
                // re-announced before the property itself.
                NotifyOfPropertyChange(nameof(ChangeCompositionResult));
                NotifyOfPropertyChange(nameof(HasChanges));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public BestmixChangeAllergenResult ChangeCompositionResult => NorrorelEnum.GetByName<BestmixChangeAllergenResult>(ChangeAllergenResultName);

        /// <summary>
        /// True for any Update result, and for Add only when cross contamination or presence
        /// differs from Unknown. Example: Add with both Unknown gives false, and Add with presence
        /// set gives true. Any other result name gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasChanges => 
            ChangeAllergenResultName == BestmixChangeAllergenResult.Update.Name ||
            (ChangeAllergenResultName == BestmixChangeAllergenResult.Add.Name &&
             (AllergenValue.CrossContaminationName != AllergenCrossContamination.Unknown.Name ||
              AllergenValue.PresentName != AllergenPresent.Unknown.Name));

        #endregion properties
    }
}
