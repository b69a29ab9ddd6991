/*
 * Manages the customer-specific analysis overlays of one ingredient for an editing screen.
 * Initialization works out the selected customer and its update permissions. It then asks the
 * overlay calculator for customer and connected site overlays and fills local caches keyed by
 * ingredient id, then by customer or site id, always adding a general placeholder overlay with
 * customer id -1. Edits, resets and equation runs recalculate CurrentOverlay against a site's
 * merged analysis or the ingredient's own analysis, and record its domain key in ChangedOverlays.
 * Revert restores a snapshot taken at initialization, and SaveChanges sends the current overlay to
 * a batch save and then reloads or clears the change set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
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
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Helpers.IngredientAnalysis
{
    /// <summary>
    /// Six members of IManageOverlaysData are implemented explicitly and throw
    /// NotSupportedException; everything else works on the ingredient exposed by HasEntity.
    /// </summary>
    public class IngredientCustomerOverlayAnalysisManager : IManageOverlaysData
    {
        private readonly IngredientOverlayCalculator _overlayCalculator;
        /// <summary>
        /// Keys of _allNutrients, rebuilt on each public InitializeIngredientOverlays call; row
        /// building after edits uses this list.
        /// </summary>
        private List<int> _nutrientIds;
        private readonly Dictionary<int, ListNutrient> _allNutrients;
        private readonly ListUnitSystem _unitSystem;
        private readonly ApplicationSettings _applicationSettings;
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
        /// <summary>
        /// Customer ids requested by the last full initialization; holds zero or one id, because
        /// every caller passes a single selection or none.
        /// </summary>
        private HashSet<int> _customersSelectedForEdit;
        /// <summary>
        /// Subset of the requested customers that the list cache knows and the user may update;
        /// ResetOverlaysCore clears only overlays whose customer is in here.
        /// </summary>
        private HashSet<int> _customersSelectedForEditWithUpdatePermission;
        /// <summary>
        /// Update-permitted customer ids plus -1 for the general placeholder; passed unchanged to
        /// every row build.
        /// </summary>
        private HashSet<int> _customersAndGeneralSelectedForEditWithUpdatePermission;
        /// <summary>
        /// Customers the user may read, taken from GetAllowedCustomers during cache hydration; used
        /// to filter which overlays become rows.
        /// </summary>
        private HashSet<IListObjectWithCodeDesc> _allowedCustomers;
        /// <summary>
        /// One formatter per nutrient id, taken from the unit system when overlays are initialized.
        /// </summary>
        private Dictionary<int, NutrientDisplayFormatter> _nutrientDisplayFormatters;
        /// <summary>
        /// Overlays per ingredient id, limited to the placeholder and readable customers; source
        /// for rows built without a preceding edit.
        /// </summary>
        private Dictionary<int, List<IngredientCustomerOverlay>> _overlayAnalysisValuesByIngredient;

        public List<IngredientOverlay> Overlays { get; }
        public NorrorelObservableCollection<OverlayAnalysisValue> OverlayValues { get; }
        public int OverlayLevels { get; }
        public HashSet<int> UnauthorizedOverlayLevels { get; }

        /// <summary>
        /// Site overlays keyed by ingredient id, then by site id; supplies the merged analysis for
        /// customers whose overlay values come from a site.
        /// </summary>
        Dictionary<int, Dictionary<int, IngredientSiteOverlay>> ConnectedSiteOverlaysBySiteByIngredient { get; }
        /// <summary>
        /// Customer overlays keyed by ingredient id, then by customer id; after hydration each
        /// ingredient entry contains the -1 placeholder.
        /// </summary>
        Dictionary<int, Dictionary<int, IngredientCustomerOverlay>> IngredientCustomerOverlaysLocalCache { get; }
        /// <summary>
        /// Domain keys of overlays modified since the last load, revert or save; any entry makes
        /// HasPendingChanges true.
        /// </summary>
        HashSet<string> ChangedOverlays { get; }
        IHasEntity<Ingredient> HasEntity { get; }
        Ingredient Ingredient => HasEntity.Entity;

        /// <summary>
        /// True when the current overlay is the general placeholder that HydrateCaches inserts.
        /// </summary>
        public bool HasGeneralOnly => CurrentOverlay.CustomerId == -1;

        public IListObjectWithCodeDesc SelectedOverlayListObject { get; private set; }
        public IngredientOverlay CurrentOverlay { get; private set; }
        public bool HasPendingChanges => ChangedOverlays.Any();
        /// <summary>
        /// Site ids of the ingredient's connected site overlays, but only when the current customer
        /// takes its overlay values from a site; otherwise an empty set.
        /// </summary>
        public HashSet<int> AllEntitiesFromHierarchy => CurrentOverlay.Customer.SiteIdForOverlayValues.HasValue
            ? ConnectedSiteOverlaysBySiteByIngredient
                .GetValueForKey(Ingredient.Id)
                .Select(kvp => kvp.Key)
                .ToHashSet()
            : [];

        /// <summary>
        /// Snapshot of the current overlay's analysis, keyed by ingredient id, then customer id;
        /// each Initialize replaces the ingredient's entry with a single customer.
        /// </summary>
        private Dictionary<int, Dictionary<int, AnalysisValueCollection>> OriginalCystomerAnalysisByIngredientByCustomer { get; }

        /// <summary>
        /// Only stores dependencies and creates empty caches; nothing is loaded until
        /// InitializeIngredientOverlays runs.
        /// </summary>
        public IngredientCustomerOverlayAnalysisManager(IHasEntity<Ingredient> hasEntity,
            BestmixSharedBusinessServices sharedBusinessServices,
            IngredientOverlayCalculator overlayCalculator, ListUnitSystem unitSystem,
            ApplicationSettings applicationSettings, Dictionary<int, ListNutrient> allNutrients)
        {
            HasEntity = hasEntity;

            _bestmixSharedBusinessServices = sharedBusinessServices;
            _overlayCalculator = overlayCalculator;
            _unitSystem = unitSystem;
            _applicationSettings = applicationSettings;
            _allNutrients = allNutrients;

            ConnectedSiteOverlaysBySiteByIngredient = new Dictionary<int, Dictionary<int, IngredientSiteOverlay>>();
            IngredientCustomerOverlaysLocalCache = [];
            OriginalCystomerAnalysisByIngredientByCustomer = [];
            ChangedOverlays = [];
        }

        private void ResetChangedOverlays()
        {
            ChangedOverlays.Clear();
        }

        /// <summary>
        /// Full initialization for a selection: customer 12 yields the id list [12]; a null
        /// customer yields an empty list, so Initialize falls back to the -1 placeholder as current
        /// overlay.
        /// </summary>
        public async Task InitializeIngredientOverlays(IListObjectWithCodeDesc customer)
        {
            SelectedOverlayListObject = customer;
            var selectedCustomerIds = customer?.Id is not null ? new List<int>(1) { customer.Id } : [];
            // Nutrient ids and formatters are rebuilt here so they follow the current content of
            // the shared nutrient dictionary.
            _nutrientIds = _allNutrients.Select(n => n.Key).ToList();
            _nutrientDisplayFormatters = _nutrientIds
                .Select(n => new { NutrientId = n, Formatter = _unitSystem.GetFormatter(n) })
                .ToDictionary(v => v.NutrientId, v => v.Formatter);
            // The private overload is the callback, so permissions are recomputed before the
            // calculator is queried.
            await Initialize(selectedCustomerIds, InitializeIngredientOverlays);
        }

        /// <summary>
        /// Reloads overlays for the current selection without recomputing permissions, and discards
        /// pending changes and the current overlay; does nothing without a selection.
        /// </summary>
        public async Task RefreshCachedIngredientOverlays()
        {
            if (SelectedOverlayListObject is not null)
            {
                var customerIds = new List<int>(1) { SelectedOverlayListObject.Id };
                await Initialize(customerIds, RefreshLocalOverlayCaches);
            }
        }

        /// <summary>
        /// Passes false so CurrentOverlay and ChangedOverlays survive, because
        /// UpdateLocalOverlayCaches reads CurrentOverlay and hands it to the calculator.
        /// </summary>
        public async Task UpdateCachedIngredientOverlays()
        {
            if (SelectedOverlayListObject is not null)
            {
                var customerIds = new List<int>(1) { SelectedOverlayListObject.Id };
                await Initialize(customerIds, UpdateLocalOverlayCaches, false);
            }
        }

        /// <summary>
        /// Shared sequence: optionally clear state, run the loading callback, pick the current
        /// overlay from the refreshed cache, then snapshot its analysis for RevertChanges.
        /// </summary>
        private async Task Initialize(List<int> selectedCustomerIds,
            Func<List<int>, Task> initializeCallback, bool clearCurrentState = true)
        {
            // CurrentOverlay is null while the callback runs in this branch, so a callback that
            // reads it must be used with clearCurrentState set to false.
            if (clearCurrentState)
            {
                ChangedOverlays.Clear();
                CurrentOverlay = null;
            }

            await initializeCallback(selectedCustomerIds);

            // With no selection the key falls back to -1, which selects the placeholder inserted
            // by HydrateCaches.
            var bySiteByIngredients = IngredientCustomerOverlaysLocalCache.GetValueForKey(Ingredient.Id);
            CurrentOverlay = bySiteByIngredients.GetValueForKey(SelectedOverlayListObject?.Id ?? -1);

            // RevertChanges later restores CurrentOverlay.Analysis from a Clone of this entry, so
            // it must be taken right after the overlay is chosen.
            OriginalCystomerAnalysisByIngredientByCustomer[Ingredient.Id] = new Dictionary<int, AnalysisValueCollection>
                {{ CurrentOverlay.CustomerId, CurrentOverlay.Analysis.Clone() }};
        }

        /// <summary>
        /// The comparison is by reference on the interface type; passing the same instance reuses
        /// the caches, while a different instance triggers a full reinitialization.
        /// </summary>
        public async Task<List<AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(IListObjectWithCodeDesc customer)
        {
            if (SelectedOverlayListObject != customer)
            {
                await InitializeIngredientOverlays(customer);
            }

            return GetIngredientOverlayAnalysisRows();
        }

        /// <summary>
        /// After reinitializing, SelectedOverlayListObject is the same instance, so the row call
        /// below skips a second initialization and only builds rows.
        /// </summary>
        public async Task<List<AnalysisOverlayRow>> OnAfterEntityRefresh()
        {
            await InitializeIngredientOverlays(SelectedOverlayListObject);

            return await GetIngredientOverlayAnalysisRows(SelectedOverlayListObject);
        }

        /// <summary>
        /// Returns the readable customers followed by the connected sites of this ingredient,
        /// leaving out site id -1; without a selection only the placeholder is returned.
        /// </summary>
        public List<IListObjectWithCodeDesc> GetAllowedListObjects()
        {
            var customers = GetAllowedCustomers();

            if (SelectedOverlayListObject is null) return customers;

            var connectedSiteOverlays = ConnectedSiteOverlaysBySiteByIngredient.GetValueForKey(Ingredient.Id);

            var sites = connectedSiteOverlays is not null
                ? connectedSiteOverlays
                    .Where(ovl => ovl.Value.Site.Id != -1)
                    .Select(ovl => ovl.Value.Site)
                    .ToList()
                : [];

            return [.. customers, .. sites];
        }

        /// <summary>
        /// Reads the hydrated cache, so it requires HydrateCaches to have run for this ingredient;
        /// Single relies on the dictionary holding exactly one -1 entry.
        /// </summary>
        public List<IListObjectWithCodeDesc> GetAllowedCustomers()
        {
            var customers = IngredientCustomerOverlaysLocalCache
                .GetValueForKey(Ingredient.Id)!.Where(ovl => ovl.Value.Customer.Id != -1)
                .Select(ovl => ovl.Value.Customer).ToList();

            var mock = IngredientCustomerOverlaysLocalCache
                .GetValueForKey(Ingredient.Id)!.Single(ovl => ovl.Value.Customer.Id == -1).Value.Customer;

            // Without a selection the list holds only the placeholder customer, and no permission
            // filtering takes place.
            if (SelectedOverlayListObject is null) return [mock];

            // Read permission is checked per customer id of the overlay domain type; the
            // placeholder is appended afterwards, but the HasReadPermission filter below applies
            // to it as well.
            customers = _bestmixSharedBusinessServices.Context.Permissions.FilterForGivenDomainTypeSecurityProperty(customers,
                BestmixDomainType.IngredientCustomerOverlay,
                nameof(IngredientCustomerOverlay.CustomerId), EntityPermission.Read);

            customers.Add(mock);
            return customers.Where(s => s.HasReadPermission).Cast<IListObjectWithCodeDesc>().ToList();
        }

        /// <summary>
        /// Builds rows from the filtered overlays stored by HydrateCaches, for this ingredient and
        /// every nutrient in _allNutrients.
        /// </summary>
        private List<AnalysisOverlayRow> GetIngredientOverlayAnalysisRows()
        {
            var nutrientIds = _allNutrients.Select(n => n.Key).ToList();
            var ingredientIds = new List<int>(1) { Ingredient.Id };

            return IngredientCustomerOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(
                ingredientIds, nutrientIds, _overlayAnalysisValuesByIngredient,
                ConnectedSiteOverlaysBySiteByIngredient, _nutrientDisplayFormatters,
                _customersAndGeneralSelectedForEditWithUpdatePermission);
        }

        /// <summary>
        /// Customer ids absent from the customer list cache drop out before the Update permission
        /// filter, so they never count as editable.
        /// </summary>
        private async Task InitializeIngredientOverlays(List<int> customerIds)
        {
            _customersSelectedForEdit = [.. customerIds];
            var selectedCustomers = _bestmixSharedBusinessServices.ListObjectCache.Get<ListCustomer>().ToList()
                .Where(s => _customersSelectedForEdit.Contains(s.Id)).ToList();
            _customersSelectedForEditWithUpdatePermission = _bestmixSharedBusinessServices.Context
                .Permissions.FilterForGivenDomainTypeSecurityProperty(selectedCustomers,
                    BestmixDomainType.IngredientCustomerOverlay, nameof(IngredientCustomerOverlay.CustomerId),
                    EntityPermission.Update).Select(s => s.Id)
                .ToHashSet();
            _customersAndGeneralSelectedForEditWithUpdatePermission =
                [.. _customersSelectedForEditWithUpdatePermission, -1];

            await RefreshLocalOverlayCaches(customerIds);
        }

        /// <summary>
        /// Fetches customer and connected site overlays for this ingredient and the given
        /// customers, then replaces the cache entries.
        /// </summary>
        private async Task RefreshLocalOverlayCaches(List<int> customerIds)
        {
            var (customerOverlaysByIngredient, connectedSiteOverlaysByIngredient) = await _overlayCalculator
                .GetIngredientCustomerOverlays([Ingredient], customerIds);
            HydrateCaches(customerOverlaysByIngredient, connectedSiteOverlaysByIngredient);
        }

        /// <summary>
        /// Sends the current overlay to the calculator for the first customer id;
        /// UpdateCachedIngredientOverlays always supplies a one-element list.
        /// </summary>
        private async Task UpdateLocalOverlayCaches(List<int> customerIds)
        {
            var customerOverlay = CurrentOverlay as IngredientCustomerOverlay;
            var siteDictionary =
                await _overlayCalculator.UpdateIngredientCustomerOverlays(Ingredient,
                    customerIds.First(), customerOverlay);
            var customerOverlaysByIngredient = siteDictionary.Item1;
            var connectedSiteOverlaysByIngredient = siteDictionary.Item2;
            HydrateCaches(customerOverlaysByIngredient, connectedSiteOverlaysByIngredient);
        }

        /// <summary>
        /// Adds the placeholder, writes both caches, recomputes readable customers and stores the
        /// filtered overlays that row building reads.
        /// </summary>
        private void HydrateCaches(Dictionary<int, List<IngredientCustomerOverlay>> customerOverlaysByIngredient,
            Dictionary<int, List<IngredientSiteOverlay>> connectedSiteOverlaysByIngredient)
        {
            // Guarantees a list for the ingredient even when the calculator returned no overlays,
            // so the placeholder always gets inserted.
            var ingredientOverlays = customerOverlaysByIngredient.GetOrAddValueForKey(Ingredient.Id, () => []);
            var mockOverlay = new IngredientCustomerOverlay
            {
                MergedAnalysis = Ingredient.Analysis,
                CustomerId = -1,
                IsMockOverlay = true,
                IsDummy = true
            };
            // Inserted at index 0, so the placeholder comes first in the list, and its -1 key lets
            // Initialize and GetAllowedCustomers find it.
            ingredientOverlays.Insert(0, mockOverlay);

            // ToDictionary throws on a duplicate customer id, so a calculator result already
            // holding a -1 customer would fail here; entries of other ingredients are kept.
            customerOverlaysByIngredient.ForEach(kvp =>
                IngredientCustomerOverlaysLocalCache[kvp.Key] = kvp.Value.ToDictionary(ovl => ovl.CustomerId));

            // Site overlays are keyed by SiteId the same way, replacing only the ingredient keys
            // present in the result.
            connectedSiteOverlaysByIngredient.ForEach(kvp =>
                ConnectedSiteOverlaysBySiteByIngredient[kvp.Key] = kvp.Value.ToDictionary(ovl => ovl.SiteId));

            // Must run after the cache write above, because GetAllowedCustomers reads the customer
            // cache and the current selection.
            var allowedCustomers = GetAllowedCustomers().ToHashSet();
            _allowedCustomers = allowedCustomers;

            var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientCustomerOverlay>>();
            customerOverlaysByIngredient.ForEach(kvp =>
            {
                // The placeholder always passes; customer overlays pass only when their customer
                // object is in the readable set, compared by the set's equality.
                overlayAnalysisValuesByIngredientForEdit[kvp.Key] = kvp.Value.Where(ovl =>
                        ovl.CustomerId == -1 || allowedCustomers.Contains(ovl.Customer))
                    .ToList();
            });

            _overlayAnalysisValuesByIngredient = overlayAnalysisValuesByIngredientForEdit;
        }

        /// <summary>
        /// Runs the equation on the current overlay only; SingleOrDefault yields null when neither
        /// an alternative nor an ingredient equation id exists.
        /// </summary>
        public async Task<IngredientEquationResultWrapper> ExecuteEquation(int? alternativeEquationId,
            bool simulation)
        {
            return (await ExecuteEquation([CurrentOverlay], alternativeEquationId, simulation)).SingleOrDefault();
        }

        /// <summary>
        /// Parameters and coefficient sets are cached before the equation is loaded; with no
        /// equation id the result list stays empty and nothing is marked as changed.
        /// </summary>
        private async Task<List<IngredientEquationResultWrapper>> ExecuteEquation(
            List<IngredientOverlay> overlays, int? alternativeEquationId, bool simulation)
        {
            var results = new List<IngredientEquationResultWrapper>();
            await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Parameter>();
            await _bestmixSharedBusinessServices.DomainObjectCache.Cache<CoefficientSet>();
            if ((alternativeEquationId ?? Ingredient.EquationId) is { } equationId)
            {
                var ingredientEquation = await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Equation>(equationId);
                foreach (var overlay in overlays)
                {
                    // The base for the calculation is the connected site's merged analysis when
                    // the overlay's customer takes values from a site, otherwise the ingredient's
                    // own analysis.
                    var relevantAnalysis = overlay.Customer.SiteIdForOverlayValues is { } siteId
                        ? ConnectedSiteOverlaysBySiteByIngredient.GetValueForKey(Ingredient.Id).GetValueForKey(siteId)
                            .MergedAnalysis
                        : Ingredient.Analysis;

                    var result = (IngredientEquationResultWrapper)await _overlayCalculator.ExecuteEquation(overlay,
                        relevantAnalysis, ingredientEquation, Ingredient, simulation);

                    // Simulated runs leave the change set untouched, so they never enable a save.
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
        /// The dictionary maps nutrient id to its new value; values are written into the current
        /// overlay, which is then recalculated, marked as changed, and returned as fresh rows.
        /// </summary>
        public List<AnalysisOverlayRow> SetNutrientValuesForIngredientOverlay(Dictionary<int, double?> nutrientIds,
            string analysisBaseName)
        {
            var byCustomerOverlay = IngredientCustomerOverlaysLocalCache.GetValueForKey(Ingredient.Id)!;
            var overlay = CurrentOverlay as IngredientCustomerOverlay;
            var origin = overlay.Customer.SiteIdForOverlayValues is { } siteId
                ? ConnectedSiteOverlaysBySiteByIngredient.GetValueForKey(Ingredient.Id).GetValueForKey(siteId)
                    .MergedAnalysis
                : Ingredient.Analysis;
            _overlayCalculator.SetNutrientValuesForIngredientAnalysisOverlay(overlay, origin, nutrientIds,
                analysisBaseName);
            _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(Ingredient, overlay, origin);
            ChangedOverlays.Add(overlay.DomainKey);
            // Rows are rebuilt from the live cache rather than _overlayAnalysisValuesByIngredient,
            // with the same placeholder-or-readable filter used in HydrateCaches.
            var allowedOverlays = new Dictionary<int, List<IngredientCustomerOverlay>>
            {
                [Ingredient.Id] =
                [
                    .. byCustomerOverlay.Values.Where(ovl =>
                        ovl.CustomerId == -1 || _allowedCustomers.Contains(ovl.Customer))
                ]
            };
            return IngredientCustomerOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(
                [Ingredient.Id], _nutrientIds, allowedOverlays,
                ConnectedSiteOverlaysBySiteByIngredient, _nutrientDisplayFormatters,
                _customersAndGeneralSelectedForEditWithUpdatePermission);
        }

        /// <summary>
        /// Re-derives the current customer overlay after the ingredient's analysis changes; it
        /// records no change, and for the placeholder it only rebuilds rows.
        /// </summary>
        public List<AnalysisOverlayRow> OnIngredientAnalysisChanged()
        {
            var byCustomerOverlay = IngredientCustomerOverlaysLocalCache.GetValueForKey(Ingredient.Id)!;
            if (!HasGeneralOnly)
            {
                var overlay = CurrentOverlay as IngredientCustomerOverlay;
                var origin = overlay.Customer.SiteIdForOverlayValues is { } siteId
                    ? ConnectedSiteOverlaysBySiteByIngredient.GetValueForKey(Ingredient.Id)
                        .GetValueForKey(siteId).MergedAnalysis
                    : Ingredient.Analysis;
                _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(Ingredient, overlay, origin);
            }

            var allowedOverlays = new Dictionary<int, List<IngredientCustomerOverlay>>
            {
                [Ingredient.Id] =
                [
                    .. byCustomerOverlay.Values.Where(ovl =>
                        ovl.CustomerId == -1 || _allowedCustomers.Contains(ovl.Customer))
                ]
            };
            return IngredientCustomerOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(
                [Ingredient.Id], _nutrientIds, allowedOverlays,
                ConnectedSiteOverlaysBySiteByIngredient, _nutrientDisplayFormatters,
                _customersAndGeneralSelectedForEditWithUpdatePermission);
        }

        /// <summary>
        /// Returns no rows when nothing is selected or the placeholder is current; otherwise it
        /// clears the overlay if the customer is update-permitted, then recalculates and rebuilds
        /// rows.
        /// </summary>
        public List<AnalysisOverlayRow> ResetOverlayValues()
        {
            if (CurrentOverlay is null || CurrentOverlay.CustomerId == -1) return [];

            ResetOverlaysCore([CurrentOverlay]);

            var byCustomerOverlay = IngredientCustomerOverlaysLocalCache.GetValueForKey(Ingredient.Id);
            var overlay = CurrentOverlay as IngredientCustomerOverlay;
            var origin = overlay.Customer.SiteIdForOverlayValues is { } siteId
                ? ConnectedSiteOverlaysBySiteByIngredient.GetValueForKey(Ingredient.Id)
                    .GetValueForKey(siteId).MergedAnalysis
                : Ingredient.Analysis;
            _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(Ingredient, overlay, origin, false);
            var allowedOverlays = new Dictionary<int, List<IngredientCustomerOverlay>>
            {
                [Ingredient.Id] =
                [
                    .. byCustomerOverlay!.Values.Where(ovl =>
                        ovl.CustomerId == -1 || _allowedCustomers.Contains(ovl.Customer))
                ]
            };
            return IngredientCustomerOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(
                [Ingredient.Id], _nutrientIds, allowedOverlays,
                ConnectedSiteOverlaysBySiteByIngredient, _nutrientDisplayFormatters,
                _customersAndGeneralSelectedForEditWithUpdatePermission);
        }

        /// <summary>
        /// Overlays whose customer lacks update permission are skipped entirely, neither cleared
        /// nor recorded as changed.
        /// </summary>
        private void ResetOverlaysCore(List<IngredientOverlay> overlays)
        {
            overlays.Where(ovl => _customersSelectedForEditWithUpdatePermission.Contains(ovl.CustomerId))
                .ToList()
                .ForEach(ovl =>
                {
                    ovl.Analysis.Clear();
                    ChangedOverlays.Add(ovl.DomainKey);
                });
        }

        /// <summary>
        /// Restores the analysis snapshot taken in Initialize, recalculates the overlay and
        /// discards all pending change keys; it expects the snapshot to exist for the current
        /// customer.
        /// </summary>
        public List<AnalysisOverlayRow> RevertChanges()
        {
            var customerId = CurrentOverlay.CustomerId;
            CurrentOverlay.Analysis = OriginalCystomerAnalysisByIngredientByCustomer[CurrentOverlay.IngredientId][customerId].Clone();
            var byCustomerOverlay = IngredientCustomerOverlaysLocalCache.GetValueForKey(Ingredient.Id);
            var overlay = CurrentOverlay as IngredientCustomerOverlay;
            var origin = overlay.Customer.SiteIdForOverlayValues is { } siteId
                ? ConnectedSiteOverlaysBySiteByIngredient.GetValueForKey(Ingredient.Id)
                    .GetValueForKey(siteId).MergedAnalysis
                : Ingredient.Analysis;
            _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(Ingredient, overlay, origin);
            var allowedOverlays = new Dictionary<int, List<IngredientCustomerOverlay>>
            {
                [Ingredient.Id] =
                [
                    .. byCustomerOverlay!.Values.Where(ovl =>
                        ovl.CustomerId == -1 || _allowedCustomers.Contains(ovl.Customer))
                ]
            };
            // Cleared after the restore so HasPendingChanges reports false for the rebuilt rows.
            ResetChangedOverlays();
            return IngredientCustomerOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(
                [Ingredient.Id], _nutrientIds, allowedOverlays,
                ConnectedSiteOverlaysBySiteByIngredient, _nutrientDisplayFormatters,
                _customersAndGeneralSelectedForEditWithUpdatePermission);
        }

        /// <summary>
        /// Returns true without saving when nothing changed, and false when the user cancels the
        /// reason dialog, in which case nothing is sent.
        /// </summary>
        public async Task<bool> SaveChanges(ViewModelBase origin, AuditTrailReasonForChange reasonForChange,
            bool askReasonForChange = true)
        {
            if (!HasPendingChanges)
            {
                return true;
            }

            string reason = null;
            // A reason is collected only when both audit settings are on; with askReasonForChange
            // false the reason already stored in reasonForChange is used without a dialog.
            if (_applicationSettings.IngredientAuditTrailAskReasonForChange &&
                _applicationSettings.IngredientAuditTrailAnalysisValues)
            {
                if (askReasonForChange)
                {
                    var owner = new ReasonForChangeViewModel(reasonForChange);
                    var userApproved = await origin.DialogProvider.ShowDialog(owner, origin);
                    if (!userApproved)
                    {
                        return false;
                    }
                }

                reason = reasonForChange.ReasonForChange;
            }

            // Only the current overlay is passed to the save, whatever keys ChangedOverlays holds.
            await SaveChangedOverlays([CurrentOverlay], reason);
            return true;
        }

        /// <summary>
        /// Sends the changed overlays in batches and then either reloads everything or just clears
        /// the change set.
        /// </summary>
        private async Task SaveChangedOverlays(List<IngredientOverlay> changedOverlays, string reasonForChange)
        {
            // A new overlay with an empty analysis is dropped, so nothing is created for a
            // customer that has no values.
            changedOverlays = changedOverlays.Where(ovl => ovl.IsNotNew || ovl.Analysis.Any()).ToList();
            // Batches of at most 100 overlays, one API call each; a single current overlay gives
            // one call.
            var packages = changedOverlays.ChunkList(100).ToList();

            foreach (var package in packages)
            {
                await _bestmixSharedBusinessServices.ExecuteFunction(
                    ApiFunction.BatchSaveIngredientCustomerOverlays, new IngredientCustomerOverlay(),
                    new FunctionArgument().WithJsonObject(package).WithString(reasonForChange), null);
            }

            // Saving a new overlay triggers a full reload, which also resets the current overlay
            // and the snapshot; otherwise only the change set is cleared.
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
        /// Explicit implementations are reachable only through an IManageOverlaysData reference and
        /// throw on every call.
        /// </summary>
        Task IManageOverlaysData.InitializeSiteOverlayAnalysis(IListObjectWithCodeDesc site, Ingredient entity) => throw new NotSupportedException(OutOfUse);

        Task IManageOverlaysData.UpdateOverlayValues() => throw new NotSupportedException(OutOfUse);

        void IManageOverlaysData.UpdateCalculatedValues() => throw new NotSupportedException(OutOfUse);

        Task<List<ListSite>> IManageOverlaysData.GetOverlayListSites() => throw new NotSupportedException(OutOfUse);

        Task IManageOverlaysData.RefreshAnalysis(Ingredient ingredient) => throw new NotSupportedException(OutOfUse);

        Task IManageOverlaysData.CloseCurrentIngredientOverlay() => throw new NotSupportedException(OutOfUse);
    }
}
