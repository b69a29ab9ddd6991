/*
 * Contract for a sited object with a batch weight that can return its template's typed id.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Core;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasDefaultBatchWeight : IHasBatchWeight, IHasSite
{
    NorrorelTypedId GetTemplateTypedId();
}
