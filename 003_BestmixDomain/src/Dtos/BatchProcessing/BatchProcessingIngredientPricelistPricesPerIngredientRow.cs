/*
 * Holds one editable row of ingredient pricelist prices for batch processing, keyed by a single
 * ingredient. The integer ids are the stored state. Ingredient, CurrencyUnit, PriceWeightUnit and
 * the DisplayUnit text are looked up or built from those ids on each read and marked JsonIgnore.
 * Because of that, each id setter notifies the derived properties that read it. HasValues checks
 * VisualValues to tell whether any price has been entered.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingIngredientPricelistPricesPerIngredientRow : BatchProcessingRowBase
    {
        public BatchProcessingIngredientPricelistPricesPerIngredientRow()
        {
            VisualValues = new List<IngredientPricelistPriceVisualValue>();
        }
        /// <summary>
        /// Id is the ingredient id as text, so IngredientId 42 gives "42".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}";

        private int _ingredientId;

        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                // Returning on an equal value stops repeated assignments from raising
                // notifications. The derived names are notified before IngredientId itself.
                if (_ingredientId == value) return;

                _ingredientId = value;
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(DisplayUnit));
                NotifyOfPropertyChange(nameof(IngredientId));
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId, true);

        private List<IngredientPricelistPriceVisualValue> _visualValues;
        public List<IngredientPricelistPriceVisualValue> VisualValues
        {
            get => _visualValues;
            set
            {
                // List<T> does not override Equals, so this is a reference check. Assigning the
                // same list instance does nothing, and adding to the list in place raises no
                // notification for HasValues.
                if (Equals(_visualValues, value)) return;
                _visualValues = value;
                NotifyOfPropertyChange(nameof(HasValues));
                NotifyOfPropertyChange(nameof(VisualValues));
            }
        }

        private int _currencyId;
        public int CurrencyId
        {
            get => _currencyId;
            set
            {
                if (_currencyId == value) return;
                _currencyId = value;
                NotifyOfPropertyChange(nameof(CurrencyUnit));
                NotifyOfPropertyChange(nameof(DisplayUnit));
                NotifyOfPropertyChange(nameof(CurrencyId));
            }
        }

        private int _priceWeightUnitId;
        public int PriceWeightUnitId
        {
            get => _priceWeightUnitId;
            set
            {
                if (_priceWeightUnitId == value) return;
                _priceWeightUnitId = value;
                NotifyOfPropertyChange(nameof(PriceWeightUnit));
                NotifyOfPropertyChange(nameof(DisplayUnit));
                NotifyOfPropertyChange(nameof(PriceWeightUnitId));
            }
        }

        [JsonIgnore]
        public ListUnit CurrencyUnit => GetListObject<ListUnit>(CurrencyId, true);

        [JsonIgnore]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId, true);

        /// <summary>
        /// Builds text such as "EUR / kg per 100" from the two unit descriptions and the
        /// ingredient's translated price base. Any lookup that is missing becomes an empty part, so
        /// with nothing resolved the text is " /  ".
        /// </summary>
        [JsonIgnore]
        public string DisplayUnit => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

        /// <summary>
        /// True once any entry has a Value or a FixedCostValue. The constructor starts with an
        /// empty list, which gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasValues => VisualValues.Any(x => x.VisualValue.Value.HasValue || x.VisualValue.FixedCostValue.HasValue);
    }
}
