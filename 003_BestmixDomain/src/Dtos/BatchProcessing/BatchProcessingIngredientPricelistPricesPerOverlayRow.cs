/*
 * Holds one editable row of ingredient pricelist prices for batch processing, keyed by an
 * ingredient together with an overlay object of type TOverlay. It keeps the same layout as the
 * per-ingredient row and adds OverlayId, whose lookup resolves to TOverlay. The class, IListObject
 * and new() constraints let that type be passed to GetListObject. The ids are the serialized
 * state, while the looked-up objects, DisplayUnit and HasValues are recomputed on each read and
 * kept out of JSON, so each id setter notifies the properties derived from it.
 */
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingIngredientPricelistPricesPerOverlayRow<TOverlay> : BatchProcessingRowBase
        where TOverlay : class, IListObject, new()
    {
        public BatchProcessingIngredientPricelistPricesPerOverlayRow()
        {
            VisualValues = new List<IngredientPricelistPriceVisualValue>();
        }
        /// <summary>
        /// The pipe joins both keys, so rows for the same ingredient differ by overlay. Ingredient
        /// 42 with overlay 7 gives "42|7".
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientId}|{OverlayId}";

        private int _ingredientId;

        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                // Changing the ingredient affects Id, the ingredient lookup and DisplayUnit, which
                // reads the ingredient's price base. All of these are notified before
                // IngredientId.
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

        private int _overlayId;

        public int OverlayId
        {
            get => _overlayId;
            set
            {
                // OverlayId feeds Id and Overlay but not DisplayUnit, so only those two are
                // notified with it.
                if (_overlayId == value) return;

                _overlayId = value;
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Overlay));
                NotifyOfPropertyChange(nameof(OverlayId));
            }
        }

        [JsonIgnore]
        public TOverlay Overlay => GetListObject<TOverlay>(OverlayId, true);

        private List<IngredientPricelistPriceVisualValue> _visualValues;
        public List<IngredientPricelistPriceVisualValue> VisualValues
        {
            get => _visualValues;
            set
            {
                // This is a reference check, because List<T> does not override Equals. Changing
                // the list's contents in place raises no notification for HasValues or
                // VisualValues.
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
                // The currency feeds both CurrencyUnit and the DisplayUnit text.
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
        /// Uses the same layout as the per-ingredient row: currency, a slash, the weight unit, then
        /// the translated price base. The overlay plays no part in this text.
        /// </summary>
        [JsonIgnore]
        public string DisplayUnit => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

        /// <summary>
        /// True once any entry has a Value or a FixedCostValue. The constructor's empty list gives
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool HasValues => VisualValues.Any(x => x.VisualValue.Value.HasValue || x.VisualValue.FixedCostValue.HasValue);
    }
}
