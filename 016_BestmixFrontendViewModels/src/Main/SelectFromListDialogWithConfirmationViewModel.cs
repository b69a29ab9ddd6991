/*
 * Extends the list selection dialog with a yes/no question on confirm and with preselection of ids
 * after the view loads. The warning title and message are notifying properties used by
 * ShowConfirmSelectionWarning, which subclasses may override. Loading waits for the inner select
 * view model to initialize before it applies the stored ids.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main
{
  /// <summary>The generic view model for select an item - with confirmation.</summary>
  /// <typeparam name="TList">The type of the t list.</typeparam>
  /// <seealso cref="SelectFromListDialogViewModel{TList}" />
  public class SelectFromListDialogWithConfirmationViewModel<TList> : SelectFromListDialogViewModel<TList> where TList : class, IListObject
  {
    private List<int> _preselectedIds;

    /// <summary>
    /// A multi-select list dialog whose confirm button asks the warning question first; the
    /// preselected ids are checked once the view has loaded.
    /// </summary>
    public SelectFromListDialogWithConfirmationViewModel(IEnumerable<int> preselectedIds, NorrorelTranslateToken dialogTitle,
      NorrorelTranslateToken warningTitle, NorrorelTranslateToken confirmToken, NorrorelTranslateToken warningMessage)
      : base(true)
    {
      // A null sequence becomes an empty list, so preselection then applies no ids.
      _preselectedIds = preselectedIds?.ToList() ?? new List<int>();
      DialogTitle = dialogTitle;
      WarningTitle = warningTitle;
      ConfirmOverrideToken = confirmToken;
      WarningMessage = warningMessage;
    }

    protected NorrorelTranslateToken WarningTitle
    {
      get;
      set
      {
        // Setting an equal token returns early and raises no PropertyChanged.
        if (Equals(field, value))
          return;
        field = value;
        OnPropertyChanged();
      }
    }


    protected NorrorelTranslateToken WarningMessage
    {
      get;
      set
      {
        if (Equals(field, value))
          return;
        field = value;
        OnPropertyChanged();
      }
    }


    public override Task<bool> Confirm()
    {
      // Only an explicit Yes passes; No and a dismissed box (null) both fall through.
      if (ShowConfirmSelectionWarning() == true)
      {
        return base.Confirm();
      }

      // Rejecting skips base.Confirm entirely and reports false.
      return Task.FromResult(false);
    }


    protected virtual bool? ShowConfirmSelectionWarning()
    {
      return DialogProvider.ShowMessageBox(this, WarningMessage, WarningTitle, MsgBoxButton.YesNo, MsgBoxImage.Question);
    }

    public override async Task OnViewLoaded()
    {
      await base.OnViewLoaded();
      await ApplyCheckedState();
    }

    private async Task ApplyCheckedState()
    {
      // Without a select view model the preselection is skipped.
      if (SelectViewModel != null)
      {
        // Polls every 50 ms; the loop ends only when IsInitialized becomes true.
        while (!SelectViewModel.IsInitialized)
        {
          await Task.Delay(50);
        }

        // Clearing first means the checked state comes only from the preselected ids.
        SelectViewModel.ClearSelection();
        await SelectViewModel.ApplyCheckedStateForSelection(_preselectedIds);
      }
    }
  }
}
