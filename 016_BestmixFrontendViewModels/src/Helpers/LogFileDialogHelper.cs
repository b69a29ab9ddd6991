/*
 * Writes the given lines to a log file, then asks the user whether to open it. The file path comes
 * from the prefix and the current local time, and a Yes answer starts the file with the system's
 * default handler.
 */
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class LogFileDialogHelper
{
    private static IDialogProvider DialogProvider => ViewModelBase.ApplicationServices?.DialogProvider;

    public static void WriteToLogFileAndShowOpenLogFileDialog(ViewModelBase viewModel, string logFilePrefix, IEnumerable<string> logLines, NorrorelTranslateToken title, bool append = false,
    MsgBoxImage msgBoxImage = MsgBoxImage.Question, NorrorelTranslateToken? dialogMessage = null)
    {
        var date = NorrorelDateTime.UtcNow.ToLocalTime();
        var logFileName = LogFileHelper.GetLogFilePath(logFilePrefix, date);
        // With append false, an existing file at that path is overwritten. The using block closes
        // the file before the dialog appears, so the file opened afterwards holds every line.
        using (var file = new System.IO.StreamWriter(logFileName, append: append))
        {
            foreach (var lines in logLines)
            {
                file.WriteLine(lines);
            }
        }
        // The dialog uses Yes/No buttons with No as the default result, and the message falls back
        // to a standard prompt when dialogMessage is null.
        bool? messageBoxResult = DialogProvider.ShowMessageBox(viewModel, dialogMessage ?? BestmixToken.MsgBox_DoYouWantToOpenTheLogFile, title, MsgBoxButton.YesNo, msgBoxImage,false,false,MsgBoxResult.No);
        if (messageBoxResult.Value)
        {
            NorrorelProcess.Start(logFileName);
        }
    }
}
