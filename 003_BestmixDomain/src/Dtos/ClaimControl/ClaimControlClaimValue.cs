/*
 * Pairs a claim id with a status string, which must be assigned.
 */
namespace Bestmix.Domain.Dtos.ClaimControl;

public class ClaimControlClaimValue
{
    public int ClaimId { get; set; }

    public string Status { get; set; } = null!;
}
