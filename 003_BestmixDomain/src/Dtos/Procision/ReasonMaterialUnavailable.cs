namespace Bestmix.Domain.Dtos.Procision;

/// <summary>
/// Stored as a byte. The implicit values are 0, 1 and 2 in order, so inserting a member renumbers
/// those after it.
/// </summary>
public enum ReasonMaterialUnavailable : byte
{
	NoLots,
	InsufficientAmounts,
	UseUnchecked,
	// Names the business layer uses for these members (aliases of the members above) and its further kinds.
	OrderToffStopGelegd = 3,
	NoAvailableQuantity = NoLots,
	OrderToffNietAanwezig = NoLots,
	OrderToffNietBeschikbaar = InsufficientAmounts,
}
