/*
 * Backs a dialog that shows the audit trail of a production order together with its included
 * orders, as a filterable history list plus detail grids for material, lot and nutrient constraint
 * changes. OnInitialized builds the three detail grid contexts and the filter form, loads the
 * audit records, and loads a nutrient unit converter when nutrient constraints are enabled. It
 * then creates the row helper and runs ApplyFilters. ApplyFilters trims each record to the change
 * categories that are allowed and selected, and passes the matching history entries to the history
 * view model. When an entry is picked, SetDetailScreen finds its trimmed record, fills the three
 * row lists and chooses which sub tabs to show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.ApiInterfaces;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    public partial class ProductionOrderAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
    {
        /// <summary>
        /// The main order whose id is always part of the audit record query.
        /// </summary>
        private readonly ProductionOrder _productionOrder;
        /// <summary>
        /// Included orders add their ids to the query and resolve material constraint changes whose
        /// material is itself a production order.
        /// </summary>
        private readonly List<ProductionOrder> _includedProductionOrders;
        private readonly ApplicationSettings _applicationSettings;
        private readonly ProductionOrderCompositionHelper _productionOrderCompositionHelper;
        /// <summary>
        /// Created in OnInitialized only after both loads finish, because it needs the unit
        /// converter. Both the detail rows and the search filter read from it.
        /// </summary>
        private ProductionOrderAuditTrailRowHelper _rowHelper;

        /// <summary>
        /// Unfiltered records returned by the API. ApplyFilters re-filters from this list each
        /// time, so narrowing a filter and then widening it again brings changes back.
        /// </summary>
        private List<AuditRecord<AuditProductionOrderChanges>> _auditRecords;
        /// <summary>
        /// Each history entry is paired with its trimmed copy of the audit record. SetDetailScreen
        /// searches this list, so only records that passed the current filters can open in the
        /// detail view.
        /// </summary>
        private List<(AuditTrailHistoryEntry historyEntry, AuditRecord<AuditProductionOrderChanges> AuditRecord)> _filteredAuditRecords;
        private NorrorelTranslateToken _detailsDisplayToken;
        private NorrorelFormContext<AuditTrailFilters> _filterFormContext;
        private INorrorelGridContext _detailViewMaterialConstraintsGridContext;
        private INorrorelGridContext _detailViewLotConstraintsGridContext;
        private INorrorelGridContext _detailViewNutrientConstraintsGridContext;
        private string _reasonForChange;
        private bool _showMaterialConstraintsNavigation;
        private bool _showLotConstraintsNavigation;
        private bool _showNutrientConstraintsNavigation;
        private AuditTrailFilters _filters;
        private List<AuditTrailMaterialConstraintsHistoryGridDataRow> _materialConstraintRows;
        private List<AuditTrailLotConstraintsHistoryGridDataRow> _lotConstraintRows;
        private List<AuditTrailNutrientConstraintsHistoryGridDataRow> _nutrientConstraintRows;
        private int _selectedSubTab;
        /// <summary>
        /// Starts true and is set to false when a requested history entry has no matching filtered
        /// record.
        /// </summary>
        private bool _showDetailScreen = true;
        private AuditTrailHistoryViewModel _historyViewModel;

        public NorrorelTranslateToken FilterDisplayToken => NorrorelTranslateToken.Filter;
        public NorrorelTranslateToken HistoryDisplayToken => BestmixToken.UiLabel_History;
        public NorrorelTranslateToken DetailsDisplayToken
        {
            get => _detailsDisplayToken;
            private set
            {
                // As in every setter below, assigning an equal value returns early, so bindings
                // are notified only on a real change.
                if (Equals(_detailsDisplayToken, value))
                {
                    return;
                }

                _detailsDisplayToken = value;
                OnPropertyChanged(nameof(DetailsDisplayToken));
            }
        }

        public override NorrorelImage Image => NorrorelImage.AuditTrail;

        public NorrorelFormContext<AuditTrailFilters> FilterFormContext
        {
            get => _filterFormContext;
            set
            {
                if (Equals(_filterFormContext, value))
                {
                    return;
                }

                _filterFormContext = value;
                OnPropertyChanged(nameof(FilterFormContext));
            }
        }

        public INorrorelGridContext DetailViewMaterialConstraintsGridContext
        {
            get => _detailViewMaterialConstraintsGridContext;
            set
            {
                if (Equals(_detailViewMaterialConstraintsGridContext, value))
                {
                    return;
                }

                _detailViewMaterialConstraintsGridContext = value;
                OnPropertyChanged(nameof(DetailViewMaterialConstraintsGridContext));
            }
        }

        public INorrorelGridContext DetailViewLotConstraintsGridContext
        {
            get => _detailViewLotConstraintsGridContext;
            set
            {
                if (Equals(_detailViewLotConstraintsGridContext, value))
                {
                    return;
                }

                _detailViewLotConstraintsGridContext = value;
                OnPropertyChanged(nameof(DetailViewLotConstraintsGridContext));
            }
        }

        public INorrorelGridContext DetailViewNutrientConstraintsGridContext
        {
            get => _detailViewNutrientConstraintsGridContext;
            set
            {
                if (Equals(_detailViewNutrientConstraintsGridContext, value))
                {
                    return;
                }

                _detailViewNutrientConstraintsGridContext = value;
                OnPropertyChanged(nameof(DetailViewNutrientConstraintsGridContext));
            }
        }

        public string ReasonForChange
        {
            get => _reasonForChange;
            set
            {
                // Ordinal comparison, so a change that differs only in letter case still counts as
                // new and raises a notification.
                if (string.Equals(_reasonForChange, value, StringComparison.Ordinal))
                {
                    return;
                }

                _reasonForChange = value;
                OnPropertyChanged(nameof(ReasonForChange));
            }
        }

        /// <summary>
        /// Read once from the application settings in the constructor and fixed for the dialog's
        /// lifetime.
        /// </summary>
        public bool ShowReasonForChange { get; }

        /// <summary>
        /// Evaluated on each access instead of cached, so every filter pass and visibility check
        /// reads the permission as it is at that moment.
        /// </summary>
        public bool HasCompositionPermission => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_Composition);

        public bool ShowMaterialConstraintsNavigation
        {
            get => _showMaterialConstraintsNavigation;
            private set
            {
                if (_showMaterialConstraintsNavigation == value)
                {
                    return;
                }

                _showMaterialConstraintsNavigation = value;
                OnPropertyChanged(nameof(ShowMaterialConstraintsNavigation));
            }
        }

        public bool ShowLotConstraintsNavigation
        {
            get => _showLotConstraintsNavigation;
            private set
            {
                if (_showLotConstraintsNavigation == value)
                {
                    return;
                }

                _showLotConstraintsNavigation = value;
                OnPropertyChanged(nameof(ShowLotConstraintsNavigation));
            }
        }

        public bool ShowNutrientConstraintsNavigation
        {
            get => _showNutrientConstraintsNavigation;
            private set
            {
                if (_showNutrientConstraintsNavigation == value)
                {
                    return;
                }

                _showNutrientConstraintsNavigation = value;
                OnPropertyChanged(nameof(ShowNutrientConstraintsNavigation));
            }
        }

        public AuditTrailFilters Filters
        {
            get => _filters;
            private set
            {
                if (Equals(_filters, value))
                {
                    return;
                }

                _filters = value;
                OnPropertyChanged(nameof(Filters));
            }
        }

        public List<AuditTrailMaterialConstraintsHistoryGridDataRow> MaterialConstraintRows
        {
            get => _materialConstraintRows;
            set
            {
                if (Equals(_materialConstraintRows, value))
                {
                    return;
                }

                _materialConstraintRows = value;
                OnPropertyChanged(nameof(MaterialConstraintRows));
            }
        }

        public List<AuditTrailLotConstraintsHistoryGridDataRow> LotConstraintRows
        {
            get => _lotConstraintRows;
            set
            {
                if (Equals(_lotConstraintRows, value))
                {
                    return;
                }

                _lotConstraintRows = value;
                OnPropertyChanged(nameof(LotConstraintRows));
            }
        }

        public List<AuditTrailNutrientConstraintsHistoryGridDataRow> NutrientConstraintRows
        {
            get => _nutrientConstraintRows;
            set
            {
                if (Equals(_nutrientConstraintRows, value))
                {
                    return;
                }

                _nutrientConstraintRows = value;
                OnPropertyChanged(nameof(NutrientConstraintRows));
            }
        }

        public int SelectedSubTab
        {
            get => _selectedSubTab;
            set
            {
                if (_selectedSubTab == value)
                {
                    return;
                }

                _selectedSubTab = value;
                OnPropertyChanged(nameof(SelectedSubTab));
            }
        }

        public bool ShowDetailScreen
        {
            get => _showDetailScreen;
            set
            {
                if (_showDetailScreen == value)
                {
                    return;
                }

                _showDetailScreen = value;
                OnPropertyChanged(nameof(ShowDetailScreen));
            }
        }

        public AuditTrailHistoryViewModel HistoryViewModel
        {
            get => _historyViewModel;
            set
            {
                if (Equals(_historyViewModel, value))
                {
                    return;
                }

                _historyViewModel = value;
                OnPropertyChanged(nameof(HistoryViewModel));
            }
        }

        public ProductionOrderAuditTrailViewModel(ProductionOrder productionOrder,
            List<ProductionOrder> includedProductionOrders,
            ProductionOrderCompositionHelper compositionHelper)
        {
            _productionOrder = productionOrder;
            _includedProductionOrders = includedProductionOrders;
            _applicationSettings = new ApplicationSettings(ClientContext);
            _productionOrderCompositionHelper = compositionHelper;
            // The title parameters are the order code plus a text of description and site; the
            // customer part is appended only when CustomerId is not -1. For example, an order with
            // CustomerId -1 gets "description - site label site" with no customer segment.
            DialogTitle = BestmixToken.UILabel_AuditTrailTitle.WithParams(_productionOrder.Code,
                $"{_productionOrder.DescriptionOrNoDescription} - {BestmixToken.Field_Site.TokenTranslatedValue} {_productionOrder.Site?.DescriptionOrNoDescription}" +
                (_productionOrder.CustomerId == -1 ? "" :
                " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + _productionOrder.Customer?.DescriptionOrNoDescription));

            // The ApplicationSettings instance is built from ClientContext here and is read for
            // every later feature check in this dialog.
            UseModernStyle = false;
            ShowReasonForChange = _applicationSettings.ProductionOrderAuditTrailAskReasonForChange;
            // The history view model gets this instance, so it can call back into SetDetailScreen
            // when an entry is chosen.
            HistoryViewModel = new AuditTrailHistoryViewModel(this, ApiClient);
        }

        public override async Task OnInitialized()
        {
            // Grid contexts and the filter form are created before any await, so the view has its
            // bindings before data arrives.
            SetDetailViewMaterialConstraintsGridContext();
            SetDetailViewLotConstraintsGridContext();
            SetDetailViewNutrientConstraintsGridContext();
            InitializeFilters();
            // Assigned by the local function GetUnitConverterAsync through closure capture. It
            // stays null when the nutrient constraint setting is off, and the row helper is then
            // built with a null converter.
            UnitConverterNutrient unitConverterNutrient = null;

            var tasks = new List<Task> { GetAuditRecordsAsync() };
            if (_applicationSettings.ProductionOrderAuditTrailNutrientConstraints)
            {
                tasks.Add(GetUnitConverterAsync());
            }

            // The record fetch and the converter build run at the same time. Execution continues
            // only after both complete, and a fault in either one is rethrown here.
            await Task.WhenAll(tasks);
            _rowHelper = new ProductionOrderAuditTrailRowHelper(_includedProductionOrders, _applicationSettings, _productionOrderCompositionHelper, unitConverterNutrient, ApiClient);

            // The first filter pass runs with the default filters, and it must come after the row
            // helper exists, because a search filter uses that helper.
            ApplyFilters();

            return;

            async Task GetAuditRecordsAsync()
            {
                // A set, so duplicate ids are sent only once.
                var productionOrderIds = new HashSet<int>
                {
                    _productionOrder.Id,
                };
                if (_includedProductionOrders.IsNotNullOrEmpty())
                {
                    // Every included order contributes its id. The HashSet
                    // collapses an included order that is the main order itself.
                    var includedIds = _includedProductionOrders.DistinctBy(x => x.Id).Select(p => p.Id);
                    productionOrderIds.UnionWith(includedIds);
                }

                // A single API call loads the audit records for all collected order ids together.
                _auditRecords = await ApiClient.ExecuteFunction<List<AuditRecord<AuditProductionOrderChanges>>>(ApiFunction.GetAuditRecordsForProductionOrder,
                    new FunctionArgument().WithIntList(productionOrderIds), BestmixDomainType.ProductionOrder);
            }

            async Task GetUnitConverterAsync()
            {
                unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
            }
        }

        public void SetDetailScreen(AuditTrailHistoryEntry historyEntry)
        {
            // A record matches on its modification time and change type only. With a null entry
            // both comparisons are false, so nothing matches and the detail screen is hidden.
            var auditRecord = _filteredAuditRecords.Select(x => x.AuditRecord).FirstOrDefault(x =>
                x.ModifiedOn == historyEntry?.AuditModifiedOn &&
                x.ChangeType == historyEntry?.ChangeType);

            if (auditRecord != null)
            {
                ShowDetailScreen = true;
                // Replaces any earlier text with the translated label, a colon, and the reason for
                // change translated from the code stored on the record.
                ReasonForChange = BestmixToken.UILabel_ReasonForChange.TokenTranslatedValue + ": " + NorrorelTranslateToken.FromCode(auditRecord.ReasonForChange).TokenTranslatedValue;
                SetDetailScreenTile(auditRecord);

                // All three row lists are rebuilt from the trimmed record and the current
                // permission. The grids read these properties through their DynamicItems
                // delegates.
                MaterialConstraintRows = _rowHelper.GetMaterialConstraintsRows(auditRecord, HasCompositionPermission);
                LotConstraintRows = _rowHelper.GetLotConstraintRows(auditRecord, HasCompositionPermission);
                NutrientConstraintRows = _rowHelper.GetNutrientConstraintsRows(auditRecord, HasCompositionPermission);
                // Runs after the rows are set, because visibility depends on how many rows each
                // list has.
                SetSubTabsVisibility();
            }
            else
            {
                ShowDetailScreen = false;
            }
        }

        public void SetDetailScreenTile(IAuditRecord auditRecord)
        {
            // ModifiedOn is treated as UTC and converted to the machine's local zone, then
            // formatted with the current UI culture.
            var dateString = TimeZoneInfo.ConvertTimeFromUtc(auditRecord.ModifiedOn, TimeZoneInfo.Local).ToString(System.Globalization.CultureInfo.CurrentCulture);
            // Falls back to the raw user code when the user is not in the cached user list.
            var userName = ApiClient.ListObjectCache.Get<ListUser>().FirstOrDefault(x => x.Code == auditRecord.UserCode)?.Name ?? auditRecord.UserCode;
            DetailsDisplayToken = (userName + " - " + dateString).AsToken();
        }

        private void SetSubTabsVisibility()
        {
            // A sub tab is shown only when the user has composition permission, the tab has rows,
            // and the view filter is empty or includes that tab.
            ShowMaterialConstraintsNavigation = HasCompositionPermission && MaterialConstraintRows.Count != 0 &&
                                                (Filters.ViewSelection.IsNullOrEmpty() ||
                                                Filters.ViewSelection.Contains(AuditTrailProductionOrderSubTabs.MaterialConstraints));
            ShowLotConstraintsNavigation = HasCompositionPermission && LotConstraintRows.Count != 0 &&
                                           (Filters.ViewSelection.IsNullOrEmpty() ||
                                            Filters.ViewSelection.Contains(AuditTrailProductionOrderSubTabs.LotConstraints));
            ShowNutrientConstraintsNavigation = HasCompositionPermission && NutrientConstraintRows.Count != 0 &&
                                                (Filters.ViewSelection.IsNullOrEmpty() ||
                                                Filters.ViewSelection.Contains(AuditTrailProductionOrderSubTabs.NutrientConstraints));
            // Selects the first visible tab in the order material, lot, nutrient, and uses index 3
            // when none is visible. For example, with no material rows but some lot rows,
            // SelectedSubTab becomes 1.
            SelectedSubTab = ShowMaterialConstraintsNavigation ? 0 :
                ShowLotConstraintsNavigation ? 1 :
                ShowNutrientConstraintsNavigation ? 2 :
                3;
        }

        private void InitializeFilters()
        {
            // A fresh filter object, so the form and ProductionOrderSubtabs begin empty at each
            // initialization.
            Filters = new AuditTrailFilters();

            // The material setting enables the lot constraints option as well; FilterAuditRecords
            // uses the same setting to decide on lot changes.
            if (_applicationSettings.ProductionOrderAuditTrailMaterialConstraints && HasCompositionPermission)
            {
                Filters.ProductionOrderSubtabs.Add(AuditTrailProductionOrderSubTabs.MaterialConstraints);
                Filters.ProductionOrderSubtabs.Add(AuditTrailProductionOrderSubTabs.LotConstraints);
            }

            if (_applicationSettings.ProductionOrderAuditTrailNutrientConstraints && HasCompositionPermission)
            {
                Filters.ProductionOrderSubtabs.Add(AuditTrailProductionOrderSubTabs.NutrientConstraints);
            }

            // The form is created after the option list is filled, although the combo box reads
            // the list lazily through a delegate.
            FilterFormContext = CreateFilterFormContext();
        }

        private void ApplyFilters()
        {
            // A null ViewSelection is passed on as null, and FilterAuditRecords treats that the
            // same as an empty list: no view restriction.
            _filteredAuditRecords = FilterAuditRecords(
                _auditRecords,
                Filters.From,
                Filters.Till,
                Filters.User?.Code,
                Filters.ViewSelection?.Cast<AuditTrailProductionOrderSubTabs>().ToList(),
                Filters.Search);

            // The history list always mirrors _filteredAuditRecords, so every filter change
            // refreshes what the user can select.
            HistoryViewModel.SetHistoryScreen(_filteredAuditRecords.Select(x => x.historyEntry));
        }

        private List<(AuditTrailHistoryEntry, AuditRecord<AuditProductionOrderChanges>)> FilterAuditRecords(
            IEnumerable<AuditRecord<AuditProductionOrderChanges>> auditRecords,
            DateTime? from,
            DateTime? till,
            string userCode,
            List<AuditTrailProductionOrderSubTabs> viewFilter,
            string searchString)
        {
            // Both date bounds are inclusive and each is skipped when it has no value. A null user
            // code matches every user.
            var records = auditRecords
                .Where(x =>
                    (!from.HasValue || x.ModifiedOn >= from.Value) &&
                    (!till.HasValue || x.ModifiedOn <= till.Value) &&
                    (userCode is null || x.UserCode == userCode)).ToList();

            var auditFilteredRecords = new List<(AuditTrailHistoryEntry, AuditRecord<AuditProductionOrderChanges>)>();
            
            // An empty selection counts as no view filter, so all permitted categories are kept.
            bool hasViewFilter = viewFilter is not null && viewFilter.Any();

            foreach (var record in records)
            {
                // Only include filtered changes from record.
                var filteredRecord = new AuditRecord<AuditProductionOrderChanges>
                {
                    Changes = new AuditProductionOrderChanges(),
                    EntityId = record.EntityId,
                };

                // Material changes are kept only with composition permission, the material setting
                // on, and the category allowed by the view filter.
                if (HasCompositionPermission &&
                    _applicationSettings.ProductionOrderAuditTrailMaterialConstraints &&
                    (!hasViewFilter || viewFilter.Contains(AuditTrailProductionOrderSubTabs.MaterialConstraints)))
                {
                    filteredRecord.Changes.MaterialConstraintChanges = record.Changes.MaterialConstraintChanges.Where(x =>
                    {
                        // When the material type is a production order, the material is looked up
                        // among the included orders. Otherwise it is looked up in the list object
                        // cache by domain type. Changes whose material cannot be resolved are
                        // dropped.
                        var listObject = x.MaterialTypeName == BestmixDomainType.ProductionOrder.Name
                            ? (IListObjectWithCodeDesc)_includedProductionOrders
                                .FirstOrDefault(p => p.Id == x.MaterialId)?.ConvertToListObject()
                            : (IListObjectWithCodeDesc)((IListObjectRetriever)ApiClient.ListObjectCache)
                                .Get(NorrorelDomainType.GetByName(x.MaterialTypeName).ListObjectType, x.MaterialId, false);
                        return listObject is not null;
                    }).ToList();
                }


                // Lot changes depend on the material constraint setting, not on a setting of their
                // own, which matches how InitializeFilters offers the lot option.
                if (HasCompositionPermission &&
                    _applicationSettings.ProductionOrderAuditTrailMaterialConstraints &&
                    (!hasViewFilter || viewFilter.Contains(AuditTrailProductionOrderSubTabs.LotConstraints)))
                {
                    // Lot changes are kept only when the lot is found in the list object cache.
                    filteredRecord.Changes.LotConstraintChanges = record.Changes.LotConstraintChanges.Where(x =>
                        ApiClient.ListObjectCache.Get<ListLot>(x.LotId, true) is not null)
                        .ToList();
                }

                if (HasCompositionPermission &&
                    _applicationSettings.ProductionOrderAuditTrailNutrientConstraints &&
                    (!hasViewFilter || viewFilter.Contains(AuditTrailProductionOrderSubTabs.NutrientConstraints)))
                {
                    // Nutrient changes are kept only when the nutrient is found in the list object
                    // cache.
                    filteredRecord.Changes.NutrientConstraintChanges = record.Changes.NutrientConstraintChanges.Where(x =>
                        ApiClient.ListObjectCache.Get<ListNutrient>(x.NutrientId, true) is not null)
                    .ToList();
                }

                if (!string.IsNullOrEmpty(searchString))
                {
                    // A new helper is created for each record, sharing the row helper with the
                    // detail view. It runs before the emptiness check, so whatever it removes
                    // counts toward whether the record is kept.
                    var searchHelper = new ProductionOrderAuditTrailSearchHelper(_rowHelper, searchString);
                    searchHelper.SetPermissions(HasCompositionPermission);
                    searchHelper.FilterBySearchString(filteredRecord);
                }

                // Records left with no changes after trimming are dropped from the history
                // altogether.
                if (!filteredRecord.Changes.IsEmpty())
                {
                    var historyEntry = new AuditTrailHistoryEntry()
                    {
                        Description = GetHistoryDescription(record).TokenTranslatedValue,
                        Date = TimeZoneInfo.ConvertTimeFromUtc(record.ModifiedOn, TimeZoneInfo.Local),
                        AuditModifiedOn = record.ModifiedOn,
                        ChangeType = record.ChangeType,
                        EntityId = record.EntityId,
                    };

                    // Copy modification date, user and reason for change from original record
                    filteredRecord.ModifiedOn = record.ModifiedOn;
                    filteredRecord.UserCode = record.UserCode;
                    filteredRecord.ReasonForChange = record.ReasonForChange;
                    // These fields are copied only for records that are kept, so the detail view
                    // sees the same metadata as the original record.
                    filteredRecord.IsInserted = record.IsInserted;
                    filteredRecord.CopiedFromId = record.CopiedFromId;

                    auditFilteredRecords.Add((historyEntry, filteredRecord));
                }
            }

            // Sorted on the local display date, newest first. For example, entries from the 3rd
            // and the 5th of a month list the 5th first.
            return auditFilteredRecords.OrderByDescending(x => x.Item1.Date).ToList();
        }

        private NorrorelTranslateToken GetHistoryDescription(IAuditRecord auditRecord)
        {
            // Records whose changes are of another type get an empty description.
            if (auditRecord.Changes is AuditProductionOrderChanges changes)
            {
                var changeString = new List<string>();
                if (changes.MaterialConstraintChanges.Count != 0)
                {
                    // Category names are lowercased so they read naturally inside the translated
                    // sentence. The order is always material, lot, nutrient.
                    changeString.Add(AuditTrailProductionOrderSubTabs.MaterialConstraints.DisplayToken.TokenTranslatedValue.ToLower());
                }

                if (changes.LotConstraintChanges.Count != 0)
                {
                    changeString.Add(AuditTrailProductionOrderSubTabs.LotConstraints.DisplayToken.TokenTranslatedValue.ToLower());
                }

                if (changes.NutrientConstraintChanges.Count != 0)
                {
                    changeString.Add(AuditTrailProductionOrderSubTabs.NutrientConstraints.DisplayToken.TokenTranslatedValue.ToLower());
                }

                var numberOfChanges = changeString.Count;
                var userName = GetUserName(auditRecord.UserCode);
                // For example, a record with lot and nutrient changes has two entries and uses the
                // two-change text with both names. With all three categories, only the first name
                // is passed to the many-changes text.
                switch (numberOfChanges)
                {
                    case 0:
                        return NorrorelTranslateToken.Empty;
                    case 1:
                        return BestmixToken.UILabel_AuditTrailOneChange.WithParams(userName, changeString[0]);
                    case 2:
                        return BestmixToken.UILabel_AuditTrailTwoChanges.WithParams(userName, changeString[0], changeString[1]);
                    default:
                        return BestmixToken.UILabel_AuditTrailMoreThanTwoChanges.WithParams(userName, changeString[0]);
                }
            }
            return NorrorelTranslateToken.Empty;
        }

        private string GetUserName(string userCode)
        {
            // Same lookup as the detail title: the cached user name, falling back to the code.
            return ApiClient.ListObjectCache.Get<ListUser>().FirstOrDefault(x => x.Code == userCode)?.Name ?? userCode;
        }

        private NorrorelFormContext<AuditTrailFilters> CreateFilterFormContext()
        {
            var formContext = new NorrorelFormContext<AuditTrailFilters>();

            // Every field callback writes its value back into Filters and reruns ApplyFilters at
            // once, so the history updates on each edit without a separate apply step.
            formContext.AddFieldDateTime(BestmixToken.Field_From,
                x => x.FromLocalTime, DisplayWidth.xs3, false, x =>
                {
                    Filters.FromLocalTime = x;
                    ApplyFilters();
                    return Task.CompletedTask;
                });

            formContext.AddFieldDateTime(BestmixToken.Field_Till,
                x => x.TillLocalTime, DisplayWidth.xs3, false, x =>
                {
                    Filters.TillLocalTime = x;
                    ApplyFilters();
                    return Task.CompletedTask;
                },
                null, true);

            // The options come from a delegate, so the combo box offers whatever
            // ProductionOrderSubtabs holds when it reads the list.
            formContext.AddFieldTokenCheckedComboBox(
                BestmixToken.Field_View,
                x => x.ViewSelection,
                DisplayWidth.xs6,
                () => Filters.ProductionOrderSubtabs,
                arg =>
                {
                    // An argument that is not a List<object> becomes null, which ApplyFilters and
                    // SetSubTabsVisibility treat as showing every category.
                    Filters.ViewSelection = arg as List<object>;
                    ApplyFilters();
                    return Task.FromResult(true);
                });

            formContext.AddFieldLookupedit<ListUser>(BestmixToken.Field_User,
                x => x.User, CreateUsersGridContext(), DisplayWidth.xs3, x =>
                {
                    // Clearing the lookup sets UserId to null, which removes the user restriction.
                    Filters.UserId = x?.Id;
                    ApplyFilters();
                    return Task.CompletedTask;
                });

            // The search text is passed on as typed. An empty or null string skips the search
            // helper entirely.
            formContext.AddFieldText(NorrorelTranslateToken.UILabel_Search, x => x.Search, DisplayWidth.xs3, x =>
                {
                    Filters.Search = x;
                    ApplyFilters();
                    return Task.CompletedTask;
                }).WithLostFocusOnEnter(true);

            // Binds the form to the same Filters instance the callbacks modify, so the displayed
            // values and the filtering stay in sync.
            formContext.Entity = Filters;
            return formContext;
        }

        private NorrorelGridContext<ListUser> CreateUsersGridContext()
        {
            var ctx = CommonGridContexts.CreateLookupContextWithoutAuditFields<ListUser>();
            // The lookup list is filled once from the cached users when the form is created.
            ctx.Items = ApiClient.ListObjectCache.Get<ListUser>();
            return ctx;
        }

        private void SetDetailViewMaterialConstraintsGridContext()
        {
            var detailViewGridContext = new NorrorelGridContext<AuditTrailMaterialConstraintsHistoryGridDataRow>();
            // All value columns in this grid use a single decimal count taken from the user's
            // composition setting.
            var compositionDecimals = GetCompositionDecimals();

            detailViewGridContext.AddFieldLabel(BestmixToken.Field_SubProduct, x => x.SubItem);
            detailViewGridContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

            // Old and new values share a column type resolved from each row's DataType, so one
            // column can show values of different kinds.
            detailViewGridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: compositionDecimals);
            detailViewGridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: compositionDecimals);

            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.OldType);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Action, x => x.Action);

            // The grid reads the current MaterialConstraintRows through this delegate, so a new
            // list assigned in SetDetailScreen is shown without rebuilding the context.
            detailViewGridContext.DynamicItems = () => MaterialConstraintRows;
            // Grid settings are fetched or created per user under a key separate from the lot and
            // nutrient grids.
            detailViewGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrder_AuditTrail_MaterialConstraintsGrid);
            DetailViewMaterialConstraintsGridContext = detailViewGridContext;
        }

        private void SetDetailViewLotConstraintsGridContext()
        {
            var detailViewGridContext = new NorrorelGridContext<AuditTrailLotConstraintsHistoryGridDataRow>();
            var compositionDecimals = GetCompositionDecimals();

            detailViewGridContext.AddFieldLabel(BestmixToken.Field_SubProduct, x => x.SubMaterial);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_StorageBin, x => x.StorageBin);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_StorageLocation, x => x.StorageLocation);

            detailViewGridContext.AddFieldLabel(BestmixToken.Field_MaterialCode, x => x.MaterialCode);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_MaterialDescription, x => x.MaterialDescription);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_MaterialExtendedDescription, x => x.MaterialExtendedDescription).WithIsVisible(false);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_MaterialSite, x => x.MaterialSite);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_MaterialCustomer, x => x.MaterialCustomer);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_MaterialVersion, x => x.MaterialVersion);

            detailViewGridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

            detailViewGridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: compositionDecimals);
            detailViewGridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, listValuesBindingPath: null, numberOfDecimals: compositionDecimals);

            // Same lazy binding as the material grid, reading LotConstraintRows.
            detailViewGridContext.DynamicItems = () => LotConstraintRows;
            detailViewGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrder_AuditTrail_LotConstraintsGrid);
            DetailViewLotConstraintsGridContext = detailViewGridContext;
        }

        private void SetDetailViewNutrientConstraintsGridContext()
        {
            // This grid takes no composition decimals; its value columns are set up from row
            // members instead.
            var detailViewGridContext = new NorrorelGridContext<AuditTrailNutrientConstraintsHistoryGridDataRow>();

            detailViewGridContext.AddFieldLabel(BestmixToken.Field_SubProduct, x => x.SubItem);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.Unit);
            detailViewGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type);
            detailViewGridContext.AddFieldLabel(BestmixToken.Field_Field, x => x.Field);

            // Each value cell gets a decorator that can mark values produced by an equation.
            detailViewGridContext.AddFieldVariableType("OldValue", NorrorelTranslateToken.Field_OldValue, x => x.VisualOldValue, x => x.DataType, listValuesBindingPath: x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(AuditTrailNutrientConstraintsHistoryGridDataRow.VisualOldValue)));
            detailViewGridContext.AddFieldVariableType("NewValue", NorrorelTranslateToken.Field_NewValue, x => x.VisualNewValue, x => x.DataType, listValuesBindingPath: x => x.NumberOfDecimals)
                .WithDecorator(x => AnalysisRestrictionsDecorator(x, nameof(AuditTrailNutrientConstraintsHistoryGridDataRow.VisualNewValue)));

            // Same lazy binding, reading NutrientConstraintRows.
            detailViewGridContext.DynamicItems = () => NutrientConstraintRows;
            detailViewGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductionOrder_AuditTrail_NutrientConstraintsGrid);
            DetailViewNutrientConstraintsGridContext = detailViewGridContext;
        }

        private static NorrorelGridCellDecoration AnalysisRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            // The cast assumes the decorator is attached only to the nutrient grid, where every
            // row has this type.
            var row = (AuditTrailNutrientConstraintsHistoryGridDataRow)x.CurrentRow;
            var decoration = new NorrorelGridCellDecoration();
            // The field name picks which flag applies, so an old value cell checks
            // OldValueFromEquation only. For example, a row with only NewValueFromEquation set
            // gets the icon in the new value cell alone.
            var createdOfOldValue = fieldName == nameof(AuditTrailNutrientConstraintsHistoryGridDataRow.VisualOldValue) && row.OldValueFromEquation;
            var createdOfNewValue = fieldName == nameof(AuditTrailNutrientConstraintsHistoryGridDataRow.VisualNewValue) && row.NewValueFromEquation;
            if (createdOfOldValue || createdOfNewValue)
            {
                decoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Equation, BestmixToken.ErrMsg_CalculatedByEquation));
            }

            // Cells not produced by an equation get an empty decoration, so no icon is shown.
            return decoration;
        }

        private int GetCompositionDecimals()
        {
            // The value is stored as JSON under the composition decimals key of the recipe
            // settings.
            var cachedValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            // With no stored value the default is 4 decimals; a stored value of "6" gives 6.
            return cachedValue == null ? 4 : cachedValue.FromJson<int>();
        }
    }
}
