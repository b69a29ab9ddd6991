/*
 * Contract for production settings: an availability flag, threshold and capacity with Visual
 * counterparts, a rounding factor with its Visual form, a scale, a dosing order and a bin.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasProductionProperties
    {
        bool IsAvailable { get; set; }

        double? Threshold { get; set; }

        double? Capacity { get; set; }

        double? VisualThreshold { get; set; }

        double? VisualCapacity { get; set; }

        /// <summary>
        /// The rounding factor and its Visual form are strings, not numbers, so they are not used
        /// for arithmetic without parsing.
        /// </summary>
        string? RoundingFactor { get; set; }

        string? VisualRoundingFactor { get; set; }

        string? Scale { get; set; }

        int? DosingOrder { get; set; }

        int? Bin { get; set; }
    }
}
