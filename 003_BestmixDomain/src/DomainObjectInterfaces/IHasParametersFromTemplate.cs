/*
 * Contract for a domain key holder with parameter values that can return its template's typed id.
 */
#nullable enable

using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasParametersFromTemplate : IHasDomainKey, IHasParameterValues
    {
        NorrorelTypedId GetTemplateTypedId();
    }
}
