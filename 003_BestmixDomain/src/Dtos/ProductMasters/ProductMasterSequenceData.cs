/*
 * Pairs a product master id with its sequence number.
 */
namespace Bestmix.Domain.Dtos.ProductMasters
{
    public class ProductMasterSequenceData
    {
        public int ProductMasterId { get; set; }
        public int Sequence { get; set; }
    }
}
