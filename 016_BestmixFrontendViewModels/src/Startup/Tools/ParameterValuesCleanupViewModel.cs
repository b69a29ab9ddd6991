/*
 * Lists per-domain-type parameter-value cleanup jobs in a reorderable grid and runs them one type
 * at a time against the ParameterValuesCleanup API function. The constructor fills the grid
 * asynchronously from a single call that passes a true flag. StartProcessing then sends each row
 * back as JSON, repeatedly, copying the returned progress into the row until the row no longer
 * reports IsProcessing. LongRunningTaskId is held while a call is in flight and drives
 * CanStartProcessing and CanCancelProcessing. CancelProcessing sets a flag that the loop reads and
 * also cancels that task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Startup.Tools;

public class ParameterValuesCleanupViewModel : DialogViewModelBase
{
    #region Fields
    private string _longRunningTaskId;
    /// <summary>
    /// Set by CancelProcessing and reset at the start of each run; StartProcessing reads it only
    /// after an awaited call returns, so a cancel takes effect between batches.
    /// </summary>
    private bool _cancelRequested;
    private NorrorelGridContext<ParameterValuesCleanupInfo> _parameterValuesCleanupInfoContext;
    private string _processLog;
    private int _currentProgress;
    /// <summary>
    /// Becomes the grid's Items in the constructor, is filled by SetCleanupInfo and is reordered in
    /// place by ItemsDropped.
    /// </summary>
    private NorrorelObservableCollection<ParameterValuesCleanupInfo> _cleanupInfos =
        new NorrorelObservableCollection<ParameterValuesCleanupInfo>();
    private bool _isDevEnvironment;
    #endregion

    #region Properties
    public string LongRunningTaskId
    {
        get => _longRunningTaskId;
        // Besides its own change, this raises notifications for CanStartProcessing and
        // CanCancelProcessing, because both are computed from this id and would otherwise keep
        // stale enabled states.
        private set
        {
            if (string.Equals(_longRunningTaskId, value)) return;
            _longRunningTaskId = value;
            OnPropertyChanged(nameof(CanStartProcessing));
            OnPropertyChanged(nameof(CanCancelProcessing));
            OnPropertyChanged(nameof(LongRunningTaskId));
        }
    }

    public NorrorelGridContext<ParameterValuesCleanupInfo> ParameterValuesCleanupInfoContext
    {
        get => _parameterValuesCleanupInfoContext;
        set
        {
            if (Equals(_parameterValuesCleanupInfoContext, value)) return;
            _parameterValuesCleanupInfoContext = value;
            NotifyOfPropertyChange(nameof(ParameterValuesCleanupInfoContext));
        }
    }

    public string ProcessLog
    {
        get => _processLog;
        set
        {
            if (string.Equals(_processLog, value)) return;
            _processLog = value;
            NotifyOfPropertyChange(nameof(ProcessLog));
        }
    }

    public int CurrentProgress
    {
        get => _currentProgress;
        set
        {
            if (_currentProgress == value) return;
            _currentProgress = value;
            NotifyOfPropertyChange(nameof(CurrentProgress));
        }
    }

    public NorrorelObservableCollection<ParameterValuesCleanupInfo> CleanupInfos
    {
        get => _cleanupInfos;
        set
        {
            if (Equals(_cleanupInfos, value)) return;
            _cleanupInfos = value;
            NotifyOfPropertyChange(nameof(CleanupInfos));
        }
    }

    public bool IsDevEnvironment
    {
        get => _isDevEnvironment;
        set
        {
            if (_isDevEnvironment == value) return;
            _isDevEnvironment = value;
            NotifyOfPropertyChange(nameof(IsDevEnvironment));
        }
    }

    public override NorrorelTranslateToken DisplayToken => "ParameterValues cleanup".AsToken();

    public string CurrentProgressInfo
    {
        // The getter always yields an empty string, so the equality check only skips an empty
        // value; every other value is parsed and re-notified. The value is read as one
        // ParameterValuesCleanupInfo, and its progress is copied into the grid row with the same
        // DomainTypeName.
        get => "";
        set
        {
            if (string.Equals(CurrentProgressInfo, value)) return;
            try
            {
                var info = value?.FromJson<ParameterValuesCleanupInfo>();
                if (info != null)
                {
                    // SingleOrDefault throws if two rows share a DomainTypeName; the catch below
                    // swallows that along with unreadable JSON, leaving the rows unchanged.
                    var selected = ParameterValuesCleanupInfoContext.Items.SingleOrDefault(x =>
                        x.DomainTypeName == info.DomainTypeName);
                    selected?.CopyProgress(info);
                }
            }
            catch
            {
                // ignored it, just to make sure that reading the nice-to-show stuf will not throw
            }
            NotifyOfPropertyChange(nameof(CurrentProgressInfo));
        }
    }
    #endregion
    
    #region ctor
    public ParameterValuesCleanupViewModel()
    {
        IsDevEnvironment = true;

        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.GetOrCreateKeyForDialog(GetType()));
        UseModernStyle = false;

        var parameterValuesCleanupInfoContext = new NorrorelGridContext<ParameterValuesCleanupInfo>();
        parameterValuesCleanupInfoContext.AddFieldLabel("Type".AsToken(), x => x.DomainTypeName)
            .WithWidthInPixels(200);
        parameterValuesCleanupInfoContext.AddFieldLabel("# Entities".AsToken(),
                x => x.TotalNumberOfEntities)
            .WithWidthInPixels(80);
        parameterValuesCleanupInfoContext.AddFieldLabel("# Processed".AsToken(), 
                x => x.ProcessedNumberOfEntities)
            .WithWidthInPixels(80);
        parameterValuesCleanupInfoContext.AddFieldLabel("Cleaned".AsToken(), 
                x => x.CleanedNumberOfEntities)
            .WithWidthInPixels(80);
        parameterValuesCleanupInfoContext.AddFieldNumeric("Duration".AsToken(), x => x.Duration, false, 1)
            .WithWidthInPixels(80);
        
        parameterValuesCleanupInfoContext.EnableCustomRowColoring = true;
        // Busy stays on until SetCleanupInfo receives the initial list.
        parameterValuesCleanupInfoContext.BusyStatus.IsBusy = true;
        parameterValuesCleanupInfoContext.DragDropMode = NorrorelGridDragDropMode.SourceAndTarget;
        parameterValuesCleanupInfoContext.Items = CleanupInfos;
        parameterValuesCleanupInfoContext.ItemsDropped = ItemsDropped;

        ParameterValuesCleanupInfoContext = parameterValuesCleanupInfoContext;
        ParameterValuesCleanupInfoContext.BusyStatus.IsBusy = true;

        // Loads the initial rows with a blank Ingredient and a true flag; the constructor does not
        // wait, and the continuation fills the grid when the response arrives.
        ApiClient.ExecuteFunction(ApiFunction.ParameterValuesCleanup, new Ingredient(),
            new FunctionArgument().WithBool(true))
            .ContinueWith(SetCleanupInfo);
    }

    private void SetCleanupInfo(Task<FunctionResponse> response)
    {
        ParameterValuesCleanupInfoContext.BusyStatus.IsBusy = false;
        // Result is read twice: first the task's FunctionResponse, then that response's Result,
        // whose Json holds the list of rows.
        var data = response.Result.Result.Json.FromJson<List<ParameterValuesCleanupInfo>>();
        CleanupInfos.AddRange(data);
    }
    #endregion

    #region Methods
    /// <summary>
    /// Moves the dragged rows next to the row they were dropped on, keeping their dragged order.
    /// Returns false and changes nothing when nothing was dragged or the target is itself among
    /// them. Example: rows A,B,C,D with A dropped After C: removing A gives B,C,D, C sits at index
    /// 1, After makes it 2, and inserting A there yields B,C,A,D.
    /// </summary>
    private async Task<bool> ItemsDropped(IList<object> list, ParameterValuesCleanupInfo cleanupInfo, 
        DragDropTargetMode mode, INorrorelGridContext source)
    {
        // Awaits an already completed task, so the method runs synchronously.
        await Task.FromResult(true);
        if (list.IsNullOrEmpty() || list.Contains(cleanupInfo)) return false;

        // Notifications stay off during the removes and inserts and are turned back on once the
        // order is final.
        CleanupInfos.DisableNotification();
        list.ForEach(x => CleanupInfos.Remove((ParameterValuesCleanupInfo)x));

        // The index is looked up after the removals, so shifts caused by removing rows above the
        // target are already accounted for.
        var index = CleanupInfos.IndexOf(cleanupInfo);
        if (mode == DragDropTargetMode.After) index++;
        list.ForEach(x => CleanupInfos.Insert(index++, (ParameterValuesCleanupInfo)x));
        CleanupInfos.EnableNotification(true);
        ParameterValuesCleanupInfoContext.ResetSelectedItem();
        ParameterValuesCleanupInfoContext.SelectedItem = list.First() as ParameterValuesCleanupInfo;
        return true;
    }

    /// <summary>
    /// Works on a snapshot of the grid rows, so reordering during a run does not change it. Each
    /// row is reset and then processed until its IsProcessing is false. A failed call shows the
    /// reason and stops the whole run, leaving later rows untouched. A cancel also stops the run
    /// after the current call returns, and that call's progress is not copied.
    /// </summary>
    public async void StartProcessing()
    {
        ProcessLog = "Start processing ... \n";
        var processItems = ParameterValuesCleanupInfoContext.Items.ToList();
        ParameterValuesCleanupInfoContext.SelectedItem = null;
        ParameterValuesCleanupInfoContext.SelectedItems?.RemoveAll();

        if (processItems.IsNullOrEmpty())
        {
            ProcessLog += "Nothing to  process ... \n";
            return;
        }
        
        _cancelRequested = false;
        CurrentProgress = 0;

        var startime = DateTime.Now;

        // reset all 
        foreach (var cleanupInfo in processItems) 
            cleanupInfo.InitProcessing();
        
        // process all the selected items
        foreach (var selected in processItems)
        {
            ProcessLog += $"{selected.DomainTypeName} ... ";
            // one more time until we reach the last bulk (IsProcessing will be set to false on Api server side
            while (selected.IsProcessing)
            {
                // A new handler, and with it a new LongRunningTaskId, is created for each call;
                // CancelProcessing cancels whichever id is current, and the handler is given
                // CurrentProgress and CurrentProgressInfo as its targets.
                var handler = new ProgressNotificationHandler(this, 
                    () => CurrentProgress, 
                    null,
                    null, 
                    () => CurrentProgressInfo);
                LongRunningTaskId = handler.LongRunningTaskId;
                // The row itself is sent as the JSON argument, carrying the progress copied from
                // the previous response.
                var response = await ExecuteFunction(ApiFunction.ParameterValuesCleanup, new Ingredient(), 
                    new FunctionArgument().WithJsonObject(selected), handler);
                if (!response.Success)
                {
                    DialogProvider.ShowMessageBox(this, response.ReasonFailure,
                        BestmixToken.MsgBox_Failed, image: MsgBoxImage.Error);
                    LongRunningTaskId = null;
                    return;
                }

                if (_cancelRequested)
                {
                    LongRunningTaskId = null;
                    return;
                }

                var info = response.Result.Json.FromJson<ParameterValuesCleanupInfo>();
                selected.CopyProgress(info);
            }

            selected.FinishProcessing();
            // Progress is forced to 100 after each row finishes, whatever value the last handler
            // left.
            CurrentProgress = 100;
            ProcessLog += $"{selected.Duration:0.0} s\n";
        }
        
        // Total time is measured with wall-clock DateTime.Now from before the reset loop.
        var duration = (DateTime.Now - startime).TotalSeconds;

        ProcessLog += $"\nFinished processing !\nTotal time: {duration:0.0} s\n";

        LongRunningTaskId = null;
        await Task.Delay(500);
        CurrentProgress = 100;
    }
    /// <summary>
    /// Start and cancel are exclusive: exactly one is true, depending on whether a task id is held.
    /// </summary>
    public bool CanStartProcessing => LongRunningTaskId == null;

    public bool CanCancelProcessing => LongRunningTaskId != null;
    
    public async void CancelProcessing()
    {
        // The flag is set before the task is cancelled so that, when the awaited call in
        // StartProcessing returns, the loop exits instead of sending another batch.
        _cancelRequested = true;
        await NotificationApiClient.CancelLongRunningTask(LongRunningTaskId);
    }
    #endregion
}
