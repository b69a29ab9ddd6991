/*
 * Shows one grid row per ingredient, loaded by BatchProcessingIngredientDetailHelper from the
 * shared configuration, lets the user change status, template, analysis base, price base and
 * equation on each row, and saves all rows together. The shared configuration decides which of
 * those columns can be edited. Its HasPendingChanges flag decides whether activation rebuilds the
 * columns and reloads the rows or only redraws the current ones. The lookup callbacks write the
 * user's choices straight into the row objects. Save sends those same objects to the helper inside
 * an audit session that covers every row's ingredient.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing.IngredientDetail;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.AuditTrail;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientDetail;

public class IngredientDetailProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// The same instance goes to the row helper. This page reads and clears its HasPendingChanges
    /// flag and reads its Configuration.Settings to pick the columns.
    /// </summary>
    private readonly ISharedConfiguration _sharedState;
    private readonly ApplicationSettings _applicationSettings;
    private readonly AuditSessionHelper _auditSessionHelper;

    private readonly BatchProcessingIngredientDetailHelper _batchProcessingIngredientDetailHelper;

    private NorrorelGridContext<BatchProcessingIngredientDetailRow> _processingGridContext;

    public NorrorelGridContext<BatchProcessingIngredientDetailRow> ProcessingGridContext
    {
        get => _processingGridContext;
        set
        {
            // Assigning the same context again raises no change notification.
            if (Equals(_processingGridContext, value)) return;

            _processingGridContext = value;
            OnPropertyChanged(() => ProcessingGridContext);
        }
    }

    /// <summary>
    /// Starts as an empty list so the Any() check in OnActivated can run before any rows have been
    /// loaded.
    /// </summary>
    private List<BatchProcessingIngredientDetailRow> _processingRows = [];

    public List<BatchProcessingIngredientDetailRow> ProcessingRows
    {
        get => _processingRows;
        set
        {
            // Equality is by reference, so assigning the same list again raises no notification;
            // OnActivated relies on this when it forces a redraw.
            if (Equals(_processingRows, value)) return;

            _processingRows = value;
            OnPropertyChanged(() => ProcessingRows);
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    public IngredientDetailProcessingViewModel(ISharedConfiguration sharedState)
    {
        _sharedState = sharedState;
        _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        _auditSessionHelper = new AuditSessionHelper(ApiClient, new ApplicationSettings(ClientContext));

        _batchProcessingIngredientDetailHelper = new BatchProcessingIngredientDetailHelper(SharedBusinessServices, _sharedState);
    }

    public override async Task OnActivated()
    {

        await base.OnActivated();
        // The columns are built before the rows are loaded; this works because the grid reads the
        // rows through DynamicItems only when it needs them. The flag is cleared only after both
        // awaits finish, so if either one throws, the next activation tries again.
        if (_sharedState.HasPendingChanges)
        {
            await CreateProcessingGridContext();
            await GetBatchProcessingRows();
            _sharedState.HasPendingChanges = false;
        }
        else
        {
            // Assigning null and then the old list raises two notifications. This makes the grid
            // redraw the same rows, which reassigning the same reference alone would not do.
            if (ProcessingRows.Any())
            {
                var rows = ProcessingRows;
                ProcessingRows = null;
                ProcessingRows = rows; // trigger a refresh while remaining on the page
            }
        }

    }

    private async Task CreateProcessingGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingIngredientDetailRow>();
        // This column's value is the row itself and its text is empty. It only shows the row's
        // validation image and state through the decorator.
        ctx.AddFieldCalculated(NorrorelTranslateToken.Field_Result, x => x, x => string.Empty)
            .WithWidthInPixels(60)
            .WithDecorator<BatchProcessingIngredientDetailRow>(x =>
            {
                var row = x.CurrentRow;
                return new NorrorelGridCellDecoration(row.ValidationStateImage, row.ValidationState, false);
            }, x => x.NoUpdateRights)
            ;

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ingredient.Customer.DescriptionOrNoDescription);
        // Status can be edited only when statuses are in use and the configuration asks for status
        // changes. The lookup holds statuses returned for the HasReadPermission filter and then
        // narrowed to those for the ingredient domain type. When statuses are in use but not
        // editable, a read-only label is shown; when statuses are off, there is no column.
        if (_applicationSettings.UseStatuses && _sharedState.Configuration.Settings.DoChangeStatus)
        {
            var statusFilter = new ApiFilter { { "HasReadPermission", "True" } };
            var statusList = (await ApiClient.GetListObjects<ListStatus>(statusFilter))
                .Where(status => status.ForDomainTypeName == BestmixDomainType.Ingredient.Name)
                .ToList();
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Status, x => x.Status, statusList, onSelectItemChanged: IngredientStatusChanged);
        }
        else
        {
            if (_applicationSettings.UseStatuses)
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status.DescriptionOrNoDescription);
        }

        // The template column is always present: an editable lookup of all ingredient templates,
        // or a read-only label.
        if (_sharedState.Configuration.Settings.DoChangeTemplate)
        {
            var templateList = await ApiClient.GetListObjects<ListIngredientTemplate>();
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, x => x.IngredientTemplate, templateList, onSelectItemChanged: IngredientTemplateChanged);
        }
        else
        {
            ctx.AddFieldLabel(BestmixToken.Field_Template, x => x.IngredientTemplate.DescriptionOrNoDescription);
        }


        // These columns appear only when their setting is on. Each has two handlers: one for a
        // single lookup choice and one for values the user edits across several cells at once.
        // There is no read-only fallback.
        if (_sharedState.Configuration.Settings.DoChangeAnalysisBase)
            ctx.AddFieldEnumLookup(BestmixToken.Field_AnalysisBase, x => x.AnalysisBase, BestmixAnalysisBase.GetAll(), IngredientAnalysisBaseChanged, false).OnGridCellsUserEdited = IngredientAnalysisBaseChanged;
        if (_sharedState.Configuration.Settings.DoChangePriceBase)
            ctx.AddFieldEnumLookup(BestmixToken.Field_PriceBase, x => x.PriceBase, BestmixPriceBase.GetAll(), IngredientPriceBaseChanged, false).OnGridCellsUserEdited = IngredientPriceBaseChanged;
        if (_sharedState.Configuration.Settings.DoChangeEquation)
        {
            // Only equations the user may read and that are of the ingredient equation type are
            // offered.
            var lookup = (await ApiClient.GetListObjects<ListEquation>()).Where(x => x.HasReadPermission && x.EquationTypeName == BestmixEquationType.IngredientEquation.Name).ToList();
            ;
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Equation, x => x.Equation, lookup, onSelectItemChanged: IngredientEquationChanged);
        }

        // Reads ProcessingRows each time it is called, so a newly assigned list reaches the grid
        // without building a new context.
        ctx.DynamicItems = () => ProcessingRows;

        ProcessingGridContext = ctx;
    }

    /// <summary>
    /// Only the Id is stored on the row; SaveChanges later works from these row objects.
    /// </summary>
    private Task IngredientStatusChanged(BatchProcessingIngredientDetailRow row, ListStatus status)
    {
        row.StatusId = status.Id;
        return Task.CompletedTask;
    }


    private Task IngredientTemplateChanged(BatchProcessingIngredientDetailRow row, ListIngredientTemplate template)
    {
        row.TemplateId = template.Id;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Each cell's row and value are cast, so a cell holding a different row or value type throws
    /// InvalidCastException.
    /// </summary>
    private Task IngredientAnalysisBaseChanged(List<RowCellValue> cellValues)
    {
        foreach (var cell in cellValues)
        {
            var row = (BatchProcessingIngredientDetailRow)cell.CurrentRow;
            var analysisBase = (BestmixAnalysisBase)cell.CellValue;
            row.AnalysisBase = analysisBase;
        }
        return Task.CompletedTask;
    }


    private Task IngredientAnalysisBaseChanged(BatchProcessingIngredientDetailRow row, BestmixAnalysisBase analysisBase)
    {
        row.AnalysisBase = analysisBase;
        return Task.CompletedTask;
    }

    private Task IngredientPriceBaseChanged(List<RowCellValue> cellValues)
    {
        foreach (var cell in cellValues)
        {
            var row = (BatchProcessingIngredientDetailRow)cell.CurrentRow;
            var priceBase = (BestmixPriceBase)cell.CellValue;
            row.PriceBase = priceBase;
        }
        return Task.CompletedTask;
    }


    private Task IngredientPriceBaseChanged(BatchProcessingIngredientDetailRow row, BestmixPriceBase priceBase)
    {
        row.PriceBase = priceBase;
        return Task.CompletedTask;
    }


    /// <summary>
    /// A null selection sets EquationId to null.
    /// </summary>
    private Task IngredientEquationChanged(BatchProcessingIngredientDetailRow row, ListEquation? equation)
    {
        row.EquationId = equation?.Id;
        return Task.CompletedTask;
    }


    /// <summary>
    /// Replaces the whole list. The setter then notifies, and DynamicItems returns the new rows.
    /// </summary>
    private async Task GetBatchProcessingRows()
    {
        ProcessingRows = await _batchProcessingIngredientDetailHelper.GetIngredientDetailRows(_sharedState.Configuration);
    }

    /// <summary>
    /// Finishing does no work and always reports success; the data is written by Save.
    /// </summary>
    public Task<bool> OnFinish()
    {
        return Task.FromResult(true);
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    public bool FinishFast => false;


    /// <summary>
    /// The busy indicator is disposed before the wait cursor. The audit session is opened with the
    /// IngredientId of every row before the save and is stopped after it. The helper's result is
    /// returned unchanged.
    /// </summary>
    public async Task<bool> Save()
    {
        using (WaitCursor.CreateWaitCursor())
        {
            using (new BusyIndicator(this))
            {
                // Use the shared helper to start an audit session
                await _auditSessionHelper.StartIngredientSession(ProcessingRows.Select(r => r.IngredientId));
                bool result = await _batchProcessingIngredientDetailHelper.SaveChanges(ProcessingRows);
                // Stop the session using the helper
                await _auditSessionHelper.StopSession();
                return result;
            }
        }
    }

    /// <summary>
    /// Saving is always allowed, whatever state the rows are in.
    /// </summary>
    public bool CanSave => true;


}
