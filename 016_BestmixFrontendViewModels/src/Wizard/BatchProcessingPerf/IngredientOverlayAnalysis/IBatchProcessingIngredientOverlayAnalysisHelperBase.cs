/*
 * Generic helper contract for ingredient overlay analysis in batch processing. It loads overlay
 * analysis rows for given ingredients, overlay entities and nutrients, and records nutrient edits
 * and changed overlays. It also recalculates overlay values and can save or reset the changes, and
 * HasPendingChanges reports whether unsaved edits exist.
 */
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

public interface IBatchProcessingIngredientOverlayAnalysisHelperBase
   <TAnalysisOverlayRow, TIngredientOverlay>
    where TAnalysisOverlayRow : AnalysisOverlayRow
    where TIngredientOverlay : IngredientOverlay
{
    BatchProcessingIngredientOverlayEquationResultsHelper<TIngredientOverlay> EquationResultsHelper { get; }

    bool HasPendingChanges { get; }
    void ResetChangedOverlays();
    /// <summary>
    /// reasonForChange is optional and defaults to null.
    /// </summary>
    Task SaveChangedOverlaysWithUpdatePermission(string reasonForChange = null);

    List<TAnalysisOverlayRow> ResetOverlays();

    /// <summary>
    /// nutrientIds maps each nutrient id to a nullable value, and the updated rows are returned as
    /// a list.
    /// </summary>
    List<TAnalysisOverlayRow> SetNutrientValueForIngredientOverlay(
        int ingredientId,
        Dictionary<int, double?> nutrientIds,
        int overlayEntityId,
        string analysisBaseName);

    Task<List<TAnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(
        List<Ingredient> ingredients,
        List<int> overlayEntityIds,
        List<int> nutrientIds);

    void SetChangedOverlays(int ingredientId, Dictionary<int, TIngredientOverlay> overlaysBySiteId);

    List<TAnalysisOverlayRow> BuildOverlayAnalysisRows(int ingredientId);
    void CalculateIngredientAnalysisOverlayValues(
        int ingredientId);
}
