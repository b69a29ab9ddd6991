/*
 * Batch processing subtypes; None is 0, the default for an unset value.
 */
namespace Bestmix.Domain.Enums;

public enum EBatchProcessingSubType
{
	None,
	ChangeRationComposition,
	ChangeRecipeComposition,
	ChangeRecipeCostConstraints
}
