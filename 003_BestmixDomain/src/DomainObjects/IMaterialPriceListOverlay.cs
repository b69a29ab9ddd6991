namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// An overlay on a material price list.
    /// </summary>
    public interface IMaterialPriceListOverlay
    {
    }
}
