/*
 * Runs a server-side read-table verification batch by batch and shows, per read table, entity
 * counts, failures, progress and mismatched ids in a grid. The constructor builds the grid and its
 * context menu, then requests the list of entries from the API and splits it into supported rows,
 * which fill the grid, and unsupported ones, kept in a separate list. StartProcessing walks the
 * checked rows in order and sends repeated batch requests for each row until the row stops
 * processing, merging every reply into it. While a request runs, LongRunningTaskId holds its
 * progress handler's id, which decides whether Start or Cancel is available and is what
 * CancelProcessing cancels on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Bestmix.Domain;
using Key = System.Windows.Input.Key;
using ModifierKeys = System.Windows.Input.ModifierKeys;

namespace Bestmix.Frontend.ViewModels.Startup.Tools;

public class ReadTableVerificationViewModel : DialogViewModelBase
{
    #region Properties

    #region LongRunningTaskId (property)

    /// <summary>
    /// Holds the id of the batch request in flight, or null when idle. Both CanStartProcessing and
    /// CanCancelProcessing are derived from it.
    /// </summary>
    private string _LongRunningTaskId;
    /// <summary>
    /// Set by CancelProcessing and reset at the start of each run. StartProcessing reads it only
    /// after a batch has returned.
    /// </summary>
    private bool _cancelRequested;
    public string LongRunningTaskId
    {
        get => _LongRunningTaskId;
        private set
        {
            if (string.Equals(_LongRunningTaskId, value, StringComparison.Ordinal)) return;
            _LongRunningTaskId = value;
            // The two Can* properties are computed from this id, so they are raised here for the
            // view to refresh its Start and Cancel buttons.
            OnPropertyChanged(() => CanStartProcessing);
            OnPropertyChanged(() => CanCancelProcessing);
            OnPropertyChanged(() => LongRunningTaskId);
        }
    }

    #endregion LongRunningTaskId (property)

    #region ReadTableVerificationInfoContext (property)

    private NorrorelGridContext<ReadTableVerificationInfo> _ReadTableVerificationInfoContext;

    public NorrorelGridContext<ReadTableVerificationInfo> ReadTableVerificationInfoContext
    {
        get => _ReadTableVerificationInfoContext;
        set
        {
            if (Equals(_ReadTableVerificationInfoContext, value)) return;
            _ReadTableVerificationInfoContext = value;
            OnPropertyChanged(() => ReadTableVerificationInfoContext);
        }
    }

    #endregion ReadTableVerificationInfoContext (property)

    #region ProcessLog (property)

    private string _ProcessLog;

    public string ProcessLog
    {
        get => _ProcessLog;
        set
        {
            if (string.Equals(_ProcessLog, value, StringComparison.Ordinal)) return;
            _ProcessLog = value;
            OnPropertyChanged(() => ProcessLog);
        }
    }

    #endregion ProcessLog (property)

    #region CurrentProgress (property)

    private int _CurrentProgress;

    public int CurrentProgress
    {
        get => _CurrentProgress;
        set
        {
            if (_CurrentProgress == value) return;
            _CurrentProgress = value;
            OnPropertyChanged(() => CurrentProgress);
        }
    }

    #endregion CurrentProgress (property)

    #region ReadTableVerificationInfos (property)

    private NorrorelObservableCollection<ReadTableVerificationInfo> _readTableVerificationInfos;

    public NorrorelObservableCollection<ReadTableVerificationInfo> ReadTableVerificationInfos
    {
        get => _readTableVerificationInfos;
        set
        {
            if (Equals(_readTableVerificationInfos, value)) return;
            _readTableVerificationInfos = value;
            OnPropertyChanged(() => ReadTableVerificationInfos);
        }
    }

    #endregion ReadTableVerificationInfos (property)

    #region NotSupportedReadTableVerificationInfos (property)

    private List<ReadTableVerificationInfo> _notSupportedReadTableVerificationInfos;

    public List<ReadTableVerificationInfo> NotSupportedReadTableVerificationInfos
    {
        get => _notSupportedReadTableVerificationInfos;
        set
        {
            if (Equals(_notSupportedReadTableVerificationInfos, value)) return;
            _notSupportedReadTableVerificationInfos = value;
            OnPropertyChanged(() => NotSupportedReadTableVerificationInfos);
        }
    }

    #endregion NotSupportedReadTableVerificationInfos (property)

    #region IsDevEnvironment (property)

    private bool _IsDevEnvironment;

    public bool IsDevEnvironment
    {
        get => _IsDevEnvironment;
        set
        {
            if (_IsDevEnvironment == value) return;
            _IsDevEnvironment = value;
            OnPropertyChanged(() => IsDevEnvironment);
        }
    }

    #endregion

    #endregion

    #region ViewModelBase implementations

    #region DisplayToken (implementation)

    /// <inheritdoc />
    public override NorrorelTranslateToken DisplayToken =>
        "ReadTable verification".AsToken();

    #endregion DisplayToken (implementation)

    #endregion ViewModelBase implementations

    #region CurrentProgressInfo

    public string CurrentProgressInfo
    {
        // The getter always returns an empty string, so the setter's equality check only skips
        // empty values and every other incoming message is processed.
        get => "";
        set
        {
            if (string.Equals(CurrentProgressInfo, value, StringComparison.Ordinal)) return;
            try
            {
                // A message that fails to parse is swallowed by the catch below and changes
                // nothing.
                var rtvInfo = value?.FromJson<ReadTableVerificationInfo>();
                if (rtvInfo != null)
                {
                    // The update is matched to a grid row by ReadTableEntityName. If no row
                    // matches, nothing happens. If two rows shared a name, SingleOrDefault would
                    // throw and the catch would drop the update.
                    ReadTableVerificationInfoContext
                        .Items.SingleOrDefault(x => x.ReadTableInfo.ReadTableEntityName == rtvInfo.ReadTableInfo.ReadTableEntityName)
                        ?.CopyProgress(rtvInfo);
                }
            }
            catch
            {
            }
            OnPropertyChanged(() => CurrentProgressInfo);
        }
    }

    #endregion

    public ReadTableVerificationViewModel()
    {
        _readTableVerificationInfos = [];
        _notSupportedReadTableVerificationInfos = [];

        IsDevEnvironment = true;

        // Gets or creates the user-settings entry for this window with the given values.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 1500, 1000);
        UseModernStyle = false;


        NorrorelGridContext<ReadTableVerificationInfo> context = new();
        context.AddFieldCheckBox("".AsToken(), mappedObj => mappedObj.IsChecked, true).WithWidthInPixels(25);
        context.AddFieldLabel("Type".AsToken(), mappedObj => mappedObj.DomainTypeName!).WithWidthInPixels(120);
        context.AddFieldLabel("Blob collection".AsToken(), mappedObj => mappedObj.ReadTableInfo.BlobPropertyName!).WithWidthInPixels(200);
        context.AddFieldLabel("Read Table".AsToken(), mappedObj => mappedObj.ReadTableInfo.ReadTableEntityName!).WithWidthInPixels(250);
        context.AddFieldCheckBox("List table".AsToken(),mappedObj => mappedObj.ReadTableInfo.IsListReadTable, false).WithWidthInPixels(70);
        context.AddFieldLabel("# Entities".AsToken(), mappedObj => mappedObj.TotalNumberOfEntities!).WithWidthInPixels(70);
        // Each row's tooltip on the failed count is bound to its MismatchToolTip, which is the
        // same text ShowMismatches puts in a dialog.
        context.AddFieldLabel("# Failed".AsToken(), mappedObj => mappedObj.NumberOfFailed!).WithWidthInPixels(70).TooltipBindingPath = "MismatchToolTip";
        context.AddFieldLabel("Progress".AsToken(), mappedObj => mappedObj.CurrentId!).WithWidthInPixels(70);
        context.AddFieldNumeric("Duration".AsToken(), mappedObj => mappedObj.Duration, false, 1).WithWidthInPixels(70);
        context.AddFieldNumericInt("Begin Id".AsToken(), mappedObj => mappedObj.BeginId, false).WithWidthInPixels(70);
        context.AddFieldNumericInt("End Id".AsToken(), mappedObj => mappedObj.EndId, false).WithWidthInPixels(70);
        context.AddFieldNumericInt("Batch size".AsToken(), mappedObj => mappedObj.BatchSize, true).WithWidthInPixels(80);
        context.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton("Select all rows".AsToken(), BestmixImage.SelectRow, CommandBuilder.Create(SelectAll)) { HasAccess = () => true },
            new NorrorelMenuButton("Select unprocessed rows".AsToken(), BestmixImage.SelectRow, CommandBuilder.Create(SelectUnprocessed)) { HasAccess = () => true },
            new NorrorelMenuButton("Copy batch size to full column".AsToken(), BestmixImage.SelectRow, CommandBuilder.Create(CopyBatchSizeToColumn)) { HasAccess = () => true },
            new NorrorelMenuButton("Unsupported readtables".AsToken(), NorrorelImage.Warning, CommandBuilder.Create(ShowUnsupportedReadtables)) { HasAccess = () => true },
            new NorrorelMenuButton("Show mismatched Id's for current row".AsToken(), NorrorelImage.Warning, CommandBuilder.Create(ShowMismatches)) { HasAccess = () => true },
        };
        context.EnableCustomRowColoring = true;
        // The grid stays busy until SetReadTableVerificationInfo clears the flag once the entry
        // list has arrived.
        context.BusyStatus.IsBusy = true;
        context.DragDropMode = NorrorelGridDragDropMode.DefaultSelectRow | NorrorelGridDragDropMode.MultiSelect;
        // The grid uses the same collection instance as ReadTableVerificationInfos, so rows added
        // to that collection later appear in the grid.
        context.Items = ReadTableVerificationInfos;
        
        ReadTableVerificationInfoContext = context;
        ReadTableVerificationInfoContext.BusyStatus.IsBusy = true;
        // The constructor does not wait for this call. SetReadTableVerificationInfo runs as a
        // continuation when the response completes.
        ApiClient.ExecuteFunction(ApiFunction.GetReadTableVerificiationInfo, new RefMap()).ContinueWith(SetReadTableVerificationInfo);
    }

    private void CopyBatchSizeToColumn()
    {
        var selected = ReadTableVerificationInfoContext.SelectedItem;
        if (selected == null) return;

        var batchsize = selected.BatchSize;
        // Applies the selected row's batch size to every row, including the selected row itself.
        // For example, selecting a row with batch size 500 sets all rows to 500. With no
        // selection, nothing changes.
        ReadTableVerificationInfoContext.Items.ForEach(x => x.BatchSize = batchsize);
    }

    private void ShowUnsupportedReadtables()
    {
        // The reasons of all unsupported entries are joined with no separator between them.
        DialogProvider.ShowTextDialog(string.Concat(NotSupportedReadTableVerificationInfos.Select(x => x.ReasonNotSupported)), "Unsupported read table verification");
    }

    private void ShowMismatches()
    {
        var selected = ReadTableVerificationInfoContext.SelectedItem;
        if (selected == null) return;

        // The title names the row as Type.BlobProperty -> ReadTableEntity, for example
        // 'Order.Lines' -> 'OrderLineRead'.
        DialogProvider.ShowTextDialog(selected.MismatchToolTip, $"Mismatches of '{selected.DomainTypeName}.{selected.ReadTableInfo.BlobPropertyName}' -> '{selected.ReadTableInfo.ReadTableEntityName}'");
    }

    private void SetReadTableVerificationInfo(Task<FunctionResponse> response)
    {
        ReadTableVerificationInfoContext.BusyStatus.IsBusy = false;

        // The response holds a JSON list of entries. Each entry goes to exactly one of the two
        // lists, chosen by ReadTableInfo.IsNotSupported.
        var data = response.Result.Result.Json.FromJson<List<ReadTableVerificationInfo>>();
        ReadTableVerificationInfos.AddRange(data.Where(x => !x.ReadTableInfo.IsNotSupported));
        NotSupportedReadTableVerificationInfos.AddRange(data.Where(x => x.ReadTableInfo.IsNotSupported));
    }

    private void SelectAll()
    {
        // Only sets rows to checked and never clears a check.
        ReadTableVerificationInfoContext.Items.ForEach(x => x.IsChecked = true);
    }

    private void SelectUnprocessed()
    {
        // Checks rows not yet processed and leaves the check state of processed rows as it was.
        ReadTableVerificationInfoContext.Items.Where(x => !x.IsProcessed).ForEach(x => x.IsChecked = true);
    }

    public async void StartProcessing()
    {
        ProcessLog = $"Start processing ... \n";
        // The checked rows are captured once here, so checking or unchecking rows during the run
        // does not change what gets processed.
        var activeItems = ReadTableVerificationInfoContext.Items.Where(x => x.IsChecked).ToList();
        ReadTableVerificationInfoContext.SelectedItem = null;
        ReadTableVerificationInfoContext.SelectedItems?.RemoveAll();
        ReadTableVerificationInfoContext.SelectedItems.ForEach(x => x.InitProcessing());

        if(activeItems.IsNullOrEmpty())
        {
            ProcessLog += $"Nothing to  process ... \n";
            return;
        }

        // The flag is reset only after the empty check, so a run that finds nothing to process
        // leaves the flag unchanged.
        _cancelRequested = false;
        CurrentProgress = 0;
        var startime = DateTime.Now;
        foreach (var selected in activeItems)
        {
            // Items run strictly one after another. A row with no ids to process skips the batch
            // loop and is finished straight away.
            selected.InitProcessing();
            ProcessLog += $"{selected.ReadTableInfo.ReadTableEntityName} ... ";
            if (selected.AmountIdsToProcess > 0)
            {
                // Each pass processes one batch on the server. The row's IsProcessing, updated
                // through CopyProgress, ends the loop.
                while (selected.IsProcessing)
                {
                    // A new handler is created for each batch and given CurrentProgress and
                    // CurrentProgressInfo as its targets, so live progress messages reach the
                    // CurrentProgressInfo setter and update the matching row.
                    var notificationHandler = new ProgressNotificationHandler(this, () => CurrentProgress, message: () => CurrentProgressInfo);
                    LongRunningTaskId = notificationHandler.LongRunningTaskId; // Register that it is running
                    // The request is built from a clone whose mismatch collection is emptied, so
                    // the mismatches already gathered on the row are not sent to the server.
                    var rtv = selected.Clone();
                    rtv.Mismatches = new NorrorelObservableCollection<ReadTableVerificationInfo.ReadTableCountMismatch>();
                    var response = await ExecuteFunction(ApiFunction.ReadTableVerfication, new RefMap(), new FunctionArgument().WithJsonObject(rtv), notificationHandler);
                    // A failed batch shows the reason and ends the whole run. Any remaining
                    // checked rows are left unprocessed.
                    if (!response.Success)
                    {
                        DialogProvider.ShowMessageBox(this, response.ReasonFailure, BestmixToken.MsgBox_Failed);
                        LongRunningTaskId = null;
                        return;
                    }

                    // A cancel is noticed only after the current batch has returned. That batch's
                    // result is discarded, and the run stops without finishing the row.
                    if (_cancelRequested)
                    {
                        LongRunningTaskId = null;
                        return;
                    }

                    var rtvInfo = response.Result.Json.FromJson<ReadTableVerificationInfo>();
                    // The server's reply is merged into the real grid row, which updates its
                    // counts, progress and IsProcessing for the next loop check.
                    selected.CopyProgress(rtvInfo);
                }
            }
            selected.FinishProcessing();
            CurrentProgress = 100;
            // The row's duration is logged with one decimal, for example 12.34 becomes "12.3 s".
            ProcessLog += $"{selected.Duration:0.0} s\n";
        }

        // The total is wall-clock time from the first row to the last, so it can differ from the
        // sum of the row durations.
        var totalDuration = (DateTime.Now - startime).TotalSeconds;
        ProcessLog += $"\nFinished processing !\nTotal time: {totalDuration:0.0} s\n";
        LongRunningTaskId = null;
        // Any progress value written during this 100 ms pause is overwritten, so the bar ends at
        // 100.
        await Task.Delay(100);
        CurrentProgress = 100;
    }

    public bool CanStartProcessing => LongRunningTaskId == null;
    public bool CanCancelProcessing => LongRunningTaskId != null;

    /// <summary>
    /// The id is cleared by StartProcessing once the cancelled batch returns, so Start is only
    /// re-enabled after the running loop has stopped.
    /// </summary>
    public async void CancelProcessing()
    {
        // The flag is set before the server call, so StartProcessing stops at its next check even
        // though it is still waiting on the cancelled batch.
        _cancelRequested = true;
        await NotificationApiClient.CancelLongRunningTask(LongRunningTaskId);
    }
}
