/*
 * Contract for a nullable extended display string used in folder overviews.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasFolderOverviewDisplayValue
    {
        string? DisplayExtendedValue { get; }
    }
}
