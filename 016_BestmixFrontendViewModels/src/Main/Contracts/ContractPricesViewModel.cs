/*
 * Edits a contract's cost per site and shows the resulting total price per site in a grid.
 * OnInitialized, or OnAfterEntityOpen when not yet initialized, loads the sites and a unit
 * converter. It then builds a folder navigation over the sites, one price row per non-system site,
 * and the grid context. Edits to the cost column go through SetPriceValue, which writes the cost
 * into the entity and refreshes that row's total. OnPriceChanged refreshes every row's total after
 * the contract price changes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Contracts;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Contracts;

public sealed class ContractPricesViewModel : EditViewModelPartBase<Contract>
{
    /// <summary>
    /// Set by OnInitialized and cleared by OnBeforeEntityClose; while it is true, OnAfterEntityOpen
    /// returns at once, before even calling its base, so the view is not built twice.
    /// </summary>
    private bool _isInitialized;
    private WorkingDataSet _workingDataSet;
    private IList<ListSite> _sites;
    private UnitConverter _unitConverter;

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Prices;
    public ContractEditViewModel ContractEditViewModel => ParentViewModel as ContractEditViewModel;

    private FolderNavigationViewModel<ListSite> _siteFolderNavigation;
    public FolderNavigationViewModel<ListSite> SiteFolderNavigation
    {
        get => _siteFolderNavigation;
        private set
        {
            if (Equals(_siteFolderNavigation, value)) return;
            _siteFolderNavigation = value;
            OnPropertyChanged(nameof(SiteFolderNavigation));
        }
    }

    private IControlUserSetting _pricesGridUserSettings;
    public IControlUserSetting PricesGridUserSettings
    {
        get => _pricesGridUserSettings;
        private set
        {
            if (Equals(_pricesGridUserSettings, value)) return;
            _pricesGridUserSettings = value;
            OnPropertyChanged(nameof(PricesGridUserSettings));
        }
    }

    private NorrorelObservableCollection<ContractPriceRow> _priceRows;
    public NorrorelObservableCollection<ContractPriceRow> PriceRows
    {
        get => _priceRows;
        private set
        {
            if (Equals(_priceRows, value)) return;
            _priceRows = value;
            OnPropertyChanged(nameof(PriceRows));
        }
    }

    private NorrorelGridContext<ContractPriceRow> _pricesContext;
    public NorrorelGridContext<ContractPriceRow> PricesContext
    {
        get => _pricesContext;
        private set
        {
            if (Equals(_pricesContext, value)) return;
            _pricesContext = value;
            OnPropertyChanged(nameof(PricesContext));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        _isInitialized = true;

        await InitializePricesView();
    }

    protected override async Task OnAfterEntityOpen()
    {
        if (_isInitialized) return;

        await base.OnAfterEntityOpen();

        await InitializePricesView();
    }

    protected override async Task OnBeforeEntityClose()
    {
        await base.OnBeforeEntityClose();

        _isInitialized = false;
    }

    /// <summary>
    /// The total is read from the entity's current VisualPrice, not from the argument, and null
    /// values count as 0. Example: a price of 10 and a row cost of 2.5 give 12.5; a null cost gives
    /// 10.
    /// </summary>
    public void OnPriceChanged(double? visualPrice)
    {
        foreach (var priceRow in PriceRows)
            priceRow.VisualTotalPrice = Entity.PriceData.VisualPrice.GetValueOrDefault() + priceRow.VisualCost.GetValueOrDefault();
    }

    /// <summary>
    /// The working data set, sites and unit converter must be assigned before the grid is built,
    /// because the rows use the working data set and the sites, and cost edits use the converter.
    /// </summary>
    private async Task InitializePricesView()
    {
        _workingDataSet = new WorkingDataSet(ClientContext);
        _sites = await ApiClient.GetListObjects<ListSite>();
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(new BestmixSharedBusinessServices(SharedBusinessServices));
        _unitConverter = unitConverter;

        SiteFolderNavigation = new FolderNavigationViewModel<ListSite>(_sites, CurrentFolderChanged);

        InitializePricesGrid();
    }

    private void InitializePricesGrid()
    {
        InitializePriceRows();

        PricesGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Contract_Edit_PricesGrid);

        CreateAndSetPricesContext();
    }

    private void InitializePriceRows()
    {
        // This is a left outer join: a non-system site with no cost yields one row built from its
        // Id, and a site with two costs yields two rows. Costs whose site is missing or is a
        // system site yield none. Example: site A with one cost, site B with none and a system
        // site S give two rows.
        var priceRowList = _sites.Where(x => !x.SystemSite)
                                 .GroupJoin(Entity.PriceData.Costs,
                                            x => x.Id,
                                            y => y.SiteId,
                                            (x, y) => new { x.Id, Collection = y })
                                 .SelectMany(x => x.Collection.DefaultIfEmpty(),
                                             (x, y) => new { x.Id, SiteCost = y })
                                 .Select(x => x.SiteCost is not null ?
                                              new ContractPriceRow(x.SiteCost, _workingDataSet, Entity.PriceData.VisualPrice) :
                                              new ContractPriceRow(x.Id, _workingDataSet, Entity.PriceData.VisualPrice));

        PriceRows = new NorrorelObservableCollection<ContractPriceRow>(priceRowList);
    }

    private void CreateAndSetPricesContext()
    {
        var context = new NorrorelGridContext<ContractPriceRow>();
        context.AddSubEntityOverviewFields(x => x.Site);
        context.AddFieldLabel(BestmixToken.Field_Unit, x => x.DisplayUnit);
        // The cost column is editable, uses each row's own decimal count, and sends edits to
        // SetPriceValue with the VisualCost field name.
        context.AddFieldNumeric(BestmixToken.Field_Cost, x => x.VisualCost, true, x => x.NumberOfDecimals, x => SetPriceValue(nameof(ContractPriceRow.VisualCost), x));
        // The total column is read-only and bound one way; only code changes its value.
        context.AddFieldNumeric(BestmixToken.Field_TotalPrice, x => x.VisualTotalPrice, false, x => x.NumberOfDecimals)
            .WithIsOneWayBinding(true);

        // A lambda is used so that the grid reads whichever collection PriceRows holds at the
        // time.
        context.DynamicItems = () => PriceRows;
        context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKeyForOverviewGrid<ContractPriceRow>());

        PricesContext = context;
    }

    private void CurrentFolderChanged(NorrorelTranslateToken folderToken, Norrorel.Framework.DomainObjects.Common.IFolder siteFolder, IEnumerable<int> siteFolderIds)
    {
        // A real folder (HierarchicalId other than -1) filters rows by that folder's Id. A null
        // folder or -1 filters by the whole set of folder ids passed in.
        PricesContext.FixedFilter = siteFolder is not null && siteFolder.HierarchicalId != -1 ?
            new(x => x.Site.FolderId, siteFolder.Id) :
            new(x => x.Site.FolderId, siteFolderIds);
    }

    private Task SetPriceValue(string fieldName, RowCellValue fieldValue)
    {
        var row = (ContractPriceRow)fieldValue.CurrentRow;
        
        if (fieldName == nameof(ContractPriceRow.VisualCost))
        {
            // The helper stores the cost on the entity for the row's site, using the unit
            // converter and working data set. The row total is then recomputed the same way as in
            // OnPriceChanged.
            ContractPriceHelper.SetCostForSite(_unitConverter, _workingDataSet, Entity, row.SiteId, row.VisualCost);
            row.VisualTotalPrice = Entity.PriceData.VisualPrice.GetValueOrDefault() + row.VisualCost.GetValueOrDefault();
        }
        else
            throw new ArgumentOutOfRangeException(nameof(fieldName), fieldName, "Unknown field");

        // All of the work is synchronous, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
