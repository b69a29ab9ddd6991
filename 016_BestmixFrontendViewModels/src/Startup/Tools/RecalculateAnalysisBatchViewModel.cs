/*
 * Runs the analysis recalculation for recipes as a series of server batches and shows progress for
 * each domain type in a grid. SetRecalculateAnalysisInfo loads the recipe list objects and fills
 * the grid with one row. StartProcessing then works through the rows, calling the
 * recalculate-analysis API function repeatedly per row and copying each returned progress into
 * that row. Progress notifications arrive through the CurrentProgress and CurrentProgressInfo
 * setters. LongRunningTaskId is set before each batch and cleared when the run ends, fails or is
 * cancelled; it drives CanStartProcessing and CanCancelProcessing, and CancelProcessing sets a
 * flag that the loop reads after the current batch returns.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Startup.Tools;

public class RecalculateAnalysisBatchViewModel : DialogViewModelBase
{
	/// <summary>
	/// Stays non-null from the first batch of a run until StartProcessing finishes, fails or stops
	/// on cancel; null means no run is active.
	/// </summary>
	private string _longRunningTaskId;
	/// <summary>
	/// Reset at the start of each run and read only after a batch response has come back.
	/// </summary>
	private bool _cancelRequested;

	public string LongRunningTaskId
	{
		get => _longRunningTaskId;
		private set
		{
			if (string.Equals(_longRunningTaskId, value, StringComparison.Ordinal))
			{
				return;
			}

			_longRunningTaskId = value;
			// Both Can properties are computed from this id, so they need their own notifications
			// or the buttons would keep their old enabled state.
			OnPropertyChanged(() => CanStartProcessing);
			OnPropertyChanged(() => CanCancelProcessing);
			OnPropertyChanged(() => LongRunningTaskId);
		}
	}

	private NorrorelGridContext<RecalculateAnalysisUpdateInfo> _recalculateAnalysisUpdateInfoContext;

	public NorrorelGridContext<RecalculateAnalysisUpdateInfo> RecalculateAnalysisUpdateInfoContext
	{
		get => _recalculateAnalysisUpdateInfoContext;
		set
		{			if (Equals(_recalculateAnalysisUpdateInfoContext, value))
			{
				return;
			}

			_recalculateAnalysisUpdateInfoContext = value;
			OnPropertyChanged(() => RecalculateAnalysisUpdateInfoContext);
		}
	}

	private string _processLog;

	public string ProcessLog
	{
		get => _processLog;
		set
		{
			if (string.Equals(_processLog, value, StringComparison.Ordinal))
			{
				return;
			}

			_processLog = value;
			OnPropertyChanged(() => ProcessLog);
		}
	}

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
			OnPropertyChanged(() => CurrentProgress);
		}
	}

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
			OnPropertyChanged(() => IsDevEnvironment);
		}
	}

	public override NorrorelTranslateToken DisplayToken
	{
		get
		{
			return "Recalculate analysis".AsToken();
		}
	}

	public string CurrentProgressInfo
	{
		// Works as a write-only sink for notification payloads: the getter is always empty, so an
		// empty incoming value is treated as no change.
		get => "";
		set
		{
			if (string.Equals("", value, StringComparison.Ordinal))
			{
				return;
			}

			try
			{
				// The value is expected to be JSON of a RecalculateAnalysisUpdateInfo, which is
				// matched to a grid row by DomainTypeName. Bad JSON, or SingleOrDefault throwing
				// when two rows share a name, is swallowed by the empty catch.
				var info = value?.FromJson<RecalculateAnalysisUpdateInfo>();
				if (info != null)
				{
					var item = RecalculateAnalysisUpdateInfoContext.Items.SingleOrDefault(x => x.DomainTypeName == info.DomainTypeName);
					item?.CopyProgress(info);
				}
			}
			catch
			{
			}

			// Raised even when nothing was parsed or no row matched.
			OnPropertyChanged(() => CurrentProgressInfo);
		}
	}

	/// <summary>
	/// Builds the grid columns once; Items stay empty until SetRecalculateAnalysisInfo runs.
	/// </summary>
	public RecalculateAnalysisBatchViewModel()
	{
		IsDevEnvironment = NorrorelApplication.CurrentApplication.IsDevEnvironment;
		WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 1500, 1000);
		UseModernStyle = false;

		NorrorelGridContext<RecalculateAnalysisUpdateInfo> recalculateAnalysisUpdateInfoContext = new();
		// The checkbox column exists only in the dev environment, matching StartProcessing, which
		// filters on IsChecked only there.
		if (IsDevEnvironment)
		{
			recalculateAnalysisUpdateInfoContext.AddFieldCheckBox("".AsToken(), x => x.IsChecked)
					.WithWidthInPixels(25);
		}
		recalculateAnalysisUpdateInfoContext.AddFieldLabel("Type".AsToken(), x => x.DomainTypeName)
			.WithWidthInPixels(200);
		recalculateAnalysisUpdateInfoContext.AddFieldLabel("# Processed".AsToken(), x => x.ProcessedNumberOfEntities)
			.WithWidthInPixels(80);
		recalculateAnalysisUpdateInfoContext.AddFieldLabel("# Entities".AsToken(), x => x.TotalNumberOfItems)
            .WithWidthInPixels(80);
		recalculateAnalysisUpdateInfoContext.AddFieldNumericInt("Begin Id".AsToken(), x => x.BeginIdFE)
			.WithWidthInPixels(80);
        recalculateAnalysisUpdateInfoContext.AddFieldNumericInt("End Id".AsToken(), x => x.EndIdFE)
	        .WithWidthInPixels(80);
        recalculateAnalysisUpdateInfoContext.AddFieldLabel("Current Id".AsToken(), x => x.CurrentId)
	        .WithWidthInPixels(80);
        recalculateAnalysisUpdateInfoContext.AddFieldNumeric("Duration (minutes)".AsToken(), x => x.DurationMin, false, 1)
	        .WithWidthInPixels(120);
        recalculateAnalysisUpdateInfoContext.AddFieldNumeric("Estimated total minutes".AsToken(), x => x.EstimatedDurationMin, false, 1)
	        .WithWidthInPixels(150);
        recalculateAnalysisUpdateInfoContext.AddFieldNumeric("Estimated minutes left".AsToken(), x => x.EstimagedDurationLeft, false, 1)
	        .WithWidthInPixels(150);
        recalculateAnalysisUpdateInfoContext.AddFieldLabel("Min Id".AsToken(), x => x.MinId)
	        .WithWidthInPixels(80);
        recalculateAnalysisUpdateInfoContext.AddFieldLabel("Max Id".AsToken(), x => x.MaxId)
	        .WithWidthInPixels(80);
        recalculateAnalysisUpdateInfoContext.AddFieldNumericInt("Batch size".AsToken(), x => x.BatchSize)
	        .WithWidthInPixels(80);
        recalculateAnalysisUpdateInfoContext.EnableCustomRowColoring = true;
        RecalculateAnalysisUpdateInfoContext = recalculateAnalysisUpdateInfoContext;
	}

	/// <summary>
	/// Gives each row its own MaxId as the end id, not a shared value.
	/// </summary>
	private void CopyMaxIdToEndId()
    {
        RecalculateAnalysisUpdateInfoContext.Items.ForEach(x =>
        {
	        x.EndIdFE = x.MaxId;
        });
    }

	/// <summary>
	/// Copies the selected row's value in the selected column to every row. For example, with the
	/// selected row's BatchSize at 50 and the Batch size column selected, every row gets 50.
	/// </summary>
	private void CopyValueToColumn()
	{
		var fromItem = RecalculateAnalysisUpdateInfoContext.SelectedItem;
		if (fromItem == null)
		{
			return;
		}
		var column = RecalculateAnalysisUpdateInfoContext.SelectedColumn;
		// The cases compare the column's binding path as text, so they must stay in step with the
		// property names bound in the constructor; any other column falls through to the error
		// message.
		switch (column.FieldBindingPath)
		{
			case "BeginIdFE":
			{
				var beginId = fromItem.BeginIdFE;
				RecalculateAnalysisUpdateInfoContext.Items.ForEach(x => { x.BeginIdFE = beginId; });
				return;
			}
			case "EndIdFE":
			{
				var endId = fromItem.EndIdFE;
				RecalculateAnalysisUpdateInfoContext.Items.ForEach(x => { x.EndIdFE = endId; });
				return;
			}
			case "BatchSize":
			{
				var batchsize = fromItem.BatchSize;
				RecalculateAnalysisUpdateInfoContext.Items.ForEach(x => { x.BatchSize = batchsize; });
				return;
			}
			case "NumberOfThreads":
			{
				var numberOfThreads = fromItem.NumberOfThreads;
				RecalculateAnalysisUpdateInfoContext.Items.ForEach(x => { x.NumberOfThreads = numberOfThreads; });
				return;
			}
		}
		
		DialogProvider.ShowMessageBox(this, "Copy to column only valid for start Id, End Id, Batch size and Number of threads".AsToken(), BestmixToken.MsgBox_Failed, MsgBoxButton.OK,MsgBoxImage.Error);
    }

    private void SelectAll()
    {
	    // Clearing first keeps rows from being added twice to the selection.
	    RecalculateAnalysisUpdateInfoContext.SelectedItems.Clear();
        RecalculateAnalysisUpdateInfoContext.SelectedItems.AddRange(RecalculateAnalysisUpdateInfoContext.Items);
    }

	private void SelectUnprocessed()
    {
        RecalculateAnalysisUpdateInfoContext.SelectedItems.Clear();
        // Selects only rows whose IsProcessed is false.
        RecalculateAnalysisUpdateInfoContext.SelectedItems.AddRange(RecalculateAnalysisUpdateInfoContext.Items.Where(x => x.IsProcessed == false));
    }

	public async Task SetRecalculateAnalysisInfo()
	{
		// Clears the busy flag before the await, so the grid is not shown as busy while the list
		// objects load.
		RecalculateAnalysisUpdateInfoContext.BusyStatus.IsBusy = false;
		List<RecalculateAnalysisUpdateInfo> result = [];
		var recipes= (await ApiClient.GetListObjects(BestmixDomainType.Recipe.ListObjectType)).ToList();
		// Produces a single recipe row, checked, with a batch size of 50 and one thread; assigning
		// Items replaces any earlier rows.
		result.Add(new RecalculateAnalysisUpdateInfo(BestmixDomainType.Recipe, recipes){IsChecked = true, BatchSize = 50, NumberOfThreads = 1});
		
		RecalculateAnalysisUpdateInfoContext.Items = result;
	}


	/// <summary>
	/// As an async void method, it returns to its caller at the first await, and the caller cannot
	/// await the run's completion.
	/// </summary>
	public async void StartProcessing()
    {
		ProcessLog = "Start processing ... \n";
		RecalculateAnalysisUpdateInfoContext.Items.ForEach(x =>
		{
			// Resets the processed count on every row, including rows that will not be processed
			// in this run.
			x.ProcessedNumberOfItems = null;
		});
		var infos = RecalculateAnalysisUpdateInfoContext.Items.ToList();
		if (IsDevEnvironment)
		{
			infos = RecalculateAnalysisUpdateInfoContext.Items.Where(x => x.IsChecked).ToList();
		}
		RecalculateAnalysisUpdateInfoContext.SelectedItem = null;
		RecalculateAnalysisUpdateInfoContext.SelectedItems?.RemoveAll();
		// With nothing to process, it returns before LongRunningTaskId is set, so the Start/Cancel
		// state does not change.
		if (infos.IsNullOrEmpty())
		{
			return;
		}

		_cancelRequested = false;
		CurrentProgress = 0;
		DateTime startime = DateTime.Now;
		foreach (var info in infos)
		{
			info.InitProcessing();
			ProcessLog += $"{info.DomainTypeName} ... ";
			// Rows with no ids to process skip the batch loop but are still finished and logged.
			if (info.AmountIdsToProcess > 0)
			{
				// The view model never clears IsProcessing itself; the loop ends only through the
				// progress copied from each response.
				while (info.IsProcessing)
				{
					// A new handler per batch gives each server call its own task id, which is
					// published so that Cancel targets the running batch.
					var handler = new ProgressNotificationHandler(this, () => CurrentProgress, null, null, () => CurrentProgressInfo);
					LongRunningTaskId = handler.LongRunningTaskId;
					// Sends the row itself as the JSON argument, so the server receives the
					// current begin, end, batch size and thread settings.
					var response = await ExecuteFunction(ApiFunction.FormulaRecalculateAnalysisBatch, new Recipe(), new FunctionArgument().WithJsonObject(info), handler);
					if (!response.Success)
					{
						// A failed batch stops the whole run, leaving the remaining rows
						// unprocessed.
						DialogProvider.ShowMessageBox(this, response.ReasonFailure.ToTranslateToken(), BestmixToken.MsgBox_Failed, MsgBoxButton.OK, MsgBoxImage.Error);
						LongRunningTaskId = null;
						return;
					}

					// Cancellation is checked only after the batch returns, and the cancelled
					// batch's result is not copied into the row.
					if (_cancelRequested)
					{
						LongRunningTaskId = null;
						return;
					}

					var progress = response.Result.Json.FromJson<RecalculateAnalysisUpdateInfo>();
					info.CopyProgress(progress);
				}
			}

			info.FinishProcessing();
			CurrentProgress = 100;
			ProcessLog += $"{info.Duration:0.0} s\n";
		}

        // Wall-clock seconds for all rows, including the time spent waiting on the server.
        var total = (DateTime.Now - startime).TotalSeconds;
		ProcessLog += $"\nFinished processing !\nTotal time: {total:0.0} s\n";
		LongRunningTaskId = null;
        // Setting progress to 100 again after the pause overrides any progress value set by a
        // notification that arrives in the meantime.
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
		// The flag is set before the server cancel, so when the interrupted batch returns, the
		// loop exits instead of starting another batch.
		_cancelRequested = true;
		await NotificationApiClient.CancelLongRunningTask(LongRunningTaskId);
	}
}
