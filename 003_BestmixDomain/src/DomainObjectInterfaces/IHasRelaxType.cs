/*
 * Contract for a settable RelaxType value taken from the solver types.
 */
using Bestmix.Domain.Dtos.Solver;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasRelaxType
    {
        RelaxType RelaxType { get; set; }
    }
}
