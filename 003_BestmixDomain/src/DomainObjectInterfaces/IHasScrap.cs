/*
 * Scrap can be set, while its Visual counterpart is exposed read-only.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasScrap
    {
        double? Scrap { get; set; }

        double? VisualScrap { get; }
    }
}
