/*
 * Builds commands that open the table edit dialog for the row they are executed with. Each row is
 * cast to ParameterValue.
 */
namespace Bestmix.Frontend.ViewModels.Common.TableParameter
{
  using System.Windows.Input;
  using Norrorel.Framework.Frontend.Interfaces.Builders;
  using Norrorel.Framework.Frontend.ViewModels.Base;
  using Bestmix.Domain.Blobs;

  internal static class TableParameterCommandBuilderExtensions
  {
    /// <summary>
    /// Uses a fixed reference-column choice (none by default) and no edit callback.
    /// </summary>
    public static ICommand CreateOpenTableEditDialogCommand(this ICommandBuilder commandBuilder, bool showReferenceColumns = false)
    {
      return commandBuilder.CreateOpenTableEditDialogCommand(() => showReferenceColumns, null);
    }

    public static ICommand CreateOpenTableEditDialogCommand(this ICommandBuilder commandBuilder, System.Func<bool> showReferenceColumnsProvider, System.Action onTableParameterValueEdited)
    {
      return commandBuilder.CreateAsync((row) =>
      {
        // showReferenceColumnsProvider is evaluated each time the command runs, so the
        // reference-column choice follows the state at that moment. The lambda returns a completed
        // task right after ShowDialog.
        var dialog = new TableEditDialogViewModel((ParameterValue)row, showReferenceColumnsProvider(), onTableParameterValueEdited);
        ViewModelBase.ApplicationServices.DialogProvider.ShowDialog(dialog);
        return System.Threading.Tasks.Task.CompletedTask;
      });
    }
  }
}
