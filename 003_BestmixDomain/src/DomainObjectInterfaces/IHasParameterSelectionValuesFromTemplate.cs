/*
 * Contract for a domain object with parameter values whose parameter selections come from a
 * nullable IHasParameterSelectionValues source.
 */
#nullable enable

using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasParameterSelectionValuesFromTemplate : IDomainObject, IHasParameterValues
    {
        IHasParameterSelectionValues? ParameterSelectionValues { get; }
    }
}
