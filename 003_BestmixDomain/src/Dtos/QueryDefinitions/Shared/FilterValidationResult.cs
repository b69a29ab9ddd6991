/*
 * Compares a filter's material count with its maximum. IsValid holds when the count does not
 * exceed the maximum, so 5 of 5 passes and 6 of 5 fails.
 */
namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared
{
    public class FilterValidationResult
    {
        public string FilterLogicalOperatorName { get; set; }
        public int MaximumNumberOfMaterials { get; set; }
        public int NumberOfMaterials { get; set; }
        public bool IsValid => NumberOfMaterials <= MaximumNumberOfMaterials;
    }
}
