namespace Bestmix.Domain.Dtos.Procision
{
    /// <summary>
    /// Represente la valeur de la quantité exportée à partir d'un lot. Si la quantité est à 'null' cela signifie
    /// que le lot n'a pas été exporté.
    /// </summary>
    public sealed class LotExportedQuantityValue
    {
        /// <summary>
        /// Immutable. A quantity of zero is distinct from null, so test for null rather than
        /// comparing with zero.
        /// </summary>
        public LotExportedQuantityValue(int lotId, double? exportedQuantity)
        {
            LotId = lotId;
            ExportedQuantity = exportedQuantity;
        }

        public int LotId { get; }

        public double? ExportedQuantity { get; }
    }
}
