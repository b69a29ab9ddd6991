/*
 * Holds one ingredient's price overlay values. The ingredient, price weight unit and currency are
 * stored as ids, and their list objects are resolved through GetListObject each time they are
 * read. Each id setter announces the resolved object, the combined DisplayUnit text and, for the
 * ingredient, the site flags that depend on it. VisualValues holds the per-value prices, and
 * HasValues reports whether any of them is filled.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Dtos
{
    public class IngredientPriceOverlayValue : OverwritableObjectWithListObjects, IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag
    {
        private int _ingredientId;
        private List<PriceVisualValue> _visualValues;
        private int _priceWeightUnitId;
        private int _currencyId;

        public IngredientPriceOverlayValue()
        {
            // Going through the setter replaces the null field with an empty list, so HasValues
            // reads false instead of throwing.
            VisualValues = [];
        }

        public int IngredientId
        {
            get => _ingredientId;
            set
            {
                if (_ingredientId == value) return;
                _ingredientId = value;
                // The ingredient supplies the price base in DisplayUnit and both site flags, so
                // all of them change with the id.
                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => DisplayUnit);
                NotifyOfPropertyChange(() => IsAvailableForSelectedSite);
                NotifyOfPropertyChange(() => IsAssignedToSelectedSite);
                NotifyOfPropertyChange(() => IngredientId);

            }
        }

        public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

        public List<PriceVisualValue> VisualValues
        {
            get => _visualValues;
            set
            {
                if (Equals(_visualValues, value)) return;
                _visualValues = value;
                NotifyOfPropertyChange(() => HasValues);
                NotifyOfPropertyChange(() => VisualValues);
            }
        }

        public int PriceWeightUnitId
        {
            get => _priceWeightUnitId;
            set
            {
                if (_priceWeightUnitId == value) return;
                _priceWeightUnitId = value;
                NotifyOfPropertyChange(() => PriceWeightUnit);
                NotifyOfPropertyChange(() => DisplayUnit);
                NotifyOfPropertyChange(() => PriceWeightUnitId);
            }
        }

        [JsonIgnore]
        public ListUnit PriceWeightUnit => GetListObject<ListUnit>(PriceWeightUnitId);

        public int CurrencyId
        {
            get => _currencyId;
            set
            {
                if (_currencyId == value) return;
                _currencyId = value;
                NotifyOfPropertyChange(() => CurrencyUnit);
                NotifyOfPropertyChange(() => DisplayUnit);
                NotifyOfPropertyChange(() => CurrencyId);
            }
        }

        [JsonIgnore]
        public ListUnit CurrencyUnit => GetListObject<ListUnit>(CurrencyId);

        [JsonIgnore]
        public string DisplayUnit =>
                $"{CurrencyUnit?.DescriptionOrNoDescription} / {PriceWeightUnit?.DescriptionOrNoDescription} {Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue}";

        /// <summary>
        /// True when at least one visual value has a Value or a FixedCostValue. An empty list gives
        /// false, and a null list makes Any throw ArgumentNullException.
        /// </summary>
        [JsonIgnore]
        public bool HasValues => VisualValues.Any(x => x.Value.HasValue || x.FixedCostValue.HasValue);

        /// <summary>
        /// Reports false when the ingredient id does not resolve to a list object.
        /// </summary>
        [JsonIgnore]
        public bool IsAvailableForSelectedSite => Ingredient?.IsAvailableForSelectedSite ?? false;

        [JsonIgnore]
        public bool IsAssignedToSelectedSite => Ingredient?.IsAssignedToSelectedSite ?? false;
    }
}
