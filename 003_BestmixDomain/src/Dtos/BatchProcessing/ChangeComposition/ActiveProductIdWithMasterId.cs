
/*
 * Pairs an active product id with its product master id.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition;

public record ActiveProductIdWithMasterId(int ActiveProductId, int ProductMasterId);
