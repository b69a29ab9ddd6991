using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.ViewModels.Base;

/// <summary>
/// Contains logic to deal with wizard pages via <see cref="IWizardContext"/>
/// </summary>
/// <seealso cref="ViewModelBase" />
/// <seealso cref="IDialog" />
/// <remarks>A wizard can not be minimized, if a th object is required consider it to be a service.</remarks>
public abstract class WizardViewModelBase : ViewModelBase, IDialog
{
    public IWizardContext WizardContext { get; }

    private ICommand goToPrevious;

    /// <summary>
    /// Gets the previous wizard page button.
    /// </summary>
    public ICommand GoToPreviousCommand
    {
        get => goToPrevious;
        private set
        {
            goToPrevious = value;
            OnPropertyChanged(nameof(GoToPreviousCommand));
        }
    }

    private ICommand goToNext;

    /// <summary>
    /// Gets the next wizard page button.
    /// </summary>
    public ICommand GoToNextCommand
    {
        get => goToNext;
        private set
        {
            goToNext = value;
            OnPropertyChanged(nameof(GoToNextCommand));
        }
    }

    private ICommand cancel;

    /// <summary>
    /// Gets the cancel wizard button.
    /// </summary>
    public ICommand CancelCommand
    {
        get => cancel;
        private set
        {
            cancel = value;
            OnPropertyChanged(nameof(CancelCommand));
        }
    }

    private ICommand finish;

    /// <summary>
    /// Gets the finish wizard button.
    /// </summary>
    public ICommand FinishCommand
    {
        get => finish;
        private set
        {
            finish = value;
            OnPropertyChanged(nameof(FinishCommand));
        }
    }

    private ICommand goToPage;

    /// <summary>
    /// Gets the button that navigates to a specific page.
    /// Parameter cast to <c>int</c>.
    /// </summary>
    public ICommand GoToPageCommand
    {
        get => goToPage;
        private set
        {
            goToPage = value;
            OnPropertyChanged(nameof(GoToPageCommand));
        }
    }

    private WindowUserSetting windowUserSetting;

    public WindowUserSetting WindowUserSetting
    {
        get => windowUserSetting;
        set
        {
            windowUserSetting = value;
            OnPropertyChanged(nameof(WindowUserSetting));
        }
    }

    private bool isResizable;

    public bool IsResizable
    {
        get => isResizable;
        set
        {
            isResizable = value;
            OnPropertyChanged(nameof(IsResizable));
        }
    }

    private bool dialogResult;

    public bool DialogResult
    {
        get => dialogResult;
        set
        {
            dialogResult = value;
            OnPropertyChanged(nameof(DialogResult));
        }
    }

    private NorrorelImage icon;

    public NorrorelImage Icon
    {
        get => icon;
        set
        {
            icon = value;
            OnPropertyChanged(nameof(Icon));
        }
    }

    public System.Collections.Generic.List<DialogButton> DialogButtons { get; } = [];

    public override NorrorelTranslateToken DisplayToken => WizardContext.DisplayToken;

    private Func<bool, Task> closeDialog = _ => Task.CompletedTask;

    public Func<bool, Task> CloseDialog
    {
        get => closeDialog;
        set
        {
            closeDialog = value;
            OnPropertyChanged(nameof(CloseDialog));
        }
    }

    protected WizardViewModelBase(IWizardContext wizard)
    {
        WizardContext = wizard;
        WindowUserSetting = WizardContext.WindowUserSetting;
        IsResizable = WizardContext.IsResizable;
    }

    public override async Task OnInitialized()
    {
        await WizardContext.SyncPages();

        await ActivateItemAsync(WizardContext.CurrentPage);

        // Commands are built only after the pages are synced and the first page is activated,
        // because their can-execute checks read WizardContext.CurrentPage, which must already be
        // set.
        GoToPreviousCommand = CommandBuilder.CreateAsync(_ => GoToPreviousPage(), _ => WizardContext.CurrentPage.HasPrevious);
        GoToNextCommand = CommandBuilder.CreateAsync(_ => GoToNextPage(), _ => WizardContext.CurrentPage.HasNext);

        CancelCommand = CommandBuilder.CreateAsync(_ => Cancel());
        FinishCommand = CommandBuilder.CreateAsync(_ => Finish());

        // A null command parameter is checked as page 0, but executing with null would fail on the
        // cast to int.
        GoToPageCommand = CommandBuilder.CreateAsync(index => GoToPage((int)index), index => CanGoToPage((int?)index ?? 0));
    }

    public bool CanGoToPage(int i)
    {
        // Every page before the higher of the current and target index must be valid. Example: at
        // page 1 going to page 4, pages 0 to 3 must be valid; going back from page 3 to page 1,
        // pages 0 to 2 must be valid.
        return WizardContext.Pages.Take(Math.Max(WizardContext.CurrentPage.PageIndex, i)).All(page => page.IsValid);
    }

    /// <summary>
    /// Goes to page at given index.
    /// </summary>
    /// <param name="index">The index.</param>
    public async Task<bool> GoToPage(int index)
    {
        // Wizard buttons stay disabled until this method returns, including on the early returns.
        using var wizardButtonDisabler = new WizardButtonDisabler(WizardContext);

        if (index == WizardContext.CurrentPage.PageIndex)
        {
            return true;
        }

        var direction = index < WizardContext.CurrentPage.PageIndex ? WizardPageDirection.Previous : WizardPageDirection.Next;

        // The current page may veto leaving, in either direction; then nothing moves and the
        // progress bar is not refreshed.
        if (!await WizardContext.CurrentPage.OnLeave(direction))
        {
            return false;
        }

        // Pages are synced again after leaving, because the left page may have changed which pages
        // exist or are valid before the target is checked.
        await WizardContext.SyncPages(true);

        if (direction == WizardPageDirection.Previous)
        {
            // Moving backwards hides user messages so errors from later pages are not shown on an
            // earlier one.
            WizardContext.ShowUserMessages = false;
        }

        var canContinue = CanGoToPage(index);

        if (canContinue)
        {
            await HandlePageMove(index);
        }

        // The progress bar is refreshed even when the move is refused, because the sync above may
        // have changed page validity.
        WizardContext.UpdateProgressBar();

        return canContinue;
    }

    /// <summary>
    /// Handles the page move from <see cref="IWizardPageContext.CurrentPage" /> to given index.
    /// </summary>
    /// <param name="targetIndex">Index of the page.</param>
    protected Task HandlePageMove(int targetIndex)
    {
        // The old page is unflagged before CurrentPage is replaced, so only one page carries
        // IsCurrentPage at a time.
        WizardContext.CurrentPage.IsCurrentPage = false;
        WizardContext.CurrentPage = WizardContext.Pages[targetIndex].ViewModel;
        WizardContext.CurrentPage.IsCurrentPage = true;
        return ActivateItemAsync(WizardContext.CurrentPage);
    }

    /// <summary>
    /// Goes to the previous wizard page.
    /// </summary>
    public async Task GoToPreviousPage()
    {
        if (!await GoToPage(WizardContext.CurrentPage.PageIndex - 1))
        {
            // Going back only fails if OnLeave vetoes it or an earlier page is invalid; in both
            // cases the wizard stays on the current page.
            return;
        }
    }

    /// <summary>
    /// Goes to the next wizard page.
    /// </summary>
    public async Task GoToNextPage()
    {
        await GoToPage(WizardContext.CurrentPage.PageIndex + 1);
    }

    /// <summary>
    /// Cancels this wizard.
    /// Performs a dialog close by <see cref="TryCloseAsync" />.
    /// </summary>
    public async Task Cancel()
    {
        DialogResult = false;
        await TryCloseAsync();
    }

    /// <summary>
    /// Finishes this wizard.
    /// Performs a dialog close by <see cref="TryCloseAsync" />.
    /// </summary>
    public async Task Finish()
    {
        var closeDialog = false;

        try
        {
            using var wizardButtonDisabler = new WizardButtonDisabler(WizardContext);

            // Read before any navigation, so it reflects whether the user pressed finish on the
            // finisher page itself.
            var isFinisher = WizardContext.CurrentPage.IsFinisher;

            IWizardFinisher finisher = (IWizardFinisher)WizardContext.Finisher;
            var importPreviewFinisher = WizardContext.Finisher as IWizardImportPreview;

            if (WizardContext.CurrentPage.IsFinisher)
            {
                closeDialog = await HandleFinishAndClose(finisher, importPreviewFinisher, isFinisher);
                return;
            }

            // When finishing from another page, navigate to the finisher first. If that is
            // refused, try to jump to the first invalid page, if there is one; otherwise stay.
            if (!await GoToPage(WizardContext.Finisher.PageIndex))
            {
                var firstInvalidPage = WizardContext.Pages.FirstOrDefault(page => !page.IsValid);

                if (firstInvalidPage is not null)
                {
                    await GoToPage(firstInvalidPage.ViewModel.PageIndex);
                }

                closeDialog = false;
                return;
            }

            // Navigation alone ends here unless the finisher allows finishing fast, the wizard can
            // finish, and it is not an import preview; otherwise the user confirms on the finisher
            // page.
            if (!finisher.FinishFast || !WizardContext.CanFinish ||
                importPreviewFinisher is not null)
            {
                return;
            }

            closeDialog = await HandleFinishAndClose(finisher, importPreviewFinisher, isFinisher);
        }
        finally
        {
            // The closed event is raised here only for a successful finish; cancelled or failed
            // closes are reported from OnCleanup.
            if (closeDialog)
            {
                (WizardContext as WizardContext)?.RaiseWizardClosed(DialogResult);
            }
        }
    }

    private async Task<bool> HandleFinishAndClose(IWizardFinisher finisher, IWizardImportPreview importPreviewFinisher, bool isFinisher)
    {
        if (importPreviewFinisher is not null)
        {
            // The preview may only finish when finish was pressed on the finisher page itself.
            importPreviewFinisher.CanFinishPreview = isFinisher;
        }

        var result = await finisher.OnFinish();

        // Errors on the current page override a successful OnFinish result and keep the dialog
        // open with the messages shown.
        if (!WizardContext.CurrentPage.Errors.IsNullOrEmpty())
        {
            await WizardContext.VisualizeUserMessages(true);
            result = false;
        }
        else
        {
            WizardContext.ShowUserMessages = false;
        }

        if (!result)
        {
            return false;
        }

        // DialogResult is set before closing so OnCleanup sees true and does not raise the closed
        // event a second time.
        DialogResult = true;
        await TryCloseAsync();

        return result;
    }

    protected override Task OnCleanup()
    {
        // Covers cancel and any close without a successful finish; successful finishes already
        // raised the event in Finish.
        if (!DialogResult)
        {
            (WizardContext as WizardContext)?.RaiseWizardClosed(DialogResult);
        }

        return base.OnCleanup();
    }

    public override string AutomationId => AutomationIdHelper.GetAutomationIdForWizardVM(DisplayToken);
}
