/*
 * Holds the state of a multi-page wizard: the ordered page wrappers, the current page, the
 * finisher page, button texts and enablement, message visibility, and a progress-bar-collapsed
 * flag kept in user settings. The constructor numbers the pages, chooses a finisher and runs a
 * first SyncPages that shows no messages. SyncPages walks from the current page onward, evaluating
 * pages until one is invalid, and sets each progress step's state along the way. RegisterPage and
 * UnregisterPage insert or remove pages at runtime, renumber every page and reset progress from
 * the changed position. Every property setter raises PropertyChanged even when the value is
 * unchanged, and UpdateProgressBar toggles IsDirty only to raise that notification.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Classes.WizardEx
{
    public class WizardExContext : IWizardExContext, INotifyPropertyChanged
    {
        /// <summary>
        /// Chains with no explicit finisher and no plugins, so RegisterFinisher picks the last page
        /// whose view model implements IWizardExFinisher.
        /// </summary>
        public WizardExContext(
            IList<IWizardExPageViewModel> wizardPages,
            IWizardExSettings wizardSettings)
            : this(
                wizardPages,
                (IWizardExFinisher)null,
                (List<IWizardExPlugin>)null,
                wizardSettings)
        {
        }

        /// <summary>
        /// The finisher passed here must be one of the instances in wizardPages, or
        /// RegisterFinisher throws.
        /// </summary>
        public WizardExContext(
            IList<IWizardExPageViewModel> wizardPages,
            IWizardExFinisher finisher,
            IWizardExSettings wizardSettings)
            : this(wizardPages, finisher, null, wizardSettings)
        {
        }

        /// <summary>
        /// No explicit finisher is given, so one of the pages must implement IWizardExFinisher.
        /// </summary>
        public WizardExContext(
            IList<IWizardExPageViewModel> wizardPages,
            List<IWizardExPlugin> plugin,
            IWizardExSettings wizardSettings)
            : this(wizardPages, null, plugin, wizardSettings)
        {
        }

        public WizardExContext(
            IList<IWizardExPageViewModel> wizardPages,
            IWizardExFinisher finisher,
            List<IWizardExPlugin> plugin,
            IWizardExSettings wizardSettings)
        {
            // A null or empty list is rejected before any page is touched.
            if (wizardPages == null || wizardPages.Count == 0)
            {
                throw new ArgumentException(
                    "Cannot create empty wizard or wizard without pages");
            }

            // ToList makes the Select run at once, so each view model is changed here: index from
            // its position, back-reference to this context, both navigation flags true and pending
            // changes set. Three pages get indices 0, 1 and 2.
            var wizardPageViewModels = wizardPages.Select(
                (page, i) =>
                {
                    page.PageIndex = i;
                    page.Wizard = this;
                    page.HasPrevious = true; // true as default for Wizard
                    page.HasNext = true;
                    page.HasPendingChanges = true;
                    return page;
                }).ToList();

            // Pages holds WizardExPage wrappers, while CurrentPage and Finisher hold the view
            // models inside them.
            this.Pages = new NorrorelObservableCollection<IWizardExPage>();

            this.Pages.AddRange(
                wizardPageViewModels.Select(
                    vm => new WizardExPage(vm)));

            // Only the first step starts as Accessible; later steps get their state from the
            // SyncPages run inside RegisterFinisher.
            this.Pages.First().ProgressStep.State = WizardExStepState.Accessible;

            this.CurrentPage = wizardPageViewModels.First();
            // With a single page, this line and the HasNext line below both apply to the same view
            // model, so it has neither previous nor next.
            this.CurrentPage.HasPrevious = false;
            this.CurrentPage.IsCurrentPage = true;
            wizardPageViewModels.Last().HasNext = false;

            // Must run after Pages and CurrentPage are set, because RegisterFinisher calls
            // SyncPages, which skips pages by CurrentPage.PageIndex.
            this.RegisterFinisher(finisher);

            this.IsCancelEnabled = true;
            this.IsPreviousEnabled = true;
            this.IsFinishEnabled = true;
            this.CanFinish = true;
            this.IsNextEnabled = true;

            this.PreviousButtonText =
                NorrorelTranslateToken.Button_WizardPrevious;

            this.NextButtonText =
                NorrorelTranslateToken.Button_WizardNext;

            this.CancelButtonText =
                NorrorelTranslateToken.Button_WizardCancel;

            // Plugins stays null when none are given; HasPlugin treats null the same as an empty
            // list.
            if (plugin != null)
            {
                this.Plugins = plugin;
            }

            // This check runs after the pages were already changed and synced above.
            if (wizardSettings.SinglePageWizard
                && wizardPages.Count != 1)
            {
                throw new ArgumentException(
                    "A wizard with the SinglePageWizard setting must consist of a single wizard page.");
            }

            this.DisplayToken = wizardSettings.DisplayToken;
            this.Image = wizardSettings.Image;
            this.WindowUserSetting = wizardSettings.WindowUserSetting;

            this.IsProgressBarCollapsedKey =
                wizardSettings.IsProgressBarCollapsedKey;

            this.SinglePageWizard = wizardSettings.SinglePageWizard;
            this.IsResizable = wizardSettings.IsResizable;

            // Reads through the static ApplicationServices, so it must be assigned before any
            // context is built. A missing setting means not collapsed.
            var setting = UserSettingsService.Data.GetValueForKey(
                this.IsProgressBarCollapsedKey.Name);

            // Assigns the field directly, so construction neither raises PropertyChanged nor
            // writes the value back to user settings.
            this._isProgressBarCollapsed = setting != null
                ? setting.FromJson<bool>()
                : false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// There is no equality check, so listeners are notified on every assignment, including the
        /// same value.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private IList<IWizardExPage> _pages;

        public IList<IWizardExPage> Pages
        {
            get => _pages;
            private set => SetProperty(ref _pages, value);
        }

        private IWizardExPageViewModel _currentPage;

        public IWizardExPageViewModel CurrentPage
        {
            get => _currentPage;
            set => SetProperty(ref _currentPage, value);
        }

        private IWizardExPageViewModel _finisher;

        public IWizardExPageViewModel Finisher
        {
            get => _finisher;
            private set => SetProperty(ref _finisher, value);
        }

        /// <summary>
        /// The value of IsDirty carries no meaning; only its change notification does. Two calls
        /// restore the original value but raise two notifications.
        /// </summary>
        public void UpdateProgressBar()
        {
            this.IsDirty = !this.IsDirty;
        }

        private bool _isDirty;

        public bool IsDirty
        {
            get => _isDirty;
            private set => SetProperty(ref _isDirty, value);
        }

        private bool _isFinishingFast;

        public bool IsFinishingFast
        {
            get => _isFinishingFast;
            set => SetProperty(ref _isFinishingFast, value);
        }

        public event EventHandler<WizardExClosedEventArgs> WizardClosed;

        public event EventHandler CloseWizard;

        /// <summary>
        /// CloseWizard carries no data, while WizardClosed carries the dialog result; both do
        /// nothing without subscribers.
        /// </summary>
        public void RaiseCloseWizard()
        {
            this.CloseWizard?.Invoke(this, new EventArgs());
        }

        public void RaiseWizardClosed(bool dialogResult)
        {
            this.WizardClosed?.Invoke(
                this,
                new WizardExClosedEventArgs(dialogResult));
        }

        /// <summary>
        /// Without a finisher, the last page implementing IWizardExFinisher is used: for pages A
        /// (finisher), B, C (finisher), C is chosen. A given finisher is matched against the page
        /// view models by reference.
        /// </summary>
        public void RegisterFinisher(IWizardExFinisher finisher)
        {
            if (finisher == null)
            {
                var finishers = this.Pages.Select(p => p.ViewModel)
                    .OfType<IWizardExFinisher>().ToList();

                if (finishers.IsNullOrEmpty())
                {
                    throw new ArgumentException(
                        "A wizard must have a finisher page implementing IWizardExFinisher.");
                }

                finisher = finishers.Last();
            }
            else if (this.Pages.Select(p => p.ViewModel)
                     .All(vm => vm != finisher))
            {
                throw new ArgumentException(
                    "A wizard's finisher page must be one of its pages");
            }

            this.SetFinishButtonTexts(finisher);

            // Finds the finisher again as a page view model; Single throws if the same instance
            // was added as two pages.
            var wizardExPageViewModel =
                this.Pages.Select(p => p.ViewModel)
                    .Single(vm => vm == finisher);

            // Clearing the old finisher's flag keeps exactly one page marked IsFinisher when the
            // finisher is replaced.
            if (this.Finisher != null
                && wizardExPageViewModel != this.Finisher)
            {
                this.Finisher.IsFinisher = false;
            }

            this.Finisher = wizardExPageViewModel;
            this.Finisher.IsFinisher = true;

            // Pages up to and including the finisher become required. With five pages and the
            // finisher at index 2, pages 0 to 2 are required and pages 3 and 4 are not.
            this.Pages.ForEach(
                p => p.ProgressStep.IsRequired =
                    p.PageIndex <= this.Finisher.PageIndex);

            // Wait blocks until SyncPages completes. Passing false means no messages are shown,
            // and the current page's Errors are restored afterwards.
            this.SyncPages(false).Wait();
        }

        private void SetFinishButtonTexts(IWizardExFinisher finisher)
        {
            this.FinishButtonText = finisher.FinishButtonText;
            this.GoToFinishButtonText = finisher.GoToFinishButtonText;
        }

        /// <summary>
        /// Single throws when no page, or more than one page, has a view model of type T; HasPage
        /// below only tests existence.
        /// </summary>
        public T GetPage<T>()
            where T : class, IWizardExPageViewModel
        {
            return this.Pages
                .Select(wizardPage => wizardPage.ViewModel)
                .OfType<T>()
                .Single();
        }

        public bool HasPage<T>()
            where T : class, IWizardExPageViewModel
        {
            return this.Pages
                .Select(wizardPage => wizardPage.ViewModel)
                .OfType<T>()
                .Any();
        }

        /// <summary>
        /// Calls each page from the current one onward in order and stops after the first that
        /// returns false. With four pages and current index 1, pages 1, 2 and 3 are called, unless
        /// page 2 returns false, in which case page 3 is skipped.
        /// </summary>
        public async Task OnBeforeTryFinishFast()
        {
            var pagesToProcess =
                this.Pages
                    .Skip(this.CurrentPage.PageIndex)
                    .ToList();

            var initialDataLoadSuccessfull = true;

            for (int i = 0; i < pagesToProcess.Count; i++)
            {
                if (!initialDataLoadSuccessfull)
                {
                    break;
                }

                var wizardPage = pagesToProcess[i];

                initialDataLoadSuccessfull = await wizardPage.ViewModel
                    .OnBeforeTryFinishFast();
            }
        }

        private bool _closeWizardOnSuccessFullFastFinish = true;

        public bool CloseWizardOnSuccessFullFastFinish
        {
            get => _closeWizardOnSuccessFullFastFinish;
            set => SetProperty(ref _closeWizardOnSuccessFullFastFinish, value);
        }

        /// <summary>
        /// Pages before the current one are neither evaluated nor given new step states.
        /// </summary>
        public async Task SyncPages(bool errorHandling = true)
        {
            var isValid = true;
            var pagesToProcess = this.Pages
                .Skip(this.CurrentPage.PageIndex).ToList();

            // When errorHandling is false, the current page's errors are copied here and put back
            // at the end, so validating the page does not change what it shows.
            IList<NorrorelTranslateToken> errors = null;

            if (!errorHandling)
            {
                errors = new List<NorrorelTranslateToken>(
                    this.CurrentPage.Errors);
            }

            for (var i = 0; i < pagesToProcess.Count; i++)
            {
                var page = pagesToProcess[i];

                // Once a page is invalid, later pages are not evaluated and keep their previous
                // IsValid. Their steps are still updated with false, which makes each following
                // step Unaccessible.
                if (isValid)
                {
                    await page.ViewModel.UpdateState();
                    page.IsValid = await page.ViewModel.EvaluatePage();
                    isValid = page.IsValid;
                }

                this.UpdateProgressStepStates(page.PageIndex, isValid);
            }

            // Only the current page's validity decides between hiding messages and showing errors
            // plus marking later pages as pending.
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

                // Without an argument this marks only the pages after the current one as pending.
                await this.TriggerPendingChanges();
            }

            this.UpdateProgressBar();

            if (!errorHandling)
            {
                this.CurrentPage.Errors.Clear();
                this.CurrentPage.Errors.AddRange(errors);
            }
        }

        /// <summary>
        /// Sets the step state for one page and the reachability of the page after it. A step that
        /// is NotAvailable, or behind an invalid step, keeps its state, but the next page's state is
        /// always overwritten with Accessible or Unaccessible.
        /// </summary>
        private void UpdateProgressStepStates(
            int pageIndex,
            bool isNextStepAccessible)
        {
            var wizardPage = this.Pages[pageIndex];

            wizardPage.ProgressStep.IsNextStepAccessible =
                isNextStepAccessible;

            // Example with current index 0, page 0 valid and page 1 invalid: page 0 becomes
            // Fulfilled and step 1 Accessible; page 1 becomes Accessible and step 2 Unaccessible;
            // page 2 keeps that state because its previous step is no longer accessible.
            if (wizardPage.ProgressStep.State !=
                WizardExStepState.NotAvailable
                && (pageIndex == this.CurrentPage.PageIndex
                    || wizardPage.ProgressStep.IsPreviousStepAccessible))
            {
                wizardPage.ProgressStep.State = wizardPage.IsValid
                    ? WizardExStepState.Fulfilled
                    : WizardExStepState.Accessible;
            }

            // The last page has no successor to update.
            if (pageIndex < this.Pages.Count - 1)
            {
                var nextWizardPage = this.Pages[pageIndex + 1];
                var progressStep = nextWizardPage.ProgressStep;
                progressStep.IsPreviousStepAccessible = isNextStepAccessible;
                progressStep.State = isNextStepAccessible
                    ? WizardExStepState.Accessible
                    : WizardExStepState.Unaccessible;
            }
        }

        /// <summary>
        /// With a page, marking starts at that page itself; without one, it starts at the page
        /// after the current one. With four pages and current index 3, the start index is 4 and
        /// nothing is marked.
        /// </summary>
        public async Task TriggerPendingChanges(IWizardExPageViewModel page = null)
        {
            var currentPageIndex = page?.PageIndex ?? this.CurrentPage.PageIndex + 1;

            if (currentPageIndex > this.Pages.Count - 1)
            {
                return;
            }

            this.Pages.Skip(currentPageIndex)
                .Select(wizardPage => wizardPage.ViewModel)
                .ForEach(
                    vm => vm.HasPendingChanges = true);

            // All work above is synchronous; the returned task has already completed.
            await Task.CompletedTask;
        }

        private NorrorelTranslateToken _previousButtonText;

        public NorrorelTranslateToken PreviousButtonText
        {
            get => _previousButtonText;
            set => SetProperty(ref _previousButtonText, value);
        }

        private bool _isPreviousEnabled;

        public bool IsPreviousEnabled
        {
            get => _isPreviousEnabled;
            set => SetProperty(ref _isPreviousEnabled, value);
        }

        private NorrorelTranslateToken _nextButtonText;

        public NorrorelTranslateToken NextButtonText
        {
            get => _nextButtonText;
            set => SetProperty(ref _nextButtonText, value);
        }

        private bool _isNextEnabled;

        public bool IsNextEnabled
        {
            get => _isNextEnabled;
            set => SetProperty(ref _isNextEnabled, value);
        }

        private bool _isCancelEnabled;

        private NorrorelTranslateToken _cancelButtonText;

        public NorrorelTranslateToken CancelButtonText
        {
            get => _cancelButtonText;
            set => SetProperty(ref _cancelButtonText, value);
        }

        public bool IsCancelEnabled
        {
            get => _isCancelEnabled;
            set => SetProperty(ref _isCancelEnabled, value);
        }

        private NorrorelTranslateToken _goToFinishButtonText;

        public NorrorelTranslateToken GoToFinishButtonText
        {
            get => _goToFinishButtonText;
            private set => SetProperty(ref _goToFinishButtonText, value);
        }

        private NorrorelTranslateToken _finishButtonText;

        public NorrorelTranslateToken FinishButtonText
        {
            get => _finishButtonText;
            private set => SetProperty(ref _finishButtonText, value);
        }

        private bool _isFinishEnabled;

        public bool IsFinishEnabled
        {
            get => _isFinishEnabled;
            set => SetProperty(ref _isFinishEnabled, value);
        }

        private bool _canFinish;

        public bool CanFinish
        {
            get => _canFinish;
            set => SetProperty(ref _canFinish, value);
        }

        /// <summary>
        /// True only when the constructor received a non-empty plugin list.
        /// </summary>
        public bool HasPlugin
        {
            get
            {
                return this.Plugins != null && this.Plugins.Count != 0;
            }
        }

        /// <summary>
        /// Has no setter, so it can only be assigned in the constructor.
        /// </summary>
        public List<IWizardExPlugin> Plugins { get; }

        /// <summary>
        /// pageIndex may equal Pages.Count, which appends the page. The wizard's page and step
        /// state from the insert position onward is reset. IsRequired is computed after
        /// reindexing, so it uses the new page's final index.
        /// </summary>
        public Task<T> RegisterPage<T>(T vm, int pageIndex)
            where T : class, IWizardExPageViewModel
        {
            // Index values from 0 to Pages.Count are accepted; anything else throws before the
            // wizard is changed.
            if (pageIndex < 0 || pageIndex > this.Pages.Count)
            {
                throw new IndexOutOfRangeException(nameof(pageIndex));
            }

            vm.Wizard = this;
            var newPage = new WizardExPage(vm);

            // Renumbering can shift the finisher's index, so the comparison below reads
            // Finisher.PageIndex afterwards.
            this.UpdatePages(pageIndex, newPage);

            newPage.ProgressStep.IsRequired =
                newPage.PageIndex <= this.Finisher.PageIndex;

            // Only the previous step's next-accessibility is copied. The new step's State stays
            // Unaccessible from the reset, because no page is evaluated here.
            if (newPage.PageIndex > 0)
            {
                var previousWizardPage = this.Pages[newPage.PageIndex - 1];

                newPage.ProgressStep.IsPreviousStepAccessible =
                    previousWizardPage.ProgressStep.IsNextStepAccessible;
            }

            this.UpdateProgressBar();
            return Task.FromResult(vm);
        }

        public async Task<T> UnregisterPage<T>()
            where T : class, IWizardExPageViewModel
        {
            // Throws unless exactly one page has a view model of type T.
            T vm = this.GetPage<T>();
            IWizardExPage page = this.Pages[vm.PageIndex];
            // After removal, vm.PageIndex still holds the old index, because renumbering only
            // touches the remaining pages, so it now points at the page that moved into the freed
            // slot.
            this.UpdatePages(page.PageIndex, null);

            // vm.HasNext is still the value from before removal, so it is true exactly when a
            // following page exists to take the slot.
            if (vm.HasNext)
            {
                // The reset in UpdatePages cleared the follower's previous-accessibility; it is
                // given the removed page's value instead.
                this.Pages[vm.PageIndex].ProgressStep.IsPreviousStepAccessible = 
                    page.ProgressStep.IsPreviousStepAccessible;
            }

            this.UpdateProgressBar();
            // The view model is closed only after it has left the page list.
            await vm.TryCloseAsync();
            return vm;
        }

        /// <summary>
        /// A null page removes the page at pageIndex; otherwise the page is inserted there.
        /// </summary>
        private void UpdatePages(int pageIndex, IWizardExPage page)
        {
            (this.Pages as NorrorelObservableCollection<IWizardExPage>).DisableNotification();

            if (page == null)
            {
                this.Pages.RemoveAt(pageIndex);
            }
            else
            {
                this.Pages.Insert(pageIndex, page);
            }

            this.OrderPages();

            // Runs after renumbering, so for a removal the reset starts with the page that moved
            // into the freed slot.
            this.Pages.Skip(pageIndex).ForEach(this.ResetProgressForPage);
            // Notifications were disabled on the old instance, so the changes reach listeners
            // through a single PropertyChanged for Pages on the new copy.
            this.Pages = new NorrorelObservableCollection<IWizardExPage>(this.Pages);
        }

        private void OrderPages()
        {
            // Numbers every page from its position and sets navigation flags, so only index 0
            // lacks a previous page and only the last lacks a next one.
            for (var i = 0; i < this.Pages.Count; i++)
            {
                var vm = this.Pages[i].ViewModel;
                vm.PageIndex = i;
                vm.HasPrevious = i > 0;
                vm.HasNext = i < this.Pages.Count - 1;
            }
        }

        /// <summary>
        /// Marks the page as invalid, pending, and cut off in both directions until a later sync
        /// sets it again.
        /// </summary>
        private void ResetProgressForPage(IWizardExPage wizardPage)
        {
            wizardPage.IsValid = false;
            wizardPage.ProgressStep.IsPreviousStepAccessible = false;
            wizardPage.ProgressStep.IsNextStepAccessible = false;
            wizardPage.ProgressStep.State = WizardExStepState.Unaccessible;
            wizardPage.ViewModel.HasPendingChanges = true;
        }

        private bool _showUserMessages;

        public bool ShowUserMessages
        {
            get => _showUserMessages;
            set => SetProperty(ref _showUserMessages, value);
        }

        private bool _warningsVisible;

        public bool WarningsVisible
        {
            get => _warningsVisible;
            set => SetProperty(ref _warningsVisible, value);
        }

        /// <summary>
        /// Messages are always shown; showErrors true hides warnings, false shows them.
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

        /// <summary>
        /// Messages stay visible when the current page still has errors.
        /// </summary>
        public Task HideWarnings()
        {
            this.WarningsVisible = false;
            this.ShowUserMessages =
                !this.CurrentPage.Errors.IsNullOrEmpty();

            return Task.CompletedTask;
        }

        public NorrorelTranslateToken DisplayToken { get; }

        public NorrorelImage Image { get; }

        public WindowUserSetting WindowUserSetting { get; }

        private bool _isProgressBarCollapsed;

        public bool IsProgressBarCollapsed
        {
            get => _isProgressBarCollapsed;
            set
            {
                // The setting is written before PropertyChanged is raised, using the same key that
                // the constructor reads.
                UserSettingsService.Data.SetValueForKey(
                    this.IsProgressBarCollapsedKey.Name,
                    value.ToJson(),
                    false);

                SetProperty(ref _isProgressBarCollapsed, value);
            }
        }

        public NorrorelUserSettingKey IsProgressBarCollapsedKey { get; }

        public bool SinglePageWizard { get; }

        public bool IsResizable { get; }

        #region Services

        /// <summary>
        /// Static, so all contexts share one set of services; each property below returns null
        /// while it is unassigned.
        /// </summary>
        public static IApplicationServices ApplicationServices { get; set; }

        public ApiInterfaces.INotificationApiClient NotificationApiClient =>
            ApplicationServices?.NotificationApiClient;

        public IWaitCursor WaitCursor =>
            ApplicationServices?.WaitCursor;

        public Interfaces.Dialog.IDialogProvider DialogProvider =>
            ApplicationServices?.DialogProvider;

        public Interfaces.ViewModels.IViewModelFactory ViewModelFactory =>
            ApplicationServices?.ViewModelFactory;

        public INorrorelClientContext ClientContext =>
            ApplicationServices?.ClientContext;

        public Helpers.IUiThreadInvoker UiThreadInvoker =>
            ApplicationServices?.UiThreadInvoker;

        public IClipboardProvider ClipboardProvider =>
            ApplicationServices?.ClipboardProvider;

        public IEventAggregator EventAggregator =>
            ApplicationServices?.EventAggregator;

        public IUserSettingsService UserSettingsService =>
            ApplicationServices?.UserSettingsService;

        #endregion
    }
}
