/*
 * Contract for evaporation data: a method name plus from and till values, each paired with a
 * settable Visual counterpart.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasEvaporation
    {
        string? EvaporationMethodName { get; set; } 

        double? Evaporation { get; set; } 

        double? VisualEvaporation { get; set; }

        double? EvaporationTill { get; set; } 

        double? VisualEvaporationTill { get; set; }
    }
}
