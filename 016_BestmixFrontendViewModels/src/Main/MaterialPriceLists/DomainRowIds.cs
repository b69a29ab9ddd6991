// Written from its callers: ids of the fixed rows the screens compare against.
namespace Bestmix.Frontend.ViewModels.Main.MaterialPriceLists
{
    /// <summary>
    /// Ids of fixed domain rows. A list without a customer carries the general customer row,
    /// id -1 (the id the domain objects map to the General permission version).
    /// </summary>
    public static class DomainRowIds
    {
        public const int IdNoCustomer = -1;
    }
}
