using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Wizard;

namespace Norrorel.Framework.Frontend.ViewModels.Base;

/// <summary>
/// Represents the base view model for a wizard page, providing common properties and methods used in
/// wizard-based user interfaces.
/// </summary>
public abstract class WizardPageViewModelBase : ViewModelBase, IWizardPageViewModel
{
    /// <summary>
    /// Guards OnCleanup; once true it is never reset, so a cleaned-up page cannot be cleaned again.
    /// </summary>
    private bool _isCleanedUp;

    /// <summary>
    /// Throws ArgumentNullException when DisplayToken is null, so subclasses must set it before
    /// initialization runs.
    /// </summary>
    public override Task OnInitialized()
    {
        // A page must have a display token; it also serves as the fallback header below.
        if (DisplayToken == null)
        {
            throw new ArgumentNullException(nameof(DisplayToken), "Cannot create Wizard Page without a display name");
        }

        // Keeps a header assigned before initialization; only a null header is replaced with the
        // display token.
        Header ??= DisplayToken;

        return base.OnInitialized();
    }

    /// <summary>
    /// Gets or sets the wizard context associated with the current wizard page.
    /// </summary>
    public IWizardPageContext? Wizard
    {
        get;
        // Raises the change notification on every assignment, even when the value is unchanged.
        set
        {
            field = value;
            OnPropertyChanged(nameof(Wizard));
        }
    }

    /// <summary>
    /// Gets the collection of error tokens that represent validation errors.
    /// </summary>
    public IList<NorrorelTranslateToken> Errors { get; } = new NorrorelObservableCollection<NorrorelTranslateToken>();

    /// <summary>
    /// Gets the collection of warning tokens that represent validation warnings
    /// generated during processing or translation of values.
    /// </summary>
    public IList<NorrorelTranslateToken> Warnings { get; } = new NorrorelObservableCollection<NorrorelTranslateToken>();

    /// <summary>
    /// Gets or sets the header text displayed for the current page or section.
    /// </summary>
    public NorrorelTranslateToken Header
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(Header));
        }
    }

    /// <summary>
    /// Gets or sets the index of the current page within a multi-page context.
    /// </summary>
    public int PageIndex
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(PageIndex));
        }
    }

    /// Gets or sets a value indicating whether the wizard has a previous step.
    public bool HasPrevious
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(HasPrevious));
        }
    }

    /// Gets or sets a value indicating whether the wizard or page progression action, such as navigating to the next page,
    /// is available or enabled by the current wizard state.
    public bool HasNext
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(HasNext));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the current page is the page being displayed in the
    /// wizard.
    /// </summary>
    public bool IsCurrentPage
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(IsCurrentPage));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether there are unsaved/pending changes.
    /// </summary>
    public bool HasPendingChanges
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(HasPendingChanges));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the current operation is the final operation in a
    /// multi-step process.
    /// </summary>
    public bool IsFinisher
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged(nameof(IsFinisher));
        }
    }

    /// <summary>
    /// Asynchronously updates the current state and returns a task that completes when the update is finished.
    /// </summary>
    /// <remarks>
    /// Use this method to refresh or synchronize the object's state as needed during asynchronous
    /// workflows. The returned task can be awaited to ensure the update has completed before proceeding.
    /// </remarks>
    /// <returns>A task that represents the asynchronous update operation.</returns>
    public virtual Task UpdateState() => Task.CompletedTask;

    /// <summary>
    /// Asynchronously evaluates the current page and determines whether it meets the required conditions.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true"/> if the
    /// page passes evaluation; otherwise, <see langword="false"/>.</returns>
    public virtual Task<bool> EvaluatePage() => Task.FromResult(true);

    /// <summary>
    /// Handles logic that occurs when the user attempts to leave the current context, such as closing a dialog or
    /// navigating away from a page.
    /// </summary>
    /// <remarks>
    /// Override this method to perform custom actions when the user leaves the current context, such as
    /// prompting for unsaved changes or releasing resources. Returning <see langword="false"/> may prevent the user
    /// from closing or navigating away, depending on the implementation of the calling context.
    /// </remarks>
    /// <param name="direction">The direction of movement that the user intends to go to.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true"/> if the leave
    /// action is allowed; otherwise, <see langword="false"/>.</returns>
    public virtual Task<bool> OnLeave(WizardPageDirection direction) => Task.FromResult(true);

    /// <summary>
    /// Inheriting from <see cref="WizardPageViewModelBase"/>? Please implement <see cref="IAsyncCleanup"/> / <see cref="Cleanup()"/>.
    /// </summary>
    protected sealed override async Task OnCleanup()
    {
        // Runs at most once per instance: a second OnCleanup call returns here, so Cleanup and the
        // base cleanup are never repeated.
        if (_isCleanedUp)
        {
            return;
        }

        // Set before awaiting so a call that arrives while cleanup is still in progress also
        // returns early instead of starting a second pass.
        _isCleanedUp = true;

        // Page-specific cleanup runs before the base cleanup, so overrides can still use state the
        // base releases.
        await Cleanup();
        await base.OnCleanup();
    }

    /// <summary>
    /// Asynchronously cleans up resources used by the instance.
    /// </summary>
    /// <returns>A task that represents the asynchronous cleanup operation.</returns>
    public virtual Task Cleanup() => Task.CompletedTask;
}
