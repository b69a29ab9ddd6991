/*
 * Backs a dialog that creates a customer from a template. CreateNew asks the API for a new entity
 * with its folder and template foreign keys set, copies the template's data into it and
 * initializes customer data. It then loads a window setting keyed by the template and builds a
 * CustomerIntermediateViewModel for the form. Save validates through that intermediate model
 * before sending the entity to the API, and SaveAndClose closes only after a successful save.
 * Validation state is read straight from Entity, so CreateNew must finish before Save or the
 * template-keyed setting lookup runs.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums.Customer;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.ApiFunctions;

namespace Bestmix.Frontend.ViewModels.Main.Customers
{
    public class CustomerCreateDialogViewModel : ViewModelBase, IEntityCreateDialogViewModel<Customer>, IHasEntity, ICanSaveAndClose
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNew.WithParams(BestmixDomainType.Customer.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
        public override NorrorelImage Image => BestmixImage.Customer;

        public override void NotifyValidation()
        {
            // Calls the base Refresh so bindings re-read HasValidationErrors and ValidationErrors,
            // which are computed from Entity rather than stored.
            Refresh();
        }

        /// <summary>
        /// Only an explicit true passes this check, so a missing entity or an IsValid of false or
        /// null both count as having errors.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;
        public override Norrorel.Framework.DomainObjects.NorrorelFieldErrors? ValidationErrors => Entity?.FieldErrors;

        private CustomerIntermediateViewModel? _intermediateViewModel;
        public CustomerIntermediateViewModel? IntermediateViewModel
        {
            get => _intermediateViewModel;
            set
            {
                if (Equals(_intermediateViewModel, value))
                    return;
                _intermediateViewModel = value;
                OnPropertyChanged(nameof(IntermediateViewModel));
            }
        }

        public CustomerCreateDialogViewModel()
        {
            Buttons = CreateButtons();
        }

        private NorrorelMenuItemCollection CreateButtons()
        {
            var menu = new NorrorelMenuItemCollection();
            menu.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, 10));
            menu.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));

            return menu;
        }


        /// <summary>
        /// Appends the entity's TemplateId to the given key name so each template keeps its own
        /// stored setting. For a key named X and template 7 the name becomes X_7. Entity is
        /// dereferenced without a null check, so it must already be set.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
            => NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Customer, $"{userSettingKey.Name}_{Entity.TemplateId}");


        IDomainObject IHasEntity.Entity => Entity;

        private Customer? _customer;

        /// <summary>
        /// The setter also raises change notifications for the validation members and for
        /// "ValidationMetaData", because they are derived from Entity and would otherwise stay
        /// stale after it is replaced.
        /// </summary>
        public Customer Entity
        {
            get => _customer;
            set
            {
                if (Equals(_customer, value))
                    return;
                _customer = value;
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged("ValidationMetaData");
                OnPropertyChanged(nameof(Entity));
            }
        }

        /// <summary>
        /// Starts as true because this dialog only ever works on an entity it has just created.
        /// </summary>
        private bool _isNewlyCreatedEntity = true;

        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value)
                    return;
                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        public async Task<bool> Save()
        {
            // Validation runs first so that entity validity is current when HasValidationErrors is
            // read. IntermediateViewModel is assigned only in CreateNew, so calling Save before
            // CreateNew would throw.
            await IntermediateViewModel!.Validate();
            if (HasValidationErrors)
            {
                ShowSaveFailedMessage(Entity);
                return false;
            }

            try
            {
                // The API's success flag is returned as is, and a false result keeps the dialog
                // open in SaveAndClose.
                var response = await ApiClient.ExecuteFunction(NorrorelApiFunction.Save, Entity);
                return response.Success;
            }
            catch (NorrorelException e) when (e.Code == NorrorelExceptionCode.Security)
            {
                // A security exception is shown as missing create rights on the template and
                // turned into a false result. Exceptions with any other code are not caught and
                // still propagate.
                DialogProvider.ShowMessageBox(this,
                    NorrorelTranslateToken.SaveNoCreateRightsOnTemplate, 
                    NorrorelExceptionCode.Security.TranslateToken, 
                    MsgBoxButton.OK, 
                    MsgBoxImage.Warning, 
                    defaultButton: MsgBoxResult.None);
                return false;
            }
        }

        public bool CanSave => true;

        public async Task SaveAndClose()
        {
            // Closes with a true result only when Save returned true. A failed validation or a
            // rejected save leaves the dialog open.
            if (await Save())
                await TryCloseAsync(true);
        }

        private NorrorelMenuItemCollection? _buttons;

        public NorrorelMenuItemCollection? Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value))
                    return;
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public string ButtonBarAutomationID
            => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        private WindowUserSetting _windowUserSetting = default!;

        public WindowUserSetting WindowUserSetting
        {
            get => _windowUserSetting;
            set
            {
                if (Equals(_windowUserSetting, value))
                    return;
                _windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        /// <summary>
        /// New Customer always made using copy functionality.
        /// </summary>
        /// <param name="subtype"></param>
        /// <param name="templateId"></param>
        /// <param name="folderId"></param>
        public async Task CreateNew(NorrorelDomainSubType subtype, int? templateId, int? folderId, bool isCustomerSpecific, bool isCustomerReadonly)
        {
            // A folder id of -1 is turned into null before the foreign key is set, so the customer
            // is created without a folder.
            if (folderId == -1)
            {
                folderId = null;
            }

            // Both foreign keys are chained into a single argument for Create, so the entity comes
            // back with its folder and template already assigned.
            var setFolderId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                new FunctionArgument { String = nameof(Customer.FolderId), Int = folderId });
            var setTemplateId = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                new FunctionArgument { String = nameof(Customer.TemplateId), Int = templateId });
            var args = new ApiFunctionWithArgumentCollection(setFolderId, setTemplateId);
            Entity = await ApiClient.Create<Customer>(args.ComposeChainedFunctionArgument());
            // Template data is copied into the new entity first, and customer data is initialized
            // afterwards. Both calls operate on the Entity that Create just returned.
            await ExecuteFunction(ApiFunction.CopyTemplateDataInNewCustomer, Entity, new FunctionArgument().WithInt(templateId), null);
            await ExecuteFunction(ApiFunction.InitializeCustomerData, Entity);

            // The setting key is built from Ingredient_Create_Dialog joined with the template id,
            // and 900 and 500 are passed as the values to create the setting with. This needs
            // Entity to be set already.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(GetOrCreateUserTemplateKey(UserSettingKey.Ingredient_Create_Dialog), 900, 500);
            // The intermediate model is built last, once the entity is fully prepared, and is
            // initialized before Save can validate through it.
            IntermediateViewModel = new CustomerIntermediateViewModel(Entity, CustomerFormOrigin.Create);
            await IntermediateViewModel.Initialize();
        }
    }
}
