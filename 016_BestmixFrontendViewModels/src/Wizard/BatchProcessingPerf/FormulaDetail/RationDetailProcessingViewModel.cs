/*
 * Shows the rations from a shared batch-processing configuration in an editable grid, lets the
 * user change each row's site, animal type, status, template and price lists, and saves the rows
 * through a helper. Activation builds the grid columns first, based on configuration switches, a
 * site feature and price visibility, and then loads the rows. The grid reads rows through a
 * delegate rather than holding its own copy. Edit callbacks write the picked id onto the row, and
 * the site, animal type and template edits also pass the edited rows to the helper. Finishing does
 * no work; saving happens only through Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaDetail;

public class RationDetailProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    #region Var's

    /// <summary>
    /// Shared by the wizard's pages: it supplies the Configuration used to pick columns and load
    /// rows, and the HasPendingChanges flag that decides whether this page rebuilds.
    /// </summary>
    private readonly ISharedConfiguration _sharedState;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Loads the rows, reacts to site, animal type and template edits, and saves the rows.
    /// </summary>
    private readonly BatchProcessingRationDetailHelper _batchProcessingRationDetailHelper;

    #endregion


    #region CTOR

    public RationDetailProcessingViewModel(ISharedConfiguration sharedState)
    {
        _sharedState = sharedState;
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        _batchProcessingRationDetailHelper = new BatchProcessingRationDetailHelper(SharedBusinessServices, sharedState);
    }

    #endregion


    #region Props

    private NorrorelGridContext<BatchProcessingRationDetailRow> _processingGridContext;

    public NorrorelGridContext<BatchProcessingRationDetailRow> ProcessingGridContext
    {
        get => _processingGridContext;
        set => SetField(ref _processingGridContext, value);
    }

    private List<BatchProcessingRationDetailRow> _processingRows = [];

    public List<BatchProcessingRationDetailRow> ProcessingRows
    {
        get => _processingRows;
        set => SetField(ref _processingRows, value);
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    #endregion


    #region VM overrides

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // The grid context is built before the rows are loaded, and the flag is cleared only after
        // both awaits finish. If either throws, the flag stays set and the next activation tries
        // again.
        if (_sharedState.HasPendingChanges)
        {
            await CreateProcessingGridContext();
            await GetBatchProcessingRows();
            _sharedState.HasPendingChanges = false;
        }
        else if (ProcessingRows.Any())
        {
            // Passing through null makes each assignment a change of value, so the same list is
            // set again rather than left as an unchanged assignment.
            var previousItems = ProcessingRows;
            ProcessingRows = null;
            ProcessingRows = previousItems;
        }
    }

    #endregion


    #region Get

    private async Task GetBatchProcessingRows()
    {
        // Replaces the whole list with rows built by the helper from the shared configuration. The
        // grid's DynamicItems delegate then reads the new list.
        ProcessingRows = await _batchProcessingRationDetailHelper.GetRationDetailRows(_sharedState.Configuration);
    }

    #endregion


    #region Grid

    private async Task CreateProcessingGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingRationDetailRow>();

        // These row properties are handed to the result column's decorator together with the
        // decoration function. They are the ids edited in this grid plus the NotUnique,
        // NoUpdateRights and WrongTemplate flags.
        var fieldsWhichShouldBeReadonlyWhenNoUpdateRight = new Expression<Func<BatchProcessingRationDetailRow, object>>[]
        {
            x => x.AnimalTypeId,
            x => x.SiteId,
            x => x.NotUnique,
            x => x.PriceListId,
            x => x.ConcentratePriceListId,
            x => x.NoUpdateRights,
            x => x.WrongTemplate
        };

        // The calculated value is always an empty string. The 60-pixel cell shows only the
        // decoration built from the row's validation image and validation state.
        ctx.AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, x => string.Empty)
            .WithWidthInPixels(60)
            .WithDecorator<BatchProcessingRationDetailRow>(x =>
            {
                var row = x.CurrentRow;
                return new NorrorelGridCellDecoration(row.ValidationStateImage, row.ValidationState);
            }, fieldsWhichShouldBeReadonlyWhenNoUpdateRight);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ration.Folder.DisplayValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ration.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ration.DescriptionText);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ration.ExtendedDescriptionText)
            .WithIsVisible(false);

        // The site column is an editable lookup only when the configuration allows site changes
        // and the ManageSites feature is present; otherwise it is a read-only label.
        if (_sharedState.Configuration.Settings.DoChangeSite && Permissions.HasFeature(BestmixFeature.ManageSites, false))
        {
            var allSites = await ApiClient.GetListObjects<ListSite>();

            // The lookup offers only sites whose Id is greater than -1.
            var allSitesFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);

            // Two callbacks are wired. The row overload handles a single pick, and the list
            // overload handles a multi-cell edit, so both paths reach the helper.
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Site, x => x.Site, allSites, allSitesFilter, null,
                SiteChanged, true).OnGridCellsUserEdited = SiteChanged;
        }
        else
        {
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        }

        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ration.Customer.DescriptionOrNoDescription);

        if (_sharedState.Configuration.Settings.DoChangeAnimalType)
        {
            var allAnimalTypes = await ApiClient.GetListObjects<ListAnimalType>();

            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_AnimalType, x => x.AnimalType, allAnimalTypes, null, null, AnimalTypeChanged, true).OnGridCellsUserEdited = AnimalTypeChanged;
        }
        else
        {
            ctx.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.AnimalType.DescriptionOrNoDescription);
        }

        if (_applicationSettings.UseStatuses && _sharedState.Configuration.Settings.DoChangeStatus)
        {
            // The API request asks only for statuses with read permission. The result is then
            // narrowed here to statuses whose ForDomainTypeName is the Ration domain type. There
            // is no label fallback, so without both settings the grid has no status column.
            var allStatuses = (await ApiClient.GetListObjects<ListStatus>(new ApiFilter { { "HasReadPermission", bool.TrueString } }))
                .Where(status => status.ForDomainTypeName == BestmixDomainType.Ration.Name).ToList();

            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Status, x => x.Status, allStatuses, null, null, RationStatusChanged);
        }

        if (_sharedState.Configuration.Settings.DoChangeTemplate)
        {
            var allRationTemplates = await ApiClient.GetListObjects<ListRationTemplate>();

            // The offered templates are filtered per row and must match both conditions. The
            // template's DomainSubTypeName must equal the row ration's DomainSubTypeName, and its
            // FormulateRationsAsConcentrates must equal the row's FormulateAsConcentrate.
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, x => x.RationTemplate, allRationTemplates, null, null, RationTemplateChanged)
                .WithDynamicLookupFilter<ListRationTemplate, BatchProcessingRationDetailRow>(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, x => x.Ration.DomainSubTypeName)
                .WithDynamicLookupFilter<ListRationTemplate, BatchProcessingRationDetailRow>(NorrorelBooleanOperator.And, x => x.FormulateRationsAsConcentrates, NorrorelFilterOperator.Equal, x => x.FormulateAsConcentrate);
        }
        else
        {
            ctx.AddFieldLabel(BestmixToken.Field_Template, x => x.RationTemplate.DescriptionOrNoDescription);
        }

        if (ShowPrices)
        {
            // Price lists are fetched once with a read-permission filter and shared by both price
            // list columns.
            var priceListsFilter = new ApiFilter { { "HasReadPermission", bool.TrueString } };
            var allPriceListser = await ApiClient.GetListObjects<ListIngredientPricelist>(priceListsFilter);

            if (_sharedState.Configuration.Settings.DoChangeIngredientPriceList)
            {
                // The two filters are joined with Or. For a ration whose CustomerId is 7, lists
                // with CustomerId 7 or -1 are offered, and a list with CustomerId 3 is not.
                ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Pricelist, x => x.PriceList, allPriceListser, null, null, PriceListChanged)
                    .WithDynamicLookupFilter<ListIngredientPricelist, BatchProcessingRationDetailRow>(NorrorelBooleanOperator.Or, x => x.CustomerId, NorrorelFilterOperator.Equal, x => x.Ration.CustomerId)
                    .WithLookupFilter<ListIngredientPricelist>(NorrorelBooleanOperator.Or, x => x.CustomerId, NorrorelFilterOperator.Equal, -1);

                // Uses the same customer filter as the regular price list column, but the cell is
                // read-only on rows where NotAConcentrate is true.
                ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_ConcentrateIngredientPricelist, x => x.ConcentratePriceList, allPriceListser, null, null, ConcentratePriceListChanged)
                    .WithDynamicLookupFilter<ListIngredientPricelist, BatchProcessingRationDetailRow>(NorrorelBooleanOperator.Or, x => x.CustomerId, NorrorelFilterOperator.Equal, x => x.Ration.CustomerId)
                    .WithLookupFilter<ListIngredientPricelist>(NorrorelBooleanOperator.Or, x => x.CustomerId, NorrorelFilterOperator.Equal, -1)
                    .WithDynamicIsReadonly<BatchProcessingRationDetailRow>(x => x.NotAConcentrate);
            }
            else
            {
                ctx.AddFieldLabel(BestmixToken.Field_Pricelist, x => x.PriceList.DescriptionOrNoDescription);
                ctx.AddFieldLabel(BestmixToken.Field_ConcentrateIngredientPricelist, x => x.ConcentratePriceList.DescriptionOrNoDescription);
            }
        }

        // The delegate reads ProcessingRows each time it is called. The grid therefore sees the
        // list assigned by GetBatchProcessingRows even though the context is created first.
        ctx.DynamicItems = () => ProcessingRows;

        // The grid's column settings are loaded or created under a dedicated user-setting key.
        ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ration_BatchProcessingDetail_ProcessingGrid);

        // The context is assigned only after every column is added, so the property never holds a
        // half-built grid.
        ProcessingGridContext = ctx;
    }

    private Task RationStatusChanged(BatchProcessingRationDetailRow row, ListStatus status)
    {
        // This only records the id; no helper logic runs for status edits.
        row.StatusId = status.Id;
        return Task.CompletedTask;
    }

    private Task SiteChanged(BatchProcessingRationDetailRow row, ListSite site)
    {
        row.SiteId = site.Id;
        // The helper receives the edited row as a one-item list together with the whole row list.
        _batchProcessingRationDetailHelper.SiteChanged([row], ProcessingRows);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles multi-cell edits. Each CurrentRow is cast to the row type and each CellValue to
    /// ListSite, so another type throws InvalidCastException. All ids are written first, and then
    /// the helper is called once.
    /// </summary>
    private Task SiteChanged(List<RowCellValue> cellValues)
    {
        var editedRows = new List<BatchProcessingRationDetailRow>();
        foreach (var rowCellValue in cellValues)
        {
            var row = (BatchProcessingRationDetailRow)rowCellValue.CurrentRow;
            row.SiteId = ((ListSite)rowCellValue.CellValue).Id;
            editedRows.Add(row);
        }

        _batchProcessingRationDetailHelper.SiteChanged(editedRows, ProcessingRows);
        return Task.CompletedTask;
    }

    private Task AnimalTypeChanged(BatchProcessingRationDetailRow row, ListAnimalType animalType)
    {
        row.AnimalTypeId = animalType.Id;
        // Unlike a site edit, only the edited rows are passed here, not the whole row list.
        _batchProcessingRationDetailHelper.AnimalTypeChanged([row]);
        return Task.CompletedTask;
    }

    private Task AnimalTypeChanged(List<RowCellValue> cellValues)
    {
        var editedRows = new List<BatchProcessingRationDetailRow>();
        foreach (var rowCellValue in cellValues)
        {
            var row = (BatchProcessingRationDetailRow)rowCellValue.CurrentRow;
            // Each edited cell's row gets the picked animal type id, and the helper is then called
            // once for all collected rows.
            row.AnimalTypeId = ((ListAnimalType)rowCellValue.CellValue).Id;
            editedRows.Add(row);
        }

        _batchProcessingRationDetailHelper.AnimalTypeChanged(editedRows);
        return Task.CompletedTask;
    }

    private Task RationTemplateChanged(BatchProcessingRationDetailRow row, ListRationTemplate rationTemplate)
    {
        row.TemplateId = rationTemplate.Id;
        // WrongTemplate is cleared before the helper call. Template edits have no multi-cell
        // callback, so only single picks reach this path.
        row.WrongTemplate = false;
        _batchProcessingRationDetailHelper.RationTemplateChanged([row]);
        return Task.CompletedTask;
    }

    private Task PriceListChanged(BatchProcessingRationDetailRow row, ListIngredientPricelist priceList)
    {
        // The id is set with no helper call. Price list edits also have no multi-cell callback.
        row.PriceListId = priceList.Id;
        return Task.CompletedTask;
    }

    private Task ConcentratePriceListChanged(BatchProcessingRationDetailRow row, ListIngredientPricelist priceList)
    {
        // Sets the concentrate price list id on the row in the same way as the regular price list.
        row.ConcentratePriceListId = priceList.Id;
        return Task.CompletedTask;
    }

    #endregion

    #region IWizardFinisher

    public Task<bool> OnFinish()
    {
        // Reports success without saving anything. Row changes are persisted only by Save.
        return Task.FromResult(true);
    }
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    public bool FinishFast => false;

    #endregion

    #region Implementations of ICanSave

    public async Task<bool> Save()
    {
        // The busy indicator and then the wait cursor are disposed when the helper's save
        // completes or throws. The method returns the helper's result.
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            return await _batchProcessingRationDetailHelper.SaveChanges(ProcessingRows);
        }
    }

    /// <summary>
    /// Saving is always allowed, whether or not any rows were edited.
    /// </summary>
    public bool CanSave => true;

    #endregion
}
