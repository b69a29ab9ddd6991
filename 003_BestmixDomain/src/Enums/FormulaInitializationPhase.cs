/*
 * Formula initialization phases: the first four take implicit values 0 to 3, and the further
 * phases take explicit values 4 to 24.
 */
namespace Bestmix.Domain.Enums;

public enum FormulaInitializationPhase
{
    NotInitialized,
    Optimization,
    Consumption,
    FullyInitialized,
    // Names the business layer uses for these members (aliases of the members above) and its further kinds.
    AMountsCalculated = 4,
    BasicDataInitialized = 5,
    BatchSize = 6,
    CompleteWithMinMax = 7,
    ComputedRecipeModel = 8,
    Constraints = 9,
    ConsumptionFixedIncrement = 10,
    ConsumptionModel = 11,
    Finished = 12,
    FormulaAnalysisInitialized = 13,
    FormulaRelatedDataPopulated = 14,
    MaterialInitialized = 15,
    MaterialStates = 16,
    MaterialTreeBuilt = 17,
    ModelPrepared4Post_Optimal = 18,
    ModelUpdated = 19,
    Multiblend = 20,
    RecipeModelsInitialized = 21,
    RegardCurrentStatus = 22,
    Values = 23,
    WaitingToBeInitialized = 24,
    /// <summary>
    /// These three are aliases of 3, 2 and 1: FullyInitialized, Consumption and Optimization.
    /// </summary>
    Fully = FullyInitialized,
    ConsumptionInitialized = Consumption,
    InitializeRecipeModelsForOptimization = Optimization,
}
