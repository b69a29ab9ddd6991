/*
 * Adds a get-only ListStatus object to the framework status-id contract.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasStatus : IHasStatusId
    {
        ListStatus Status { get; }
    }
}
