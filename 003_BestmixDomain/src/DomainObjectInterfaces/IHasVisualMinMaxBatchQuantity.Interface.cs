/*
 * Settable Visual minimum and maximum in three forms (plain, Quantity-suffixed and
 * Batch-suffixed), together with allocated quantity and constraint type name.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasVisualMinMaxBatchQuantity
    {
        string ConstraintTypeName { get; set; }

        /// <summary>
        /// Use is settable here, unlike the get-only Use in IHasUseMinMaxLowerUpperLimit;
        /// QuantityPerBatch is the only member without a setter.
        /// </summary>
        bool Use { get; set; }

        double? VisualMinimum { get; set; }

        double? VisualMaximum { get; set; }

        double? AllocatedQuantity { get; set; }

        double? VisualMinimumQuantity { get; set; }

        double? VisualMaximumQuantity { get; set; }

        double? QuantityPerBatch { get; }

        double? VisualMinimumBatch { get; set; }

        double? VisualMaximumBatch { get; set; }
    }
}
