/*
 * Contract for a nullable equation id alongside its read-only ListEquation.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasEquation
    {
        int? EquationId { get; }

        ListEquation Equation { get; }
    }
}
