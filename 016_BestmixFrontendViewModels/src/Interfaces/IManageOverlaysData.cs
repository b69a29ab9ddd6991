/*
 * Manages ingredient overlay analysis data for a view. Apart from the members marked Obsolete,
 * overlays are initialized for a selected list object and kept in a cache that can be refreshed or
 * updated. Several calls return lists of AnalysisOverlayRow: after analysis changes, after an
 * entity refresh, on reset, and after nutrient values are set. Pending edits show in
 * HasPendingChanges and are then either saved with an audit-trail reason or reverted, and both
 * paths also return or report a result.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Interfaces;

public interface IManageOverlaysData
{
    bool HasGeneralOnly { get; }

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    Task InitializeSiteOverlayAnalysis(IListObjectWithCodeDesc site, Ingredient entity);

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    List<IngredientOverlay> Overlays { get; }

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    NorrorelObservableCollection<OverlayAnalysisValue> OverlayValues { get; }

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    int OverlayLevels { get; }

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    HashSet<int> UnauthorizedOverlayLevels { get; }

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    Task UpdateOverlayValues();

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    void UpdateCalculatedValues();

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    Task<List<ListSite>> GetOverlayListSites();

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    Task RefreshAnalysis(Ingredient ingredient);

    [Obsolete("Out of use after performance revision. Will be removed soon.")]
    Task CloseCurrentIngredientOverlay();

    IListObjectWithCodeDesc SelectedOverlayListObject { get; }

    IngredientOverlay CurrentOverlay { get; }

    Task InitializeIngredientOverlays(IListObjectWithCodeDesc overlayListObject);

    Task RefreshCachedIngredientOverlays();

    Task UpdateCachedIngredientOverlays();

    Task<List<AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(IListObjectWithCodeDesc overlayListObject);

    /// <summary>
    /// Set of integers gathered across the overlay hierarchy, exposed read-only.
    /// </summary>
    HashSet<int> AllEntitiesFromHierarchy { get; }

    List<IListObjectWithCodeDesc> GetAllowedListObjects();

    /// <summary>
    /// Keys are integers, values are nullable doubles, so a missing value can be passed as null
    /// under the named analysis base.
    /// </summary>
    List<AnalysisOverlayRow> SetNutrientValuesForIngredientOverlay(Dictionary<int, double?> nutrientIds, string analysisBaseName);

    List<AnalysisOverlayRow> OnIngredientAnalysisChanged();

    Task<List<AnalysisOverlayRow>> OnAfterEntityRefresh();

    /// <summary>
    /// The alternative equation id may be null, and the simulation flag is passed separately; the
    /// result comes wrapped in an IngredientEquationResultWrapper.
    /// </summary>
    Task<IngredientEquationResultWrapper> ExecuteEquation(int? alternativeEquationId, bool simulation);

    List<AnalysisOverlayRow> ResetOverlayValues();
    
    bool HasPendingChanges { get; }

    /// <summary>
    /// askReasonForChange defaults to true, and a reason object and an origin view model are always
    /// passed; the task yields a bool.
    /// </summary>
    Task<bool> SaveChanges(ViewModelBase origin, AuditTrailReasonForChange reasonForChange, bool askReasonForChange = true);                                     

    List<AnalysisOverlayRow> RevertChanges();
}
