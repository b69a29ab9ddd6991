/*
 * Contract for a nullable minimum forecast and its settable Visual counterpart.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasMinimumForecast
    {
        double? MinimumForecast { get; set; }

        double? VisualMinimumForecast { get; set; }
    }
}
