/*
 * Writes classification errors to a log file and shows a dialog offering to open it, with the
 * classification-not-possible message and a stop icon in both overloads. One overload takes
 * ready-made lines and passes false for the boolean flag. The other builds lines from the error
 * list through ClassificationErrorLogHelper, prefixes each one and passes true.
 */
using Norrorel.Framework;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Dtos;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class ClassificationErrorFrontendLogHelper
    {
        public static void WriteToLogFileAndShowOpenLogFileDialog(ViewModelBase viewModel, string logFilePrefix, IEnumerable<string> logLines)
        {
            LogFileDialogHelper.WriteToLogFileAndShowOpenLogFileDialog(viewModel, logFilePrefix, logLines, BestmixToken.MsgBox_ClassificationNotPossible, false, MsgBoxImage.Stop);
        }

        public static void WriteToLogFileAndShowOpenLogFileDialog(ViewModelBase viewModel, string logFilePrefix,
            List<DomainKeyWithClassifyErrors> displayValueWithClassifyErrorsList, ISharedBusinessServices services)
        {
            // Each line gets a dash prefix, so a returned line "X" is written as "- X".
            var prefixedLogLines = 
                ClassificationErrorLogHelper.GetLogLines(displayValueWithClassifyErrorsList, services)
                .Select(x => "- " + x).ToList();
            LogFileDialogHelper.WriteToLogFileAndShowOpenLogFileDialog(viewModel, logFilePrefix, prefixedLogLines, BestmixToken.MsgBox_ClassificationNotPossible, true, MsgBoxImage.Stop);
        }
    }
}
