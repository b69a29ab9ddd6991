/*
 * Plain holder of options for copying an ingredient: an optional customer Id and equation Id,
 * analysis values and sample selection values. The parameterless constructor leaves all four
 * unset, so the ints are null and the collections are null.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
    public class IngredientCopyOptions
    {
        public IngredientCopyOptions()
        {
        }

        /// <summary>
        /// Stores the four values as given, with no checks and no copying.
        /// </summary>
        public IngredientCopyOptions(int? customerId, int? equationId, AnalysisValueCollection analysis, IngredientSampleSelectionValueCollection sampleSelectionValues)
        {
            CustomerId = customerId;
            EquationId = equationId;
            Analysis = analysis;
            SampleSelectionValues = sampleSelectionValues;
        }

        public int? CustomerId { get; set; }
        public int? EquationId { get; set; }
        public AnalysisValueCollection Analysis { get; set; }
        public IngredientSampleSelectionValueCollection SampleSelectionValues { get; set; }
    }
}
