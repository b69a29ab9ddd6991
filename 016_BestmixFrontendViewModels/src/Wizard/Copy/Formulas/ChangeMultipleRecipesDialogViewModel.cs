/*
 * Copies several recipes, either to new recipes or to customer-specific ones, by handing the work
 * to one of two child view models: one that also handles included recipes and one that does not.
 * The CopyIncludedRecipes flag decides which child is initialized and which one saves. The flag is
 * restored from a user setting in the constructor and written back on deactivation. For
 * CopyToNewCustomerSpecific, OnInitialized preselects a customer and builds a customer lookup
 * form, and customer changes and code auto-generation toggles are forwarded to both children. Save
 * blocks closing until the chosen child has finished.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas
{
    public class ChangeMultipleRecipesDialogViewModel : DialogViewModelBase, ICanSaveAndClose, IHasButtonBar, IHasButtonBarAutomationID
    {

        #region properties

        public NorrorelMenuItemCollection Buttons { get; }
        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        public CopyMultipleContext<Recipe> CopyMultipleContext { get; }

        /// <summary>
        /// Every copy method other than CopyToNew shows the customer-specific label, so
        /// CopyToNewCustomerSpecific also gets that title.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => CopyMultipleContext.CopyMethod != CopyMethod.CopyToNew ? BestmixToken.UiLabel_CopyToCustomerSpecific : NorrorelTranslateToken.Button_CopyToNew;
        public override NorrorelImage Image => BestmixDomainType.Recipe.Image;

        private ChangeMultipleRecipesWithIncludedViewModel changeRecipesWithIncludedViewModel;
        public ChangeMultipleRecipesWithIncludedViewModel ChangeRecipesWithIncludedViewModel
        {
            get => changeRecipesWithIncludedViewModel;
            set
            {
                if (Equals(changeRecipesWithIncludedViewModel, value)) return;

                changeRecipesWithIncludedViewModel = value;
                // PermissionInformationVisible reads this child, so a new child must also refresh
                // that derived value.
                NotifyOfPropertyChange(() => PermissionInformationVisible);
                NotifyOfPropertyChange(() => ChangeRecipesWithIncludedViewModel);
            }
        }

        private ChangeMultipleRecipesWithoutIncludedViewModel changeRecipesWithoutIncludedViewModel;
        public ChangeMultipleRecipesWithoutIncludedViewModel ChangeRecipesWithoutIncludedViewModel
        {
            get => changeRecipesWithoutIncludedViewModel;
            set
            {
                if (Equals(changeRecipesWithoutIncludedViewModel, value)) return;

                changeRecipesWithoutIncludedViewModel = value;
                NotifyOfPropertyChange(() => ChangeRecipesWithoutIncludedViewModel);
            }
        }

        private NorrorelFormContext2<ChangeMultipleRecipesDialogViewModel> formContext;
        public NorrorelFormContext2<ChangeMultipleRecipesDialogViewModel> FormContext
        {
            get => formContext;
            set
            {
                if (Equals(formContext, value)) return;

                formContext = value;
                NotifyOfPropertyChange(() => FormContext);
            }
        }

        /// <summary>
        /// Matches OnInitialized, which builds FormContext only for CopyToNewCustomerSpecific; for
        /// other methods FormContext stays null and the form is hidden.
        /// </summary>
        public bool FormVisible => CopyMultipleContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific;


        private ListCustomer selectedCustomer;
        public ListCustomer SelectedCustomer
        {
            get => selectedCustomer;
            set
            {
                if (Equals(selectedCustomer, value)) return;

                selectedCustomer = value;
                NotifyOfPropertyChange(() => SelectedCustomer);
            }
        }

        public NorrorelTranslateToken GroupBoxToken => BestmixToken.Field_CopyMultiple.WithParamsToLower(BestmixDomainType.Recipe.TranslateTokenPlural);

        private bool isCodeAutoGenerationSelected;
        public bool IsCodeAutoGenerationSelected
        {
            get => isCodeAutoGenerationSelected;
            set
            {
                if (isCodeAutoGenerationSelected == value)
                {
                    return;
                }

                isCodeAutoGenerationSelected = value;
                NotifyOfPropertyChange(() => IsCodeAutoGenerationSelected);
            }
        }

        private bool codeGenerationSwitchVisible;
        public bool CodeGenerationSwitchVisible
        {
            get => codeGenerationSwitchVisible;
            set
            {
                if (codeGenerationSwitchVisible == value)
                {
                    return;
                }

                codeGenerationSwitchVisible = value;
                NotifyOfPropertyChange(() => CodeGenerationSwitchVisible);
            }
        }

        /// <summary>
        /// Starts enabled. Save disables it only while a save with auto-generation selected is
        /// running, and its finally block turns it back on.
        /// </summary>
        private bool isCodeAutoGenerationSwitchEnabled = true;

        public bool IsCodeAutoGenerationSwitchEnabled
        {
            get => isCodeAutoGenerationSwitchEnabled;
            set
            {
                if (isCodeAutoGenerationSwitchEnabled == value)
                {
                    return;
                }

                isCodeAutoGenerationSwitchEnabled = value;
                NotifyOfPropertyChange(() => IsCodeAutoGenerationSwitchEnabled);
            }
        }

        public NorrorelTranslateToken CodeAutoGenerationSwitchToken => BestmixToken.UiLabel_AutoGenerateCodeTitle;


        private bool copyIncludedRecipes;
        public bool CopyIncludedRecipes
        {
            get => copyIncludedRecipes;
            set
            {
                if (copyIncludedRecipes == value)
                {
                    return;
                }

                copyIncludedRecipes = value;
                // PermissionInformationVisible depends on this flag, so it is notified together
                // with the flag itself.
                NotifyOfPropertyChange(() => PermissionInformationVisible);
                NotifyOfPropertyChange(() => CopyIncludedRecipes);
            }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so the child's flag is read only when included recipes
        /// are copied. While the constructor assigns the children, CopyIncludedRecipes is still
        /// false, so the null child is never dereferenced.
        /// </summary>
        public bool PermissionInformationVisible => CopyIncludedRecipes && ChangeRecipesWithIncludedViewModel.PermissionInformationVisible;

        private bool canCloseDialog = true;
        public bool CanCloseDialog
        {
            get => canCloseDialog;
            set
            {
                if (canCloseDialog == value)
                {
                    return;
                }

                canCloseDialog = value;
                NotifyOfPropertyChange(() => CanCloseDialog);
            }
        }

        #endregion

        #region constructor
        public ChangeMultipleRecipesDialogViewModel(CopyMultipleContext<Recipe> copyContext, NorrorelFilter<ListCustomer> customerFilter)
        {
            UseModernStyle = false;
            ReserveSpaceForBottomButtons = false;
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CopyMultiple_Dialog, 1100, 600);

            // Buttons are built before CopyMultipleContext is set; their lambdas read
            // CanCloseDialog only when evaluated later.
            Buttons = CreateButtons();

            CopyMultipleContext = copyContext;

            // The initial state comes from the client's code-generation setting for the Recipe
            // domain type, not from the user.
            IsCodeAutoGenerationSelected = CodeGenerationHelper.IsAutoGenerationSetForDomainType(ClientContext, BestmixDomainType.Recipe.Name);

            // The switch is shown only when overriding is allowed and auto-generation is on; if
            // either is false it stays hidden and the client setting applies.
            if (CodeGenerationHelper.CanOverrideAutoGeneration(ClientContext) && IsCodeAutoGenerationSelected)
            {
                CodeGenerationSwitchVisible = true;
            }

            // The without-included child gets the customer filter and the auto-generation state
            // now. The with-included child gets them later through Initialize in
            // IsCopyIncludedRecipesSelectedChanged.
            ChangeRecipesWithoutIncludedViewModel = new ChangeMultipleRecipesWithoutIncludedViewModel(copyContext, customerFilter, IsCodeAutoGenerationSelected);
            ChangeRecipesWithIncludedViewModel = new ChangeMultipleRecipesWithIncludedViewModel(copyContext);

            // The setting holds a JSON nullable bool; a missing or null value falls back to false,
            // which selects the without-included path.
            CopyIncludedRecipes = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CopyChangeSubRecipes.Name).FromJson<bool?>() ?? false;

        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Initializes the child that matches the restored flag. The with-included child
            // receives SelectedCustomer, which is still null at this point because the customer is
            // only picked below.
            await IsCopyIncludedRecipesSelectedChanged(CopyIncludedRecipes);
            // Runs whatever the flag is. When the flag is false, the without-included child is
            // therefore initialized on both this line and the line above.
            await ChangeRecipesWithoutIncludedViewModel.Initialize();

            if (CopyMultipleContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
            {
                // Takes the Customer of the first target entity; this is null when there are no
                // targets or the first target has no customer.
                SelectedCustomer = CopyMultipleContext.TargetEntities.Values.FirstOrDefault()?.Customer;
                await CreateCustomerFormContextAsync();
            }
        }
        #endregion

        #region private methods

        private NorrorelMenuItemCollection CreateButtons()
        {
            var buttons = new NorrorelMenuItemCollection();

            buttons.Add(ButtonBuilder.CreateSaveCloseButton(this, () => true, 10));
            buttons.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_Close,
                    NorrorelImage.Close,
                    CommandBuilder.Create(() => { CloseDialog(true); }, () => CanCloseDialog),
                    () => true));

            return buttons;
        }

        private async Task CreateCustomerFormContextAsync()
        {
            var allCustomers = await ApiClient.GetListObjects<ListCustomer>();

            // Keeps only the customers whose CustomerId the user may Create recipes for, so the
            // lookup offers only valid copy targets.
            var userRelatedCustomers = Permissions.FilterForGivenDomainTypeSecurityProperty(allCustomers,
                BestmixDomainType.Recipe, "CustomerId", EntityPermission.Create);

            var context = new NorrorelFormContext2<ChangeMultipleRecipesDialogViewModel>(this);

            var fixedFilter = new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.IsGreaterThan, -1);

            var allCustomerLookupEditContext = GridContextBuilder.CreateLookupEditContext(userRelatedCustomers);
            allCustomerLookupEditContext.FixedFilter = fixedFilter;

            // Binds the lookup to SelectedCustomer and runs OnCustomerChanged on each selection.
            context.AddFieldLookupedit(NorrorelTranslateToken.UILabel_Customer, x => x.SelectedCustomer, allCustomerLookupEditContext, DisplayWidth.DisplayWidth300, false, OnCustomerChanged);

            // Assigned last, so the change notification fires only once the form is fully built.
            FormContext = context;
        }

        #endregion

        #region events

        /// <summary>
        /// Stores the customer first so SelectedCustomer is current, then informs the
        /// without-included child and afterwards the with-included child.
        /// </summary>
        private async Task OnCustomerChanged(ListCustomer arg)
        {
            SelectedCustomer = arg;

            await ChangeRecipesWithoutIncludedViewModel.OnCustomerChanged(arg);
            await ChangeRecipesWithIncludedViewModel.OnCustomerChanged(arg);
        }

        /// <summary>
        /// Forwards the toggle to both children so that whichever child saves uses the new state;
        /// IsCodeAutoGenerationSelected itself is not changed here.
        /// </summary>
        public async Task IsCodeAutoGenerationSelectedChanged(bool selected)
        {
            await ChangeRecipesWithoutIncludedViewModel.IsCodeAutoGenerationSelectedChanged(selected);
            await ChangeRecipesWithIncludedViewModel.IsCodeAutoGenerationSelectedChanged(selected);
        }

        /// <summary>
        /// Initializes only the child that matches the new selection, passing the current
        /// auto-generation state and customer to the with-included child.
        /// </summary>
        public async Task IsCopyIncludedRecipesSelectedChanged(bool selected)
        {
            if (selected)
            {
                await ChangeRecipesWithIncludedViewModel.Initialize(IsCodeAutoGenerationSelected, SelectedCustomer);
            }
            else
            {
                await ChangeRecipesWithoutIncludedViewModel.Initialize();
            }

            // The with-included child's permission flag may change during Initialize, so the
            // derived visibility is refreshed after it.
            NotifyOfPropertyChange(() => PermissionInformationVisible);
        }

        public async Task<bool> Save()
        {
            // Blocks closing through both the Close button and CanClose until the finally block
            // runs.
            CanCloseDialog = false;

            if(IsCodeAutoGenerationSelected)
            {
                IsCodeAutoGenerationSwitchEnabled = false;
            }

            bool result;
            try
            {
                // Exactly one child saves, chosen by CopyIncludedRecipes at the moment Save is
                // called.
                result = CopyIncludedRecipes ? await ChangeRecipesWithIncludedViewModel.Save() : await ChangeRecipesWithoutIncludedViewModel.Save();
            }
            finally
            {
                // Reset after the save so the dialog can close again, also when the save throws.
                IsCodeAutoGenerationSwitchEnabled = true;
                CanCloseDialog = true;
            }

            // A false result keeps the dialog open in SaveAndClose so the user can correct the
            // input.
            return result;
        }

        public bool CanSave => true;

        public async Task SaveAndClose()
        {
            if (await Save())
            {
                await CloseDialog(true);
            }
        }

        /// <summary>
        /// Lets the framework's close check refuse to close while a save is running.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            return await Task.FromResult(CanCloseDialog);
        }

        public override Task Cleanup()
        {
            // Only the without-included child is cleaned up here before the base cleanup.
            ChangeRecipesWithoutIncludedViewModel.Cleanup();
            return base.Cleanup();
        }

        public override async Task OnDeactivated(bool close)
        {
            await base.OnDeactivated(close);

            // Persists the included-recipes choice under the same key the constructor reads, so
            // the next dialog opens with the same choice.
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_CopyChangeSubRecipes.Name, CopyIncludedRecipes.ToJson(), false);
        }

        #endregion
    }
}
