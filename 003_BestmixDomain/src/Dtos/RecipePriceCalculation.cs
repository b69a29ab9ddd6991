/*
 * Holds recipe price values that load lazily from a fetcher the first time they are read.
 */
using System;

namespace Bestmix.Domain.Dtos
{
    public class RecipePriceCalculation
    {
        private RecipePriceCalculationCollection _recipePriceValues;

        public RecipePriceCalculationCollection RecipePriceValues
        {
            // If the fetcher is unset or returns null, nothing is cached and the next read tries
            // again.
            get => _recipePriceValues ?? (_recipePriceValues = RecipePriceValuesFetcher?.Invoke());
            set => _recipePriceValues = value;
        }

        public Func<RecipePriceCalculationCollection> RecipePriceValuesFetcher { get; set; }
    }
}
