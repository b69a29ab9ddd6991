/*
 * Carries a price record that has been changed, extending PriceData with the price shown before
 * the change and a flag saying whether that earlier price came from an overlay. Every constructor
 * only forwards its arguments to the matching PriceData constructor. The two added properties
 * therefore start as null and false and must be assigned afterwards. Both setters return early on
 * an unchanged value; otherwise they store it and raise NotifyOfPropertyChange, so notifications
 * fire only on real changes.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos
{
    public class ChangedPriceData : PriceData
    {
        private double? _originalVisualPrice;
        private bool _originalPriceFromOverlay;

        public double? OriginalVisualPrice
        {
            get { return _originalVisualPrice; }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares values, so 2.5
                // over 2.5 or null over null returns silently, while 2.5 over null notifies.
                if (Nullable.Equals(_originalVisualPrice, value))
                {
                    return;
                }

                _originalVisualPrice = value;
                NotifyOfPropertyChange(nameof(OriginalVisualPrice));
            }
        }

        /// <summary>
        /// Same early-return rule as OriginalVisualPrice, so setting false on a fresh instance
        /// raises no notification.
        /// </summary>
        public bool IsOriginalPriceFromOverlay
        {
            get { return _originalPriceFromOverlay; }
            set
            {
                if (_originalPriceFromOverlay == value)
                {
                    return;
                }

                _originalPriceFromOverlay = value;
                NotifyOfPropertyChange(nameof(IsOriginalPriceFromOverlay));
            }
        }

        /// <summary>
        /// Leaves every base value at its default.
        /// </summary>
        public ChangedPriceData()
        {
        }

        /// <summary>
        /// The next overload is identical except that it has no lotId.
        /// </summary>
        public ChangedPriceData(int ingredientPricelistId, int siteId, int customerId, int ingredientId, int? lotId)
            : base(ingredientPricelistId, siteId, customerId, ingredientId, lotId)
        {
        }

        public ChangedPriceData(int ingredientPricelistId, int siteId, int customerId, int ingredientId)
            : base(ingredientPricelistId, siteId, customerId, ingredientId)
        {
        }

        /// <summary>
        /// Takes a single cached formula row model, while the next overload takes the whole
        /// FormulaCache; otherwise their arguments and order match.
        /// </summary>
        public ChangedPriceData(int ingredientPricelistId, int siteId, int customerId, double? visualPrice, double? fixedCostValue,
            int? ingredientPriceSiteId, int? ingredientPriceCustomerId, ListIngredient ingredient, FormulaCacheRowModel formulaCacheRowModel, int ingredientPricelistCustomerId,
            int? siteIdForOverlayValues, HierarchyHelper hierarchyHelper)
            : base(ingredientPricelistId, siteId, customerId, visualPrice, fixedCostValue, ingredientPriceSiteId, ingredientPriceCustomerId, ingredient, formulaCacheRowModel, ingredientPricelistCustomerId, siteIdForOverlayValues, hierarchyHelper)
        {
        }

        public ChangedPriceData(int ingredientPricelistId, int siteId, int customerId, double? visualPrice, double? fixedCostValue,
            int? ingredientPriceSiteId, int? ingredientPriceCustomerId, ListIngredient ingredient, FormulaCache formulaCache, int ingredientPricelistCustomerId,
            int? siteIdForOverlayValues, HierarchyHelper hierarchyHelper)
            : base(ingredientPricelistId, siteId, customerId, visualPrice, fixedCostValue, ingredientPriceSiteId, ingredientPriceCustomerId, ingredient, formulaCache, ingredientPricelistCustomerId, siteIdForOverlayValues, hierarchyHelper)
        {
        }

        /// <summary>
        /// Takes the domain Ingredient rather than a ListIngredient, and has no fixed-cost or
        /// formula-cache argument.
        /// </summary>
        public ChangedPriceData(int ingredientPricelistId, int siteId, int customerId, double? visualPrice,
            int? ingredientPriceSiteId, int? ingredientPriceCustomerId, Ingredient ingredient,  int ingredientPricelistCustomerId) 
            : base(ingredientPricelistId, siteId, customerId, visualPrice, 
                ingredientPriceSiteId, ingredientPriceCustomerId, ingredient, ingredientPricelistCustomerId)
        { }

        /// <summary>
        /// Both remaining constructors start from an existing PriceData; this one also passes a
        /// price site id and a customer id, either of which may be null.
        /// </summary>
        public ChangedPriceData(PriceData currentPriceData, int? ingredientPriceSiteId, int? ingredientPriceCustomerId)
            : base(currentPriceData, ingredientPriceSiteId, ingredientPriceCustomerId)
        {
        }

        public ChangedPriceData(PriceData currentPriceData)
            : base(currentPriceData)
        {
        }
    }
}
