using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Business.Extensions;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// A static class for managing entity creation log operations.
/// </summary>
public static class EntityCreationLogHelper
{
  /// <summary>
  /// Writes the event logs to a file and shows a dialog to open the log file.
  /// </summary>
  /// <param name="viewModel">The view model associated with the entity creation log.</param>
  /// <param name="entityCreationLog">The entity creation log containing the logged events.</param>
  /// <param name="sharedBusinessServices">The shared business services used for retrieving log lines.</param>
  /// <param name="dialogTitle">The title of the dialog.</param>
  /// <param name="dialogMessage">The optional message to be displayed in the dialog.</param>
  /// <returns>A task representing the asynchronous operation.</returns>
  public static async Task WriteEventsToLogFileAndShowOpenLogFileDialog(ViewModelBase viewModel, EntityCreationLog entityCreationLog, ISharedBusinessServices sharedBusinessServices, NorrorelTranslateToken dialogTitle, NorrorelTranslateToken? dialogMessage = null)
  {
    // When nothing was logged, no file is written and no dialog is shown.
    if (!entityCreationLog.AnyLoggedEvents())
      return;

    var logLines = await entityCreationLog.GetLogLines(sharedBusinessServices);
    // Every call writes to the same file name, "CreateProductsEventLog", whatever kind of entity
    // was created. The dialog uses the information icon.
    LogFileDialogHelper.WriteToLogFileAndShowOpenLogFileDialog(viewModel, "CreateProductsEventLog", logLines, dialogTitle, false, MsgBoxImage.Information, dialogMessage);
  }
}
