/*
 * Animal type chosen by a settable, non-nullable id, with its read-only list object.
 */
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasAnimalType
{
    int AnimalTypeId { get; set; }
    ListAnimalType AnimalType { get; }
}
