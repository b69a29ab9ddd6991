/*
 * Holds the results of running equations over several ingredient overlays: a flag for equations
 * that did not run, plus preview values and calculated overlays, each keyed by overlay entity id.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;

public class IngredientMultipleOverlayAnalysisEquationResults<TIngredientOverlay> where TIngredientOverlay : IngredientOverlay
{
    public bool EquationNotExecuted { get; set; }

    public Dictionary<int, List<EquationPreviewDto>> ValuesOnProductOverlayEntityId { get; set; } = [];

    public Dictionary<int, List<EquationPreviewDto>> ValuesOnDryMatterByOverlayEntityId { get; set; } = [];

    public Dictionary<int, TIngredientOverlay> CalculatedOverlaysByOverlayEntityId { get; set; } = [];
}
