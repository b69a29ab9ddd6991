namespace Bestmix.Reporting.Common
{
  /// <summary>
  /// Stored as a byte; None is 0 and the order sets every other value, so add new entries at the
  /// end only.
  /// </summary>
  public enum ReportTypeLabel : byte
  {
    None,
    Recipe,
    Ration,
    Ingredient,
    RationProject,
    RecipeProject,
    Product,
    ProductionOrder,
    OverviewRecipe,
    OverviewRation,
    OverviewIngredient,
    // The report types the report designer's toolbox sets are keyed by (ReportControlRegistrar).
    Analysis,
    Comparison,
    FlashReport,
    Formula,
    FormulaSimulation,
    RationSimulation,
    StandardRecipe,
    StandardProduct,
    ProductionOrderReport,
    BestmixReport,
    // The overview report of the livestock feeding rations (ReportDefinitionEditViewModel).
    OverviewLivestockFeedingRations
  }
}
