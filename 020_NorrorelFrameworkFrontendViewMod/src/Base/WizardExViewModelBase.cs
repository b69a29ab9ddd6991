using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Helpers;
using Caliburn.Micro;
using System.ComponentModel;
using System.Windows.Input;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.ViewModels.Base;

/// <summary>
/// The base view model for wizards
/// </summary>
public abstract class WizardExViewModelBase : ViewModelBase, IDialog, INorrorelViewModel
{
    /// <inheritdoc/>
    public IWizardExContext WizardContext { get; }

    private ICommand _goToPreviousCommand;
    private ICommand _goToNextCommand;
    private ICommand _cancelCommand;
    private ICommand _finishCommand;
    private ICommand _goToPageCommand;
    private WindowUserSetting _windowUserSetting;
    private bool _isResizable;
    private bool _dialogResult;
    private NorrorelImage _icon;
    private Func<bool, Task> _closeDialog;

    /// <inheritdoc />
    protected WizardExViewModelBase(IWizardExContext wizard)
    {
        WizardContext = wizard;
        WindowUserSetting = WizardContext.WindowUserSetting;
        IsResizable = WizardContext.IsResizable;
    }

    /// <inheritdoc />
    public override async Task OnInitialized()
    {
        // The starting page is activated before the commands exist, because their can-execute
        // checks read the current page.
        await ActivateItemAsync(WizardContext.CurrentPage);

        GoToPreviousCommand = CommandBuilder.CreateAsync(_ => GoToPreviousPage(), _ => WizardContext.CurrentPage.HasPrevious);

        GoToNextCommand = CommandBuilder.CreateAsync(_ => GoToNextPage(), _ => WizardContext.CurrentPage.HasNext);

        CancelCommand = CommandBuilder.CreateAsync(_ => Cancel(), _ => true);

        FinishCommand = CommandBuilder.CreateAsync(_ => Finish(), _ => true);

        // A null command parameter counts as index 0 for the can-execute check.
        GoToPageCommand = CommandBuilder.CreateAsync(index => GoToPage((int)index), index => CanGoToPage((int?)index ?? 0));
    }

    /// <summary>
    /// Determines whether the wizard can switch to the given page
    /// </summary>
    /// <param name="i">The index of the page to switch to</param>
    /// <returns></returns>
    public bool CanGoToPage(int i)
    {
        // Every page before the larger of the current and target index must be valid, so going
        // forward also checks the page being left. From page 2 to page 5, pages 0 to 4 must be
        // valid; from page 3 back to page 1, pages 0 to 2 must be valid.
        return WizardContext.Pages.Take(Math.Max(WizardContext.CurrentPage.PageIndex, i)).All(page => page.IsValid);
    }

    /// <summary>
    /// Makes the wizard switch to a given page
    /// </summary>
    /// <param name="index">The page to switch to</param>
    /// <returns></returns>
    public async Task<bool> GoToPage(int index)
    {
        using (new WizardExButtonDisabler(WizardContext))
        {
            if (index == WizardContext.CurrentPage.PageIndex)
                return true;

            var direction = index < WizardContext.CurrentPage.PageIndex ? WizardExPageDirection.Backward : WizardExPageDirection.Forward;
            // The current page can refuse to be left; the move is dropped and the progress bar is
            // not updated.
            if (!await WizardContext.CurrentPage.OnLeave(direction))
                return false;

            var isFinishingFast = false;
            // A jump counts as a fast finish only when the target is the finisher and the current
            // page is not the one just before it.
            if (index == WizardContext.Finisher.PageIndex && WizardContext.CurrentPage.PageIndex != WizardContext.Finisher.PageIndex - 1)
            {
                isFinishingFast = true;
                await WizardContext.OnBeforeTryFinishFast();
            }

            // Pages are synced after the fast-finish hook, so the finisher index read next
            // reflects any changes that hook made.
            await WizardContext.SyncPages();

            // OnBeforeTryFinishFast may move the finisher page
            if (isFinishingFast && WizardContext.Finisher.PageIndex != index)
            {
                // If the finisher has moved, the target follows it, so a fast finish still lands
                // on the finisher.
                index = WizardContext.Finisher.PageIndex;
            }

            if (direction == WizardExPageDirection.Backward)
            {
                // Going back hides user messages, so errors are shown again only when moving
                // forward or finishing.
                WizardContext.ShowUserMessages = false;
            }

            // Validity is checked after syncing, and a forward move onto an invalid earlier page
            // is refused rather than thrown.
            var canContinue = CanGoToPage(index);
            if (canContinue)
            {
                await HandlePageMove(index);
            }

            // The progress bar is updated even when the move was refused, since syncing may have
            // changed the pages.
            WizardContext.UpdateProgressBar();

            return canContinue;
        }
    }

    /// <summary>
    /// Handles the current page switching
    /// </summary>
    /// <param name="targetIndex">The target page index</param>
    /// <returns></returns>
    protected Task HandlePageMove(int targetIndex)
    {
        // The old page's flag is cleared before the new page's flag is set, so only one page is
        // marked current when activation runs.
        WizardContext.CurrentPage.IsCurrentPage = false;
        WizardContext.CurrentPage = WizardContext.Pages[targetIndex].ViewModel;
        WizardContext.CurrentPage.IsCurrentPage = true;

        return ActivateItemAsync(WizardContext.CurrentPage);
    }

    /// <summary>
    /// Moves the wizard to the previous page
    /// </summary>
    /// <returns></returns>
    public async Task GoToPreviousPage()
    {
        // A refused backward move leaves the wizard on the current page, as a refused forward move
        // in GoToNextPage does.
        await GoToPage(WizardContext.CurrentPage.PageIndex - 1);
    }
    /// <summary>
    /// Moves the wizard to the next page
    /// </summary>
    /// <returns></returns>
    public async Task GoToNextPage()
    {
        await GoToPage(WizardContext.CurrentPage.PageIndex + 1);
    }

    /// <summary>
    /// Finishes the wizard abruptly
    /// </summary>
    public async Task Cancel()
    {
        DialogResult = false;
        await TryCloseAsync();
    }

    /// <summary>
    /// Makes the wizard conclude the job
    /// </summary>
    public async Task Finish()
    {
        var raiseClosed = true;
        using (new WizardExButtonDisabler(WizardContext, WizardContext.CloseWizardOnSuccessFullFastFinish))
        {
            await WizardContext.SyncPages();

            var finisher = (IWizardExFinisher)WizardContext.Finisher;
            if (!WizardContext.CurrentPage.IsFinisher)
            {
                // the wizard can only be finished from last current page, so we need to go to it, enable the messages and move focus
                WizardContext.IsFinishingFast = true;
                // An invalid current page stops the fast finish before any navigation, and
                // WizardClosed is not raised.
                if (!WizardContext.Pages[WizardContext.CurrentPage.PageIndex].IsValid)
                    return;

                if (!await GoToPage(WizardContext.Finisher.PageIndex))
                {
                    // When the finisher cannot be reached, the wizard jumps to the first invalid
                    // page, if there is one, so the user sees what blocks finishing.
                    if (WizardContext.Pages.Any(page => !page.IsValid))
                        await GoToPage(WizardContext.Pages.First(page => !page.IsValid).ViewModel.PageIndex);

                    await WizardContext.SyncPages();
                    // The wizard stays open here, so no closed event may be raised.
                    raiseClosed = false;
                }
                else
                {
                    bool finish = WizardContext.CloseWizardOnSuccessFullFastFinish;

                    raiseClosed = finish && await HandleFinishAndClose(finisher);
                }
                WizardContext.IsFinishingFast = false;
            }
            else
            {
                // The finish is started from the finisher page itself, so no navigation is needed.
                raiseClosed = await HandleFinishAndClose(finisher);
            }
        }

        // The closed event for a successful finish is raised here, after the button disabler has
        // been disposed.
        if (raiseClosed)
        {
            (WizardContext as WizardExContext)?.RaiseWizardClosed(DialogResult);
        }
    }

    private async Task<bool> HandleFinishAndClose(IWizardExFinisher finisher)
    {
        var allowClose = await finisher.OnFinish();

        // Errors left on the current page after OnFinish block the close, even when the finisher
        // allowed it.
        if (!WizardContext.CurrentPage.Errors.IsNullOrEmpty())
        {
            // open page level messages as well
            await WizardContext.VisualizeUserMessages(true);

            allowClose = false;
        }
        else
        {
            WizardContext.ShowUserMessages = false;
        }

        if (allowClose)
        {
            DialogResult = true;
            await TryCloseAsync();
        }

        return allowClose;
    }

    /// <inheritdoc/>
    protected override Task OnCleanup()
    {
        // Only an unsuccessful result raises the closed event during cleanup; a successful finish
        // has already raised it in Finish, and this check stops it being raised twice.
        if (!DialogResult) (WizardContext as WizardExContext)?.RaiseWizardClosed(DialogResult);

        return base.OnCleanup();
    }
    /// <inheritdoc/>
    public ICommand GoToPreviousCommand { get => _goToPreviousCommand; private set { _goToPreviousCommand = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(GoToPreviousCommand))); } }

    /// <inheritdoc/>
    public ICommand GoToNextCommand { get => _goToNextCommand; private set { _goToNextCommand = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(GoToNextCommand))); } }

    /// <inheritdoc/>
    public ICommand CancelCommand { get => _cancelCommand; private set { _cancelCommand = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(CancelCommand))); } }

    /// <inheritdoc/>
    public ICommand FinishCommand { get => _finishCommand; private set { _finishCommand = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(FinishCommand))); } }

    /// <inheritdoc/>
    public ICommand GoToPageCommand { get => _goToPageCommand; private set { _goToPageCommand = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(GoToPageCommand))); } }

    /// <inheritdoc />
    public WindowUserSetting WindowUserSetting { get => _windowUserSetting; set { _windowUserSetting = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(WindowUserSetting))); } }

    /// <inheritdoc />
    public bool IsResizable { get => _isResizable; set { _isResizable = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsResizable))); } }

    /// <inheritdoc />
    public bool DialogResult { get => _dialogResult; set { _dialogResult = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(DialogResult))); } }

    /// <summary>
    /// The wizard icon displayed in the window controls overlay
    /// </summary>
    public NorrorelImage Icon { get => _icon; set { _icon = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Icon))); } }

    /// <inheritdoc />
    public List<DialogButton> DialogButtons { get; }

    /// <inheritdoc />
    public override NorrorelTranslateToken DisplayToken => WizardContext.DisplayToken;

    /// <inheritdoc />
    public Func<bool, Task> CloseDialog { get => _closeDialog; set { _closeDialog = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(CloseDialog))); } }

    /// <inheritdoc />
    public override string AutomationId => AutomationIdHelper.GetAutomationIdForWizardVM(DisplayToken);

    /// <summary>
    /// Items of the NorrorelViewModel
    /// </summary>
    IObservableCollection<IScreen> INorrorelViewModel.Items => base.Items;
}
