/*
 * Keeps the site overlay analysis of one ingredient (the entity held by the injected IHasEntity)
 * for a screen that edits the general overlay, site -1, plus at most one chosen site.
 * Initialization loads overlays through IngredientOverlayCalculator into a cache keyed by
 * ingredient and then by site, snapshots the current overlay's analysis, and works out which sites
 * may be read and updated. Edits, resets and reverts act on the current overlay. The calculator
 * then recomputes every cached overlay of the ingredient, and rows are rebuilt through
 * IngredientSiteOverlayAnalysisRowBuilder. Changed overlays are tracked by domain key until
 * SaveChanges sends them to the server. InitializeIngredientOverlays must be awaited before any
 * other call, because it fills the cache, parent map and permission sets.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Caliburn.Micro;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers.IngredientAnalysis
{
  public class IngredientSiteOverlayAnalysisManager : Bestmix.Frontend.ViewModels.Interfaces.IManageOverlaysData
  {
    private readonly IngredientOverlayCalculator _overlayCalculator;
    /// <summary>
    /// Keys of _allNutrients in dictionary order, set on each public initialization; rebuilt rows
    /// use this list for their nutrients.
    /// </summary>
    private List<int> _nutrientIds;
    private readonly Dictionary<int, ListNutrient> _allNutrients;
    private readonly ListUnitSystem _unitSystem;
    private readonly ApplicationSettings _applicationSettings;
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    /// <summary>
    /// Maps each selected non-general site id to the first parent GetParents returns. The parent's
    /// cached overlay supplies the merged analysis that edits and equations start from.
    /// </summary>
    private Dictionary<int, int> _siteIdsWithParent;
    /// <summary>
    /// Ids of selected sites that pass the Update permission filter. Rows receive this set, and
    /// resets clear only overlays on these sites.
    /// </summary>
    private HashSet<int> _sitesSelectedForEditWithUpdatePermission;
    /// <summary>
    /// Result of the last GetAllowedListObjects call. Overlays whose site is not in it, except the
    /// general one, are left out of rows.
    /// </summary>
    private HashSet<IListObjectWithCodeDesc> _allowedSites;
    private Dictionary<int, NutrientDisplayFormatter> _nutrientDisplayFormatters;
    /// <summary>
    /// Filtered overlays from the last cache refresh. It is read only by
    /// GetIngredientSiteOverlayAnalysisRows, so edits never rebuild it.
    /// </summary>
    private Dictionary<int, List<IngredientSiteOverlay>> _overlayAnalysisValuesByIngredient;

    public System.Collections.Generic.List<Bestmix.Domain.DomainObjects.IngredientOverlay> Overlays { get; }
    public Norrorel.Framework.Core.NorrorelObservableCollection<Bestmix.Frontend.ViewModels.Dtos.OverlayAnalysisValue> OverlayValues { get; }
    public int OverlayLevels { get; }
    public System.Collections.Generic.HashSet<int> UnauthorizedOverlayLevels { get; }
    /// <summary>
    /// Overlays keyed by ingredient id, then by site id. RefreshLocalOverlayCaches fills it and
    /// each Initialize clears it. Edits change these objects in place, so recomputation sees them.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, Bestmix.Domain.DomainObjects.IngredientSiteOverlay>> IngredientSiteOverlaysLocalCache { get; }
    /// <summary>
    /// Domain keys of overlays changed since the last load, save or revert. Because it is a set,
    /// repeated edits to one overlay count once.
    /// </summary>
    private System.Collections.Generic.HashSet<string> ChangedOverlays { get; }
    private Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity<Bestmix.Domain.DomainObjects.Ingredient> HasEntity { get; }
    private Bestmix.Domain.DomainObjects.Ingredient Ingredient => HasEntity.Entity;
    /// <summary>
    /// True when the current overlay is the general one, which is the case whenever no site is
    /// selected.
    /// </summary>
    public bool HasGeneralOnly { get { return (CurrentOverlay.SiteId == -1); } }
    public Norrorel.Framework.ListObjects.IListObjectWithCodeDesc SelectedOverlayListObject { get; private set; }
    public System.Collections.Generic.HashSet<int> SitesSelectedForEdit { get; private set; }
    public Bestmix.Domain.DomainObjects.IngredientOverlay CurrentOverlay { get; private set; }
    public bool HasPendingChanges { get { return global::System.Linq.Enumerable.Any(ChangedOverlays); } }
    /// <summary>
    /// Site ids cached for the current ingredient, read from the keys of its per-site dictionary.
    /// </summary>
    public System.Collections.Generic.HashSet<int> AllEntitiesFromHierarchy { get { return global::System.Linq.Enumerable.ToHashSet(global::System.Linq.Enumerable.Select(IngredientSiteOverlaysLocalCache.GetValueForKey(Ingredient.Id), kvp => kvp.Key)); } }
    /// <summary>
    /// Analysis snapshot per ingredient and site, taken after each Initialize. RevertChanges
    /// restores from it.
    /// </summary>
    private System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, Bestmix.Domain.Blobs.AnalysisValueCollection>> OriginalSiteAnalysisByIngredientBySite { get; }

    /// <summary>
    /// Only stores dependencies and creates empty collections; nothing is loaded until
    /// InitializeIngredientOverlays runs.
    /// </summary>
    public IngredientSiteOverlayAnalysisManager(Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity<Bestmix.Domain.DomainObjects.Ingredient> hasEntity, Bestmix.Business.SharedFunctionExecutors.BestmixSharedBusinessServices sharedBusinessServices, Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis.IngredientOverlayCalculator overlayCalculator, Bestmix.Domain.ListObjects.ListUnitSystem unitSystem, Bestmix.Domain.Helpers.ApplicationSettings applicationSettings, global::System.Collections.Generic.Dictionary<int, Bestmix.Domain.ListObjects.ListNutrient> allNutrients)
    {
      HasEntity = hasEntity;
      _bestmixSharedBusinessServices = sharedBusinessServices;
      _overlayCalculator = overlayCalculator;
      _unitSystem = unitSystem;
      _applicationSettings = applicationSettings;
      _allNutrients = allNutrients;
      IngredientSiteOverlaysLocalCache = new global::System.Collections.Generic.Dictionary<int, global::System.Collections.Generic.Dictionary<int, Bestmix.Domain.DomainObjects.IngredientSiteOverlay>>();
      OriginalSiteAnalysisByIngredientBySite = new global::System.Collections.Generic.Dictionary<int, global::System.Collections.Generic.Dictionary<int, Bestmix.Domain.Blobs.AnalysisValueCollection>>();
      ChangedOverlays = new global::System.Collections.Generic.HashSet<string>();
    }

    private void ResetChangedOverlays()
    {
      ChangedOverlays.Clear();
    }

    public async global::System.Threading.Tasks.Task InitializeIngredientOverlays(Norrorel.Framework.ListObjects.IListObjectWithCodeDesc site)
    {
      SelectedOverlayListObject = site;
      // A null site leaves only the general site; otherwise the general site is paired with the
      // chosen one. For example, site 12 gives {-1, 12}.
      SitesSelectedForEdit = site?.Id != null ? [-1, site.Id] : [-1];
      _nutrientIds = global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Select(_allNutrients, n => n.Key));
      // One display formatter per nutrient, taken from the unit system and keyed by nutrient id.
      _nutrientDisplayFormatters =
        global::System.Linq.Enumerable.ToDictionary(global::System.Linq.Enumerable.Select(_nutrientIds, n => new
          {
            NutrientId = n,
            Formatter = _unitSystem.GetFormatter(n)
          }),
          v => v.NutrientId,
          v => v.Formatter);
      // Passing the private parameterless overload runs the full path: permissions and parent map
      // first, then the cache.
      await Initialize(InitializeIngredientOverlays);
    }

    /// <summary>
    /// Reloads the cache for the already selected site. Permissions and the parent map are kept
    /// from the last full initialization. Nothing happens when no site is selected.
    /// </summary>
    public async global::System.Threading.Tasks.Task RefreshCachedIngredientOverlays()
    {
      if (SelectedOverlayListObject != null)
      {
        SitesSelectedForEdit = [-1, SelectedOverlayListObject.Id];
        await Initialize(RefreshLocalOverlayCaches);
      }
    }

    /// <summary>
    /// Completes at once without touching the cache.
    /// </summary>
    public global::System.Threading.Tasks.Task UpdateCachedIngredientOverlays()
    {
      return global::System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Clearing the change set and cache before the callback keeps stale overlays and flags from
    /// surviving a reload. Afterwards the current overlay is the cached one for the selected site,
    /// or for site -1 when none is selected. Its analysis is cloned into the snapshot that
    /// RevertChanges uses.
    /// </summary>
    private async global::System.Threading.Tasks.Task Initialize(System.Func<System.Threading.Tasks.Task> initializeCallback)
    {
      ChangedOverlays.Clear();
      IngredientSiteOverlaysLocalCache.Clear();
      CurrentOverlay = null;
      await initializeCallback();
      CurrentOverlay = IngredientSiteOverlaysLocalCache
        .GetValueForKey(Ingredient.Id)
        .GetValueForKey(SelectedOverlayListObject?.Id ?? -1);
      // Replaces the whole per-ingredient entry, so only the current site's snapshot is kept.
      OriginalSiteAnalysisByIngredientBySite[Ingredient.Id] = new Dictionary<int, AnalysisValueCollection>
      {
        {
          CurrentOverlay.SiteId, CurrentOverlay.Analysis.Clone()
        }
      };
    }

    public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<Bestmix.Domain.Dtos.AnalysisOverlay.AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(Norrorel.Framework.ListObjects.IListObjectWithCodeDesc site)
    {
      // Compared by reference, so a different object for the same site still triggers a full
      // reinitialization.
      if (!ReferenceEquals(SelectedOverlayListObject, site))
      {
        await InitializeIngredientOverlays(site);
      }

      return GetIngredientSiteOverlayAnalysisRows();
    }

    public async global::System.Threading.Tasks.Task<global::System.Collections.Generic.List<Bestmix.Domain.Dtos.AnalysisOverlay.AnalysisOverlayRow>> OnAfterEntityRefresh()
    {
      // Full reload for the same site. The following call then sees the same reference and only
      // builds rows.
      await InitializeIngredientOverlays(SelectedOverlayListObject);
      return await GetIngredientOverlayAnalysisRows(SelectedOverlayListObject);
    }

    public global::System.Collections.Generic.List<Norrorel.Framework.ListObjects.IListObjectWithCodeDesc> GetAllowedListObjects()
    {
      // Reads sites from the cache, so RefreshLocalOverlayCaches must have filled it first.
      var sites = IngredientSiteOverlaysLocalCache
        .GetValueForKey(Ingredient.Id)
        .Select(ovl => ovl.Value.Site)
        .ToList();

      // With no selected site, only the general site is returned. Single throws unless exactly one
      // cached overlay has site -1.
      if (SelectedOverlayListObject == null)
      {
        return [sites.Single(x => x.Id == -1)];
      }

      // Branch order for the selected site comes from the calculator, with an empty list when the
      // lookup gives null.
      var sitesPerBranch = _overlayCalculator.GetSitesPerBranch().GetValueForKey(SelectedOverlayListObject.Id)?.ToList()
                           ?? [];
      sites = _bestmixSharedBusinessServices.Context.Permissions
        .FilterForGivenDomainTypeSecurityProperty(sites, BestmixDomainType.IngredientSiteOverlay, nameof(IngredientSiteOverlay.SiteId))
        .Where(s => s.HasReadPermission)
        .ToList();

      // Sorts by position in the branch list. IndexOf gives -1 for sites missing from it, so those
      // sort first: branch [5, 3, 7] with sites 7, 9, 3 yields 9, 3, 7. OrderBy is stable, so ties
      // keep cache order.
      return sites
        .OrderBy(s => sitesPerBranch.IndexOf(s.Id))
        .Cast<IListObjectWithCodeDesc>()
        .ToList();
    }

    /// <summary>
    /// Builds rows from the overlays filtered at the last cache refresh, without recomputing
    /// anything.
    /// </summary>
    private global::System.Collections.Generic.List<Bestmix.Domain.Dtos.AnalysisOverlay.AnalysisOverlayRow> GetIngredientSiteOverlayAnalysisRows()
    {
      var nutrientIds = global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Select(_allNutrients, n => n.Key));
      return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows([Ingredient.Id], nutrientIds, _overlayAnalysisValuesByIngredient, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    private async global::System.Threading.Tasks.Task InitializeIngredientOverlays()
    {
      var sites = global::System.Linq.Enumerable.ToList(_bestmixSharedBusinessServices.ListObjectCache.Get<Bestmix.Domain.ListObjects.ListSite>());
      // Only selected sites that exist as ListSite entries and pass the Update permission filter
      // end up in this set.
      _sitesSelectedForEditWithUpdatePermission = global::System.Linq.Enumerable.ToHashSet(global::System.Linq.Enumerable.Select(
        _bestmixSharedBusinessServices.Context.Permissions.FilterForGivenDomainTypeSecurityProperty(
          global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.Where(sites, s => SitesSelectedForEdit.Contains(s.Id))),
          BestmixDomainType.IngredientSiteOverlay,
          nameof(IngredientSiteOverlay.SiteId),
          EntityPermission.Update), s => s.Id));
      var hierarchy = new Hierarchy<ListSite>(sites);
      _siteIdsWithParent = new Dictionary<int, int>();
      // The general site is skipped. For every other site, First takes the first id GetParents
      // returns and throws if it returns none.
      foreach (var siteId in SitesSelectedForEdit.Where(x => x != -1))
      {
        var parent = hierarchy.GetParents(siteId, 1).First();
        _siteIdsWithParent[siteId] = parent;
      }

      // The parent map and permission set are filled before the cache, since later edits and rows
      // look them up.
      await RefreshLocalOverlayCaches();
    }

    private async global::System.Threading.Tasks.Task RefreshLocalOverlayCaches()
    {
      // Overlays are fetched for this one ingredient and for all selected sites, including the
      // general one.
      var ingredientsSiteOverlays = await _overlayCalculator.GetIngredientSiteOverlays(new List<Ingredient> { Ingredient }, SitesSelectedForEdit.ToList());

      // For general only ingredients we need to manually add a fake site to display analysis for adding extra sites
      if (SitesSelectedForEdit.Count == 1 && SitesSelectedForEdit.All(i => i == -1))
      {
        ingredientsSiteOverlays.Add(Ingredient.Id, new List<IngredientSiteOverlay>
        {
          new()
          {
            // The mock overlay uses the ingredient's own analysis as its merged analysis, so the
            // general-only screen still has values to show.
            MergedAnalysis = Ingredient.Analysis, SiteId = -1, IsMockOverlay = true, IsDummy = true
          }
        });
      }

      // Each ingredient's overlays are keyed by site id; ToDictionary throws if two overlays share
      // a site.
      ingredientsSiteOverlays.ForEach(kvp => IngredientSiteOverlaysLocalCache[kvp.Key] = kvp.Value.ToDictionary(ovl => ovl.SiteId));

      // Must follow the cache fill above, because GetAllowedListObjects reads the cache.
      var allowedSites = GetAllowedListObjects().ToHashSet();
      _allowedSites = allowedSites;

      var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientSiteOverlay>>();
      ingredientsSiteOverlays.ForEach(kvp =>
      {
        // The general overlay is always kept; other overlays are kept only when their site is in
        // allowedSites.
        overlayAnalysisValuesByIngredientForEdit[kvp.Key] = kvp.Value
          .Where(ovl => ovl.SiteId == -1 || allowedSites.Contains(ovl.Site))
          .ToList();
      });

      _overlayAnalysisValuesByIngredient = overlayAnalysisValuesByIngredientForEdit;
    }

    public async global::System.Threading.Tasks.Task<global::Bestmix.Domain.Dtos.Equations.IngredientEquationResultWrapper> ExecuteEquation(int? alternativeEquationId, global::System.Boolean simulation)
    {
      // Runs the equation on the current overlay only. SingleOrDefault gives null when no equation
      // id resolves.
      return (await ExecuteEquation([CurrentOverlay], alternativeEquationId, simulation)).SingleOrDefault();
    }

    private async Task<List<IngredientEquationResultWrapper>> ExecuteEquation(List<IngredientOverlay> overlays, int? alternativeEquationId, bool simulation)
    {
      var results = new List<IngredientEquationResultWrapper>();

      // Parameters and coefficient sets are cached before the equation itself is loaded.
      await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Parameter>(false);
      await _bestmixSharedBusinessServices.DomainObjectCache.Cache<CoefficientSet>(false);

      // An alternative id overrides the ingredient's equation. When both are null, no overlay is
      // processed and the list comes back empty.
      var equationId = alternativeEquationId ?? Ingredient.EquationId;
      if (equationId != null)
      {
        var equation = await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Equation>(equationId.Value, true);
        foreach (var overlay in overlays)
        {
          // The variable named ingredientId holds the parent site id. The overlay cached at that
          // parent supplies the merged analysis the equation starts from, so site 12 with parent 4
          // uses the overlay at site 4.
          var ingredientId = _siteIdsWithParent.GetValueForKey(overlay.SiteId);
          var mergedOverlay = IngredientSiteOverlaysLocalCache.GetValueForKey(Ingredient.Id).GetValueForKey(ingredientId);
          var result = (IngredientEquationResultWrapper)await _overlayCalculator.ExecuteEquation(overlay, mergedOverlay.MergedAnalysis, equation, Ingredient, simulation);
          // A simulation leaves the change set alone, so it never makes HasPendingChanges true.
          if (!simulation)
          {
            ChangedOverlays.Add(overlay.DomainKey);
          }

          results.Add(result);
        }
      }

      return results;
    }

    /// <summary>
    /// nutrientIds maps nutrient id to a new value, which may be null. Values are written into the
    /// current overlay against its parent's merged analysis, then every cached overlay of the
    /// ingredient is recomputed.
    /// </summary>
    public global::System.Collections.Generic.List<Bestmix.Domain.Dtos.AnalysisOverlay.AnalysisOverlayRow> SetNutrientValuesForIngredientOverlay(global::System.Collections.Generic.Dictionary<global::System.Int32, global::System.Nullable<global::System.Double>> nutrientIds, global::System.String analysisBaseName)
    {
      var overlay = IngredientSiteOverlaysLocalCache.GetValueForKey(Ingredient.Id);
      var currentOverlay = CurrentOverlay;
      var ingredientId = _siteIdsWithParent.GetValueForKey(currentOverlay.SiteId);
      var mergedAnalysis = overlay.GetValueForKey(ingredientId);
      _overlayCalculator.SetNutrientValuesForIngredientAnalysisOverlay(currentOverlay, mergedAnalysis.MergedAnalysis, nutrientIds, analysisBaseName);
      _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(Ingredient, overlay.Values.ToList());
      ChangedOverlays.Add(currentOverlay.DomainKey);

      var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientSiteOverlay>>();
      // Same filter as at cache refresh, using _allowedSites from the last refresh.
      overlayAnalysisValuesByIngredientForEdit[Ingredient.Id] = overlay.Values.Where(ovl => ovl.SiteId == -1 || _allowedSites.Contains(ovl.Site)).ToList();
      return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows([Ingredient.Id], _nutrientIds, overlayAnalysisValuesByIngredientForEdit, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    /// <summary>
    /// Recomputes all cached overlays, for example after the ingredient's own analysis changed,
    /// without marking any overlay as changed.
    /// </summary>
    public List<AnalysisOverlayRow> OnIngredientAnalysisChanged()
    {
      var overlay = IngredientSiteOverlaysLocalCache.GetValueForKey(Ingredient.Id);
      _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(Ingredient, overlay.Values.ToList());
      var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientSiteOverlay>>();
      overlayAnalysisValuesByIngredientForEdit[Ingredient.Id] = overlay.Values.Where(ovl => ovl.SiteId == -1 || _allowedSites.Contains(ovl.Site)).ToList();
      return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows([Ingredient.Id], _nutrientIds, overlayAnalysisValuesByIngredientForEdit, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    public List<AnalysisOverlayRow> ResetOverlayValues()
    {
      var overlay = CurrentOverlay;
      // Returns an empty list instead of rows when no overlay is current or the current overlay is
      // general.
      if (overlay == null || overlay.SiteId == -1)
      {
        return [];
      }

      // Clearing comes before recomputation, so the recalculated values start from the emptied
      // analysis.
      ResetOverlaysCore([CurrentOverlay]);

      var overlaysDictionary = IngredientSiteOverlaysLocalCache.GetValueForKey(Ingredient.Id);
      // Recalculated over all site branches, as after edits and reverts.
      _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(Ingredient, overlaysDictionary.Values.ToList());

      var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientSiteOverlay>>();
      overlayAnalysisValuesByIngredientForEdit[Ingredient.Id] = overlaysDictionary.Values.Where(ovl => ovl.SiteId == -1 || _allowedSites.Contains(ovl.Site)).ToList();

      return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows([Ingredient.Id], _nutrientIds, overlayAnalysisValuesByIngredientForEdit, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    private void ResetOverlaysCore(List<IngredientOverlay> overlays)
    {
      // Only overlays on updatable, non-general sites are cleared and marked. Others stay as they
      // are, although rows are still rebuilt.
      overlays
        .Where(ovl => _sitesSelectedForEditWithUpdatePermission.Contains(ovl.SiteId) && ovl.SiteId != -1)
        .ToList()
        .ForEach(ovl =>
        {
          ovl.Analysis.Clear();
          ChangedOverlays.Add(ovl.DomainKey);
        });
    }

    public List<AnalysisOverlayRow> RevertChanges()
    {
      // Restores a clone of the snapshot, so the snapshot remains available for another revert. A
      // snapshot exists only for the site that was current at the last Initialize.
      CurrentOverlay.Analysis = OriginalSiteAnalysisByIngredientBySite[CurrentOverlay.IngredientId][CurrentOverlay.SiteId].Clone();
      var overlaysDictionary = IngredientSiteOverlaysLocalCache.GetValueForKey(Ingredient.Id);
      _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(Ingredient, overlaysDictionary.Values.ToList());

      var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientSiteOverlay>>();
      overlayAnalysisValuesByIngredientForEdit[Ingredient.Id] = overlaysDictionary.Values.Where(ovl => ovl.SiteId == -1 || _allowedSites.Contains(ovl.Site)).ToList();

      // The whole change set is cleared, which also drops flags set by equation runs on the
      // current overlay.
      ResetChangedOverlays();

      return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows([Ingredient.Id], _nutrientIds, overlayAnalysisValuesByIngredientForEdit, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    public async global::System.Threading.Tasks.Task<global::System.Boolean> SaveChanges(Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase origin, Norrorel.Framework.DomainObjects.Dtos.AuditTrailReasonForChange reasonForChange, System.Boolean askReasonForChange = true)
    {
      // Returns true when nothing is pending or the save ran. It returns false only when the
      // reason dialog is cancelled; nothing is saved then and changes stay pending.
      if (!HasPendingChanges)
      {
        return true;
      }

      string reason = null;
      // A reason is used only when both audit settings are on; otherwise it stays null. With
      // askReasonForChange false, the reason already held in reasonForChange is taken without a
      // dialog.
      if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
      {
        if (askReasonForChange)
        {
          var dialog = new ReasonForChangeViewModel(reasonForChange, null);
          if (!(await origin.DialogProvider.ShowDialog(dialog, origin)))
          {
            return false;
          }
        }

        reason = reasonForChange.ReasonForChange;
      }

      // Only the current overlay is handed on, matching the edits, which all target it.
      await SaveChangedOverlays([CurrentOverlay], reason);
      return true;
    }

    private async global::System.Threading.Tasks.Task SaveChangedOverlays(List<IngredientOverlay> changedOverlays, string reasonForChange)
    {
      // Filter out new overlays without analysis values
      changedOverlays = changedOverlays
        .Where(ovl => ovl.IsNotNew || ovl.Analysis.Any())
        .ToList();

      // Overlays go to the server in chunks built by ChunkList(100), one
      // BatchSaveIngredientSiteOverlays call per chunk. Each call carries the chunk as JSON plus
      // the reason string.
      var chunks = global::System.Linq.Enumerable.ToList(changedOverlays.ChunkList(100));
      foreach (var chunk in chunks)
      {
        await _bestmixSharedBusinessServices.ExecuteFunction(
          ApiFunction.BatchSaveIngredientSiteOverlays,
          new IngredientSiteOverlay(),
          new FunctionArgument()
            .WithJsonObject(chunk)
            .WithString(reasonForChange));
      }

      // After saving a new overlay, a full reinitialization reloads the cache and snapshot from
      // the calculator. Otherwise only the change set is cleared and the cached objects stay as
      // edited.
      if (changedOverlays.Any(ovl => ovl.IsNew))
      {
        await InitializeIngredientOverlays(SelectedOverlayListObject);
      }
      else
      {
        ResetChangedOverlays();
      }
    }

    // Members of the overlay analysis before the performance revision; this manager serves the revised
    // screens only, so they are not supported here.
    private const string OutOfUse = "Out of use after performance revision.";

    /// <summary>
    /// Each of these explicit IManageOverlaysData members throws NotSupportedException when called
    /// through the interface.
    /// </summary>
    Task Bestmix.Frontend.ViewModels.Interfaces.IManageOverlaysData.InitializeSiteOverlayAnalysis(IListObjectWithCodeDesc site, Ingredient entity) => throw new NotSupportedException(OutOfUse);

    Task Bestmix.Frontend.ViewModels.Interfaces.IManageOverlaysData.UpdateOverlayValues() => throw new NotSupportedException(OutOfUse);

    void Bestmix.Frontend.ViewModels.Interfaces.IManageOverlaysData.UpdateCalculatedValues() => throw new NotSupportedException(OutOfUse);

    Task<List<ListSite>> Bestmix.Frontend.ViewModels.Interfaces.IManageOverlaysData.GetOverlayListSites() => throw new NotSupportedException(OutOfUse);

    Task Bestmix.Frontend.ViewModels.Interfaces.IManageOverlaysData.RefreshAnalysis(Ingredient ingredient) => throw new NotSupportedException(OutOfUse);

    Task Bestmix.Frontend.ViewModels.Interfaces.IManageOverlaysData.CloseCurrentIngredientOverlay() => throw new NotSupportedException(OutOfUse);
  }
}
