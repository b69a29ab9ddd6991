namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    ///     Helper class used to aggregate contract data for
    ///     having issues separated.
    /// </summary>
    /// <param name="TotalQuantity">The total quantity.</param>
    /// <param name="TotalConsumption">The total consumption.</param>
    /// <param name="AveragePrice">The price per unit.</param>
    public record AggregatedContractData(
        double? TotalQuantity,
        double? TotalConsumption,
        double? AveragePrice
    )
    {
        /// <summary>
        ///     Gets the empty.
        /// </summary>
        /// <value>The empty.</value>
        public static AggregatedContractData Empty => new(null, null, null);
    }
}
