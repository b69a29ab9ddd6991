/*
 * Drives a dialog that creates a new lot on the server, lets the user fill in its header and
 * template-specific fields, and saves it. CreateNew has the API create the lot with folder and
 * template foreign keys, copies template data when a template is set, loads the LotTemplate, then
 * builds the quantity flags, form context, window setting, buttons and validator in that order.
 * Save validates, initializes lot analysis and saves through the API, and sets a flag that stops
 * CanClose from closing the entity on the server. Most members dereference Entity or the
 * validator, so CreateNew must finish before they are used, and OnCleanup disposes the validator
 * it creates.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.Lots
{
    public class LotCreateDialogViewModel
        : ViewModelBase, IHasEntity<Lot>, ICanSaveAndClose, IEntityCreateDialogViewModel<Lot>, IHasVersionLinkedToProduct, IHasIncludedProductionOrders, ICanHaveUnlimitedAmounts, IHaveAvailableQuantity
    {
        /// <summary>
        /// Created in the constructor with the client context and handed to LotFormContextBuilder
        /// when the form context is built.
        /// </summary>
        private WorkingDataSet _wds;
        /// <summary>
        /// Assigned only at the end of CreateNew; Save and OnCleanup dereference it, so both need
        /// CreateNew to have completed.
        /// </summary>
        private LotValidator _validator;
        /// <summary>
        /// Set to true in Save once validation passes, before the analysis and save calls; while
        /// true, CanClose leaves the entity open on the server.
        /// </summary>
        private bool _keepEntityOpenAfterClose;

        #region Properties

        /// <summary>
        /// Explicit interface implementation that exposes the typed Entity as an IDomainObject.
        /// </summary>
        IDomainObject IHasEntity.Entity => Entity;

        private Lot entity;
        public Lot Entity
        {
            get => entity;
            set
            {
                if (Equals(entity, value)) return;
                entity = value;
                // Raised under the full interface member name so bindings that go through
                // IHasEntity.Entity also refresh.
                OnPropertyChanged("Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity.Entity");
                // The following notifications cover every property derived from Entity, so they
                // refresh when a new lot is assigned.
                OnPropertyChanged(nameof(FieldErrors));
                OnPropertyChanged(nameof(Product));
                OnPropertyChanged(nameof(IsVersionSelectionReadOnly));
                OnPropertyChanged(nameof(ProductsFilter));
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(Entity));
            }
        }

        private bool isNewlyCreatedEntity;
        public bool IsNewlyCreatedEntity
        {
            get => isNewlyCreatedEntity;
            set
            {
                if (isNewlyCreatedEntity == value) return;
                isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        /// <summary>
        /// Reads through Entity without a null check, so it needs Entity to be set.
        /// </summary>
        public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;

        /// <summary>
        /// The backing field starts false, so setting IsNewlyCreatedEntity to true here raises its
        /// change notification.
        /// </summary>
        public LotCreateDialogViewModel()
        {
            _wds = new WorkingDataSet(ClientContext);
            IsNewlyCreatedEntity = true;
            IsUnlimitedQuantityReadOnly = false;
        }

        /// <summary>
        /// Builds a "create new" label from the lot domain type's translated name, lower-cased by
        /// the UI language's capitalization rule.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNew.WithParams(BestmixDomainType.Lot.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        public override NorrorelImage Image => BestmixImage.IngredientLot;

        private NorrorelMenuItemCollection buttons;
        public NorrorelMenuItemCollection Buttons
        {
            get => buttons;
            set
            {
                if (Equals(buttons, value)) return;
                buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        private List<ListProduct> productsFromMaster;
        public List<ListProduct> ProductsFromMaster
        {
            get => productsFromMaster;
            set
            {
                if (Equals(productsFromMaster, value)) return;
                productsFromMaster = value;
                // Product and IsVersionSelectionReadOnly both read this list, so they are notified
                // along with it.
                OnPropertyChanged(nameof(Product));
                OnPropertyChanged(nameof(IsVersionSelectionReadOnly));
                OnPropertyChanged(nameof(ProductsFromMaster));
            }
        }

        /// <summary>
        /// Picks the first listed product whose Id equals the entity's LinkedMaterialId; null when
        /// the list is null or nothing matches.
        /// </summary>
        public ListProduct Product => ProductsFromMaster?.FirstOrDefault(p => p.Id == Entity.LinkedMaterialId);

        public List<ProductionOrder> IncludedProductionOrders => null;

        /// <summary>
        /// Read-only when there is no entity, its ProductMasterId is null or 0, or no products are
        /// loaded; with ProductMasterId 5 and three listed products it is editable.
        /// </summary>
        public bool IsVersionSelectionReadOnly => Entity?.ProductMasterId is null or 0 || ProductsFromMaster.IsNullOrEmpty();

        /// <summary>
        /// Builds a new filter on each read that keeps only products with the entity's
        /// ProductMasterId; needs Entity to be set.
        /// </summary>
        public NorrorelFilter<ListProduct> ProductsFilter => new(p => p.ProductMasterId, NorrorelFilterOperator.Equal, Entity.ProductMasterId);

        #endregion

        #region Methods

        #region IHasButtonBar

        public IDisposable CreateButtonBarDisabler() => null;

        #endregion

        #region IHasVersionLinkedToProduct

        /// <summary>
        /// Refreshes the properties that depend on the product master, then asks the entity to
        /// notify its own ProductMaster property.
        /// </summary>
        public void NotifyEntityProductMasterUpdated(bool restorePrevious)
        {
            NotifyOfPropertyChange("IsVersionSelectionReadOnly");
            NotifyOfPropertyChange("ProductsFilter");
            NotifyOfPropertyChange("Product");
            Entity?.NotifyOfPropertyChange("ProductMaster");
        }

        public void NotifyEntityProductVersionUpdated()
        {
            NotifyOfPropertyChange("Product");
        }

        #endregion

        #region IHasAvailableQuantity

        private bool unlimitedQuantity;
        public bool UnlimitedQuantity
        {
            get => unlimitedQuantity;
            set
            {
                if (unlimitedQuantity == value) return;
                unlimitedQuantity = value;
                OnPropertyChanged(nameof(UnlimitedQuantity));
            }
        }

        /// <summary>
        /// Recomputes the displayed quantity and its read-only state from the entity; the
        /// UnlimitedQuantity property itself is not updated here.
        /// </summary>
        public void NotifyEntityUnlimitedQuantityUpdated()
        {
            SetVisualAvailableQuantity();
            SetIsAvailableQuantityReadonly();
        }

        private void SetUnlimitedQuantityFlag() => UnlimitedQuantity = Entity.HasUnlimitedQuantity;

        /// <summary>
        /// The quantity cannot be edited when there is no entity, the lot is archived, or its
        /// quantity is unlimited.
        /// </summary>
        private void SetIsAvailableQuantityReadonly() => IsAvailableQuantityReadonly = Entity is null || Entity.IsArchived || Entity.HasUnlimitedQuantity;

        private bool isUnlimitedQuantityReadOnly;
        public bool IsUnlimitedQuantityReadOnly
        {
            get => isUnlimitedQuantityReadOnly;
            set
            {
                if (isUnlimitedQuantityReadOnly == value) return;
                isUnlimitedQuantityReadOnly = value;
                OnPropertyChanged(nameof(IsUnlimitedQuantityReadOnly));
            }
        }

        private bool isAvailableQuantityReadonly;
        public bool IsAvailableQuantityReadonly
        {
            get => isAvailableQuantityReadonly;
            set
            {
                if (isAvailableQuantityReadonly == value) return;
                isAvailableQuantityReadonly = value;
                OnPropertyChanged(nameof(IsAvailableQuantityReadonly));
            }
        }

        private double? visualAvailableQuantity;
        public double? VisualAvailableQuantity
        {
            get => visualAvailableQuantity;
            set
            {
                // Nullable equality treats two nulls as equal, so going from null to null raises
                // no notification.
                if (visualAvailableQuantity.Equals(value)) return;
                visualAvailableQuantity = value;
                OnPropertyChanged(nameof(VisualAvailableQuantity));
            }
        }

        private void SetVisualAvailableQuantity() => VisualAvailableQuantity = Entity.VisualAvailableQuantity;

        #endregion

        #endregion

        #region Properties

        private LotTemplate lotTemplate;
        public LotTemplate LotTemplate
        {
            get => lotTemplate;
            // Set only by CreateNew; the form context and validator read it afterwards.
            private set
            {
                if (Equals(lotTemplate, value)) return;
                lotTemplate = value;
                OnPropertyChanged(nameof(LotTemplate));
            }
        }

        private NorrorelFormContext2<LotCreateDialogViewModel> formContext;
        public NorrorelFormContext2<LotCreateDialogViewModel> FormContext
        {
            get => formContext;
            set
            {
                if (Equals(formContext, value)) return;
                formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }

        /// <summary>
        /// Validation changes are handled by a full Refresh instead of notifying single properties.
        /// </summary>
        public override void NotifyValidation()
        {
            Refresh();
        }

        /// <summary>
        /// True when there is no entity or its IsValid is false.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;


        private WindowUserSetting windowUserSetting;
        public WindowUserSetting WindowUserSetting
        {
            get => windowUserSetting;
            set
            {
                if (Equals(windowUserSetting, value)) return;
                windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Persoonlijke gebruikersinstellingen voor dit scherm (template-afhankelijk)
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey) => NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.Lot, $"{userSettingKey.Name}_{Entity.TemplateId}");

        /// <summary>
        /// Two buttons that are always enabled: save-and-open with priority 10 and close with
        /// priority 50.
        /// </summary>
        private NorrorelMenuItemCollection CreateButtons()
        {
            NorrorelMenuItemCollection result = new();

            result.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, priority: 10));
            result.Add(ButtonBuilder.CreateCloseButton(this, () => true, priority: 50));

            return result;
        }

        public async Task CreateNew(NorrorelDomainSubType subtype, int? templateId, int? folderId, bool isCustomerSpecific, bool isCustomerSelectedInFilter)
        {
            // A folder id of -1 is turned into null, so the FolderId foreign key is set to no
            // folder.
            if (folderId == -1) folderId = null;

            // Both foreign keys go into one chained argument, so the lot is created with folder
            // and template in a single Create call.
            ApiFunctionWithArgument a = new(NorrorelApiFunction.SetForeignKey, new() { String = "FolderId", Int = folderId });
            ApiFunctionWithArgument b = new(NorrorelApiFunction.SetForeignKey, new() { String = "TemplateId", Int = templateId });
            ApiFunctionWithArgumentCollection collection = new(a, b);

            Entity = await ApiClient.Create<Lot>(collection.ComposeChainedFunctionArgument());
            // Template data is copied into the new lot only when the lot has a template id.
            if (Entity.GetTemplateTypedId() != null) await ApiClient.ExecuteFunction(ApiFunction.CopyTemplateDataInNewLot, Entity);

            // Loaded after the copy; CreateFormContext and the validator read LotTemplate, so it
            // must be present before them.
            LotTemplate = await ApiClient.Get<LotTemplate>(Entity.TemplateId, false);

            // The quantity state is derived from the freshly created entity before the form binds
            // to it.
            SetUnlimitedQuantityFlag();
            SetIsAvailableQuantityReadonly();
            SetVisualAvailableQuantity();

            // The form context has to exist before SetPostFixToken, which works on it using the
            // lot's packaging.
            FormContext = await CreateFormContext();
            LotFormContextBuilder.SetPostFixToken(Entity.LotPackaging, FormContext);

            // The window setting key adds the template id to the key name, so the size is kept per
            // template; with template 7 the key is the name followed by "_7", and new settings
            // start at 900 by 500.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(GetOrCreateUserTemplateKey(UserSettingKey.Lot_Create_Dialog), 900, 500);
            Buttons = CreateButtons();

            // Built last, once the entity and template exist; it subscribes to the entity in
            // SubscriptionMode.WoutInitValidate.
            _validator = new(this, LotTemplate);
            _validator.Subscribe(Entity, SubscriptionMode.WoutInitValidate);
        }

        /// <summary>
        /// Unless a save set the flag, the server-side entity is closed; closing is never refused.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            if (!_keepEntityOpenAfterClose) await ApiClient.Close(Entity);
            return true;
        }

        /// <summary>
        /// Validates first and stops with a save-failed message when errors remain; otherwise
        /// initializes lot analysis and saves, returning the save result.
        /// </summary>
        public async Task<bool> Save()
        {
            await _validator.Validate(Entity);
            if (HasValidationErrors)
            {
                ShowSaveFailedMessage(Entity);
                return false;
            }

            _keepEntityOpenAfterClose = true;

            // The analysis initialization result is not checked; only the save that follows
            // decides the return value.
            await ExecuteFunction(ApiFunction.InitializeLotAnalysis, Entity, new());

            try
            {
                var result = await ExecuteFunction(NorrorelApiFunction.Save, Entity);
                return result.Success;
            }
            catch (NorrorelException ex) when (ex.Code == NorrorelExceptionCode.Security)
            {
                // Security exceptions show their own translated message under the security title;
                // any other exception shows its raw message as the save-failed dialog.
                DialogProvider.ShowMessageBox(this, ex.MessageToken.ToTranslateToken(), NorrorelExceptionCode.Security.TranslateToken, MsgBoxButton.Ok, MsgBoxImage.Exclamation);
                return false;
            }
            catch (Exception ex)
            {
                DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                return false;
            }
        }

        public bool CanSave => true;

        public async Task SaveAndClose()
        {
            // The dialog closes only when Save returns true.
            if (await Save()) await TryCloseAsync(true);
        }

        /// <summary>
        /// Maak de form context van de header aan
        /// </summary>
        private async Task<NorrorelFormContext2<LotCreateDialogViewModel>> CreateFormContext()
        {
            // Starts from the shared header form and then assigns lot-specific field keys to the
            // header fields.
            NorrorelFormContext2<LotCreateDialogViewModel> context = await HeaderFormContextBuilder.CreateHeaderForm<LotCreateDialogViewModel, Lot>(this);
            context.GetField(x => x.Entity.Code).Key = LotFormFieldKey.Code;
            var y = (NorrorelFormField<MultiLanguageText>)context.GetField(x => x.Entity.Description);
            y.Key = LotFormFieldKey.Descr;
            // Each user edit of the description sends an update of the working copy to the server;
            // the returned task is not awaited.
            y.OnFieldUserEdited = x => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);

            var z = (NorrorelFormField<MultiLanguageText>)context.GetField(x => x.Entity.ExtendedDescription);
            z.Key = LotFormFieldKey.ExtDescr;
            z.OnFieldUserEdited = x => ExecuteFunction(NorrorelApiFunction.UpdateWorkingCopy, Entity);
            context.GetField(x => x.Entity.Folder).Key = LotFormFieldKey.Folder;

            // Alle specifieke velden laden
            var templateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<LotFormFieldKey>(LotTemplate.TemplateSettings.IntermediateScreenSettings, LotTemplate.ForDomainType, null);
            // The price decimals come from the general user setting read as JSON, defaulting to 2
            // when the setting is missing.
            await LotFormContextBuilder.CreateOrExtendFormContext(context, this, templateSettings, _wds, isForCreate: true, disableDomainKeyFields: false, entity.LinkedMaterialTypeName, false, UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2);
            return context;
        }

        #endregion

        #region IHasCleanup

        protected override Task OnCleanup()
        {
            // The validator is disposed before the base cleanup runs; it is only created in
            // CreateNew.
            _validator.Dispose();
            return base.OnCleanup();
        }
        #endregion
    }
}
