namespace Bestmix.Business.Equations
{
    /// <summary>
    /// The production order equation settings.
    /// </summary>
    public class ProductionOrderEquationSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductionOrderEquationSettings"/> class.
        /// Creates a new instance of the <see cref="ProductionOrderEquationSettings"/> class.
        /// </summary>
        /// <param name="systemNutrientDryMatterId">The System Nutrient Dry Matter Id.</param>
        /// <param name="runsInEditor">RunsInEditor.</param>
        /// <param name="simulation">Simulation.</param>
        public ProductionOrderEquationSettings(int? systemNutrientDryMatterId, bool runsInEditor, bool simulation)
        {
            // The values are fixed at construction and exposed through getter-only properties, so
            // one settings object stays the same for every equation run that shares it.
            SystemNutrientDryMatterId = systemNutrientDryMatterId;
            RunsInEditor = runsInEditor;
            Simulation = simulation;
        }

        /// <summary>
        /// Gets the System Nutrient Dry Matter Id.
        /// </summary>
        public int? SystemNutrientDryMatterId { get; }

        /// <summary>Gets RunsInEditor.</summary>
        public bool RunsInEditor { get; }

        /// <summary>Gets Simulation.</summary>
        public bool Simulation { get; }
    }
}
