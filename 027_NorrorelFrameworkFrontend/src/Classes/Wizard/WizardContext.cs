/*
 * Holds the shared state of a multi-page wizard: the ordered pages with their progress steps, the
 * current and finisher page, button texts and enabled flags, and message visibility. The
 * constructor numbers the pages, links each to this context, picks the finisher and loads the
 * saved progress-bar collapse flag through the static ApplicationServices, which must therefore be
 * set first. SyncPages walks forward from the current page, updating and evaluating pages until
 * one fails, then rewrites progress-step states and computes CanFinish. RegisterPage and
 * UnregisterPage insert or remove pages through UpdatePages, which renumbers every page and resets
 * progress from the edit point onward. UpdateProgressBar flips IsDirty as a change signal for the
 * progress display.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using PropertyChanged;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Newtonsoft.Json;

namespace Norrorel.Framework.Frontend.Classes.Wizard
{
    /// <summary>
    /// The context of a wizard; containing all information about the state of the wizard.
    /// This context is passed to every IWizardPageViewModel.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public sealed class WizardContext : IWizardContext
    {
        /// <summary>
        /// Creates a WizardContext without the free choice of the finisher and no wizard plugins.
        /// </summary>
        /// <param name="wizardPages">The list of the wizard pages</param>
        /// <param name="wizardSettings">The wizard settings</param>
        public WizardContext(IList<IWizardPageViewModel> wizardPages, IWizardSettings wizardSettings)
            : this(wizardPages, (IWizardFinisher)null, null, wizardSettings)
        { }

        /// <summary>
        /// Creates a WizardContext without wizard plugins.
        /// </summary>
        /// <param name="wizardPages">The list of the wizard pages</param>
        /// <param name="finisher">The finisher page</param>
        /// <param name="wizardSettings">The wizard settings</param>
        public WizardContext(IList<IWizardPageViewModel> wizardPages, IWizardFinisher finisher, IWizardSettings wizardSettings)
            : this(wizardPages, finisher, null, wizardSettings)
        { }

        /// <summary>
        /// Creates a WizardContext without the free choice of the finisher.
        /// </summary>
        /// <param name="wizardPages">The list of the wizard pages</param>
        /// <param name="plugin">List of wizard plugins</param>
        /// <param name="wizardSettings">The wizard settings</param>
        public WizardContext(IList<IWizardPageViewModel> wizardPages, List<IWizardPlugin> plugin, IWizardSettings wizardSettings)
            : this(wizardPages, null, plugin, wizardSettings)
        { }

        /// <summary>
        /// The context constructor
        /// </summary>
        /// <param name="wizardPages">The list of the wizard pages</param>
        /// <param name="finisher">The finisher page</param>
        /// <param name="plugin">List of wizard plugins</param>
        /// <param name="wizardSettings">The wizard settings</param>
        public WizardContext(IList<IWizardPageViewModel> wizardPages, IWizardFinisher finisher, List<IWizardPlugin> plugin, IWizardSettings wizardSettings)
        {
            // A null or empty list is rejected up front, because the steps below call First and
            // Last on the page list.
            if (wizardPages == null || wizardPages.Count == 0)
            {
                throw new ArgumentException("Cannot create empty wizard or wizard without pages");
            }

            // Each view model gets its position and a back-reference to this context. Navigation
            // flags start true and are narrowed for the first and last page further down. Every
            // page starts with pending changes.
            List<IWizardPageViewModel> pages = wizardPages
                .Select((page, i) =>
                {
                    page.PageIndex = i;
                    page.Wizard = this;
                    // init page navigation buttons
                    page.HasPrevious = true;
                    page.HasNext = true;
                    page.HasPendingChanges = true;

                    return page;
                })
                .ToList();

            // Each view model is wrapped in a WizardPage that carries its progress step; only the
            // first step starts accessible.
            this.Pages = new NorrorelObservableCollection<IWizardPage>();
            this.Pages.AddRange(pages.Select(vm => new WizardPage(vm)));
            this.Pages.First().ProgressStep.State = WizardStepState.Accessible;

            // The first page becomes current and cannot go back, and the last page cannot go
            // forward. With a single page, both flags end up false on the same view model.
            this.CurrentPage = pages.First();
            this.CurrentPage.HasPrevious = false;
            this.CurrentPage.IsCurrentPage = true;
            pages.Last().HasNext = false;

            // This has to run after Pages is filled, because the finisher lookup and the
            // IsRequired flags read the page list.
            this.RegisterFinisher(finisher);

            this.IsCancelEnabled = true;
            this.IsPreviousEnabled = true;
            this.IsFinishEnabled = true;
            this.IsNextEnabled = true;

            this.PreviousButtonText = NorrorelTranslateToken.Button_WizardPrevious;
            this.NextButtonText = NorrorelTranslateToken.Button_WizardNext;
            this.CancelButtonText = NorrorelTranslateToken.Button_WizardCancel;

            // Without plugins, Plugins stays null because the property is get-only; HasPlugin
            // treats null and empty alike.
            if (plugin != null)
            {
                this.Plugins = plugin;
            }

            // SinglePageWizard requires exactly one page. wizardSettings must be non-null, as its
            // members are read directly.
            if (wizardSettings.SinglePageWizard && wizardPages.Count != 1)
            {
                throw new ArgumentException("A wizard with the SinglePageWizard setting must consist of a single wizard page.");
            }

            this.DisplayToken = wizardSettings.DisplayToken;
            this.Image = wizardSettings.Image;
            this.WindowUserSetting = wizardSettings.WindowUserSetting;
            this.IsProgressBarCollapsedKey = wizardSettings.IsProgressBarCollapsedKey;
            this.SinglePageWizard = wizardSettings.SinglePageWizard;
            this.IsResizable = wizardSettings.IsResizable;

            // The collapse flag is stored as JSON text, and a missing value gives false. The
            // backing field is set directly so that loading does not write the value back through
            // the setter.
            string collapsedState = this.UserSettingsService.Data.GetValueForKey(this.IsProgressBarCollapsedKey.Name);
            this._isProgressBarCollapsed = collapsedState is { } ? collapsedState.FromJson<bool>() : false;
        }

        public IList<IWizardPage> Pages { get; private set; }

        public IWizardPageViewModel CurrentPage { get; set; }

        public IWizardPageViewModel Finisher { get; private set; }

        public void UpdateProgressBar()
        {
            // Toggling makes the value differ on every call, so each call is a real change that
            // views bound to IsDirty can react to. The value itself carries no meaning.
            this.IsDirty = !this.IsDirty;
        }

        public bool IsDirty { get; private set; }

        /// <summary>
        /// CloseWizard is a request to close, separate from WizardClosed, which reports a completed
        /// close together with its dialog result.
        /// </summary>
        public event EventHandler<WizardClosedEventArgs> WizardClosed;
        public void RaiseWizardClosed(bool dialogResult)
        {
            this.WizardClosed?.Invoke(this, new WizardClosedEventArgs(dialogResult));
        }

        public event EventHandler CloseWizard;
        public void RaiseCloseWizard()
        {
            this.CloseWizard?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// With no finisher given, the last page implementing IWizardFinisher is chosen; a given
        /// finisher must be one of the pages, compared by reference. Calling this again switches
        /// the finisher, clears the flag on the old one and recomputes which steps are required.
        /// </summary>
        public void RegisterFinisher(IWizardFinisher finisher)
        {
            if (finisher == null)
            {
                List<IWizardFinisher> finishers = this.Pages
                    .Select(p => p.ViewModel)
                    .OfType<IWizardFinisher>()
                    .ToList();

                if (finishers.IsNullOrEmpty())
                {
                    throw new ArgumentException("A wizard must have a finisher page implementing IWizardFinisher.");
                }

                // last prevails
                finisher = finishers.Last();
            }
            else if (this.Pages.Select(p => p.ViewModel)
                               .All(vm => vm != finisher))
            {
                throw new ArgumentException("A wizard's finisher page must be one of its pages");
            }

            this.SetFinishButtonTexts(finisher);

            // Single also throws if the same view model instance appears more than once among the
            // pages.
            IWizardPageViewModel singleFinisher = this.Pages.Select(p => p.ViewModel).Single(vm => vm == finisher);
            if (this.Finisher != null && singleFinisher != this.Finisher)
            {
                this.Finisher.IsFinisher = false;
            }

            this.Finisher = singleFinisher;
            this.Finisher.IsFinisher = true;

            // Steps up to and including the finisher are required. Example: five pages with the
            // finisher at index 2 make steps 0, 1 and 2 required and steps 3 and 4 optional.
            this.Pages.ForEach(p => p.ProgressStep.IsRequired = p.PageIndex <= this.Finisher.PageIndex);
        }

        private void SetFinishButtonTexts(IWizardFinisher finisher)
        {
            this.FinishButtonText = finisher.FinishButtonText;
            this.GoToFinishButtonText = finisher.GoToFinishButtonText;
        }

        /// <summary>
        /// Only the finish text is refreshed; the go-to-finish text keeps the value set by
        /// RegisterFinisher.
        /// </summary>
        public void RefreshFinishButtonText(IWizardFinisher finisher)
        {
            this.FinishButtonText = finisher.FinishButtonText;
        }

        /// <summary>
        /// Gets the page with the given ViewModel type
        /// </summary>
        public T GetPage<T>()
            where T : class, IWizardPageViewModel
        {
            // Single throws when no page, or more than one page, has a view model of type T;
            // GetPages and HasPage do not throw in those cases.
            return this.Pages.Select(wizardPage => wizardPage.ViewModel).OfType<T>().Single();
        }

        /// <summary>
        /// Gets every page with the given ViewModel type
        /// </summary>
        public List<T> GetPages<T>()
            where T : class, IWizardPageViewModel
        {
            return this.Pages.Select(wizardPage => wizardPage.ViewModel).OfType<T>().ToList();
        }

        /// <summary>
        /// Checks if there is a page with the given ViewModel type
        /// </summary>
        public bool HasPage<T>()
            where T : class, IWizardPageViewModel
        {
            return this.Pages.Select(wizardPage => wizardPage.ViewModel).OfType<T>().Any();
        }

        /// <summary>
        /// Updates and evaluates the current page and the pages after it, in order. After the first
        /// invalid page, later pages are neither updated nor evaluated and keep their old IsValid,
        /// but their progress steps are still rewritten. When errorHandling is false,
        /// ShowUserMessages is not touched and the current page's error list is restored at the
        /// end.
        /// </summary>
        public async Task SyncPages(bool errorHandling = true)
        {
            bool isValidationOK = true;
            List<IWizardPage> pagesToUpdate = this.Pages.Skip(this.CurrentPage.PageIndex).ToList();
            IList<NorrorelTranslateToken> errors = null;

            if (!errorHandling)
            {
                // A copy is needed because the same Errors list instance is cleared at the end
                // before the saved entries are added back.
                errors = new List<NorrorelTranslateToken>(this.CurrentPage.Errors);
            }

            foreach (var page in pagesToUpdate)
            {
                // Example: current page 1 of pages 0 to 4, with page 2 invalid. Pages 1 and 2 are
                // evaluated and isValidationOK turns false at page 2. Pages 3 and 4 are skipped
                // but still passed on with false, so steps 3 and 4 end unaccessible.
                if (isValidationOK)
                {
                    await page.ViewModel.UpdateState();
                    page.IsValid = await page.ViewModel.EvaluatePage();
                    isValidationOK = page.IsValid;
                }

                this.UpdateProgressStepStates(page.PageIndex, isValidationOK);
            }

            // Indexing Pages by CurrentPage.PageIndex relies on the indexes matching list
            // positions, which the constructor and OrderPages maintain.
            if (this.Pages[this.CurrentPage.PageIndex].IsValid)
            {
                if (errorHandling)
                {
                    this.ShowUserMessages = false;
                }

                if (this.CurrentPage.HasPendingChanges)
                {
                    this.CurrentPage.HasPendingChanges = false;
                }
            }
            else
            {
                if (errorHandling)
                {
                    await this.VisualizeUserMessages(true);
                }

                // An invalid current page marks every page after it as having pending changes.
                await this.TriggerPendingChanges();
            }

            // Take(Finisher.PageIndex) covers the pages before the finisher, not the finisher
            // itself. Example: a finisher at index 3 checks pages 0, 1 and 2. A finisher at index
            // 0 checks no pages, so CanFinish is true.
            this.CanFinish = this.Pages.Take(this.Finisher.PageIndex).All(page => page.IsValid);

            this.UpdateProgressBar();

            // Puts back the error list saved at the start, undoing any change the evaluation made
            // to it.
            if (!errorHandling)
            {
                this.CurrentPage.Errors.Clear();
                this.CurrentPage.Errors.AddRange(errors);
            }
        }

        /// <summary>
        /// Records whether the page after pageIndex may be reached and rewrites this step and the
        /// next one. The next step's state set here is provisional: in the SyncPages loop, the
        /// following iteration can overwrite it with Fulfilled or Accessible.
        /// </summary>
        private void UpdateProgressStepStates(int pageIndex, bool isNextStepAccessible)
        {
            IWizardPage wizardPage = this.Pages[pageIndex];
            wizardPage.ProgressStep.IsNextStepAccessible = isNextStepAccessible;

            if (wizardPage.ProgressStep.State != WizardStepState.Current
                && (pageIndex == this.CurrentPage.PageIndex || wizardPage.ProgressStep.IsPreviousStepAccessible))
            {
                // The current step keeps its state, and so does a step behind an invalid one;
                // other steps show fulfilled when valid and accessible otherwise.
                wizardPage.ProgressStep.State = wizardPage.IsValid ? WizardStepState.Fulfilled : WizardStepState.Accessible;
            }

            if (pageIndex >= this.Pages.Count - 1)
            {
                return;
            }

            IWizardPage nextWizardPage = this.Pages[pageIndex + 1];
            IWizardProgressStep nextStep = nextWizardPage.ProgressStep;
            // The next step remembers whether its predecessor let it through; RegisterPage and
            // UnregisterPage copy this flag when pages shift.
            nextStep.IsPreviousStepAccessible = isNextStepAccessible;
            nextStep.State = isNextStepAccessible ? WizardStepState.Accessible : WizardStepState.Unaccessible;
        }

        /// <summary>
        /// With no page given, marking starts after the current page; with a page, it starts at
        /// that page itself. Example: four pages, current index 3 and no argument give index 4,
        /// which is past the end, so nothing is marked. The method completes synchronously.
        /// </summary>
        public async Task TriggerPendingChanges(IWizardPageViewModel page = null)
        {
            int pageIndex = page?.PageIndex ?? this.CurrentPage.PageIndex + 1;

            if (pageIndex > this.Pages.Count - 1)
            {
                return;
            }

            this.Pages.Skip(pageIndex).Select(wizardPage => wizardPage.ViewModel).ForEach(vm =>
            {
                vm.HasPendingChanges = true;
            });

            await Task.CompletedTask;
        }

        public NorrorelTranslateToken PreviousButtonText { get; set; }

        public bool IsPreviousEnabled { get; set; }

        public NorrorelTranslateToken NextButtonText { get; set; }

        public bool IsNextEnabled { get; set; }

        public NorrorelTranslateToken CancelButtonText { get; set; }

        public bool IsCancelEnabled { get; set; }

        public NorrorelTranslateToken GoToFinishButtonText { get; private set; }

        public NorrorelTranslateToken FinishButtonText { get; private set; }

        public bool IsFinishEnabled { get; set; }

        public bool CanFinish { get; private set; }

        public bool HasPlugin
        {
            get
            {
                return this.Plugins != null && this.Plugins.Count != 0;
            }
        }

        public List<IWizardPlugin> Plugins { get; }

        public Task<T> RegisterPage<T>(T vm, int pageIndex)
            where T : class, IWizardPageViewModel
        {
            // pageIndex may equal Count, which appends the page after the last one; any other
            // out-of-range value throws.
            if (pageIndex < 0 || pageIndex > this.Pages.Count)
            {
                throw new IndexOutOfRangeException(nameof(pageIndex));
            }

            vm.Wizard = this;
            WizardPage wizardPage = new WizardPage(vm);
            // UpdatePages inserts the page, renumbers all pages and resets the progress of the new
            // page and of every page after it.
            this.UpdatePages(pageIndex, wizardPage);
            // Finisher.PageIndex has already been renumbered at this point. Example: with the
            // finisher at 2, inserting at 1 moves the finisher to 3, so the new page is required;
            // inserting at 3 makes it optional. Other pages keep their IsRequired.
            wizardPage.ProgressStep.IsRequired = wizardPage.PageIndex <= this.Finisher.PageIndex;

            if (wizardPage.PageIndex > 0)
            {
                IWizardPage prevPage = this.Pages[wizardPage.PageIndex - 1];
                // The predecessor was not reset by UpdatePages, so its flag from the last sync
                // decides whether the new step starts as reachable.
                wizardPage.ProgressStep.IsPreviousStepAccessible = prevPage.ProgressStep.IsNextStepAccessible;
            }

            this.UpdateProgressBar();

            // All work is synchronous, so an already completed task is returned.
            return Task.FromResult(vm);
        }

        public Task<T> UnregisterPage<T>()
            where T : class, IWizardPageViewModel
        {
            // GetPage throws unless exactly one page has a view model of type T.
            T vm = this.GetPage<T>();
            return this.UnregisterPage(vm);
        }

        public async Task<T> UnregisterPage<T>(T vm)
            where T : class, IWizardPageViewModel
        {
            // The lookup by vm.PageIndex needs the index to still match the page's position, so it
            // is done before removal.
            IWizardPage pageToRemove = this.Pages[vm.PageIndex];

            // After removal, vm is no longer in Pages, so OrderPages does not touch it;
            // vm.PageIndex and vm.HasNext keep their old values.
            this.UpdatePages(pageToRemove.PageIndex, null);

            if (vm.HasNext)
            {
                // Pages[vm.PageIndex] is now the page that followed the removed one. UpdatePages
                // reset its IsPreviousStepAccessible to false, so the removed step's flag is
                // carried over to it.
                IWizardPage nextWizardPage = this.Pages[vm.PageIndex];
                nextWizardPage.ProgressStep.IsPreviousStepAccessible = pageToRemove.ProgressStep.IsPreviousStepAccessible;
            }

            this.UpdateProgressBar();

            // The view model is closed through Caliburn.Micro only after it has left the page
            // list.
            await vm.TryCloseAsync();

            return vm;
        }

        private void UpdatePages(int pageIndex, IWizardPage page)
        {
            // The cast holds because Pages is only ever assigned NorrorelObservableCollection
            // instances.
            var obsPages = (NorrorelObservableCollection<IWizardPage>)this.Pages;
            obsPages.DisableNotification();

            if (page == null)
            {
                this.Pages.RemoveAt(pageIndex);
            }
            else
            {
                this.Pages.Insert(pageIndex, page);
            }

            this.OrderPages();

            // Example: inserting at index 1 into pages 0 to 3 resets pages 1 to 4; removing index
            // 1 from four pages resets the pages now at 1 and 2.
            this.Pages.Skip(pageIndex).ForEach(ResetProgressForPage);

            // Pages is replaced by a new collection holding the edited items, so the Pages
            // property itself changes once per edit.
            this.Pages = new NorrorelObservableCollection<IWizardPage>(this.Pages);
        }

        /// <summary>
        /// Renumbers pages by their list position and resets their navigation flags; it does not
        /// sort them.
        /// </summary>
        private void OrderPages()
        {
            for (int i = 0; i < this.Pages.Count; i++)
            {
                IWizardPageViewModel vm = this.Pages[i].ViewModel;
                vm.PageIndex = i;
                vm.HasPrevious = i > 0;
                vm.HasNext = i < this.Pages.Count - 1;
            }
        }

        private void ResetProgressForPage(IWizardPage wizardPage)
        {
            // A reset page counts as invalid and unreachable until a later SyncPages evaluates it,
            // and it is flagged as having pending changes.
            wizardPage.IsValid = false;
            wizardPage.ProgressStep.IsPreviousStepAccessible = false;
            wizardPage.ProgressStep.IsNextStepAccessible = false;
            wizardPage.ProgressStep.State = WizardStepState.Unaccessible;
            wizardPage.ViewModel.HasPendingChanges = true;
        }

        public bool ShowUserMessages { get; set; }

        public bool WarningsVisible { get; set; }

        /// <summary>
        /// Errors are shown when showErrors is true and warnings when it is false; either way, the
        /// message area becomes visible.
        /// </summary>
        public Task VisualizeUserMessages(bool showErrors)
        {
            this.WarningsVisible = !showErrors;
            this.ShowUserMessages = true;

            return Task.CompletedTask;
        }

        public async Task ShowWarnings()
        {
            await this.VisualizeUserMessages(false);
        }

        public Task HideWarnings()
        {
            this.WarningsVisible = false;
            // Messages stay visible while the current page still has errors; only the warnings are
            // hidden.
            this.ShowUserMessages = !this.CurrentPage.Errors.IsNullOrEmpty();

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public NorrorelTranslateToken DisplayToken { get; }

        /// <inheritdoc />
        public NorrorelImage Image { get; }

        /// <inheritdoc />
        public WindowUserSetting WindowUserSetting { get; }

        private bool _isProgressBarCollapsed;
        /// <inheritdoc />
        public bool IsProgressBarCollapsed
        {
            get
            {
                return this._isProgressBarCollapsed;
            }
            set
            {
                // The value is written to user settings as JSON before the field is updated; the
                // constructor reads it back under the same key name.
                this.UserSettingsService.Data.SetValueForKey(this.IsProgressBarCollapsedKey.Name, value.ToJson(), false);
                this._isProgressBarCollapsed = value;
            }
        }

        /// <inheritdoc />
        public NorrorelUserSettingKey IsProgressBarCollapsedKey { get; }

        /// <inheritdoc />
        public bool SinglePageWizard { get; }

        /// <inheritdoc />
        public bool IsResizable { get; }

        #region ApplicationServices

        /// <summary>
        /// Shared by every WizardContext. It must be set before any context is constructed, because
        /// the constructor reads user settings through it. While it is null, each service property
        /// below returns null.
        /// </summary>
        public static IApplicationServices ApplicationServices { [DebuggerStepThrough] get; set; }

        public INotificationApiClient NotificationApiClient { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.NotificationApiClient; }

        public IWaitCursor WaitCursor { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.WaitCursor; }

        public IDialogProvider DialogProvider { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.DialogProvider; }

        public IViewModelFactory ViewModelFactory { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.ViewModelFactory; }

        public INorrorelClientContext ClientContext { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.ClientContext; }

        public IUiThreadInvoker UiThreadInvoker { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.UiThreadInvoker; }

        public IClipboardProvider ClipboardProvider { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.ClipboardProvider; }

        public IEventAggregator EventAggregator { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.EventAggregator; }

        public IUserSettingsService UserSettingsService { [DebuggerStepThrough] get => WizardContext.ApplicationServices?.UserSettingsService; }

        #endregion
    }
}
