/*
 * Exposes parameter values; the unit field stays hidden unless an implementer overrides it.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasParameterValues
    {
        ParameterValueCollection ParameterValues { get; }

        bool ShowParameterUnitField => false;
    }
}
