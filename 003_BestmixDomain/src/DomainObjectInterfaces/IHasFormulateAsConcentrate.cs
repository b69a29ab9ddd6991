/*
 * Contract for a single read-only flag that says whether to formulate as concentrate.
 */
#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasFormulateAsConcentrate
    {
        bool FormulateAsConcentrate { get; }
    }
}
