/*
 * Optional, settable id of the item this one is cloned from.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCloneFromId
{
    int? CloneFromId { get; set; }
}
