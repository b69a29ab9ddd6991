/*
 * Edits a user's subscription plan and subscription options inside the user edit screen. When the
 * entity opens, it fetches the available plans and options from the API, takes the user's current
 * plan and options from either a copy context or the user's entitlements, and then builds the plan
 * lookup form, the add-option flyout button and the options grid. The plan combo, the flyout and
 * the grid all read the shared lists _availablePlans, _availableOptions and UserOptions.
 * _baseSubscriptionPlanCode and UserBaseOptions hold a baseline snapshot that HasPendingChanges
 * compares against the current plan and options. RefreshUserEntitlements shifts the local seat
 * counts by the applied difference and then makes the current state the new baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.User.ASM;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using Bestmix.Frontend.ViewModels.Management.Users;
using Bestmix.Domain.FunctionArguments.User;

namespace Bestmix.Frontend.ViewModels.Management
{
    public class SubscriptionViewModel : EditViewModelPartBase<Bestmix.Domain.DomainObjects.User>
    {
        /// <summary>
        /// Null when the parameterless constructor is used, which sends SetSubscription down the
        /// profile path.
        /// </summary>
        private readonly UserCopyContext _userCopyContext;
        /// <summary>
        /// Options returned by the API, with "Option " removed from their descriptions. Recreated
        /// empty before each fetch, so a failed fetch leaves an empty list rather than null.
        /// </summary>
        private List<SubscriptionOptionValue> _availableOptions;
        /// <summary>
        /// Plans returned by the API. Left unchanged, and null on the first open, when the fetch
        /// throws a NorrorelException.
        /// </summary>
        private List<SubscriptionPlanValue> _availablePlans;
        /// <summary>
        /// Plan code at the last baseline. SubscriptionPlanChanged compares it with the entity's
        /// code, and OnPlanChanged uses it to let the user keep a full plan they already hold.
        /// </summary>
        private string _baseSubscriptionPlanCode;
        private NorrorelMenuItemCollection _subscriptionButtons;
        private NorrorelFormContext<Bestmix.Domain.DomainObjects.User> _subscriptionFormContext;
        private NorrorelGridContext<SubscriptionOptionValue> _subscriptionGridContext;
        /// <summary>
        /// Options currently assigned in the editor; the grid reads this list through DynamicItems.
        /// </summary>
        private List<SubscriptionOptionValue> _userOptions = new();
        /// <summary>
        /// Baseline copy of the options, compared in order with UserOptions by HasPendingChanges.
        /// </summary>
        private List<SubscriptionOptionValue> _userBaseOptions;
        /// <summary>
        /// Set once in the constructor when copying to an existing user; it makes the whole view
        /// read-only.
        /// </summary>
        private readonly bool _copyContextDisabled;
        private bool _isInactive;
        /// <summary>
        /// Most recent entitlements passed in; SetSubscriptionFromProfile does nothing while this
        /// is null.
        /// </summary>
        private UserEntitlements _userEntitlements;

        public override Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken DisplayToken =>
            Bestmix.Domain.TranslateTokens.BestmixToken.Navigation_Subscription;

        public NorrorelMenuItemCollection SubscriptionButtons
        {
            get => _subscriptionButtons;
            private set
            {
                if (Equals(_subscriptionButtons, value)) return;
                _subscriptionButtons = value;
                OnPropertyChanged(nameof(SubscriptionButtons));
            }
        }

        public NorrorelFormContext<Bestmix.Domain.DomainObjects.User> SubscriptionFormContext
        {
            get => _subscriptionFormContext;
            private set
            {
                if (Equals(_subscriptionFormContext, value)) return;
                _subscriptionFormContext = value;
                OnPropertyChanged(nameof(SubscriptionFormContext));
            }
        }

        public NorrorelGridContext<SubscriptionOptionValue> SubscriptionGridContext
        {
            get => _subscriptionGridContext;
            private set
            {
                if (Equals(_subscriptionGridContext, value)) return;
                _subscriptionGridContext = value;
                OnPropertyChanged(nameof(SubscriptionGridContext));
            }
        }

        public List<SubscriptionOptionValue> UserOptions
        {
            get => _userOptions;
            set
            {
                if (Equals(_userOptions, value)) return;
                _userOptions = value;
                OnPropertyChanged(nameof(UserOptions));
            }
        }

        public List<SubscriptionOptionValue> UserBaseOptions
        {
            get => _userBaseOptions;
            set
            {
                if (Equals(_userBaseOptions, value)) return;
                _userBaseOptions = value;
                OnPropertyChanged(nameof(UserBaseOptions));
            }
        }

        /// <summary>
        /// Read through delegates by the plan field's read-only state and by the remove command's
        /// can-execute check, so both follow changes without being rebuilt.
        /// </summary>
        public bool IsViewDisabled => _copyContextDisabled || _isInactive;

        public bool IsViewEnabled => !IsViewDisabled;

        public SubscriptionViewModel()
        {
        }

        /// <summary>
        /// copyContext must not be null because it is dereferenced here; only CopyToExisting makes
        /// the view read-only.
        /// </summary>
        public SubscriptionViewModel(UserCopyContext copyContext)
        {
            _userCopyContext = copyContext;
            _copyContextDisabled = _userCopyContext.CopyMethod == CopyMethod.CopyToExisting;
        }

        /// <summary>
        /// The order matters: plans and options must be loaded before SetSubscription, which looks
        /// up option metadata and the read-only plan. The form needs _availablePlans for its combo,
        /// and the buttons need _availableOptions. UserBaseOptions is created first because the
        /// profile path clears it and appends to it.
        /// </summary>
        protected override async Task OnAfterEntityOpen()
        {
            UserBaseOptions = new List<SubscriptionOptionValue>();
            await GetAvailableSubscriptionPlans();
            await GetAvailableSubscriptionOptions();
            SetSubscription();
            BuildSubscriptionFormContext();
            BuildSubscriptionButtons();
            BuildSubscriptionGridContext();
            await base.OnAfterEntityOpen();
        }

        /// <summary>
        /// The form is rebuilt because the required flag is fixed when the field is built, while
        /// read-only is evaluated dynamically. The two computed properties are notified by hand,
        /// and the grid refresh redraws its rows.
        /// </summary>
        public void SetInactive(bool isInactive)
        {
            _isInactive = isInactive;
            BuildSubscriptionFormContext();
            NotifyOfPropertyChange(nameof(IsViewDisabled));
            NotifyOfPropertyChange(nameof(IsViewEnabled));
            SubscriptionGridContext?.RefreshData.Invoke();
        }

        /// <summary>
        /// Takes a new baseline. The new list holds the same option instances as UserOptions, but
        /// later adds and removes on UserOptions do not change it.
        /// </summary>
        public void SetDefaultSubscriptionValues()
        {
            _baseSubscriptionPlanCode = this.Entity.SubscriptionPlanCode;
            UserBaseOptions = new List<SubscriptionOptionValue>(this.UserOptions);
        }

        private void BuildSubscriptionFormContext()
        {
            var formContext = new NorrorelFormContext<Bestmix.Domain.DomainObjects.User>();
            // The combo shows each plan's DisplayValue and stores its Code into
            // SubscriptionPlanCode.
            var subscriptionPlanLookupContext = GridContextBuilder.CreateComboBoxContext(_availablePlans,
                selectedItemChanged: null,
                x => x.DisplayValue,
                x => x.Code);

            // The plan is required only while the user is active. Null input and clearing are
            // blocked, so an empty plan reaches OnPlanChanged only through other paths.
            formContext.AddFieldLookupedit<string>(Bestmix.Domain.TranslateTokens.BestmixToken.Field_SubscriptionPlan,
                x => x.SubscriptionPlanCode,
                subscriptionPlanLookupContext,
                Norrorel.Framework.Enums.DisplayWidth.Wide, OnPlanChanged)
                .WithIsRequired(!_isInactive)
                .WithDynamicIsReadOnly(() => IsViewDisabled)
                .WithAllowNullInput(false)
                .WithHideClear(true);

            formContext.DynamicEntity = () => this.Entity;
            SubscriptionFormContext = formContext;
        }

        /// <summary>
        /// A null argument is ignored. UserBaseOptions is replaced with an empty list so the
        /// profile path rebuilds it. If no entity is open yet, the entitlements are only stored and
        /// OnAfterEntityOpen applies them later.
        /// </summary>
        public void SetUserEntitlements(UserEntitlements userEntitlements)
        {
            if (userEntitlements != null)
            {
                _userEntitlements = userEntitlements;
                UserBaseOptions = new List<SubscriptionOptionValue>();

                if (this.Entity != null)
                    SetSubscription();
            }
        }

        /// <summary>
        /// Moves the local seat counts by the difference between the baseline and the current
        /// state. For example, with baseline plan "A" and current plan "B", A gains one available
        /// seat and B loses one. Single throws if a code is missing from the list or appears more
        /// than once.
        /// </summary>
        public void RefreshUserEntitlements(UpdateUserDataArg updateArg)
        {
            if (_baseSubscriptionPlanCode != this.Entity.SubscriptionPlanCode)
            {
                if (_baseSubscriptionPlanCode.IsNotNullOrEmpty())
                    _availablePlans.Single(x => x.Code == _baseSubscriptionPlanCode).Available++;

                if (this.Entity.SubscriptionPlanCode.IsNotNullOrEmpty())
                    _availablePlans.Single(x => x.Code == this.Entity.SubscriptionPlanCode).Available--;

                BuildSubscriptionFormContext();
            }

            if (updateArg.AddedOptions.Count != 0 ||
                updateArg.RemovedOptions.Count != 0)
            {
                // Added codes consume a seat both in the catalogue and on the user's own row;
                // removed codes only free a seat in the catalogue, because they are no longer in
                // UserOptions.
                updateArg.AddedOptions.ForEach(x => { _availableOptions.Single(y => y.Code == x).Available--; });
                updateArg.RemovedOptions.ForEach(x => { _availableOptions.Single(y => y.Code == x).Available++; });
                updateArg.AddedOptions.ForEach(x => { UserOptions.Single(y => y.Code == x).Available--; });

                BuildSubscriptionButtons();
                SubscriptionGridContext.RefreshData();
            }

            // Makes the current plan and options the new baseline, so HasPendingChanges reports
            // false until the next edit.
            SetDefaultSubscriptionValues();
        }

        private void SetSubscription()
        {
            // Only copying to an existing user takes the plan and options from the copy context;
            // every other case uses the entitlements.
            if (_userCopyContext is not null && _userCopyContext.CopyMethod == CopyMethod.CopyToExisting)
                SetSubscriptionFromCopyContext();
            else
                SetSubscriptionFromProfile();
        }

        /// <summary>
        /// UserBaseOptions is left unchanged here. Copied option names are kept only when the
        /// catalogue lists them as System options; unknown names give a null Type and are dropped.
        /// Description, Licensed and Available are taken from the catalogue entry.
        /// </summary>
        private void SetSubscriptionFromCopyContext()
        {
            UserOptions = new List<SubscriptionOptionValue>();
            this.Entity.SubscriptionPlanCode = _userCopyContext.SubscriptionPlanCode;
            _baseSubscriptionPlanCode = this.Entity.SubscriptionPlanCode;
            UserOptions.AddRange(_userCopyContext.SubscriptionPlanOptions.Where(x =>
                    _availableOptions?.FirstOrDefault(y => y.Code == x.Name)?.Type == OptionType.System)
                .Select(x => new SubscriptionOptionValue
                {
                    Code = x.Name,
                    Description = _availableOptions?.FirstOrDefault(y => y.Code == x.Name)?.Description,
                    Licensed = _availableOptions?.FirstOrDefault(y => y.Code == x.Name)?.Licensed ?? default,
                    Available = _availableOptions?.FirstOrDefault(y => y.Code == x.Name)?.Available ?? default
                }));
        }

        private void SetSubscriptionFromProfile(bool ignoreTenantCheck = false)
        {
            if (_userEntitlements is not null)
            {
                // Entitlements apply only when they include the session's tenant, unless
                // ignoreTenantCheck is set, as ApplySubscriptionFromProfile does.
                if (_userEntitlements.TenantServerSettingsList.Exists(x => x.TenantGuid == ClientContext.Session.TenantGuid) || ignoreTenantCheck)
                {
                    // A read-only entitlement maps to the first available plan whose code passes
                    // IsReadOnlyPlan, or null if there is none; otherwise the entitlement code is
                    // used as is.
                    _baseSubscriptionPlanCode = _userEntitlements.Readonly
                        ? _availablePlans?.FirstOrDefault(x => x.Code.IsReadOnlyPlan())?.Code
                        : _userEntitlements.Entitlement;

                    this.Entity.SubscriptionPlanCode = _baseSubscriptionPlanCode;

                    // Keeps options that map to a known user option and that the catalogue marks
                    // as System, and copies their metadata from the catalogue.
                    var subscriptionOptions = _userEntitlements.Options.Where(x => x.Name.GetUserOption() != null).ToList()
                        .Where(x => _availableOptions?.FirstOrDefault(y => y.Code == x.Name)?.Type == OptionType.System)
                        .Select(x => new SubscriptionOptionValue
                        {
                            Code = x.Name,
                            Description = _availableOptions?.FirstOrDefault(y => y.Code == x.Name)?.Description,
                            Licensed = _availableOptions?.FirstOrDefault(y => y.Code == x.Name)?.Licensed ?? default,
                            Available = _availableOptions?.FirstOrDefault(y => y.Code == x.Name)?.Available ?? default
                        });

                    UserOptions = subscriptionOptions.ToList();
                    // The baseline gets the same instances in a separate list, so a freshly loaded
                    // profile shows no pending changes.
                    UserBaseOptions.Clear();
                    UserBaseOptions.AddRange(UserOptions);
                }
                else
                {
                    // The tenant is not in the entitlements, so the plan and both option lists are
                    // emptied.
                    _baseSubscriptionPlanCode = null;
                    this.Entity.SubscriptionPlanCode = null;
                    UserOptions.Clear();
                    UserBaseOptions.Clear();
                }
            }
        }

        private async Task GetAvailableSubscriptionOptions()
        {
            _availableOptions = new List<SubscriptionOptionValue>();

            try
            {
                // The entity is passed as the function argument. The JSON result is deserialised
                // into option values.
                var response = await ExecuteFunction(ApiFunction.GetSubscriptionOptions, this.Entity);
                var subscriptionOptions = response.Result.Json.FromJson<List<SubscriptionOptionValue>>();

                AdjustOptionsDescriptions(subscriptionOptions);
                _availableOptions.Clear();
                _availableOptions.AddRange(subscriptionOptions);
            }
            catch (NorrorelException)
            {
                // Only the first failure shows the message. Setting IsSubscriptionAvailable to
                // false silences the options fetch when the plans fetch, which runs first, has
                // already failed.
                if (ParentViewModel is UserEditViewModel userVm && userVm.IsSubscriptionAvailable)
                {
                    userVm.IsSubscriptionAvailable = false;
                    DialogProvider.ShowMessageBox(this, Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_UserCannotBeAuthenticated, NorrorelTranslateToken.Empty, MsgBoxButton.OK, MsgBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Removes every occurrence of "Option " in a description, not only a leading one.
        /// </summary>
        private void AdjustOptionsDescriptions(List<SubscriptionOptionValue> options) =>
            options.ForEach(option => option.Description = option.Description.Replace("Option ", ""));

        private async Task GetAvailableSubscriptionPlans()
        {
            try
            {
                var response = await ExecuteFunction(ApiFunction.GetSubscriptionPlans, this.Entity);
                _availablePlans = response.Result.Json.FromJson<List<SubscriptionPlanValue>>().ToList();
            }
            catch (NorrorelException)
            {
                if (ParentViewModel is UserEditViewModel userVm && userVm.IsSubscriptionAvailable)
                {
                    userVm.IsSubscriptionAvailable = false;
                    DialogProvider.ShowMessageBox(this, Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_UserCannotBeAuthenticated, NorrorelTranslateToken.Empty, MsgBoxButton.OK, MsgBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Returns null when plans are not loaded or no plan has the entity's code.
        /// </summary>
        public SubscriptionPlanValue GetUserPlan() =>
            _availablePlans?.FirstOrDefault(x => x.Code == this.Entity.SubscriptionPlanCode);

        /// <summary>
        /// The combo calls this with the selected code. A full plan other than the baseline is
        /// refused: the entity is left unchanged, and re-raising its change notification makes the
        /// lookup show the old code again. Choosing a read-only plan while options exist asks for
        /// confirmation and clears the options on yes. An empty code clears the plan and the
        /// options, and an unknown code changes nothing.
        /// </summary>
        private Task OnPlanChanged(object arg)
        {
            var oldSubscriptionPlan = this.Entity.SubscriptionPlanCode;
            string newPlan = arg as string;

            if (!string.IsNullOrEmpty(newPlan))
            {
                var plan = _availablePlans.FirstOrDefault(x => x.Code == newPlan);

                if (plan is not null)
                {
                    if (plan.IsFull && _baseSubscriptionPlanCode != newPlan)
                    {
                        if (plan.IsFull)
                            DialogProvider.ShowMessageBox(this, Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_AllUsersForPlanAssigned, Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_NoUsersAvailable, Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Stop);
                        this.Entity.NotifyOfPropertyChange(nameof(this.Entity.SubscriptionPlanCode));
                    }
                    else
                    {
                        if (plan.Code.IsReadOnlyPlan() && _userOptions.Any())
                        {
                            if (DialogProvider.ShowMessageBox(this, Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_ReadOnlyPlanSelected,
                                    NorrorelTranslateToken.Empty, MsgBoxButton.YesNo, MsgBoxImage.Information) ?? false)
                            {
                                UserOptions.Clear();
                                SubscriptionGridContext.RefreshData();
                                SubscriptionGridContext.SelectedItems?.Clear();

                                this.Entity.SubscriptionPlanCode = plan.Code;
                            }
                            else
                            {
                                this.Entity.NotifyOfPropertyChange(nameof(this.Entity.SubscriptionPlanCode));
                            }
                        }
                        else
                        {
                            this.Entity.SubscriptionPlanCode = plan.Code;
                        }
                    }
                }
            }
            else
            {
                this.Entity.SubscriptionPlanCode = null;
                UserOptions.Clear();
            }

            // Rebuilding the buttons and the grid may throw a NorrorelException for the new plan.
            // In that case the message is shown and the method calls itself with the previous code
            // to restore that state. The call runs synchronously, so ignoring its task loses
            // nothing.
            try
            {
                BuildSubscriptionButtons();
                BuildSubscriptionGridContext();
            }
            catch (NorrorelException e)
            {
                DialogProvider.ShowMessageBox(this, (NorrorelTranslateToken)e.MessageToken, NorrorelTranslateToken.Empty, MsgBoxButton.OK, MsgBoxImage.Information);
                OnPlanChanged(oldSubscriptionPlan);
            }

            return Task.CompletedTask;
        }

        private void BuildSubscriptionButtons()
        {
            var subscriptionOptionLookupGridContext = new NorrorelGridContext<SubscriptionOptionValue>()
            {
                ShowAutoFilterRow = false,
                ShowColumnHeaders = false,
                ShowGridLines = false,
                IsMultiSelect = false,
                AlternateRowColor = NorrorelColor.None,
                ShowFooter = false,
                ShowSelectedOnFooter = false,
                ShowTotalOnFooter = false
            };

            IEnumerable<NorrorelUserOptions> validOptions = new List<NorrorelUserOptions>();
            // With no plan, or a read-only plan, validOptions stays empty and the flyout lists
            // nothing to add.
            if (!string.IsNullOrEmpty(this.Entity.SubscriptionPlanCode) && !this.Entity.SubscriptionPlanCode.IsReadOnlyPlan())
            {
                var validator = new SubscriptionPlanValidator();
                var subscriptionPlan = SubscriptionManagerHelper.GetSubscriptionPlan(this.Entity.SubscriptionPlanCode);
                // Passing true asks the validator for the System options compatible with the plan;
                // only the validOptions part of the result is used.
                validOptions = validator
                    .Validate(subscriptionPlan, _availableOptions.Where(x => x.Type == OptionType.System)
                        .Select(x => x.Code.GetUserOption()).ToList(), true).validOptions;
            }

            // Catalogue entries are kept when their mapped user option is valid, sorted by
            // DisplayValue.
            subscriptionOptionLookupGridContext.Items = _availableOptions.Where(x => validOptions.Contains(SubscriptionManagerHelper.GetUserOption(x.Code))).OrderBy(x => x.DisplayValue);
            subscriptionOptionLookupGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.DisplayValue)
                .WithWidthInPixels(250);

            // Picking a row in the flyout adds that option through OnSelectedOptionChanged; Insert
            // opens the flyout.
            subscriptionOptionLookupGridContext.SelectedItemChanged += OnSelectedOptionChanged;

            var newSubscriptionOptionButton = NorrorelPlusButtonBuilder.CreateGenericSelectFromGridFlyout(subscriptionOptionLookupGridContext,
                Bestmix.Domain.TranslateTokens.BestmixToken.Tooltip_AddOption, Key.Insert);

            SubscriptionButtons = new NorrorelMenuItemCollection()
            {
                newSubscriptionOptionButton
            };
        }

        /// <summary>
        /// Ignores an option whose code is already assigned. A full option is refused with a
        /// message. Otherwise a new instance is added, so the user's row does not share state with
        /// the catalogue entry.
        /// </summary>
        private Task OnSelectedOptionChanged(SubscriptionOptionValue option)
        {
            if (!UserOptions.Select(x => x.Code).Contains(option.Code))
            {
                if (option.IsFull)
                {
                    DialogProvider.ShowMessageBox(this, Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_AllUsersForOptionAssigned, Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_NoUsersAvailable, Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Stop);
                }
                else
                {
                    this.UserOptions.Add(new SubscriptionOptionValue { Code = option.Code, Description = option.Description, Available = option.Available, Licensed = option.Licensed });
                    SubscriptionGridContext.RefreshData();
                }
            }

            return Task.CompletedTask;
        }

        private void BuildSubscriptionGridContext()
        {
            var subscriptionGridContext = new NorrorelGridContext<SubscriptionOptionValue>();
            // The image and tooltip columns are computed per row from plan compatibility and seat
            // availability.
            subscriptionGridContext.AddFieldImage(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Compatibility, x => x, GetResultImage, GetTooltip,
                    id => string.Empty).WithIsSortable(false)
                .WithWidthInPixels(50);

            subscriptionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description)
                .WithIsSortable(false);

            subscriptionGridContext.AddFieldLabel(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Subscriptions, x => x.Subscriptions)
                .WithIsSortable(false);

            // The grid reads UserOptions through a delegate, so a refresh also picks up a list set
            // through the property.
            subscriptionGridContext.DynamicItems = () => UserOptions;
            subscriptionGridContext.ContextMenuItems = new NorrorelMenuItemCollection()
            {
                new NorrorelMenuButton(Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_RemoveSelectedOptionsTitle,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(RemoveOptions, () => SubscriptionGridContext.SelectedItem != null && IsViewEnabled,
                        Key.Delete, ModifierKeys.None, useFocusCleanerDuringCommand: true),
                    () => HasAccessUpdate),
            };
            subscriptionGridContext.ShowAutoFilterRow = false;
            subscriptionGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.User_SecuritySubscriptionGrid);
            SubscriptionGridContext = subscriptionGridContext;
        }

        private Task RemoveOptions()
        {
            // Returns early only for an empty selection collection; a null selection does not take
            // this path.
            if (SubscriptionGridContext.SelectedItems?.Any() == false)
                return Task.CompletedTask;

            if (DialogProvider.ShowMessageBox(this, Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_RemoveSelectedOptions,
                    Bestmix.Domain.TranslateTokens.BestmixToken.MsgBox_RemoveSelectedOptionsTitle, MsgBoxButton.YesNo,
                    MsgBoxImage.Information) ?? false)
            {
                // Rows are removed by code, not by instance, so every entry with a selected code
                // goes.
                UserOptions.RemoveAll(x =>
                    SubscriptionGridContext.SelectedItems.Select(y => y.Code).Contains(x.Code));

                SubscriptionGridContext.RefreshData();
                SubscriptionGridContext.SelectedItems?.Clear();
            }

            return Task.CompletedTask;
        }

        private string GetTooltip(object entity)
        {
            // Returns null when no plan is set, so the column shows no tooltip.
            if (entity is not SubscriptionOptionValue option || string.IsNullOrEmpty(this.Entity.SubscriptionPlanCode))
                return null;

            var validator = new SubscriptionPlanValidator();
            var subscriptionPlan = SubscriptionManagerHelper.GetSubscriptionPlan(this.Entity.SubscriptionPlanCode);
            var subscriptionOption = SubscriptionManagerHelper.GetUserOption(option.Code);

            // The checks run in the same order as in GetResultImage: incompatible first, then
            // full, then compatible, so the tooltip always matches the icon.
            if (!validator.Validate(subscriptionPlan, subscriptionOption))
                return Bestmix.Domain.TranslateTokens.BestmixToken.Tooltip_OptionNotCompatibleWithSubscriptionPlan;

            return option.IsFull
                ? Bestmix.Domain.TranslateTokens.BestmixToken.Tooltip_NoMoreUserSeatsAvailable
                : Bestmix.Domain.TranslateTokens.BestmixToken.Tooltip_OptionCompatibleWithSubscriptionPlan;
        }

        /// <summary>
        /// Cancel means incompatible with the plan, Ok means compatible with seats left, and
        /// WarningColor means compatible but full.
        /// </summary>
        private NorrorelImage GetResultImage(object entity)
        {
            if (entity is not SubscriptionOptionValue option || string.IsNullOrEmpty(this.Entity.SubscriptionPlanCode))
                return null;

            var validator = new SubscriptionPlanValidator();
            var subscriptionPlan = SubscriptionManagerHelper.GetSubscriptionPlan(this.Entity.SubscriptionPlanCode);
            var subscriptionOption = SubscriptionManagerHelper.GetUserOption(option.Code);

            if (!validator.Validate(subscriptionPlan, subscriptionOption))
                return NorrorelImage.Cancel;

            if (!option.IsFull)
                return NorrorelImage.Ok;

            return NorrorelImage.WarningColor;
        }

        /// <summary>
        /// Passing false asks the validator for assigned options the plan does not allow. No plan,
        /// or a read-only plan, reports none.
        /// </summary>
        public List<NorrorelUserOptions> GetInvalidOptions()
        {
            if (string.IsNullOrEmpty(this.Entity.SubscriptionPlanCode) || this.Entity.SubscriptionPlanCode.IsReadOnlyPlan())
                return new List<NorrorelUserOptions>();

            var validator = new SubscriptionPlanValidator();
            var subscriptionPlan = SubscriptionManagerHelper.GetSubscriptionPlan(this.Entity.SubscriptionPlanCode);
            return validator.Validate(subscriptionPlan, UserOptions.Select(x => x.Code.GetUserOption()).ToList(), false)
                .invalidOptions;
        }

        /// <summary>
        /// Pending when all three objects exist and either the plan code differs from the baseline
        /// or the option lists differ in length, order or element equality.
        /// </summary>
        public override Task<bool> HasPendingChanges() => Task.FromResult(this.Entity != null &&
                                                                          UserBaseOptions != null &&
                                                                          UserOptions != null &&
                                                                          (SubscriptionPlanChanged() ||
                                                                           !UserBaseOptions.SequenceEqual(UserOptions)));

        public bool SubscriptionPlanChanged()
        {
            return _baseSubscriptionPlanCode != this.Entity.SubscriptionPlanCode;
        }

        /// <summary>
        /// Applies the entitlements without the tenant check, then rebuilds the form, the buttons
        /// and the grid, because the plan and options may have changed.
        /// </summary>
        public void ApplySubscriptionFromProfile()
        {
            SetSubscriptionFromProfile(true);
            BuildSubscriptionFormContext();
            BuildSubscriptionButtons();
            BuildSubscriptionGridContext();
        }
    }
}
