/*
 * Contract for a settable model animal group name and its read-only enum form.
 */
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasModelAnimalGroup
{
    string ModelAnimalGroupName { get; set; }

    BestmixModelAnimalGroup ModelAnimalGroup { get; }
}
