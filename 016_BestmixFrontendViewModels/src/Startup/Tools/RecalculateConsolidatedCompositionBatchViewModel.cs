/*
 * Drives a dialog that recalculates consolidated compositions for recipes, products and rations in
 * server-side batches. The grid context holds one RecalculateConsolidatedCompositionUpdateInfo row
 * per domain type; SetRecalculateConsolidatedCompositionInfo fills it, and the user edits id
 * ranges and batch sizes before starting. StartProcessing walks the rows and sends each row to the
 * server one batch at a time, copying the returned progress back into the row. During a batch,
 * progress JSON arrives through the CurrentProgressInfo setter, and LongRunningTaskId holds the
 * running batch's task id, which switches the start and cancel commands. CancelProcessing sets a
 * flag that StartProcessing reads between batches.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Frontend.ViewModels.Startup.Tools;

public class RecalculateConsolidatedCompositionBatchViewModel : DialogViewModelBase
{
    #region Properties

    /// <summary>
    /// Reset by StartProcessing and set by CancelProcessing; it is read only between batches and
    /// after each row, so a batch already sent still completes.
    /// </summary>
    private bool _cancelRequested;

    #region LongRunningTaskId

    private string? _longRunningTaskId;

    public string? LongRunningTaskId
    {
        get => _longRunningTaskId;
        // CanStartProcessing and CanCancelProcessing are computed from this id, so both are raised
        // here as well as the id itself.
        private set
        {
            if (string.Equals(_longRunningTaskId, value))
            {
                return;
            }

            _longRunningTaskId = value;
            OnPropertyChanged(nameof(CanStartProcessing));
            OnPropertyChanged(nameof(CanCancelProcessing));
            OnPropertyChanged(nameof(LongRunningTaskId));
        }
    }
    #endregion LongRunningTaskId

    #region RecalculateConsolidatedCompositionUpdateInfoContext

    private NorrorelGridContext<RecalculateConsolidatedCompositionUpdateInfo>? _recalculateConsolidatedCompositionUpdateInfoContext;

    public NorrorelGridContext<RecalculateConsolidatedCompositionUpdateInfo>
        RecalculateConsolidatedCompositionUpdateInfoContext
    {
        get => _recalculateConsolidatedCompositionUpdateInfoContext;
        set
        {
            if (Equals(_recalculateConsolidatedCompositionUpdateInfoContext, value))
            {
                return;
            }

            _recalculateConsolidatedCompositionUpdateInfoContext = value;
            OnPropertyChanged(nameof(RecalculateConsolidatedCompositionUpdateInfoContext));
        }
    }

    #endregion RecalculateConsolidatedCompositionUpdateInfoContext

    #region ProcessLog

    private string? _processLog;

    public string? ProcessLog
    {
        get => _processLog;
        set
        {
            if (string.Equals(_processLog, value))
            {
                return;
            }

            _processLog = value;
            OnPropertyChanged(nameof(ProcessLog));
        }
    }

    #endregion ProcessLog

    #region CurrentProgress

    private int _currentProgress;

    public int CurrentProgress
    {
        get => _currentProgress;
        set
        {
            if (_currentProgress == value)
            {
                return;
            }

            _currentProgress = value;
            OnPropertyChanged(nameof(CurrentProgress));
        }
    }

    #endregion CurrentProgress

    /// <summary>
    /// Copied from the application once in the constructor; it decides whether the checkbox column
    /// exists and whether StartProcessing keeps only the checked rows.
    /// </summary>
    private bool _isDevEnvironment;

    public bool IsDevEnvironment
    {
        get => _isDevEnvironment;
        set
        {
            if (_isDevEnvironment == value)
            {
                return;
            }

            _isDevEnvironment = value;
            OnPropertyChanged(nameof(IsDevEnvironment));
        }
    }

    #region DisplayToken

    public override NorrorelTranslateToken DisplayToken => "Recalculate consolidated composition".AsToken();

    #endregion DisplayToken

    #region CurrentProgressInfo

    public string? CurrentProgressInfo
    {
        // The getter always returns an empty string, so the guard below only skips an empty value;
        // every other value, null included, is handled and raises the notification.
        get => "";
        set
        {
            if (string.Equals(CurrentProgressInfo, value))
            {
                return;
            }

            try
            {
                // The JSON is the progress of one row; it is matched to the grid row by
                // DomainTypeName. If two rows shared a name, SingleOrDefault would throw, the
                // catch would absorb it and no row would change.
                var info = value?.FromJson<RecalculateConsolidatedCompositionUpdateInfo>()!;
                if (info != null)
                {
                    var current =
                        RecalculateConsolidatedCompositionUpdateInfoContext.Items.SingleOrDefault(x =>
                            x.DomainTypeName == info.DomainTypeName);
                    current?.CopyProgress(info);
                }
            }
            catch
            {
                //ignore
            }

            OnPropertyChanged(nameof(CurrentProgressInfo));
        }
    }

    #endregion CurrentProgressInfo

    #endregion Properties

    #region Constructors

    public RecalculateConsolidatedCompositionBatchViewModel()
    {
        IsDevEnvironment = NorrorelApplication.CurrentApplication.IsDevEnvironment;
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting);
        UseModernStyle = false;

        var gc = new NorrorelGridContext<RecalculateConsolidatedCompositionUpdateInfo>();
        this.RecalculateConsolidatedCompositionUpdateInfoContext = gc;

        // The checkbox column exists only in the dev environment, which matches StartProcessing
        // filtering on IsChecked only there.
        if (IsDevEnvironment)
        {
            gc.AddFieldCheckBox("".AsToken(),
                    x => x.IsChecked, true,
                    onGridCellUserEdited: null,
                    showHeaderCheckbox: false,
                    checkboxChanged: null)
                .WithWidthInPixels(25);
        }
        gc.AddFieldLabel("Type".AsToken(), x => x.DomainTypeName).WithWidthInPixels(200);
        gc.AddFieldLabel("# Processed".AsToken(), x => x.ProcessedNumberOfEntities).WithWidthInPixels(80);
        gc.AddFieldLabel("# Entities".AsToken(), x => x.TotalNumberOfItems).WithWidthInPixels(80);
        // Begin Id, End Id and Batch size are the only editable columns; they are sent to the
        // server as part of the row when processing starts.
        gc.AddFieldNumericInt("Begin Id".AsToken(), x => x.BeginIdFE, isEditable: true).WithWidthInPixels(80);
        gc.AddFieldNumericInt("End Id".AsToken(), x => x.EndIdFE, isEditable: true).WithWidthInPixels(80);
        gc.AddFieldLabel("Current Id".AsToken(), x => x.CurrentId).WithWidthInPixels(80);
        gc.AddFieldNumeric("Duration (minutes)".AsToken(), x => x.DurationMin, isEditable: false, numberOfDecimals: 1)
            .WithWidthInPixels(120);
        gc.AddFieldNumeric("Estimated total minutes".AsToken(), x => x.EstimatedDurationMin, isEditable: false,
            numberOfDecimals: 1).WithWidthInPixels(150);
        gc.AddFieldNumeric("Estimated minutes left".AsToken(), x => x.EstimagedDurationLeft, isEditable:false,
            numberOfDecimals: 1).WithWidthInPixels(150);
        gc.AddFieldLabel("Min Id".AsToken(), x => x.MinId).WithWidthInPixels(80);
        gc.AddFieldLabel("Max Id".AsToken(), x => x.MaxId).WithWidthInPixels(80);
        gc.AddFieldNumericInt("Batch size".AsToken(), x => x.BatchSize, isEditable: true).WithWidthInPixels(80);
        gc.EnableCustomRowColoring = true;
    }

    #endregion Constructors

    #region Functions

    private void CopyMaxIdToEndId()
    {
        // Resets each row's end of range to the highest id the row reports.
        RecalculateConsolidatedCompositionUpdateInfoContext.Items.ForEach(x => x.EndIdFE = x.MaxId);
    }

    private void CopyValueToColumn()
    {
        // Takes the value of the selected row in the selected column and writes it into every row,
        // so the user sets a range or batch size once for all types.
        var si = RecalculateConsolidatedCompositionUpdateInfoContext.SelectedItem;
        if (si == null)
        {
            return;
        }

        var selected = RecalculateConsolidatedCompositionUpdateInfoContext.SelectedColumn;
        switch (selected.FieldBindingPath)
        {
            case "BeginIdFE":
                var beginId = si.BeginIdFE;
                RecalculateConsolidatedCompositionUpdateInfoContext.Items.ForEach(x => x.BeginIdFE = beginId);
                return;
            case "EndIdFE":
                var endId = si.EndIdFE;
                RecalculateConsolidatedCompositionUpdateInfoContext.Items.ForEach(x => x.EndIdFE = endId);
                return;
            case "BatchSize":
                var batchsize = si.BatchSize;
                RecalculateConsolidatedCompositionUpdateInfoContext.Items.ForEach(x => x.BatchSize = batchsize);
                return;
            case "NumberOfThreads":
                var numberOfThreads = si.NumberOfThreads;
                RecalculateConsolidatedCompositionUpdateInfoContext.Items.ForEach(x => x.NumberOfThreads = numberOfThreads);
                return;
            default:
                // Any other column has no copy rule, so the user gets a warning and nothing
                // changes.
                DialogProvider.ShowMessageBox(this,
                    "Copy to column only valid for start Id, End Id, Batch size and Number of threads".AsToken(),
                    BestmixToken.MsgBox_Failed,
                    MsgBoxButton.Ok, MsgBoxImage.Warning, false, false, MsgBoxResult.Cancel);
                return;
        }
    }

    private void SelectAll()
    {
        RecalculateConsolidatedCompositionUpdateInfoContext.SelectedItems.Clear();
        RecalculateConsolidatedCompositionUpdateInfoContext.SelectedItems.AddRange(
            RecalculateConsolidatedCompositionUpdateInfoContext.Items);
    }

    private void SelectUnprocessed()
    {
        RecalculateConsolidatedCompositionUpdateInfoContext.SelectedItems.Clear();
        RecalculateConsolidatedCompositionUpdateInfoContext.SelectedItems.AddRange(
            RecalculateConsolidatedCompositionUpdateInfoContext.Items.Where(x=> !x.IsProcessed));
    }

    public async Task SetRecalculateConsolidatedCompositionInfo()
    {
        // Clears the busy flag before the three loads run.
        RecalculateConsolidatedCompositionUpdateInfoContext.BusyStatus.IsBusy = false;
        var x = new List<RecalculateConsolidatedCompositionUpdateInfo>();
        // Recipes and rations come from the generic list call, while products come from the
        // GetAllListProducts function and are parsed from its JSON result, then cast to
        // IListObject.
        var recipes = (await ApiClient.GetListObjects(BestmixDomainType.Recipe.ListObjectType, null)).ToList();
        x.Add(new RecalculateConsolidatedCompositionUpdateInfo(BestmixDomainType.Recipe, recipes)
        {
            IsChecked = true,
            BatchSize = 50,
            NumberOfThreads = 1
        });

        var products = (await ApiClient.ExecuteFunction(
            ApiFunction.GetAllListProducts, new Product())).Result.Json.FromJson<List<ListProduct>>()!;
        x.Add(new RecalculateConsolidatedCompositionUpdateInfo(BestmixDomainType.Product, products.ToList<IListObject>())
        {
            IsChecked = true,
            BatchSize = 50,
            NumberOfThreads = 1
        });

        var rations = (await ApiClient.GetListObjects(BestmixDomainType.Ration.ListObjectType, null)).ToList();
        // Rations start unchecked, which only matters in the dev environment, where unchecked rows
        // are skipped. Every row starts with a batch size of 50 and one thread.
        x.Add(new RecalculateConsolidatedCompositionUpdateInfo(BestmixDomainType.Ration, rations)
        {
            IsChecked = false,
            BatchSize = 50,
            NumberOfThreads = 1
        });

        // The list is assigned once, after all three loads, so the grid gets the complete set in a
        // single update.
        RecalculateConsolidatedCompositionUpdateInfoContext.Items = x;
    }

    public async void StartProcessing()
    {
        _cancelRequested = false;
        ProcessLog = "Start processing ... \n";
        // Clears the processed count on every row, including rows that will not be processed in
        // this run.
        RecalculateConsolidatedCompositionUpdateInfoContext.Items.ForEach(x => x.ProcessedNumberOfItems = null);
        var itemsToProcess = RecalculateConsolidatedCompositionUpdateInfoContext.Items.ToList();
        if (IsDevEnvironment)
        {
            itemsToProcess = RecalculateConsolidatedCompositionUpdateInfoContext.Items.Where(x=> x.IsChecked).ToList();
        }
        RecalculateConsolidatedCompositionUpdateInfoContext.SelectedItem = null;
        RecalculateConsolidatedCompositionUpdateInfoContext.SelectedItems?.RemoveAll();

        // With nothing to process the method returns before the progress bar is reset or a task id
        // is set.
        if (itemsToProcess.IsNullOrEmpty())
        {
            return; 
        }

        CurrentProgress = 0;
        var startime = DateTime.Now;
        foreach (var selected in itemsToProcess)
        {
            // Rows are processed one after another in grid order. A failure or a cancel returns
            // early, so the rows that follow are not touched.
            selected.InitProcessing();
            ProcessLog += $"{selected.DomainTypeName} ... ";
            // A row with no ids in range skips the batch loop but is still finished and logged.
            if (selected.AmountIdsToProcess > 0)
            {
                // Each iteration runs one server batch; the loop repeats until the row no longer
                // reports IsProcessing or a cancel was requested.
                while (selected.IsProcessing && !_cancelRequested)
                {
                    // Each batch gets a fresh handler, and its id replaces LongRunningTaskId. This
                    // keeps cancel enabled and start disabled while batches run, and routes this
                    // batch's progress JSON into CurrentProgressInfo.
                    var progressHandler = new ProgressNotificationHandler(this, () => CurrentProgress, null, null,
                        () => CurrentProgressInfo);
                    LongRunningTaskId = progressHandler.LongRunningTaskId;
                    // The whole row is sent as JSON, including its id range, batch size and
                    // current position, so the server continues where the previous batch stopped.
                    var result = await ExecuteFunction(ApiFunction.FormulaRecalculateConsolidatedCompositionBatch,
                        new Recipe(), new FunctionArgument().WithJsonObject(selected), progressHandler);
                    if (!result.Success)
                    {
                        // The server's failure reason is shown, the id is cleared to re-enable
                        // start, and the remaining rows are not processed.
                        DialogProvider.ShowMessageBox(this, result.ReasonFailure, BestmixToken.MsgBox_Failed,
                            MsgBoxButton.Ok, MsgBoxImage.Warning, false, false, MsgBoxResult.Cancel);
                        LongRunningTaskId = null;
                        return;
                    }

                    var resultInfo = result.Result.Json.FromJson<RecalculateConsolidatedCompositionUpdateInfo>()!;
                    // Merges the returned position and counts into the row, which feeds the next
                    // iteration's request and the loop condition.
                    selected.CopyProgress(resultInfo);
                }
            }
            // A cancelled row is not finished and gets no duration in the log.
            if (_cancelRequested)
            {
                LongRunningTaskId = null;
                return;
            }
            selected.FinishProcessing();
            // The bar is set to full after each row, not only at the end.
            CurrentProgress = 100;
            ProcessLog += $"{selected.Duration:0.0} s\n";

        }
        // Total time is measured in seconds from just before the first row; for example, a start
        // at 10:00:00 and an end at 10:02:30 logs 150.0 s.
        var totalTime = (DateTime.Now - startime).TotalSeconds;
        ProcessLog += $"\nFinished processing !\nTotal time: {totalTime:0.0} s\n";
        LongRunningTaskId = null;
        // After a 100 ms pause the bar is set to 100 once more, so it ends at full even if
        // CurrentProgress changed during the pause.
        await Task.Delay(100);
        CurrentProgress = 100;
    }

    public bool CanStartProcessing => LongRunningTaskId == null;

    public bool CanCancelProcessing => LongRunningTaskId != null;

    /// <summary>
    /// This is only reachable while a task id exists. After the cancel request the StartProcessing
    /// loop stops once the current batch returns, and it clears the id, which re-enables start.
    /// </summary>
    public async void CancelProcessing()
    {
        _cancelRequested = true;
        // The id sent belongs to the batch in flight, because StartProcessing replaces
        // LongRunningTaskId with a new handler id for every batch.
        await NotificationApiClient.CancelLongRunningTask(LongRunningTaskId!);
    }

    #endregion Functions
}
