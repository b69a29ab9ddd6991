/*
 * Carries the outcome of a frontend task as success, warning or error, with an optional title,
 * message and log data, and turns one or many outcomes into message boxes. The factory methods fix
 * IsSuccess and the box image for each kind. ShowMessage writes a single result's log to that
 * result's own path and then offers to open it. The two multiple-result extensions instead merge
 * every result's log data into one file, whose path LogFileHelper derives from the title and the
 * earliest StartTime. Warnings count as failures, because only the Success factories set
 * IsSuccess.
 */
using Bestmix.Business.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Text;

namespace Bestmix.Frontend.ViewModels.Helpers.FrontendTask;

/// <summary>
/// Every property has a private setter, so each combination of values is fixed by the static
/// factories below.
/// </summary>
public class FrontendTaskResult
{
    public bool IsSuccess { get; private set; }

    /// <summary>
    /// IsError is simply the negation of IsSuccess, so a Warning result also reports IsError as
    /// true.
    /// </summary>
    public bool IsError => !IsSuccess;

    public NorrorelTranslateToken? Title { get; private set; }

    public NorrorelTranslateToken? Message { get; private set; }

    public LogFileData? LogFileData { get; private set; }

    public MsgBoxImage MsgBoxImage { get; private set; }

    /// <summary>
    /// This plain success leaves Title, Message and LogFileData null and MsgBoxImage at its enum
    /// default. Passing it to ShowMessage runs into the Ensure.NotNull check on Message.
    /// </summary>
    public static FrontendTaskResult Success() => new FrontendTaskResult { IsSuccess = true };

    public static FrontendTaskResult Success(NorrorelTranslateToken title, NorrorelTranslateToken errorMessage, LogFileData? logFileData = null) => new()
    {
        IsSuccess = true,
        Title = title,
        Message = errorMessage,
        LogFileData = logFileData,
        MsgBoxImage = MsgBoxImage.Success
    };

    public static FrontendTaskResult Error(NorrorelTranslateToken title, NorrorelTranslateToken errorMessage, LogFileData? logFileData = null) => new()
    {
        IsSuccess = false,
        Title = title,
        Message = errorMessage,
        LogFileData = logFileData,
        MsgBoxImage = MsgBoxImage.Error
    };

    /// <summary>
    /// A warning sets IsSuccess to false. It therefore fails the all-success check in
    /// ShowSuccessMessageForMultiple but passes the IsError check in ShowErrorMessageForMultiple.
    /// </summary>
    public static FrontendTaskResult Warning(NorrorelTranslateToken title, NorrorelTranslateToken message, LogFileData? logFileData = null) => new()
    {
        IsSuccess = false,
        Title = title,
        Message = message,
        LogFileData = logFileData,
        MsgBoxImage = MsgBoxImage.Warning
    };
}

public static class FrontendTaskResultExtensions
{
    public static void ShowMessage(this FrontendTaskResult result, IDialogProvider dialogProvider, INorrorelViewModel dialogOwner)
    {
        Ensure.NotNull(result.Message);

        if (result.LogFileData != null)
        {
            // Lines are appended with no separator after the header or between each other. A line
            // shows on its own in the file only if it already carries a line break.
            var fileContent = new StringBuilder(result.LogFileData.HeaderToken.TokenTranslatedValue);
            foreach (var line in result.LogFileData.LogLines)
            {
                fileContent.Append(line);
            }
            File.WriteAllText(result.LogFileData.FilePath, fileContent.ToString());

            // The Yes/No box defaults to No. Only an explicit Yes opens the log file just written,
            // and a No or a closed box leaves the file unopened.
            var openLogFile = dialogProvider.ShowMessageBox(dialogOwner, result.Message, result.Title, MsgBoxButton.YesNo, result.MsgBoxImage, false, false, MsgBoxResult.No);
            if (openLogFile == true)
            {
                NorrorelProcess.Start(result.LogFileData.FilePath);
                return;
            }
        }
        else
        {
             dialogProvider.ShowMessageBox(dialogOwner, result.Message, result.Title, MsgBoxButton.Ok, result.MsgBoxImage);  
        }
    }

    public static void ShowErrorMessageForMultiple(this IReadOnlyCollection<FrontendTaskResult> results, NorrorelTranslateToken title, IDialogProvider dialogProvider, INorrorelViewModel dialogOwner, NorrorelTranslateToken errorMessageWithComments)
    {
        // Last() throws on an empty collection, so callers must pass at least one result, with the
        // failing one placed last.
        var last = results.Last();
        Ensure.That(last.IsError, "Last result is expected to be the error.");

        // Without log data on the last result, only its message is shown, and log data on earlier
        // results is ignored.
        if (last.LogFileData == null)
        {
            dialogProvider.ShowMessageBox(dialogOwner, last.Message, title, MsgBoxButton.Ok, last.MsgBoxImage);
            return;
        }

        // The merged file includes log data from every result, including earlier successes, not
        // only from the failing last one.
        var filePath = WriteResultsToLogFile(title, results);

        var openLogFile = dialogProvider.ShowMessageBox(dialogOwner, errorMessageWithComments.WithParams(filePath), title, MsgBoxButton.YesNo, MsgBoxImage.Error);
        if (openLogFile == true)
        {
            NorrorelProcess.Start(filePath);
        }
    }

    public static void ShowSuccessMessageForMultiple(this IReadOnlyCollection<FrontendTaskResult> results, NorrorelTranslateToken title, IDialogProvider dialogProvider, ViewModelBase dialogOwner, NorrorelTranslateToken successMessage, NorrorelTranslateToken successWithCommentsMessage)
    {
        Ensure.That(results.All(x => x.IsSuccess));

        // When no result has log data, a hideable dialog keyed by the TaskDefinition token
        // replaces the Yes/No box.
        if (results.All(x => x.LogFileData == null))
        {
            dialogProvider.ShowHideableDialog(dialogOwner, Bestmix.Domain.DomainTypes.BestmixDomainType.TaskDefinition.TranslateToken, successMessage, title, MsgBoxButton.Ok, MsgBoxImage.Success);
            return;
        }

        var filePath = WriteResultsToLogFile(title, results);

        var openLogFile = dialogProvider.ShowMessageBox(dialogOwner, successWithCommentsMessage.WithParams(filePath), title, MsgBoxButton.YesNo, MsgBoxImage.Success);
        if (openLogFile == true)
        {
            NorrorelProcess.Start(filePath);
        }
    }

    private static string WriteResultsToLogFile(NorrorelTranslateToken title, IReadOnlyCollection<FrontendTaskResult> executeResults)
    {
        // Null log data is filtered out before Min is called. Both callers reach this point only
        // when at least one entry is non-null, so Min never sees an empty list. For example, with
        // StartTime values 10:05 and 10:02, the file path is built from 10:02.
        var applicationLogFileResults = executeResults.Select(x => x.LogFileData).Where(x => x != null).ToList();
        var startTime = applicationLogFileResults.Min(x => x.StartTime);
        var filePath = LogFileHelper.GetLogFilePath((string)title, startTime);
        WriteLogFile(filePath, applicationLogFileResults);

        return filePath;
    }

    private static void WriteLogFile(string filePath, IEnumerable<LogFileData> logFileDatas)
    {
        var fileContent = new StringBuilder();
        // Each block holds its header, its lines and then two line breaks, so consecutive blocks
        // are separated by a blank line, in input order.
        foreach (var logFileData in logFileDatas)
        {
            fileContent.Append(logFileData.HeaderToken.TokenTranslatedValue);
            foreach (var line in logFileData.LogLines)
            {
                fileContent.Append(line);
            }
            fileContent.AppendLine();
            fileContent.AppendLine();
        }

        File.WriteAllText(filePath, fileContent.ToString());
    }
}

/// <summary>
/// Values are fixed at construction. FilePath is used only by ShowMessage, because the merged paths
/// compute their own file path from the title and start time.
/// </summary>
public class LogFileData
{
    public LogFileData(string filePath, DateTime startTime, NorrorelTranslateToken headerToken, IReadOnlyCollection<string> logLines)
    {
        this.FilePath = filePath;
        this.StartTime = startTime;
        this.HeaderToken = headerToken;
        this.LogLines = logLines;
    }

    public IReadOnlyCollection<string> LogLines { get; private set; }

    public NorrorelTranslateToken HeaderToken { get; private set; }

    public string FilePath { get; private set; }

    public DateTime StartTime { get; }
}
