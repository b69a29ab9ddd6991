using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Lots;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.Lots;

[UseViewFromAttribute(typeof(LotOverviewViewModel))]
public sealed class LotOverviewViewModel : HasTemplateOverviewViewModel<ListLot, Lot, ListLotTemplate>
{
    private NorrorelUserSettingKey _lotViewKey;
    private NorrorelUserSettingKey _showAnalysisKey;
    private string? _lotAvailableFilterName, _lotArchiveFilterName;
    private NorrorelEnum _lotAvailableFilterToken, _lotArchiveFilterToken;
    private IList<ListLot>? _allLots = null;
    private bool _isShowAnalysisEnabled = false;

    private NorrorelMenuItemCollection _menuButtons;
    public NorrorelMenuItemCollection MenuButtons
    {
        get { return _menuButtons; }
        private set
        {
            if (Equals(_menuButtons, value))
                return;
            _menuButtons = value;
            OnPropertyChanged(nameof(MenuButtons));
        }
    }

    private NorrorelFilterDropdownContext _lotOverviewFilterDropdownContext;
    public NorrorelFilterDropdownContext LotOverviewFilterDropdownContext
    {
        get { return _lotOverviewFilterDropdownContext; }
        private set
        {
            if (Equals(_lotOverviewFilterDropdownContext, value))
                return;
            _lotOverviewFilterDropdownContext = value;
            OnPropertyChanged(nameof(LotOverviewFilterDropdownContext));
        }
    }

    public LotOverviewViewModel() : base(BestmixToken.MsgBox_NoExistingLotTemplates, BestmixToken.MsgBox_CreateNewLotTitle)
    {
    }

    protected override NorrorelImage EntityImage
    {
        get { return BestmixImage.IngredientLot; }
    }

    public override bool AllowCopyToExisting
    {
        get { return false; }
    }

    public override bool HasAccessReadOnTemplate
    {
        get
        {
            if (SelectedItem is ListLot listLot)
            {
                return listLot.LotTemplate?.HasReadPermission == true;
            }
            return false;
        }
    }

    protected override bool HasCustomerSpecificEntities
    {
        get
        {
            return false;
        }
    }

    public bool HasAccessBatchProcessing
    {
        get { return Permissions.HasFeature(BestmixFeature.BatchProcessing) && Permissions.HasFunctionPermission(BestmixFunctionPermission.LotFunction_BatchProcessing); }
    }

    public bool HasFunctionArchive
    {
        get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.LotFunction_ArchiveOverview); }
    }

    public bool HasFunctionUnarchive
    {
        get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.LotFunction_UnarchiveOverview); }
    }

    public bool HasLotAnalysis
    {
        get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.LotFunction_LotAnalysis); }
    }

    public bool HasFunctionShowAnalysis
    {
        get { return Permissions.HasFunctionPermission(BestmixFunctionPermission.LotFunction_ShowAnalysisOverview); }
    }

    public override async Task OnInitialized()
    {
        // User settings keys
        _lotViewKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Lot, UserSettingKey.UserSettingsLot_OverviewLotView.Name);
        _showAnalysisKey = NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Lot, UserSettingKey.UserSettingsLot_OverviewLotShowAnalysis.Name);


        // Get Lot settings
        var settingLotView = UserSettingsService.Data.GetValueForKey(_lotViewKey.Name);
        var settingShowAnalysisValue = UserSettingsService.Data.GetValueForKey(_showAnalysisKey.Name);
        _isShowAnalysisEnabled = settingShowAnalysisValue != null && bool.Parse(UserSettingsService.Data.GetValueForKey(_showAnalysisKey.Name));

        // Set stock availability filter
        _lotAvailableFilterName = settingLotView ?? BestmixLotAvailableFilter.Available.Name;

        // All active lots filter
        _lotArchiveFilterName = BestmixArchiveFilter.Active.Name;

        await base.OnInitialized();

        MenuButtons = CreateMenuButtons();

        UpdateFilter(CreateOverviewFilter(), false);
    }

    protected override bool CustomOverviewFiltersActive()
    {
        return _lotAvailableFilterName != BestmixLotAvailableFilter.All.Name
               || _lotArchiveFilterName != BestmixArchiveFilter.All.Name;
    }

    protected override Task<Lot> CreateNewEntity(NorrorelDomainSubType subtype)
    {
        var helper = new HasTemplateOverviewViewModelHelper<ListLot, Lot, ListLotTemplate, LotCreateDialogViewModel>(this);
        return helper.CreateNewEntity(subtype);
    }

    protected override List<ListLotTemplate> FilterTemplatesOnCreatePermission(List<ListLotTemplate> templates, bool isCustomerSpecific = false)
    {
        return Permissions.FilterForGivenDomainTypeSecurityProperty(
            templates,
            BestmixDomainType.Lot,
            "TemplateId",
            Norrorel.Framework.Enums.EntityPermission.Create);
    }

    private NorrorelMenuItemCollection CreateMenuButtons()
    {
        //Menu Buttons --------------
        var lotFilterButton = CreateLotFilterButton();
        lotFilterButton.Filtercontext.FilterEdited(); // Apply filter based on user settings

        var buttons = new NorrorelMenuItemCollection
        {
            lotFilterButton,
        };

        if (HasFunctionShowAnalysis)
        {
            buttons.Add(CreateShowAnalysisButton());
        }

        return buttons;
    }

    private NorrorelMenuFilterButton CreateLotFilterButton()
    {
        var norrorelFilterContext = new NorrorelFilterDropdownContext();
        norrorelFilterContext.AddEnumFilterCheckFieldsOr(BestmixLotAvailableFilter.GetAll(),
                                                     BestmixLotAvailableFilter.GetByName(_lotAvailableFilterName),
                                                     BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Lot),
                                                     OnLotAvailableFilterEdited);

        norrorelFilterContext.AddEnumFilterCheckFieldsOr(BestmixArchiveFilter.GetAll(),
                                                     BestmixArchiveFilter.GetByName(_lotArchiveFilterName),
                                                     BestmixToken.UILabel_ArchiveLots,
                                                     OnLotArchiveFilterEdited);

        norrorelFilterContext.DefaultFilterValues.Add(BestmixLotAvailableFilter.All);
        norrorelFilterContext.DefaultFilterValues.Add(BestmixArchiveFilter.All);

        _lotAvailableFilterToken = BestmixToken.UiLabel_EntityView.WithParams(BestmixDomainType.Lot);
        _lotArchiveFilterToken = BestmixToken.UILabel_ArchiveLots;

        norrorelFilterContext.SelectedFilterValues.Add(_lotAvailableFilterToken, []);
        norrorelFilterContext.SelectedFilterValues.Add(_lotArchiveFilterToken, []);

        norrorelFilterContext.SelectedFilterValues[_lotAvailableFilterToken].Add(_lotAvailableFilterName);
        norrorelFilterContext.SelectedFilterValues[_lotArchiveFilterToken].Add(_lotArchiveFilterName);

        LotOverviewFilterDropdownContext = norrorelFilterContext;

        return new NorrorelMenuFilterButton(LotOverviewFilterDropdownContext);
    }

    private NorrorelMenuItem CreateShowAnalysisButton()
    {
        var filterContext = new NorrorelFilterDropdownContext(false, true) { Caption = NorrorelTranslateToken.Report_Columns };

        var selectedValues = new HashSet<BestmixLotShowAnalysisFilter>();
        if (_isShowAnalysisEnabled)
        {
            selectedValues.Add(BestmixLotShowAnalysisFilter.ShowAnalysis);
        }

        filterContext.AddEnumFilterCheckFieldsAnd(NorrorelEnum.GetAll<BestmixLotShowAnalysisFilter>(),
                                                  selectedValues,
                                                  BestmixToken.Field_Analysis,
                                                  OnShowAnalysisEdited);

        filterContext.Image = NorrorelImage.Columns;
        filterContext.Tooltip = BestmixToken.Tooltip_ShowAnalysis;

        var button = new NorrorelMenuCustomButton(filterContext);
        return button;
    }

    private Task OnLotAvailableFilterEdited(FilterArgs arg)
    {
        var fieldName = arg.FilterFieldName;

        // Only react if filter has changed
        if (_lotAvailableFilterName != fieldName)
        {
            _lotAvailableFilterName = fieldName;

            UserSettingsService.Data.SetValueForKey(_lotViewKey.Name, _lotAvailableFilterName, notifyControl: false);

            // Update filter with new user settings
            UpdateFilter(CreateOverviewFilter(), false);

            LotOverviewFilterDropdownContext.SelectedFilterValues[_lotAvailableFilterToken].Clear();
            LotOverviewFilterDropdownContext.SelectedFilterValues[_lotAvailableFilterToken].Add(_lotAvailableFilterName);

            var button = MenuButtons.OfType<NorrorelMenuFilterButton>().First();
            button.Filtercontext.FilterEdited();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Reacts to a user interaction on changes on the archive Lot filter.
    /// </summary>
    private async Task OnLotArchiveFilterEdited(FilterArgs arg)
    {
        var fieldName = arg.FilterFieldName;

        // Only react if filter has changed
        if (_lotArchiveFilterName != fieldName)
        {
            _lotArchiveFilterName = fieldName;

            // Update filter
            UpdateFilter(CreateOverviewFilter(), false);

            LotOverviewFilterDropdownContext.SelectedFilterValues[_lotArchiveFilterToken].Clear();
            LotOverviewFilterDropdownContext.SelectedFilterValues[_lotArchiveFilterToken].Add(_lotArchiveFilterName);

            var button = MenuButtons.OfType<NorrorelMenuFilterButton>().First();
            button.Filtercontext.FilterEdited();

            if (_lotArchiveFilterName == BestmixArchiveFilter.All.Name && _allLots == null)
            {
                await RefreshData();
            }
        }
    }

    protected override INorrorelFilter CreateOverviewFilter()
    {
        var overviewLotFilter = new NorrorelFilter<ListLot>(NorrorelBooleanOperator.And, base.CreateOverviewFilter());

        if (_lotAvailableFilterName == BestmixLotAvailableFilter.Available.Name)
        {
            overviewLotFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsAvailable, NorrorelFilterOperator.Equal, true);
        }

        if (_lotArchiveFilterName == BestmixArchiveFilter.Active.Name)
        {
            overviewLotFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsArchived, NorrorelFilterOperator.Equal, false);
        }

        return overviewLotFilter;
    }

    protected override async Task<IList<ListLot>> GetEntities(bool forceRefetch = false)
    {
        IList<ListLot> entities;

        if (_lotArchiveFilterName == BestmixArchiveFilter.Active.Name && _allLots == null)
        {
            // Get only active lots via optimized function.
            var getActiveLotsResponse = await ExecuteFunction(ApiFunction.GetActiveListLots, new Lot(), null);
            var result = getActiveLotsResponse.Result.Json.FromJson<GetActiveListLotsResult>()!;
            entities = result.ActiveListLots;

            // Get non-active products linked to active lots
            if (result.NonActiveProductIds.Any())
            {
                var listProductsResonse = await ExecuteFunction(ApiFunction.GetListProductsById, new Product(), new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(result.NonActiveProductIds));
                var productsAdditional = listProductsResonse.Result.Json.FromJson<List<ListProduct>>()!;
                await ApiClient.ListObjectCache.AddToCache(productsAdditional);
            }
        }
        else
        {
            // Get all lots
            _allLots = await ApiClient.GetListObjects<ListLot>(null, forceRefetch);
            entities = _allLots;

            // Get products linked to the lots
            List<int> productIds = [.. _allLots.Where(x => x.LinkedMaterialTypeName == BestmixDomainType.Product.Name).Select(x => x.LinkedMaterialId)];
            if (productIds.Any())
            {
                var listProductsResonse = await ExecuteFunction(ApiFunction.GetListProductsById, new Product(), new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(productIds));
                var productsAdditional = listProductsResonse.Result.Json.FromJson<List<ListProduct>>()!;
                await ApiClient.ListObjectCache.AddToCache(productsAdditional);
            }
        }

        return entities;
    }

    public override async Task HandleAsync(List<EntityNotification> entityNotifications, CancellationToken cancellationToken)
    {
        var lotIds = entityNotifications
            .Where(x => x.DomainObjectType == BestmixDomainType.Lot.Name && x.Action != EntityAction.Delete)
            .Select(x => x.EntityId)
            .Distinct()
            .ToList();

        if (_allLots == null)
        {
            if (entityNotifications.Any(x => x.DomainObjectType == BestmixDomainType.LotTemplate.Name))
            {
                await UpdateRibbonAndContextMenu();
            }

            var lotNotifications = entityNotifications
                .Where(x => x.DomainObjectType == BestmixDomainType.Lot.Name)
                .ToList();

            if (lotNotifications.Any())
            {
                Dictionary<int, ListLot>? refreshedLots = null;
                if (lotNotifications.Any(x => x.Action != EntityAction.Delete))
                {
                    var listLots = await ApiClient.GetListObjects<ListLot>(null, true);
                    refreshedLots = listLots.ToDictionary(x => x.Id);
                }

                int lotIdToSelect = 0;
                var existingLots = Entities!.ToDictionary(lot => lot.Id);

                foreach (EntityNotification entityNotification in lotNotifications)
                {
                    switch (entityNotification.Action)
                    {
                        case EntityAction.Add:
                            var newLot = refreshedLots!.GetValueForKey(entityNotification.EntityId);
                            if (Entities is not null && newLot is not null)
                            {
                                if (!existingLots.ContainsKey(newLot.Id))
                                {
                                    Entities.Add(newLot);
                                    if (entityNotification.IsSelfOriginated)
                                    {
                                        lotIdToSelect = entityNotification.EntityId;
                                    }
                                }
                                else if (!entityNotification.IsSelfOriginated)
                                {
                                    throw new ApplicationException("Received notification to add item but item already exists");
                                }
                            }

                            break;

                        case EntityAction.Delete:
                            var deleteLot = Entities?.SingleOrDefault(x => x.Id == entityNotification.EntityId);
                            if (Entities is not null && deleteLot is not null)
                            {
                                Entities.Remove(deleteLot);
                            }
                            break;

                        default:
                            var itemToUpdate = Entities?.SingleOrDefault(x => x.Id == entityNotification.EntityId);
                            var updatedItem = refreshedLots!.GetValueForKey(entityNotification.EntityId);
                            if (Entities is not null && itemToUpdate is not null && updatedItem is not null)
                            {
                                var indexOfItem = Entities.IndexOf(itemToUpdate);
                                Entities.RemoveAt(indexOfItem);
                                Entities.Insert(indexOfItem, updatedItem);
                            }
                            break;
                    }
                }

                UpdateEntities(Entities);
                UpdateFilter(CreateOverviewFilter(), false);

                if (lotIdToSelect != 0)
                {
                    SelectItem(lotIdToSelect);
                }
            }
        }
        else
        {
            await base.HandleAsync(entityNotifications, cancellationToken);
        }

        // Reload analysisvalues of the changed lots if needed
        await HydrateAnalysisColumnDataForLots(lotIds);
    }

    public override async Task HandleAsync(NorrorelWorkingDatasetKey key, CancellationToken cancellationToken)
    {
        await base.HandleAsync(key, cancellationToken);

        if (key == BestmixWorkingDatasetKey.UnitSystemId)
        {
            await RefreshData(true);
        }
    }

    protected override void CreateAdditionalButtons(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        if (HasAccessBatchProcessing)
        {
            buttonGroupsCollection.AddToSpecificGroup(30, new NorrorelMenuButton(BestmixToken.Ribbon_Page_BatchProcessing, BestmixImage.BatchProcessing, CommandBuilder.Create(BatchProcessing), () => true, 100, false));
        }

        if (HasLotAnalysis)
        {
            buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuButton(BestmixToken.UILabel_LotAnalysis, BestmixImage.ItemReportsLotOverview, CommandBuilder.CreateAsync(ShowLotAnalysisWizard), () => true, 120, false));
        }

        if (HasFunctionArchive)
        {
            buttonGroupsCollection.AddToSpecificGroup(50, new NorrorelMenuButton(BestmixToken.UILabel_ArchiveLots, BestmixImage.Archive, CommandBuilder.CreateAsync(ArchiveLots), () => true, 170, false));
        }

        if (HasFunctionUnarchive)
        {
            buttonGroupsCollection.AddToSpecificGroup(50, new NorrorelMenuButton(BestmixToken.UILabel_UnarchiveLots, BestmixImage.Unarchive, CommandBuilder.CreateAsync(UnarchiveLots), () => true, 171, false));
        }
    }

    private void BatchProcessing()
    {
        IDialog batchProcessingDialog = new SelectBatchProcessingViewModel<ListLot>(GetSelectedItemsWithUpdatePermission(false), this, null, null, null);
        DialogProvider.ShowDialog(batchProcessingDialog, this);
    }

    private Task ArchiveLots()
    {
        IDialogWrappable archiveDialog = new EntityArchiveDialogViewModel<Lot, ListLot>(new Lot(),
                                                                                        GetSelectedListObjects(true).Where(x => !x.IsArchived && x.HasUpdatePermission),
                                                                                        BestmixToken.UILabel_ArchiveLots,
                                                                                        true,
                                                                                        null);
        return DialogProvider.ShowDialog(archiveDialog, this);
    }

    private Task UnarchiveLots()
    {
        IDialogWrappable unarchiveDialog = new EntityArchiveDialogViewModel<Lot, ListLot>(new Lot(),
                                                                                          GetSelectedListObjects(true).Where(x => x.IsArchived && x.HasUpdatePermission),
                                                                                          BestmixToken.UILabel_UnarchiveLots,
                                                                                          false,
                                                                                          null);
        return DialogProvider.ShowDialog(unarchiveDialog, this);
    }

    private async Task ShowLotAnalysisWizard()
    {
        var listReportsWizardHelper = new ListReportsWizardHelper(this, this);
        var selectedIds = GetSelectedIds(false);
        await listReportsWizardHelper.ShowLotAnalysisValuesWizard(selectedIds);
    }

    protected override async Task CurrentFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> subFolderIds)
    {
        await base.CurrentFolderChanged(token, folder, subFolderIds);
        await HydrateExtendedGridIfNeeded(false);
    }

    public override async Task RefreshData(bool forceRefetch = false, bool showPendingChangesMessage = true)
    {
        await base.RefreshData(forceRefetch, showPendingChangesMessage);
        await HydrateExtendedGridIfNeeded(true);
    }

    public async Task HydrateExtendedGridIfNeeded(bool alreadyRefreshedData)
    {
        if (HasFunctionShowAnalysis && _isShowAnalysisEnabled)
        {
            if (CurrentFolder is not RootFolder)
            {
                await HydrateAnalysisColumnData();
                UpdateEntities(Entities);
            }
            else if (!alreadyRefreshedData)
            {
                await base.RefreshData();
            }
        }
    }

    public async Task HydrateAnalysisColumnDataForLots(List<int> lotIds)
    {
        if (!HasFunctionShowAnalysis || !_isShowAnalysisEnabled || CurrentFolder is RootFolder || lotIds == null || !lotIds.Any() || Entities == null)
        {
            return;
        }

        var nutrientIds = await GetNutrientSelectionValuesForAnimalTypes();
        nutrientIds = nutrientIds.Distinct().ToList();
        if (!nutrientIds.Any())
        {
            return;
        }

        var affectedLots = Entities.Where(l => lotIds.Contains(l.Id)).ToList();
        if (!affectedLots.Any())
        {
            return;
        }

        using (new BusyIndicator(this, GridContextCanBeBusy))
        {
            var arg = new GetAnalysisValuesForLotOverviewArg([.. affectedLots.Select(x => x.Id)], nutrientIds);
            var functionResponse = await ExecuteFunction(ApiFunction.GetAnalysisValuesForLotOverview, new Lot(), new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(arg));

            var analysisRows = functionResponse.Result.Json!.FromJson<List<LotAnalysisOverviewRow>>()!;
            SetLotAnalysisValues(affectedLots, nutrientIds, analysisRows);

            UpdateEntities(Entities);
        }
    }

    // Extend the overview grid with analysis columns based on the selected nutrients in the nutrient selection table defined by the default animaltype setting
    protected override async Task CustomizeOverviewGridContext(INorrorelGridContext gridContext)
    {
        if (HasFunctionShowAnalysis && _isShowAnalysisEnabled && CurrentFolder is not RootFolder && gridContext is NorrorelGridContext<OverviewLot> overviewContext)
        {
            await ExtendGridContext(overviewContext);
        }
    }

    private async Task ExtendGridContext(NorrorelGridContext<OverviewLot> overviewContext)
    {
        var nutrientIds = await GetNutrientSelectionValuesForAnimalTypes();
        if (!nutrientIds.Any())
        {
            return;
        }

        var unitSystem = WorkingDataSet.UnitSystem!;
        var analysisBase = BestmixAnalysisBase.GetByName(UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsLot_AnalysisBase.Name));
        for (int i = 0; i < nutrientIds.Count; i++)
        {
            var index = i;
            var nutrientId = nutrientIds[index];

            var nutrient = SharedBusinessServices.ListObjectCache.Get<ListNutrient>(nutrientId);
            string propertyKey = $"{nutrient.Id}";
            var formatter = unitSystem.GetFormatter(nutrientId);
            string displayName = $"{nutrient.DescriptionOrNoDescription} - {formatter.WeightBaseUnit.DescriptionOrNoDescription}";

            if (analysisBase.Name == BestmixAnalysisBase.OnDryMatter.Name)
            {
                overviewContext.AddFieldNumeric(displayName.AsToken(),
                                                x => x.AnalysisValues[index].DisplayValueOnDryMatter,
                                                false,
                                                x => x.AnalysisValues[index].NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
                               .WithHasDynamicUserSetting(propertyKey);
            }
            else if (analysisBase.Name == BestmixAnalysisBase.OnProduct.Name)
            {
                overviewContext.AddFieldNumeric(displayName.AsToken(),
                                                x => x.AnalysisValues[index].DisplayValueOnProduct,
                                                false,
                                                x => x.AnalysisValues[index].NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
                               .WithHasDynamicUserSetting(propertyKey);
            }
            else
            {
                throw new NotImplementedException($"Analysis base {analysisBase.Name} not supported!");
            }
        }
    }

    private async Task OnShowAnalysisEdited(IList<FilterArgs> args)
    {
        if (HasFunctionShowAnalysis)
        {
            var selectedValue = args.Any(arg => arg.FilterFieldName == BestmixLotShowAnalysisFilter.ShowAnalysis.Name);
            _isShowAnalysisEnabled = selectedValue;

            UserSettingsService.Data.SetValueForKey(_showAnalysisKey.Name, _isShowAnalysisEnabled.ToString(), notifyControl: false);

            await BuildOverviewGrid();

            if (_isShowAnalysisEnabled && CurrentFolder is not RootFolder)
            {
                // Hydrate result on request, refresh datasource for root because of memory grid
                await HydrateAnalysisColumnData();
                UpdateEntities(Entities);
            }
            else
            {
                await base.RefreshData();
            }
        }
    }

    private async Task HydrateAnalysisColumnData()
    {
        using (new BusyIndicator(this, GridContextCanBeBusy))
        {
            var filterListLots = FilterListObjects(Entities, OverviewFilter);
            var nutrientIds = await GetNutrientSelectionValuesForAnimalTypes();

            if (nutrientIds.Any() && filterListLots.Any())
            {
                List<int> lotIds = [.. filterListLots.Select(l => l.Id)];

                // Process lots in parallel batches
                int batchSize = lotIds.Count > 100 ? lotIds.Count / 2 : lotIds.Count;
                var idBatches = lotIds.ChunkList(batchSize).ToList();

                // Split the last parts together
                var idBatchesToFetch = new List<List<int>>();
                if (idBatches.Count <= 2)
                {
                    idBatchesToFetch.AddRange(idBatches);
                }
                else if (idBatches.Count == 3)
                {
                    var last = idBatches[1].Union(idBatches[2]).ToList();
                    idBatchesToFetch.Add(idBatches[0]);
                    idBatchesToFetch.Add(last);
                }

                var fetches = new ConcurrentBag<Task<Norrorel.Framework.Core.FunctionResponse>>();
                foreach (var idBatch in idBatchesToFetch.AsParallel())
                {
                    var arg = new GetAnalysisValuesForLotOverviewArg(idBatch, nutrientIds);
                    fetches.Add(ExecuteFunction(ApiFunction.GetAnalysisValuesForLotOverview, new Lot(), new Norrorel.Framework.Core.FunctionArgument().WithJsonObject(arg)));
                }

                var analysisRows = (await Task.WhenAll(fetches))
                    .SelectMany(r => r.Result.Json.FromJson<List<LotAnalysisOverviewRow>>()!);

                SetLotAnalysisValues(filterListLots, nutrientIds, analysisRows);
            }
        }
    }

    private static void SetLotAnalysisValues(IReadOnlyCollection<ListLot> lots, List<int> nutrientIds, IEnumerable<LotAnalysisOverviewRow> analysisRows)
    {
        var analysisLookup = analysisRows.ToLookup(r => r.LotId);
        foreach (var loadedLot in lots)
        {
            loadedLot.AnalysisValues = [.. nutrientIds.Join(analysisLookup[loadedLot.Id], id => id, av => av.NutrientId, (id, av) => av)];
        }
    }

    // Fetch the nutrients of the default nutrient selection table that apply to all animal types
    private async Task<List<int>> GetNutrientSelectionValuesForAnimalTypes()
    {
        List<int> nutrientIds = [];

        var nutrientSelectionId = (int?)JsonExtensions.FromJson(UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsLot_DefaultAnalysisOnLotOverview.Name), NorrorelDataType.NumericInt);
        if (nutrientSelectionId.HasValue)
        {
            var nutrientTable = await SharedBusinessServices.DomainObjectCache.Cache<NutrientSelectionTable>(nutrientSelectionId.Value);
            nutrientIds.AddRange(nutrientTable.NutrientSelectionValues
                                              .Where(x => x.AnimalTypeIds.Contains(null))
                                              .Select(x => x.EntityId));

            if (nutrientIds.Any())
            {
                // Pull all nutrients into local cache
                SharedBusinessServices.ListObjectCache.Get<ListNutrient>(nutrientIds);
            }
        }
        return nutrientIds;
    }
}
