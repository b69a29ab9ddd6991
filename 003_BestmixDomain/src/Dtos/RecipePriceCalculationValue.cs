/*
 * One price entry per recipe pricelist, stored as a blob value: it holds a pricelist price, an
 * equation price and a changed flag. Each setter returns early when the value is unchanged and
 * otherwise raises a property-change notification. The entry can be copied through both a typed
 * Clone and ICloneable.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using System;

namespace Bestmix.Domain.Dtos
{
    public class RecipePriceCalculationValue : BlobValue, ICloneable
    {
        private int _recipePricelistId;
        private double? _pricelistPrice;
        private double? _equationPrice;
        private bool _hasValueChanged;

        /// <summary>
        /// Built from RecipePricelistId alone, so two entries for the same pricelist share a key
        /// whatever their prices.
        /// </summary>
        public override string DomainKey => CreateDomainKey(RecipePricelistId);

        [DomainKeyField(1)]
        public int RecipePricelistId
        {
            get => _recipePricelistId;
            set
            {
                if (_recipePricelistId == value)
                {
                    return;
                }

                _recipePricelistId = value;
                // DomainKey depends on the Id, so listeners are told it changed as well as the Id
                // itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(RecipePricelistId));
            }
        }

        public Nullable<double> PricelistPrice
        {
            get => _pricelistPrice;
            set
            {
                // The static Equals treats two nulls as equal, so assigning null over null raises
                // no notification.
                if (Equals(_pricelistPrice, value))
                {
                    return;
                }

                _pricelistPrice = value;
                NotifyOfPropertyChange(nameof(PricelistPrice));
            }
        }
        public Nullable<double> EquationPrice
        {
            get => _equationPrice;
            set
            {
                // Same null-aware comparison as PricelistPrice.
                if (Equals(_equationPrice, value))
                {
                    return;
                }

                _equationPrice = value;
                NotifyOfPropertyChange(nameof(EquationPrice));
            }
        }

        public bool HasValueChanged
        {
            get => _hasValueChanged;
            set
            {
                if (_hasValueChanged == value)
                {
                    return;
                }

                _hasValueChanged = value;
                NotifyOfPropertyChange(nameof(HasValueChanged));
            }
        }

        public RecipePriceCalculationValue Clone()
        {
            // The clone copies RecipePricelistId, the prices and the change flag, so it keeps the
            // same DomainKey.
            return new RecipePriceCalculationValue
            {
                RecipePricelistId = RecipePricelistId,
                EquationPrice = EquationPrice, 
                PricelistPrice = PricelistPrice, 
                HasValueChanged = HasValueChanged
            };
        }

        /// <summary>
        /// Returns the typed clone as object, so ICloneable callers get the same copy as direct
        /// callers.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
