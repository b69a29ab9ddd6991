/*
 * Loads per-domain-type RefMap update info from the API into an editable grid, then regenerates
 * RefMaps for the chosen types one after another. The constructor builds the grid and requests the
 * list without awaiting it, and SetRefMapInfo fills the shared RefMapInfos collection once the
 * response arrives. StartProcessing walks the rows in displayed order, which drag and drop can
 * change. For each row it calls UpdateRefMaps one batch at a time and merges each returned
 * progress into the row. LongRunningTaskId is the shared state that switches the Start and Cancel
 * buttons, and cancelRequested lets CancelProcessing stop the loop after the current batch. A run
 * that finishes without failure or cancellation ends by storing the regeneration date as an
 * application setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Startup.Tools
{
    public class UpdateRefMapsViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Holds the id of the server batch that is currently running; null means idle, and
        /// CanStartProcessing and CanCancelProcessing are computed only from it.
        /// </summary>
        private string longRunningTaskId;
        /// <summary>
        /// Set by CancelProcessing and read by StartProcessing each time a batch returns; it is
        /// reset to false at the start of every run.
        /// </summary>
        private bool cancelRequested;
        private NorrorelGridContext<RefMapUpdateInfo> refMapUpdateInfoContext;

        private string processLog;
        private int currentProgress;
        private NorrorelObservableCollection<RefMapUpdateInfo> refMapInfos;
        private bool isDevEnvironment;

        public string LongRunningTaskId
        {
            get => this.longRunningTaskId;
            private set
            {
                if (string.Equals(this.longRunningTaskId, value, StringComparison.Ordinal)) return;
                this.longRunningTaskId = value;
                // The two Can flags have no backing fields, so their change must be raised here
                // whenever the id changes.
                this.OnPropertyChanged(nameof(CanStartProcessing)); this.OnPropertyChanged(nameof(CanCancelProcessing)); this.OnPropertyChanged(nameof(LongRunningTaskId));
            }
        }
 

        public NorrorelGridContext<RefMapUpdateInfo> RefMapUpdateInfoContext
        {
            get => this.refMapUpdateInfoContext;
            set
            {
                if (Equals(this.refMapUpdateInfoContext, value)) return;
                this.refMapUpdateInfoContext = value;
                this.OnPropertyChanged(nameof(RefMapUpdateInfoContext));
            }
        }

        public string ProcessLog
        {
            get => this.processLog;
            set
            {
                if (string.Equals(this.processLog, value, StringComparison.Ordinal)) return;
                this.processLog = value;
                this.OnPropertyChanged(nameof(ProcessLog));
            }
        }

        public int CurrentProgress
        {
            get => this.currentProgress;
            set
            {
                if (this.currentProgress == value) return;
                this.currentProgress = value;
                this.OnPropertyChanged(nameof(CurrentProgress));
            }
        }

        public NorrorelObservableCollection<RefMapUpdateInfo> RefMapInfos
        {
            get => this.refMapInfos;
            set
            {
                if (Equals(this.refMapInfos, value)) return;
                this.refMapInfos = value;
                this.OnPropertyChanged(nameof(RefMapInfos));
            }
        }

       
        public bool IsDevEnvironment
        {
            get => this.isDevEnvironment;
            set
            {
                if (this.isDevEnvironment == value) return;
                this.isDevEnvironment = value;
                this.OnPropertyChanged(nameof(IsDevEnvironment));
            }
        }

        /// <inheritdoc />

        public override NorrorelTranslateToken DisplayToken
        { 
            get { return "RefMap generation".AsToken();}
        }
             

        public string CurrentProgressInfo
        {
            // The getter always returns an empty string, so the equality check in the setter only
            // skips empty input; every other value is parsed.
            get => "";
            set
            {
                // Receives a JSON RefMapUpdateInfo while a batch runs and copies its progress into
                // the grid row with the same DomainTypeName.
                if (string.Equals(CurrentProgressInfo, value, StringComparison.Ordinal)) return;
              
                try
                {
                    var refmapinfo =
                        (value != null) ? value.FromJson<RefMapUpdateInfo>() : null;
                    if (refmapinfo != null)
                    {
                        // SingleOrDefault throws if two rows share a type name; that exception,
                        // like a parse error, lands in the empty catch, so the update is dropped
                        // but the change is still raised.
                        var entry = this.RefMapUpdateInfoContext.Items.SingleOrDefault(
                            x => x.DomainTypeName == refmapinfo.DomainTypeName);
                        // A type name with no matching row gives null and is ignored.
                        entry?.CopyProgress(refmapinfo);
                    }
                }
                catch
                {
                
                }
             
                this.OnPropertyChanged(nameof(CurrentProgressInfo));
            }
        }

        public UpdateRefMapsViewModel()
        {
            this.refMapInfos = new NorrorelObservableCollection<RefMapUpdateInfo>();
            // Set before the grid is built, because the constructor reads it once to decide on the
            // checkbox column and the context menu; changing it later does not rebuild the grid.
            this.IsDevEnvironment = true;
            this.WindowUserSetting = this.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 1500d, 1000d);
            this.UseModernStyle = false;
            var gridContext = new NorrorelGridContext<RefMapUpdateInfo>();
            if (IsDevEnvironment)
            {
                // The checkbox column exists only in dev mode, where StartProcessing processes
                // just the checked rows.
                gridContext.AddFieldCheckBox("".AsToken(), x => x.IsChecked).WithWidthInPixels(25);
            }

            gridContext.AddFieldLabel("Type".AsToken(), x => x.DomainTypeName)
                .WithWidthInPixels(200);
            gridContext.AddFieldLabel("# Entities".AsToken(), x => x.TotalNumberOfEntities).WithWidthInPixels(80);
            gridContext.AddFieldLabel("# RefMaps".AsToken(), x => x.TotalNumberOfRefmaps).WithWidthInPixels(80);
            gridContext.AddFieldLabel("Current Id".AsToken(), x => x.CurrentId).WithWidthInPixels(80);
            gridContext.AddFieldNumeric("Duration".AsToken(), x => x.Duration, false, 1).WithWidthInPixels(80);
            gridContext.AddFieldLabel("Max Id".AsToken(), x => x.MaxId).WithWidthInPixels(80);
            // Batch size, threads and bulk insert size are among the fields CopyValueToColumn can
            // fill down the whole column.
            gridContext.AddFieldNumericInt("Batch size".AsToken(), x => x.BatchSize, true).WithWidthInPixels(80);
            gridContext.AddFieldNumericInt("Threads".AsToken(), x => x.NumberOfThreads, true).WithWidthInPixels(80);
            gridContext.AddFieldNumericInt("Bulk insert size".AsToken(), x => x.BulkInsertMaxBatchSize, true).WithWidthInPixels(90);
            ;
            if (IsDevEnvironment)
            {
                gridContext.ContextMenuItems = new NorrorelMenuItemCollection()
                { 
                    new NorrorelMenuButton("Select all rows".AsToken(), BestmixImage.SelectRow, this.CommandBuilder.Create(this.SelectAll, null, Key.None, ModifierKeys.None, true), () => true),
                    new NorrorelMenuButton("Select unprocessed rows".AsToken(), BestmixImage.SelectRow, this.CommandBuilder.Create(this.SelectUnprocessed, null, Key.None, ModifierKeys.None, true), () => true),
                    new NorrorelMenuButton("Copy value to full column".AsToken(), BestmixImage.SelectRow, this.CommandBuilder.Create(this.CopyValueToColumn, null, Key.None, ModifierKeys.None, true), () => true),
                };
            }
            else
            {
                gridContext.ContextMenuItems = new NorrorelMenuItemCollection()
                {
                    new NorrorelMenuButton("Copy value to full column".AsToken(), BestmixImage.SelectRow, this.CommandBuilder.Create(this.CopyValueToColumn, null, Key.None, ModifierKeys.None, true), () => true),

                };
            }

            gridContext.EnableCustomRowColoring = true;
            // Stays busy until SetRefMapInfo clears it when the server list arrives.
            gridContext.BusyStatus.IsBusy = true;
            gridContext.DragDropMode = NorrorelGridDragDropMode.Top |NorrorelGridDragDropMode.Between| NorrorelGridDragDropMode.Bottom;
            // The grid shares the same collection instance, so rows added or reordered in
            // RefMapInfos are what the grid shows and what StartProcessing walks.
            gridContext.Items = this.RefMapInfos;
            
            gridContext.ItemsDropped = this.ItemsDropped;
            this.RefMapUpdateInfoContext = gridContext;

            // The request is not awaited; the constructor returns with an empty grid, and the
            // continuation fills it later.
            RefMapUpdateInfoContext.BusyStatus.IsBusy = true;
            ((ICanExecuteApiFunction)ApiClient).ExecuteFunction(ApiFunction.GetRefMapUpdateInfo, new RefMap(), null)
                .ContinueWith(SetRefMapInfo);
        }

        /// <summary>
        /// Runs as the continuation of the info request; reading response.Result on a faulted task
        /// throws an AggregateException.
        /// </summary>
        private void SetRefMapInfo(Task<FunctionResponse> response)
        {
            RefMapUpdateInfoContext.BusyStatus.IsBusy = false;
            var refMapinfos = response.Result.Result.Json.FromJson<List<RefMapUpdateInfo>>();
            foreach (var refMapinfo in refMapinfos)
            {
                // Types with parameter values, the Configuration type and types whose name starts
                // with "Declaration" start with a thread count of 1, which the user can still edit
                // in the grid.
                if (refMapinfo.DomainType.DomainObjectType.Is<IHasParameterValues>() 
                    || refMapinfo.DomainTypeName==BestmixDomainType.Configuration.Name
                    || refMapinfo.DomainTypeName.StartsWith("Declaration"))
                {
                    refMapinfo.NumberOfThreads = 1;
                }
                
            }
            RefMapInfos.AddRange(refMapinfos);
        }

        /// <summary>
        /// Drop handler for moving rows. An empty drop, or a drop onto one of the dragged rows, is
        /// rejected with false. Example: rows A,B,C,D, drag [D] onto B with Bottom: removing D
        /// leaves A,B,C, the index of B is 1 and becomes 2, and D is inserted there to give
        /// A,B,D,C.
        /// </summary>
        async Task<bool> ItemsDropped(IList<object> list, RefMapUpdateInfo refMapUpdateInfo, DragDropTargetMode mode, INorrorelGridContext source)
        {
            // Awaits an already completed task, so the rest runs synchronously.
            await Task.FromResult(true);
  
            if (list.IsNullOrEmpty() || list.Contains(refMapUpdateInfo))
            {
                return false;
            }

            // remove without notification
            this.RefMapInfos.DisableNotification();

            list.ForEach(x => this.RefMapInfos.Remove((RefMapUpdateInfo)x));

            var index = this.RefMapInfos.IndexOf(refMapUpdateInfo);
            if (mode == DragDropTargetMode.Bottom) index++;
            // The post-increment keeps several dragged rows together in their dragged order.
            list.ForEach(x => this.RefMapInfos.Insert(index++, (RefMapUpdateInfo)x));
             
            // Notifications are switched back on only after all removals and insertions are done.
            this.RefMapInfos.EnableNotification(true);

            this.RefMapUpdateInfoContext.ResetSelectedItem();
            // Selects the first dragged row after the move.
            this.RefMapUpdateInfoContext.SelectedItem = list.First() as RefMapUpdateInfo;
            return true;
        }
        
        private void CopyMaxIdToEndId()
        {
            // Sets every row's EndId to that row's own MaxId.
            this.RefMapUpdateInfoContext.Items.ForEach(x=>x.EndId = x.MaxId);
        }
        /// <summary>
        /// Takes the value under the selected cell of the selected row and writes it into that
        /// field of every row. Example: selected row BatchSize 500 in the batch size column gives
        /// every row BatchSize 500. Columns not handled by the switch show a message instead.
        /// </summary>
        private void CopyValueToColumn()
        {
            var selected = RefMapUpdateInfoContext.SelectedItem;
            // Without a selected row there is no source value, so nothing changes.
            if (selected == null) return;
            var column = RefMapUpdateInfoContext.SelectedColumn;
            switch (column.FieldBindingPath)
            {
                    case nameof(RefMapUpdateInfo.BeginId):
                    var beginId = selected.BeginId;
                    RefMapUpdateInfoContext.Items.ForEach(x => x.BeginId = beginId);                
                    break;
                    case nameof(RefMapUpdateInfo.EndId):
                    var endId = selected.EndId;
                    RefMapUpdateInfoContext.Items.ForEach(x => x.EndId = endId);
                    break;
                    case nameof(RefMapUpdateInfo.BatchSize):
                    var batchsize = selected.BatchSize;
                    RefMapUpdateInfoContext.Items.ForEach(x => x.BatchSize = batchsize);
                    break;
                    case nameof(RefMapUpdateInfo.NumberOfThreads):
                    var numberOfThreads = selected.NumberOfThreads;
                    RefMapUpdateInfoContext.Items.ForEach(x => x.NumberOfThreads = numberOfThreads);
                    break;
                    case nameof(RefMapUpdateInfo.BulkInsertMaxBatchSize):
                    var bulkInsertMaxBatchSize = selected.BulkInsertMaxBatchSize;
                    RefMapUpdateInfoContext.Items.ForEach(x => x.BulkInsertMaxBatchSize = bulkInsertMaxBatchSize);
                    break;
                default:
                    this.DialogProvider.ShowMessageBox(this,"Copy to column only valid for: Batch size, Threads , Bulk insert size" .AsToken(), BestmixToken.MsgBox_Failed);
                    break;
            }
        }

        private void SelectAll()
        {
            this.RefMapUpdateInfoContext.Items.ForEach(x => x.IsChecked = true);
        }
        

        private void SelectUnprocessed()
        {
            // Only adds checks; rows that are already processed and checked stay checked.
            this.RefMapUpdateInfoContext.Items.Where(x => x.IsProcessed==false).ForEach(x => x.IsChecked = true);
        }

        /// <summary>
        /// async void, so the caller cannot await it or observe its exceptions; progress is
        /// reported only through ProcessLog, CurrentProgress and the grid rows.
        /// </summary>
        public async void StartProcessing()
        {
            ProcessLog = "Start processing ... \n";
          
            // clear totals
            this.RefMapUpdateInfoContext.Items.ForEach(x => x.TotalNumberOfRefmaps = null);

            // Outside dev mode every row is processed; in dev mode only the checked rows are
            // processed.
            var selection = this.RefMapUpdateInfoContext.Items.ToList();
            if (IsDevEnvironment)
            {
                selection = this.RefMapUpdateInfoContext.Items.Where(x => x.IsChecked).ToList();
            }
            // Clears the grid selection before the loop begins.
            this.RefMapUpdateInfoContext.SelectedItem = null;
            this.RefMapUpdateInfoContext.SelectedItems?.RemoveAll();
            if (selection.IsNullOrEmpty())
            {
                ProcessLog += "Nothing to  process ... \n";
                return;
            }
            else if (selection.Count == this.RefMapUpdateInfoContext.Items.Count())
            {
                ProcessLog += "Truncating [System].[RefMap] table ! \n";
                await this.ExecuteFunction(ApiFunction.DeleteAllRefMaps,new RefMap(),new FunctionArgument());
            }   
            
            
            this.cancelRequested = false;
            this.CurrentProgress = 0;  
            var startime= DateTime.Now;
            foreach (var selected in selection)
            {
                var classInfo=NorrorelMetaModel.GetClassInfo(selected.DomainTypeName);
                // Counts the fields that carry a RefMap id other than -1.
                var numberOfRefmapFields = classInfo.GetAllFieldInfos().Count(x=>x.RefMapId!=-1);

                selected.InitProcessing();
                ProcessLog += $"{selected.DomainTypeName} ... ";
                // A type gets no server calls if it has no ids to process, or if it has no RefMap
                // fields and does not implement IHasCustomBlobReferences. It is still finished and
                // logged.
                if (selected.AmountIdsToProcess>0
                    && (numberOfRefmapFields>0 || classInfo.ClassType.Is<IHasCustomBlobReferences>()))
                {
                    // One UpdateRefMaps call per iteration; the loop repeats until
                    // selected.IsProcessing turns false.
                    while(selected.IsProcessing)
                    {
                        // A new handler per batch gives each call its own long-running task id,
                        // which CancelProcessing uses.
                        var handler =
                            new ProgressNotificationHandler(this, () => this.CurrentProgress, null,null,
                                () => this.CurrentProgressInfo);
                        // Setting the id disables Start and enables Cancel for the duration of
                        // this batch.
                        LongRunningTaskId = handler.LongRunningTaskId;
                        var response = await this.ExecuteFunction(ApiFunction.UpdateRefMaps,new RefMap(), new FunctionArgument().WithJsonObject(selected), handler);
                        // A failed batch shows the reason and stops the whole run; the remaining
                        // types and the date save are skipped.
                        if (!response.Success)
                        {
                            this.DialogProvider.ShowMessageBox(this, response.ReasonFailure.ToTranslateToken(),BestmixToken.MsgBox_Failed);
                            LongRunningTaskId = null;
                            return;
                        }
                        // Cancellation is seen only after the batch returns; that batch's result
                        // is not merged, the remaining types are skipped, and no date is saved.
                        if (this.cancelRequested)
                        {
                            LongRunningTaskId = null;
                            return;
                        }
                        // The returned info carries the progress reached in this batch and is
                        // merged into the row, which moves the loop toward its end.
                        var refMapUpdateInfo = response.Result.Json.FromJson<RefMapUpdateInfo>();
                       selected.CopyProgress(refMapUpdateInfo);
                    }
                }
                
                selected.FinishProcessing();
                // Each finished type sets CurrentProgress to 100 before the next one starts.
                CurrentProgress = 100;
                ProcessLog += $"{selected.Duration:0.0} s\n";
            }

            // Wall-clock time of the whole loop, including the truncate step when it ran.
            var duration = (DateTime.Now - startime).TotalSeconds;
            ProcessLog += $"\nFinished processing !\nTotal time: {duration:0.0} s\n";
            LongRunningTaskId = null;
            // await the update so that the total progress is set correctly
            await Task.Delay(100);
            CurrentProgress = 100;
            
            // Reached only when every selected type has finished without failure or cancellation.
            await SaveLastRefMapDate();
        }

        /// <summary>
        /// True while no batch id is stored, which covers idle time and the time between batches.
        /// </summary>
        public bool CanStartProcessing { get => LongRunningTaskId==null;  }
        public bool CanCancelProcessing { get =>LongRunningTaskId!=null;  }

        /// <summary>
        /// The id is cleared by StartProcessing once the cancelled batch returns, so Start is only
        /// re-enabled after the running loop has stopped.
        /// </summary>
        public async void CancelProcessing()
        {
             // The flag is set before the cancel request, so the loop sees it as soon as the
             // awaited batch returns.
             this.cancelRequested = true;
             await this.NotificationApiClient.CancelLongRunningTask(LongRunningTaskId);
        }

        /// <summary>
        /// Builds a single-entry settings dictionary keyed by the last-regenerate setting name,
        /// with the current local time as a Date value, and saves it through the API.
        /// </summary>
        public async Task SaveLastRefMapDate()
        {
            var settings = new Dictionary<string, IApplicationSetting>();
            settings.Add(BestmixApplicationSettingKey.LastRefMapRegenerateDate.Name, new ApplicationSetting()
            {
               DataTypeName = NorrorelDataType.Date.Name,
                Value = DateTime.Now
            });
            await this.ExecuteFunction(NorrorelApiFunction.SaveApplicationSettings, new ApplicationSetting(), new FunctionArgument().WithJsonObject(settings));
 
        }
    }
}
