/*
 * Holds one row for a pricelist and ingredient pair, with a list of OverlayPriceVisualValue
 * entries instead of a single price, plus a currency and a price weight unit. The ingredient list
 * object, the units, the DisplayUnit label and the two site flags are derived on read from the
 * ids. Setters announce each derived property that depends on the id they change. HasValues
 * summarises the list, and the site flags come straight from the ingredient.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow : BatchProcessingRowBase, IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag
    {
        private int _currencyId;
        private int _ingredientId;
        private int _ingredientPricelistId;
        private int _priceWeightUnitId;
        private List<OverlayPriceVisualValue> _visualValues;


        public BatchProcessingIngredientPricelistPricesPerIngredientPricelistRow()
        {
            // Starts with an empty list so HasValues can enumerate it at once; an empty list gives
            // HasValues false.
            VisualValues = new List<OverlayPriceVisualValue>();
        }


        /// <summary>
        /// Two-part key: pricelist 3 and ingredient 42 give "3|42". Currency and weight unit are
        /// not part of it.
        /// </summary>
        [JsonIgnore]
        public override string Id => $"{IngredientPricelistId}|{IngredientId}";

        public int IngredientId

        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value)
                {
                    return;
                }

                _ingredientId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(Ingredient));
                NotifyOfPropertyChange(nameof(DisplayUnit));
                // Both site flags are read through Ingredient, so they change with the ingredient
                // id.
                NotifyOfPropertyChange(nameof(IsAvailableForSelectedSite));
                NotifyOfPropertyChange(nameof(IsAssignedToSelectedSite));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        public int IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (_ingredientPricelistId == value)
                {
                    return;
                }

                _ingredientPricelistId = value;

                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId);

        public List<OverlayPriceVisualValue> VisualValues
        {
            get => _visualValues;
            set
            {
                // Compares references, so HasValues is re-announced only when a different list is
                // assigned. Adding or editing entries in the current list raises nothing here.
                if (Equals(_visualValues, value))
                {
                    return;
                }

                _visualValues = value;

                NotifyOfPropertyChange(nameof(HasValues));
                NotifyOfPropertyChange();
            }
        }

        public int CurrencyId
        {
            get => _currencyId;
            set
            {
                if (_currencyId == value)
                {
                    return;
                }

                _currencyId = value;

                NotifyOfPropertyChange(nameof(CurrencyUnit));
                NotifyOfPropertyChange(nameof(DisplayUnit));
                NotifyOfPropertyChange();
            }
        }

        public int PriceWeightUnitId
        {
            get => _priceWeightUnitId;
            set
            {
                if (_priceWeightUnitId == value)
                {
                    return;
                }

                _priceWeightUnitId = value;

                NotifyOfPropertyChange(nameof(PriceWeightUnit));
                NotifyOfPropertyChange(nameof(DisplayUnit));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListUnit CurrencyUnit => GetListObject<ListUnit>(CurrencyId);

        [JsonIgnore]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);


        [JsonIgnore]
        public string DisplayUnit => $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

        /// <summary>
        /// True as soon as any entry has a price value or a fixed cost; entries with both null do
        /// not count.
        /// </summary>
        [JsonIgnore]
        public bool HasValues => VisualValues.Any(x => x.VisualValue.Value.HasValue || x.VisualValue.FixedCostValue.HasValue);

        /// <summary>
        /// False when Ingredient is null, through the null-conditional access and the false
        /// fallback.
        /// </summary>
        [JsonIgnore]
        public bool IsAvailableForSelectedSite => Ingredient?.IsAvailableForSelectedSite ?? false;

        [JsonIgnore]
        public bool IsAssignedToSelectedSite => Ingredient?.IsAssignedToSelectedSite ?? false;
    }
}
