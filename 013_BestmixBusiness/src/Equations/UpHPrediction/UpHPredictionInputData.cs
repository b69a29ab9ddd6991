using Bestmix.Domain.Dtos.UpHPredictionData;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Equations.UpHPrediction
{
    /// <summary>
    /// InputData for UpH Prediction.
    /// </summary>
    public class UpHPredictionInputData
    {
        /// <summary>
        /// Gets or sets the UpH Prediction Data.
        /// </summary>
        public UpHPredictionData UpHPredictionData { get; set; }

        /// <summary>
        /// Gets or sets the library item id.
        /// </summary>
        public int LibraryItemId { get; set; }

        /// <summary>
        /// Gets or sets the nutrient cross reference.
        /// </summary>
        public CrossReferenceTable NutrientCrossReference { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpHPredictionInputData"/> class.
        /// </summary>
        public UpHPredictionInputData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpHPredictionInputData"/> class.
        /// </summary>
        public UpHPredictionInputData(UpHPredictionData upHPredictionData, CrossReferenceTable nutrientCrossReference, int libraryItemId)
        {
            // The library item id chooses which library value on the formula will receive the
            // prediction text.
            UpHPredictionData = upHPredictionData;
            NutrientCrossReference = nutrientCrossReference;
            // The parameterless constructor leaves LibraryItemId at 0 and the references null. A
            // null cross-reference yields an empty mapping, but a null UpHPredictionData fails
            // when the helper is built.
            LibraryItemId = libraryItemId;
        }
    }
}
