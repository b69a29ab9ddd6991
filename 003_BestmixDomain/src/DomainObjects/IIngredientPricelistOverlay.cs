namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// An overlay on an ingredient price list.
    /// </summary>
    public interface IIngredientPricelistOverlay
    {
    }
}
