/*
 * Event data carrying production order prices; the constructor throws on null, while the public
 * setter lets any holder of the args replace them.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business
{
    using System;

    using Bestmix.Domain.Dtos.Procision;

    public class PricesChangedEventArgs : EventArgs
    {
        public PricesChangedEventArgs(ProductionOrderPrices prices)
        {
            Prices = prices ?? throw new ArgumentNullException(nameof(prices));
        }

        public ProductionOrderPrices Prices { get; set; }
    }
}
