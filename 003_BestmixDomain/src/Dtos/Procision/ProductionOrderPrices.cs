/*
 * Groups price figures for a production order with the text descriptions of their unit and
 * currency.
 */
namespace Bestmix.Domain.Dtos.Procision
{
    public class ProductionOrderPrices
    {
        /// <summary>
        /// Each price is nullable and starts null until it is assigned.
        /// </summary>
        public double? ProductPrice { get; set; }
        public double? HistoricalProductPrice { get; set; }
        public double? Price { get; set; }
        public double? PricePerRefNutr { get; set; }
        public double? PreviousPrice { get; set; }
        public string UnitDescription { get; set; }

        public double? TotalPrice { get; set; }
        public string CurrencyDescription { get; set; }
    }
}
