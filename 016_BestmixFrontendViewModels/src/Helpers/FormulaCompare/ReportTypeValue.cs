/*
 * Holds fixed report type names as string constants.
 */
namespace Bestmix.Frontend.ViewModels.Helpers.FormulaCompare
{
    /// <summary>
    /// The values contain spaces and capitals, so any text compared to them must match exactly.
    /// </summary>
    public class ReportTypeValue
    {
        public const string Composition = @"Composition";
        public const string ConsolidatedComposition = @"Consolidated composition";
        public const string Quality = @"Quality";
        public const string Price = @"Price";
        public const string Allergens = @"Allergens";
        public const string Claims = @"Claims";
        public const string ExternalSum = @"External sum";
        public const string ExternalRatio = @"External ratio";
        public const string ExternalCombination = @"External combination";
        public const string Declaration = @"Declaration";

    }
}
