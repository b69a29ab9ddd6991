/*
 * Manages the per-site analysis overlay for one ingredient and turns it into a grid of nutrient
 * values with one column per overlay level. InitializeSiteOverlayAnalysis fixes the call order. It
 * first loads the sites the user may read, then the sites the user may create on, then the
 * nutrients not blocked by security. Only after that does it open or create the overlay for the
 * chosen site. For a real site the overlay is opened or created on the server, and the server
 * recalculates the parent levels. Without a site, a local mock overlay with a single level is
 * built from the ingredient's own analysis. HydrateCurrentOverlayValues then builds one row per
 * nutrient with one display slot per level, and UpdateOverlayValues fills those slots and their
 * read-only flags from each level's analysis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Holds shared state between calls: the selected site, the current overlay and its levels, the
/// nutrient rows, and snapshots used to undo edits.
/// </summary>
[Obsolete("Replaced with IngredientSiteOverlayAnalysisManager. This class will be removed in nearby future.")]
public class SiteOverlayAnalysisManager : IManageOverlaysData
{
    #region Private
    private readonly INorrorelApiClient _apiClient;
    private readonly PermissionSet _permissions;
    private readonly WorkingDataSet _wds;

    /// <summary>
    /// Two doubles count as different only when they differ by more than this. For example, 5.0 and
    /// 5.00000005 are treated as equal.
    /// </summary>
    private const double _tolerance = 0.0000001;
    /// <summary>
    /// Null or a value of zero or less means no real site, and CreateOrOpenOverlay then builds a
    /// mock overlay.
    /// </summary>
    private int? _siteId;
    private Ingredient _ingredient;
    private List<ListSite> _overlayListSites;
    /// <summary>
    /// Site ids that the permission filter allows for creating overlays. UpdateOverlayValues uses
    /// them to decide which levels are writable.
    /// </summary>
    private List<int> _overlayEntityIdsWithUpdateRights;
    /// <summary>
    /// Nutrients not blocked by security. HydrateCurrentOverlayValues uses them to add a row for
    /// each nutrient that has no value yet.
    /// </summary>
    private List<ListNutrient> _subEntities;

    #endregion

    #region Public

    public IListObjectWithCodeDesc SelectedOverlayListObject { get; private set; }

    /// <summary>
    /// Counts the levels of the current overlay. It matches the number of display slots each row
    /// gets in HydrateCurrentOverlayValues.
    /// </summary>
    public int OverlayLevels => Overlays.Count;

    public IngredientOverlay CurrentOverlay { get; private set; }

    public bool IsOverlayInitialized { get; private set; }

    public AnalysisValueCollection OriginalSiteAnalysis { get; private set; }

    public AnalysisValueCollection OriginalSiteAnalysisChanges { get; private set; }
    #endregion
    #region Public Properties
    public bool HasGeneralOnly { get; }

    public HashSet<int> AllEntitiesFromHierarchy { get; }

    #endregion

    public bool HasPendingChanges { get; }

    public List<IngredientOverlay> Overlays { get; private set; }
    public NorrorelObservableCollection<OverlayAnalysisValue> OverlayValues { get; private set; }
    public HashSet<int> UnauthorizedOverlayLevels { get; private set; }

    public SiteOverlayAnalysisManager(Ingredient ingredient, INorrorelApiClient apiClient, INorrorelClientContext clientContext)
    {
        _ingredient = ingredient;
        _apiClient = apiClient;
        // With no client context, every permission check runs against an unauthorized set.
        _permissions = clientContext?.Permissions ?? PermissionSet.Unauthorized;
        _wds = new WorkingDataSet(clientContext);
    }

    public async Task InitializeSiteOverlayAnalysis(IListObjectWithCodeDesc site, Ingredient entity)
    {
        // The order matters here. The create-rights filter reads _overlayListSites, and the row
        // building reads _subEntities, so both must be filled before the overlay rows are loaded.
        await GetOverlayListSites();
        GetOverlayEntityWithUpdateRights();
        await FillSubEntities();
        await GetIngredientOverlayAnalysisRows(site);
        IsOverlayInitialized = true;
    }

    public async Task RefreshAnalysis(Ingredient ingredient)
    {
        // Replaces the ingredient so that the overlay's first level is refreshed from the new
        // analysis, then reloads the rows for the site that is already selected.
        _ingredient = ingredient;
        await GetIngredientOverlayAnalysisRows(SelectedOverlayListObject);
    }

    /// <summary>
    /// Gives each newly initialized overlay a negative temporary id: -1, then -2, and so on.
    /// Negative values cannot clash with the positive ids of saved records.
    /// </summary>
    private int _newIdCounter = -1;
    /// <summary>
    /// The result is an empty list; callers read the outcome from OverlayValues, Overlays and
    /// CurrentOverlay. The steps must run in this order: Overlays is set first, then the rows are
    /// sized to it, then the slots are filled by level.
    /// </summary>
    public async Task<List<AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(IListObjectWithCodeDesc site)
    {
        SelectedOverlayListObject = site;
        _siteId = site?.Id;
        OverlayValues ??= new NorrorelObservableCollection<OverlayAnalysisValue>();

        await CreateOrOpenOverlay();
        HydrateCurrentOverlayValues();
        await UpdateOverlayValues();

        // Snapshots the last level's analysis and the overlay's own analysis, so that
        // RevertChanges can return to the state right after this load.
        OriginalSiteAnalysis = CurrentOverlay.OverlayAnalysisValues.Last().Analysis.Clone();
        OriginalSiteAnalysisChanges = CurrentOverlay.Analysis.Clone();

        return new List<AnalysisOverlayRow>();
    }

    public async Task<List<ListSite>> GetOverlayListSites()
    {
        var overlayEntityDomainType = NorrorelDomainType.GetByType<IngredientSiteOverlay>();
        // The server-side filter asks only for sites flagged readable, and the client filter below
        // also checks Read permission on the overlay type's SiteId property.
        var apiFilter = new ApiFilter() { ["HasReadPermission"] = true.ToString() };

        var allListSites = (await _apiClient.GetListObjects<ListSite>(apiFilter)).ToList();
        _overlayListSites = _permissions.FilterForGivenDomainTypeSecurityProperty(allListSites,
            overlayEntityDomainType, "SiteId", mandatoryPermission: EntityPermission.Read);

        return _overlayListSites;
    }

    private void GetOverlayEntityWithUpdateRights()
    {
        var overlayEntityDomainType = NorrorelDomainType.GetByType<IngredientSiteOverlay>();
        // Filters the readable sites again, this time requiring Create permission. The result is
        // therefore a subset of _overlayListSites.
        var editableOverlays = _permissions.FilterForGivenDomainTypeSecurityProperty(_overlayListSites
            , overlayEntityDomainType, "SiteId", mandatoryPermission: EntityPermission.Create);

        _overlayEntityIdsWithUpdateRights = editableOverlays.Select(x => x.Id).ToList();
    }

    private async Task FillSubEntities()
    {
        var allNutrients = await _apiClient.GetListObjects<ListNutrient>();
        _subEntities = allNutrients.Where(n => !n.BlockedBySecurity).ToList();
    }

    private async Task CreateOrOpenOverlay()
    {
        // Only a positive site id leads to a server overlay. Null, zero or negative ids fall
        // through to the mock overlay in the else branch.
        if (_siteId.HasValue && (int)_siteId > 0)
        {
            // This object only carries the domain key: the ingredient, the constant for all
            // customers, and the site. It is used to look up an existing overlay or to seed a new
            // one.
            var dummyIngredientOverlay = new IngredientSiteOverlay()
            {
                IngredientId = _ingredient.Id
                ,
                CustomerId = AllowedListObjectConstants
                    .AllCustomersAndSitesConstantMinusOne
                ,
                SiteId = _siteId.Value
                ,
            };

            var domainKey = new NorrorelDomainKey(dummyIngredientOverlay);
            var overlayExists = await _apiClient.ExecuteFunction(ApiFunction.GetIngredientOverlayIdByDomainKey, new IngredientSiteOverlay(),
                    new global::Norrorel.Framework.Core.FunctionArgument().WithJsonObject(domainKey).WithString(dummyIngredientOverlay
                        .GetMappedDomainType().Name));

            var overlayId = overlayExists.Result.Json.FromJson<int?>();
            // A null id means the server has no overlay for this key yet, so one is created.
            // Otherwise the existing one is opened by id.
            if (overlayId == null)
            {
                var customFunctionArgument = new SiteCustomerOverlayValueArg(dummyIngredientOverlay.IngredientId
                    ,
                    AllowedListObjectConstants.AllCustomersAndSitesConstantMinusOne
                    , dummyIngredientOverlay.SiteId, _newIdCounter--);

                var variableObj = new ApiFunctionWithArgument(ApiFunction.InitializeIngredientOverlay
                    ,
                    customFunctionArgument);

                // Without Update permission on the key object, the initialize call is chained with
                // SetIsDummy(true) in the same request. With Update permission, the initialize
                // call is sent alone.
                var colls = _permissions.HasDataPermission(dummyIngredientOverlay,
                    EntityPermission.Update)
                    ?
                    new ApiFunctionWithArgumentCollection(variableObj)
                    :
                    new ApiFunctionWithArgumentCollection(variableObj
                        , new ApiFunctionWithArgument(NorrorelApiFunction.SetIsDummy,
                            new global::Norrorel.Framework.Core.FunctionArgument().WithBool(true)));

                var functionArgument = colls.ComposeChainedFunctionArgument();
                CurrentOverlay = await _apiClient.Create<IngredientSiteOverlay>(functionArgument);
            }
            else
            {
                CurrentOverlay = await _apiClient.Open<IngredientSiteOverlay>((int)overlayId);
            }

            //make sure values are up to date
            CurrentOverlay.OverlayAnalysisValues.First().Analysis = _ingredient.Analysis;
            // After the first level's analysis is set to the ingredient's current analysis, the
            // server recalculates the parent levels from it. UpdateCalculatedValues then copies
            // the calculated nutrients into the overlay's own analysis.
            var analysisCustomFunctionArgument = new IngredientAnalysisValuesArg(_ingredient.Analysis);

            await _apiClient.ExecuteFunction(ApiFunction.CalculateIngredientParentOverlays, CurrentOverlay, analysisCustomFunctionArgument);
            UpdateCalculatedValues();

        }
        else
        {
            // The mock overlay uses site id -1 and has one level that holds the ingredient
            // analysis. IsGeneralOverlay is therefore true for it, and
            // CloseCurrentIngredientOverlay does not send it to the server.
            CurrentOverlay = new IngredientSiteOverlay()
            {
                Analysis = _ingredient.Analysis,
                SiteId = -1,
                IsMockOverlay = true,
            };
            CurrentOverlay.OverlayAnalysisValues.Add(new IngredientSiteOverlay()
            {
                Analysis = _ingredient.Analysis,
                SiteId = -1,
                IsMockOverlay = true
            });
        }

        // Each entry of OverlayAnalysisValues is one level, and level 0 is the first. All later
        // per-level indexing depends on this list.
        Overlays = CurrentOverlay.OverlayAnalysisValues.ToList();
    }
    public List<AnalysisOverlayRow> RevertChanges()
    {
        // Restores the last level and the overlay analysis from the snapshots taken in
        // GetIngredientOverlayAnalysisRows, then rebuilds the rows and the slot values.
        CurrentOverlay.OverlayAnalysisValues.Last().Analysis = OriginalSiteAnalysis.Clone();
        CurrentOverlay.Analysis = OriginalSiteAnalysisChanges.Clone();

        HydrateCurrentOverlayValues();
        UpdateOverlayValues();

        return new List<AnalysisOverlayRow>();
    }

    public Task UpdateOverlayValues()
    {
        // Walks the levels in order. Level is the index into each row's display slot lists, so it
        // must advance for every overlay, including unauthorized ones.
        UnauthorizedOverlayLevels = new HashSet<int>();
        var level = 0;
        foreach (var overlay in Overlays)
        {
            // A level is hidden only when both the data permission check and the site's own read
            // flag deny it. Its slots then keep their empty defaults.
            if (_permissions.HasDataPermission(overlay, EntityPermission.Read) == false &&
                overlay.Site.HasReadPermission == false)
            {
                UnauthorizedOverlayLevels.Add(level++);
                continue;
            }

            var hasWritePermissionForLevel = true;
            // Levels on the all-customers-and-sites constant stay writable. Any other level is
            // writable only if its site is in the create-rights list.
            if (overlay.SiteId != AllowedListObjectConstants.AllCustomersAndSitesConstantMinusOne)
                hasWritePermissionForLevel = _overlayEntityIdsWithUpdateRights.Contains(overlay.SiteId);

            // Only the first and the last level can be edited. With three levels, for example,
            // level 1 is read-only whatever the permissions say.
            var isReadOnlyLevelOverlay = level != 0 && level != Overlays.Count - 1;
            var valueForOverlayAndNutrient = overlay.Analysis.ToDictionary(x => x.NutrientId);

            foreach (var overlayValue in OverlayValues)
            {
                var nutrient = overlayValue.Nutrient;
                // Sums and ratios without an expression are derived values, so they are always
                // shown read-only.
                var isInternalReadOnly =
                    nutrient.IsSum || (nutrient.IsRatio && (!nutrient.HasExpression));

                AnalysisValue analysisValue;

                if (valueForOverlayAndNutrient.ContainsKey(overlayValue.NutrientId))
                {
                    analysisValue = valueForOverlayAndNutrient[overlayValue.NutrientId];
                    // A value that already exists is marked read-only if it is a sum, a ratio
                    // without an expression, or on a level the user may not write. A placeholder
                    // takes the same rules.
                    analysisValue.IsReadOnlyFE = isInternalReadOnly || !hasWritePermissionForLevel;
                }
                else
                {
                    analysisValue = new AnalysisValue()
                    {
                        DisplayValueOnProduct = new(),
                        IsReadOnlyFE = isInternalReadOnly || !hasWritePermissionForLevel,
                        NutrientId = overlayValue.NutrientId
                    };
                }

                overlayValue.AnalysisMethodDescription = analysisValue.AnalysisMethodDescription;

                // The product and dry-matter slots for this level get the same value, persistence,
                // mode and read-only data from the level's analysis value.
                overlayValue.DisplayValuesOnProduct[level].Value = analysisValue.DisplayValueOnProduct.Value;
                overlayValue.DisplayValuesOnProduct[level].ActualPersistedValue = analysisValue.DisplayValueOnProduct.ActualPersistedValue;
                overlayValue.DisplayValuesOnProduct[level].IsActuallyPersistedInDatabase = analysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase;
                overlayValue.DisplayValuesOnProduct[level].OverlayMode = analysisValue.DisplayValueOnProduct.OverlayMode;
                overlayValue.DisplayValuesOnProduct[level].IsOnDryMatterValue = analysisValue.DisplayValueOnProduct.IsOnDryMatterValue;
                overlayValue.DisplayValuesOnProduct[level].IsReadonly = isReadOnlyLevelOverlay || analysisValue.IsReadOnlyFE;

                overlayValue.DisplayValuesOnDryMatter[level].Value = analysisValue.DisplayValueOnDryMatter.Value;
                overlayValue.DisplayValuesOnDryMatter[level].ActualPersistedValue = analysisValue.DisplayValueOnDryMatter.ActualPersistedValue;
                overlayValue.DisplayValuesOnDryMatter[level].IsActuallyPersistedInDatabase = analysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase;
                overlayValue.DisplayValuesOnDryMatter[level].OverlayMode = analysisValue.DisplayValueOnDryMatter.OverlayMode;
                overlayValue.DisplayValuesOnDryMatter[level].IsOnDryMatterValue = analysisValue.DisplayValueOnDryMatter.IsOnDryMatterValue;
                overlayValue.DisplayValuesOnDryMatter[level].IsReadonly = isReadOnlyLevelOverlay || analysisValue.IsReadOnlyFE;

                overlayValue.NotifyOfPropertyChange(nameof(SiteOverlayAnalysisManager.UpdateOverlayValues)); ///hack to notify cell we recomputed readonly
            }

            level++;
        }

        return Task.CompletedTask;
    }

    public void UpdateCalculatedValues()
    {
        // Takes the level whose domain key matches the overlay itself. First throws if there is no
        // such level.
        var overlayAnalysis = CurrentOverlay.OverlayAnalysisValues.First(x => x.DomainKey == CurrentOverlay.DomainKey).Analysis;
        // Keeps the non-quantitative nutrients that come from the overlay and have a real number,
        // meaning not null, NaN or infinity. They are keyed by nutrient id.
        var overlayCalculatedNutrients = overlayAnalysis
            .Where(x => x.PersistedValue.IsNotNullNaNOrInfinity() && IsCalculatedNutrient(x) && x.IsNutrientComingFromOverLay)
            .ToDictionary(x => x.NutrientId);

        // Calculated nutrients that the level no longer supplies are removed from the overlay
        // analysis. This keeps the two in step.
        CurrentOverlay.Analysis.RemoveAll(x => IsCalculatedNutrient(x)
            && !overlayCalculatedNutrients.ContainsKey(x.NutrientId));

        overlayCalculatedNutrients.ForEach(x =>
        {
            var nutrientId = x.Key;
            var overlayCalcValue = x.Value;
            AnalysisValue relevantAnalysisValue;
            // A calculated nutrient that is missing from the overlay analysis is added as a copy
            // and needs no compare.
            if (CurrentOverlay.Analysis.TryGetByNutrientId(nutrientId, out relevantAnalysisValue) == false) //initialize value
            {
                CurrentOverlay.Analysis.Add(overlayCalcValue.Clone());
                return;
            }

            var analysisValue = CurrentOverlay.Analysis.GetByNutrientId(nutrientId);
            // The value is overwritten only when both the product value and the dry-matter value
            // differ beyond the tolerance and both are non-null. If either one matches or is null,
            // the existing value is kept.
            if (IsBeyondTolerance(analysisValue.DisplayValueOnProduct.Value, overlayCalcValue.DisplayValueOnProduct.Value) &&
                IsBeyondTolerance(analysisValue.DisplayValueOnDryMatter.Value, overlayCalcValue.DisplayValueOnDryMatter.Value))
            {
                analysisValue.DisplayValueOnProduct.Value = overlayCalcValue.DisplayValueOnProduct.Value;
                analysisValue.DisplayValueOnProduct.ActualPersistedValue = overlayCalcValue.DisplayValueOnProduct.ActualPersistedValue;
                analysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase = overlayCalcValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase;
                analysisValue.DisplayValueOnProduct.IsOnDryMatterValue = overlayCalcValue.DisplayValueOnProduct.IsOnDryMatterValue;
                analysisValue.DisplayValueOnProduct.OverlayMode = overlayCalcValue.DisplayValueOnProduct.OverlayMode;

                analysisValue.DisplayValueOnDryMatter.Value = overlayCalcValue.DisplayValueOnDryMatter.Value;
                analysisValue.DisplayValueOnDryMatter.ActualPersistedValue = overlayCalcValue.DisplayValueOnDryMatter.ActualPersistedValue;
                analysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase = overlayCalcValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase;
                analysisValue.DisplayValueOnDryMatter.IsOnDryMatterValue = overlayCalcValue.DisplayValueOnDryMatter.IsOnDryMatterValue;
                analysisValue.DisplayValueOnDryMatter.OverlayMode = overlayCalcValue.DisplayValueOnDryMatter.OverlayMode;
            }
        });
    }

    private static bool IsBeyondTolerance(double? currentValue, double? newValue)
    {
        // Returns false when either value is null. For example, 1.0 and 1.0000002 differ by 2e-7,
        // which is above 1e-7, so this returns true.
        return currentValue.HasValue && newValue.HasValue && Math.Abs(currentValue.Value - newValue.Value) > _tolerance;
    }

    public void HydrateCurrentOverlayValues()
    {
        // Nutrients blocked by security are left out of the rows, and their ids are excluded from
        // the set used to find gaps.
        var analysisValues = new AnalysisValueCollection(CurrentOverlay.Analysis.Where(a => a.Nutrient.BlockedBySecurity == false));
        var nutrientsFromValues = CurrentOverlay.Analysis.Where(a => a.Nutrient.BlockedBySecurity == false).Select(x => x.NutrientId).ToHashSet();

        var unitSystemId = _wds.UnitSystemId;
        // With no unit system the rows are left as they were. The slot lists then keep whatever
        // size they had before.
        if (unitSystemId.HasValue)
        {
            // make sure all analysis values are there so that all nutrients can be shown in the overlay
            foreach (var subEntity in _subEntities)
            {
                // HashSet.Add returns false for ids that are already present, so each allowed
                // nutrient gets exactly one row. A new row here is an empty placeholder value.
                if (nutrientsFromValues.Add(subEntity.Id))
                    analysisValues.Add(new AnalysisValue
                    {
                        NutrientId = subEntity.Id,
                    });
            }

            // Rows appear in ascending nutrient id order, whatever order the overlay analysis had.
            OrderByNutrient(analysisValues);

            OverlayValues.RemoveAll();
            OverlayValues.AddRange(analysisValues.Select(x =>
            {
                var overlayValue = new OverlayAnalysisValue { NutrientId = x.NutrientId, UnitSystemId = unitSystemId.Value };
                // Each row gets one product slot and one dry-matter slot per level.
                // UpdateOverlayValues indexes these slots by level.
                overlayValue.DisplayValuesOnProduct.AddRange(Overlays.Select(y => new AnalysisDisplayValue()));
                overlayValue.DisplayValuesOnDryMatter.AddRange(Overlays.Select(y => new AnalysisDisplayValue()));
                return overlayValue;
            }));
        }
    }

    public async Task CloseCurrentIngredientOverlay()
    {
        // General and mock overlays, and the case with no overlay at all, are never closed on the
        // server.
        if (IsGeneralOverlay == true)
            return;

        await _apiClient.Close(CurrentOverlay);
    }

    private bool IsGeneralOverlay => CurrentOverlay == null || CurrentOverlay.SiteId == AllowedListObjectConstants.AllCustomersAndSitesConstantMinusOne;

    private void OrderByNutrient(AnalysisValueCollection coll)
    {
        if (coll == null)
            return;

        // Sorts in place: the sorted copy is taken first, and then the collection is cleared and
        // refilled. This keeps the same collection instance for callers.
        var overlayValuesSorted = coll.OrderBy(x => x.NutrientId).ToList();
        coll.Clear();
        coll.AddRange(overlayValuesSorted);
    }

    private bool IsCalculatedNutrient(AnalysisValue analysisValue)
    {
        // A nutrient counts as calculated exactly when it is not quantitative.
        return !analysisValue.Nutrient.IsQuantitative;
    }
}
