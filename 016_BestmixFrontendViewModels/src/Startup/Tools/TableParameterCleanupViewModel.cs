/*
 * Loads per-ration table parameter size data from the server, shows it in a grid and runs a
 * batched cleanup over it. The constructor calls the table parameters cleanup function with a true
 * flag, and the continuation fills CleanupInfos, sorted by original size, and builds an id lookup.
 * StartProcessing sends the remaining rows in rounds, each with a new progress handler that is
 * given CurrentProgress and CurrentProgressInfo. The CurrentProgressInfo setter applies reported
 * cleaned sizes and recomputes the total. LongRunningTaskId is the shared state that switches
 * Start and Cancel, and CancelProcessing sets a flag the loop checks between rounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Startup.Tools
{
    public class TableParameterCleanupViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Null while idle; otherwise the id of the current server-side task, taken from the
        /// progress handler.
        /// </summary>
        private string _longRunningTaskId;
        /// <summary>
        /// Set by CancelProcessing and only read after a round's response returns, so a round
        /// already running finishes before the loop stops.
        /// </summary>
        private bool _cancelRequested;

        public string LongRunningTaskId
        {
            get => _longRunningTaskId;
            private set
            {
                if (String.Equals(_longRunningTaskId, value, StringComparison.Ordinal)) return;
                _longRunningTaskId = value;
                // CanStartProcessing and CanCancelProcessing are computed from this id, so they
                // are notified whenever it changes.
                OnPropertyChanged(nameof(CanStartProcessing));
                OnPropertyChanged(nameof(CanCancelProcessing));
                OnPropertyChanged(nameof(LongRunningTaskId));
            }
        }

        private NorrorelGridContext<TableParameterCleanupInfoRow> _tableParameterCleanupInfoContext;

        public NorrorelGridContext<TableParameterCleanupInfoRow> TableParameterCleanupInfoContext
        {
            get => _tableParameterCleanupInfoContext;
            set
            {
                if (Equals(_tableParameterCleanupInfoContext, value)) return;
                _tableParameterCleanupInfoContext = value;
                OnPropertyChanged(nameof(TableParameterCleanupInfoContext));
            }
        }

        private string _processLog;

        public string ProcessLog
        {
            get => _processLog;
            set
            {
                if (String.Equals(_processLog, value, StringComparison.Ordinal)) return;
                _processLog = value;
                OnPropertyChanged(nameof(ProcessLog));
            }
        }

        /// <summary>
        /// Baseline for the gain figure: fixed by the first SetTotalSize call that sees it at zero,
        /// and not changed afterwards.
        /// </summary>
        private Int64 _originalSum;

        public Int64 OriginalSum
        {
            get => _originalSum;
            set
            {
                if (_originalSum == value) return;
                _originalSum = value;
                OnPropertyChanged(nameof(OriginalSum));
            }
        }

        private string _totalSize;

        public string TotalSize
        {
            get => _totalSize;
            set
            {
                if (String.Equals(_totalSize, value, StringComparison.Ordinal)) return;
                _totalSize = value;
                OnPropertyChanged(nameof(TotalSize));
            }
        }

        private int _currentProgress = 0;

        public int CurrentProgress
        {
            get => _currentProgress;
            set
            {
                if (_currentProgress == value) return;
                _currentProgress = value;
                OnPropertyChanged(nameof(CurrentProgress));
            }
        }

        private NorrorelObservableCollection<TableParameterCleanupInfoRow> _cleanupInfos = new NorrorelObservableCollection<TableParameterCleanupInfoRow>();

        public NorrorelObservableCollection<TableParameterCleanupInfoRow> CleanupInfos
        {
            get => _cleanupInfos;
            set
            {
                if (Equals(_cleanupInfos, value)) return;
                _cleanupInfos = value;
                OnPropertyChanged(nameof(CleanupInfos));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_TableParameterCleanup;

        public TableParameterCleanupViewModel()
        {
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 1500, 1000);
            UseModernStyle = false;
           
            NorrorelGridContext<TableParameterCleanupInfoRow> context = new NorrorelGridContext<TableParameterCleanupInfoRow>();
            context.AddFieldLabel(nameof(TableParameterCleanupInfoRow.Id).AsToken(), x => x.Id).WithWidthInPixels(80);
            context.AddFieldLabel("Ration code".AsToken(), x => x.Code).WithWidthInPixels(150);
            context.AddFieldLabel("Original size".AsToken(), x => x.OriginalJsonSize).WithWidthInPixels(100);
            context.AddFieldLabel("Cleaned up size".AsToken(), x => x.CleanedUpJsonSize).WithWidthInPixels(100);
            context.AddFieldNumeric("Gained %".AsToken(), x => x.Gained, false, 2).WithWidthInPixels(80);
            context.EnableCustomRowColoring = true;
            // The grid shares the CleanupInfos instance, so rows added in ProcessCleanInfos show
            // up in the grid without replacing Items.
            context.Items = CleanupInfos;
            TableParameterCleanupInfoContext = context;
            // Stays busy until ProcessCleanInfos receives the initial size list.
            TableParameterCleanupInfoContext.BusyStatus.IsBusy = true;
        
            // The call is not awaited; the empty Ration plus the true flag asks for the size list,
            // and the continuation handles the reply.
            _ = ApiClient.ExecuteFunction(ApiFunction.TableParametersCleanup, new Ration(), new FunctionArgument().WithBool(true)).ContinueWith(ProcessCleanInfos);
        }

        private void ProcessCleanInfos(Task<FunctionResponse> response)
        {
            TableParameterCleanupInfoContext.BusyStatus.IsBusy = false;
            // The first Result is the task's FunctionResponse, the second that response's payload,
            // whose JSON holds the rows.
            List<TableParameterCleanupInfoRow> infos = response.Result.Result.Json.FromJson<List<TableParameterCleanupInfoRow>>();
            // Largest originals come first, and this order is also the order StartProcessing sends
            // rows in.
            CleanupInfos.AddRange(infos.OrderByDescending(x => x.OriginalJsonSize));
            // Lookup used by CurrentProgressInfo; ToDictionary throws if two rows share an Id, so
            // Ids must be unique.
            _cleanupInfosDict = CleanupInfos.ToDictionary(x => x.Id);
            SetTotalSize();
        }

        private Dictionary<int, TableParameterCleanupInfoRow> _cleanupInfosDict;

        /// <summary>
        /// Acts as a write-only sink for JSON progress messages: the getter always returns an empty
        /// string, so only an empty value is skipped and every other value is parsed.
        /// </summary>
        public string CurrentProgressInfo
        {
            get => "";
            set
            {
                if (String.Equals(CurrentProgressInfo, value, StringComparison.Ordinal)) return;
                try
                {
                    // A null value gives a null list, so only the total is refreshed.
                    List<TableParameterCleanupInfoRow> progressInfos = value?.FromJson<List<TableParameterCleanupInfoRow>>();
                    if (progressInfos != null)
                    {
                        foreach (TableParameterCleanupInfoRow row in progressInfos)
                        {
                            // An unknown Id, or a message arriving before the lookup exists,
                            // throws; the empty catch then skips the remaining rows and
                            // SetTotalSize.
                            _cleanupInfosDict[row.Id].SetCleanedUpSize(row.CleanedUpJsonSize);
                        }
                    }
                    SetTotalSize();
                }
                catch
                {
                    
                }
                // Raised even when parsing or lookup failed.
                OnPropertyChanged(nameof(CurrentProgressInfo));
            }
        }

        private void SetTotalSize()
        {
            Int64 sum = 0;
            // Uncleaned rows count at their original size: originals 1000 and 500 with the first
            // cleaned to 400 give 900.
            CleanupInfos.ForEach(x => sum += (x.CleanedUpJsonSize ?? x.OriginalJsonSize));
            // The first call after loading sees zero and takes the all-original sum as baseline.
            if (OriginalSum == 0)
            {
                OriginalSum = sum;
            }
            // With baseline 1500 and sum 900 the gain is 600 / 1500 = 0.4, shown with P as 40%; an
            // empty list leaves OriginalSum at zero and gives 0 / 0, which is NaN for doubles.
            double gain = (double) (OriginalSum - sum) / (double) OriginalSum;
            TotalSize = $"Total size: {sum:##,###} bytes (gained {gain:P})";
        }

        public async void StartProcessing()
        {
            _cancelRequested = false;
            CurrentProgress = 0;
            DateTime startTime = System.DateTime.Now;
            ProcessLog += $"Start cleaning up ... ";
            // Only rows not yet marked processed are sent, so a restart after cancel or failure
            // resumes where the last round left off.
            List<TableParameterCleanupInfoRow> cleanupInfos = CleanupInfos.Where(x => x.IsProcessed == false).OrderByDescending(x => x.OriginalJsonSize).ToList();
            while (cleanupInfos.Any())
            {
                TableParameterCleanupInfo cleanupInfo = new TableParameterCleanupInfo();
                cleanupInfo.Rows = cleanupInfos;
                cleanupInfo.TotalRowsToProcess = CleanupInfos.Count;
                // Gives the server the overall position: with 10 rows and 4 remaining,
                // AlreadyProcessed is 6.
                cleanupInfo.AlreadyProcessed = CleanupInfos.Count - cleanupInfos.Count;
                // A new handler, and so a new task id, is made for every round.
                ProgressNotificationHandler handler = new ProgressNotificationHandler(this, () => CurrentProgress, message:() => CurrentProgressInfo);
                LongRunningTaskId = handler.LongRunningTaskId;
                FunctionResponse response = await ExecuteFunction(ApiFunction.TableParametersCleanup, new Ration(), new FunctionArgument().WithJsonObject(cleanupInfo), handler);
                if (!response.Success)
                {
                    // On failure the id is cleared so Start is enabled again, and the loop ends
                    // without writing the finish log.
                    DialogProvider.ShowMessageBox(this, response.ReasonFailure, BestmixToken.MsgBox_Failed);
                    LongRunningTaskId = null;
                    return;
                }

                // Checked only after the round returns, before the remaining rows are recomputed.
                if (_cancelRequested)
                {
                    LongRunningTaskId = null;
                    return;
                }
                
                // The loop repeats until every row reports processed, keeping the descending order
                // of CleanupInfos.
                cleanupInfos = CleanupInfos.Where(x => x.IsProcessed == false).ToList();
            
            }

            double totalTime = (DateTime.Now - startTime).TotalSeconds;
            ProcessLog += $"\nFinished processing !\nTotal time: {totalTime:0.0} s\n";
          
            // Clearing the id re-enables Start and disables Cancel.
            LongRunningTaskId = null;

            await Task.Delay(100);
            // Progress is set to 100 after the loop, whatever value was last reported.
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
            _cancelRequested = true;
            // Tells the server to cancel the task under the current id; StartProcessing sees the
            // flag when that round's response comes back.
            await NotificationApiClient.CancelLongRunningTask(LongRunningTaskId);
        }
    }
}
