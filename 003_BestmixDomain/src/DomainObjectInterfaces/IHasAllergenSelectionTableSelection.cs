/*
 * Settable allergen selection tables and a mandatory flag, plus the read-only domain type they
 * relate to.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasAllergenSelectionTableSelection
{
    public AllergenSelectionTableSelectionValueCollection AllergenSelectionTables { get; set; }
    bool MandatoryAllergenSelectionTable { get; set; }

    NorrorelDomainType RelatedDomainType { get; }
}
