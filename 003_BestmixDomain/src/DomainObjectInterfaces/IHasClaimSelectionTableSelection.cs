/*
 * Settable claim selection tables and a mandatory flag, plus the read-only domain type they relate
 * to.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasClaimSelectionTableSelection
{
    public ClaimSelectionTableSelectionValueCollection ClaimSelectionTables { get; set; }
    bool MandatoryClaimSelectionTable { get; set; }

    NorrorelDomainType RelatedDomainType { get; }
}
