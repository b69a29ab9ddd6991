/*
 * Creates a new product master on the server, lets the user edit it in a dialog and then saves it.
 * CreateNew has to run first. It builds a chain of API functions for the subtype, folder,
 * template, customer and site, and creates the entity from that chain. When a template is set it
 * copies the template data in, then builds the intermediate view model and the buttons. Save
 * validates the entity, either through code generation or through ValidateAndCheckErrors, and then
 * runs the save function. CanClose closes the server-side entity unless a save attempt has set
 * _keepEntityOpenAfterclose, and SaveAndClose joins the two steps.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Domain.ApiFunctions;
using System.Linq.Expressions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    public class ProductMasterCreateDialogViewModel : 
        ViewModelBase,
        IHasEntity<ProductMaster>,
        ICanSaveAndClose,
        IHasButtonBar, 
        IEntityCreateDialogViewModel<ProductMaster>,
        IHasValidity
    {
        /// <summary>
        /// Built from ClientContext in the constructor; CreateNew reads SiteId and Site from it to
        /// decide whether to preset the site.
        /// </summary>
        private readonly WorkingDataSet _wds;
        private NorrorelMenuItemCollection _buttons;
        private ProductMasterIntermediateViewModel _ProductMasterIntermediate;
        private ProductMaster _entity;
        private bool _isNewlyCreatedEntity;
        /// <summary>
        /// Set by Save just before the save call and never reset, so CanClose skips closing the
        /// entity after any save attempt that gets that far.
        /// </summary>
        private bool _keepEntityOpenAfterclose;
        private IControlUserSetting _createNewGridUserSettings;
        private IControlUserSetting _layoutUserSetting;

        #region properties

        public override NorrorelTranslateToken DisplayToken
        {
            get
            {
                // Inserts the translated product master type name, lowercased by the UI language's
                // capitalization rules, into the "create new" label.
                return BestmixToken.UiLabel_CreateNew.WithParams(NorrorelDomainType
                    .GetByType<ProductMaster>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            }
        }

        public override NorrorelImage Image
        {
            get
            {
                return Domain.NorrorelEnums.BestmixImage.ProductMaster;
            }
        }
        public NorrorelMenuItemCollection Buttons
        {
            get { return _buttons; }
            set
            {
                // The equality guard avoids raising PropertyChanged when the same collection is
                // assigned again.
                if (Equals(_buttons, value))
                {
                    return;
                }
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }
        public string ButtonBarAutomationID
        {
            get
            {
                return AutomationIdHelper.GetAutomationIdForToolBar(
                    NorrorelTranslateToken.Navigation_Details);
            }
        }

        public ProductMasterIntermediateViewModel ProductMasterIntermediate
        {
            get { return _ProductMasterIntermediate; }
            set
            {
                if (Equals(_ProductMasterIntermediate, value))
                {
                    return;
                }
                _ProductMasterIntermediate = value;
                OnPropertyChanged(nameof(ProductMasterIntermediate));
            }
        }
        public ProductMaster Entity
        {
            get { return _entity; }
            set
            {
                if (Equals(_entity, value))
                {
                    return;
                }
                _entity = value;
                // DisplayToken and both validation properties are derived from the entity, so they
                // are re-announced along with Entity itself.
                OnPropertyChanged(nameof(DisplayToken));
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(Entity));
            }
        }

        /// <summary>
        /// Explicit interface implementation that exposes the same entity as a plain IDomainObject.
        /// </summary>
        IDomainObject IHasEntity.Entity => Entity;


        public bool IsNewlyCreatedEntity
        {
            get
            {
                return _isNewlyCreatedEntity;
            }
            set
            {
                if (_isNewlyCreatedEntity == value)
                {
                    return;
                }
                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }
        public override void NotifyValidation()
        {
            Refresh();
        }

        public override bool HasValidationErrors
        {
            get
            {
                // A null entity counts as invalid, because null != true holds.
                return Entity?.IsValid != true;
            }
        }

        public override NorrorelFieldErrors ValidationErrors
        {
            get
            {
                // Returns null while no entity has been created yet.
                return Entity?.FieldErrors;
            }
        }

        public IControlUserSetting CreateNewGridUserSettings
        {
            get { return _createNewGridUserSettings; }
            set
            {
                if (Equals(_createNewGridUserSettings, value))
                {
                    return;
                }
                _createNewGridUserSettings = value;
                OnPropertyChanged(nameof(CreateNewGridUserSettings));
            }
        }
        public WindowUserSetting WindowUserSetting { get; }
        public IControlUserSetting LayoutUserSetting
        {
            get { return _layoutUserSetting; }
            set
            {
                if (Equals(_layoutUserSetting, value))
                {
                    return;
                }
                _layoutUserSetting = value;
                OnPropertyChanged(nameof(LayoutUserSetting));
            }
        }
        #endregion properties

        public ProductMasterCreateDialogViewModel()
        {
            _wds = new WorkingDataSet(ClientContext);
            // The window setting is fetched or created with a default size of 1000 by 900.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                Domain.NorrorelEnums.UserSettingKey.ProductMaster_Create_Dialog, 1000.0, 900.0);
            CreateNewGridUserSettings = UserSettingsService
                .Controls.GetOrCreateUserSetting(Domain.NorrorelEnums.UserSettingKey.ProductMaster_Create_DialogGrid);
            // This dialog only ever works on a freshly created entity, so the flag is set once
            // here.
            IsNewlyCreatedEntity = true;           
        }

        private NorrorelMenuItemCollection CreateButtons()
        {
            NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();          

            // Both buttons use an always-true predicate, so they are never disabled by this view
            // model.
            buttons.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, 10));

            buttons.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));

            return buttons;
        }

        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            // The key name joins the given setting name and the entity's template id, e.g. "Name"
            // with template 7 gives "Name_7", so each template keeps its own layout; a null
            // TemplateId interpolates as empty, giving "Name_".
            return NorrorelUserSettingKey.GetOrCreateKey( 
                Domain.NorrorelEnums.BestmixUserSettingCategory.ProductMaster, 
                $"{userSettingKey.Name}_{Entity.TemplateId}");
        }

        public async Task CreateNew(NorrorelDomainSubType type, int? templateId, int? folderId, bool isCustomerSpecific, bool isCustomerSelectedInFilter)
        {
            // A folder id of -1 is treated as no folder.
            if(folderId == -1)
            {
                folderId = null;
            }
            // Picks the Customer or the General permission version name; only the site
            // create-permission check below uses it.
            var permissionVersion = isCustomerSpecific == true ? Domain.NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.Customer.Name : Domain.NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.General.Name;

            var apiFunctionSubtype =
                new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainSubType, new FunctionArgument().WithString(type?.Name));

            var apiFunctionFolder = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument() { String = nameof(ProductMaster.FolderId), Int = folderId });

            var apiFunctionTemplate = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument() { String = nameof(ProductMaster.TemplateId), Int = templateId });

            // The three functions are composed in order and sent as one chained argument to
            // Create.
            var collection = new ApiFunctionWithArgumentCollection(apiFunctionSubtype, apiFunctionFolder, apiFunctionTemplate);
            if (isCustomerSpecific == false)
            {
                // For non-customer-specific product masters the customer foreign key is set to -1.
                var apiFunctionCustomer = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument() { String = nameof(ProductMaster.CustomerId), Int = -1 });
                collection.Add(apiFunctionCustomer);
            }

            // A working-set site id of -2 is mapped to 0, and 0 means no site is preset. A site is
            // preset only if it is nonzero, readable, and the user may create product masters with
            // that SiteId under the chosen permission version.
            int siteId = _wds.SiteId == -2 ? 0 : _wds.SiteId;
            var site = _wds.Site;
            if (siteId != 0 && Permissions.HasDataPermission(site, Norrorel.Framework.Enums.EntityPermission.Read))
            {
                if (Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(site,
                        BestmixDomainType.ProductMaster, nameof(ProductMaster.SiteId), siteId.ToString(),
                        Norrorel.Framework.Enums.EntityPermission.Create, false, false, new HashSet<string> { permissionVersion }))
                {
                    var apiFunctionSite = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey,
                        new FunctionArgument() {String = nameof(ProductMaster.SiteId), Int = siteId});
                    collection.Add(apiFunctionSite);
                }
            }

            // Assigning through the Entity setter raises notifications for the display token and
            // the validation state.
            Entity = await ApiClient.Create<ProductMaster>(collection.ComposeChainedFunctionArgument());
            // Template data is copied first, then parameter values are arranged by the template,
            // both executed against the new entity in that order.
            if (Entity.GetTemplateTypedId() != null)
            {
                await this.ChainFunction(Domain.ApiFunctions.ApiFunction.CopyTemplateDataInNewProductMaster)
                    .ChainFunction(Domain.ApiFunctions.ApiFunction.ArrangeParameterValuesByTemplate).Execute(Entity);
            }

            // Initialize must finish before its parameter grid visibility is read on the next
            // line.
            ProductMasterIntermediate = new ProductMasterIntermediateViewModel(Entity, null, isCustomerSpecific, isCustomerSelectedInFilter);
            await ProductMasterIntermediate.Initialize(false);

            // The per-template layout setting is created only when the parameter grid is visible;
            // otherwise LayoutUserSetting stays null. It uses the key exactly as given.
            if (ProductMasterIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible)
            {
                LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting
                    (GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.Ingredient_Create_Dialog_LayoutControl));
            }

            // Buttons are assigned last, after the entity and the intermediate view model exist.
            Buttons = CreateButtons();
        }        

        public override async Task<bool> CanClose()
        {
            // Without a save attempt the server-side entity is closed. Closing is always allowed.
            if (_keepEntityOpenAfterclose == false)
            {
                await ApiClient.Close(Entity);
            }
            return true;
        }

        public async Task<bool> ValidateAndCheckErrors()
        {
            // Validation runs through the intermediate view model's validator and updates the
            // entity's field errors, which HasValidationErrors then reads.
            await ProductMasterIntermediate.Validator.Validate(Entity);
            if (HasValidationErrors)
            {
                // On errors the save-failed message is shown and false stops the save.
                ShowSaveFailedMessage(Entity, null);
                return false;
            }

            //Check security
            var templateSelected = await ApiClient.Get<ProductMasterTemplate>(Entity.ProductMasterTemplate.Id);
            if (templateSelected.RecipeLabelSettings.IsNotNullOrEmpty())
            {
                // Only the first recipe label setting is checked.
                var linkedList = templateSelected.RecipeLabelSettings.First();

                // Folder, label definition, first language and every extra language need read
                // permission. The declaration set and the alternative set are checked only when
                // present.
                if (Permissions.HasDataPermission(linkedList.Folder, Norrorel.Framework.Enums.EntityPermission.Read) && 
                    Permissions.HasDataPermission(linkedList.LabelDefinition, Norrorel.Framework.Enums.EntityPermission.Read) &&
                    (linkedList.DeclarationSet == null || Permissions.HasDataPermission(linkedList.DeclarationSet, Norrorel.Framework.Enums.EntityPermission.Read)) &&
                    Permissions.HasDataPermission(linkedList.Language1, Norrorel.Framework.Enums.EntityPermission.Read) &&
                    Permissions.HasDataPermissionForAll(linkedList.ExtraLanguages, Norrorel.Framework.Enums.EntityPermission.Read) &&
                    (linkedList.AlternativeSet != null ? Permissions.HasDataPermission(linkedList.AlternativeSet, Norrorel.Framework.Enums.EntityPermission.Read) : true))
                {
                    // Check passed
                }
                else
                {
                    // A failed permission check only shows an information message; the method
                    // still returns true and the save continues.
                    DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_WarningDefaultLabelSelectionCannotBeAssigned,
                        NorrorelExceptionCode.Security.TranslateToken,
                        MsgBoxButton.OK,
                        MsgBoxImage.Information,
                        false, false, MsgBoxResult.Yes);
                }

            }

            return true;
        }
        public async Task<bool> Save()
        {
            if (Entity.IsAutoGenerationSelected)
            {
                // With auto-generation the code field's reset binding is handed to the helper. It
                // is null if the form has no Code field, and ValidateAndCheckErrors is passed in
                // as the validation step.
                var codeField = ProductMasterIntermediate.FormContext.GetField(x => x.Code);
                var resetCodeBinding = codeField?.ResetBinding;

                var passed = await CodeGenerationHelper.HandleCodeGenerationAndValidation(
                    Entity, ClientContext, ValidateAndCheckErrors, resetCodeBinding);

                if (!passed)
                    return false;
            }
            else
            {
                var passed = await ValidateAndCheckErrors();
                if (!passed)
                    return false;

                // Manual codes are validated first, then the code origin is set on the entity.
                CodeGenerationHelper.TrySetCodeOrigin(Entity, ClientContext);
            }

            // Set before the try block, so it stays set even if the save call throws.
            _keepEntityOpenAfterclose = true;

            try
            {
                // The result of the save function decides the return value; a false Success
                // returns false without a message here.
                var result = await ExecuteFunction(NorrorelApiFunction.Save, Entity, null);
                return result.Success;
            }
            catch (NorrorelException e) when (e.Code == NorrorelExceptionCode.Security)
            {
                DialogProvider.ShowMessageBox(
                    this,
                   NorrorelTranslateToken.SaveNoCreateRightsOnTemplate,
                   NorrorelExceptionCode.Security.TranslateToken,
                   MsgBoxButton.OK,
                   MsgBoxImage.Warning,
                   false, false, MsgBoxResult.Yes);
                return false;
            }
            catch (System.Exception ex)
            {
                // Any other exception shows its message text under the save-failed title.
                DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                return false;
            }
        }

        /// <summary>
        /// Saving is always offered; the real checks happen inside Save.
        /// </summary>
        public bool CanSave => true;

        public async Task SaveAndClose()
        {
            // The dialog closes only after a successful save.
            var result = await Save();
            if (result)
            {
                await TryCloseAsync(true);
            }
        }
    }
}
