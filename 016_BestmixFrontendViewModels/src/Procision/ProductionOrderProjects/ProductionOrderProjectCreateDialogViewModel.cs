/*
 * Drives the dialog that creates a new production order project. CreateNew asks the API for a
 * fresh entity, loads the chosen template, copies its defaults onto the entity, and then builds
 * the form, button bar, window settings and validator in that order. The form starts as a header
 * form and gains sections from a helper. Those sections are fed by animal type, price list and
 * production line lists fetched from the API, and the template's screen settings then shape the
 * result. Save validates first and sends the entity to the API only when it is valid. CanClose
 * releases the entity through the API unless a save was attempted, which a flag shared by Save and
 * CanClose records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects
{
    public class ProductionOrderProjectCreateDialogViewModel : ViewModelBase, IHasEntity<ProductionOrderProject>, IEntityCreateDialogViewModel<ProductionOrderProject>, ICanSaveAndClose, IHasButtonBar,
        IHasPricelists, IHasProductionLines, IHasAnimalTypes, IHasAllowedDeviation
    {
        public override NorrorelImage Image => BestmixImage.ProductionOrderProject;
        public override NorrorelTranslateToken DisplayToken => BestmixToken.MsgBox_CreateNewProductionOrderProjectTitle;

        public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;

        ProductionOrderProject IEntityCreateDialogViewModel<ProductionOrderProject>.Entity => Entity;

        /// <summary>
        /// True only when the entity's optimization type is Target; with a null entity the
        /// comparison is against null, so the result is false.
        /// </summary>
        public bool ShowAllowedDeviation => Entity?.OptimizationTypeName == BestmixFormulaOptimizationType.Target.Name;

        /// <summary>
        /// Adds the project-specific header and parameter sections to the form built in
        /// CreateFormContext.
        /// </summary>
        private readonly ProductionOrderProjectFormContextHelper _formContextHelper;

        /// <summary>
        /// Set by Save before the API call and read by CanClose to decide whether the entity must
        /// be released through the API.
        /// </summary>
        private bool _keepEntityOpenAfterClose;

        /// <summary>
        /// Created and subscribed at the end of CreateNew, used by Save and disposed in OnCleanup.
        /// </summary>
        private ProductionOrderProjectValidator _validator;

        public ProductionOrderProjectCreateDialogViewModel()
        {
            _formContextHelper = new ProductionOrderProjectFormContextHelper();
            // The flag is set once here and not changed again in this class.
            IsNewlyCreatedEntity = true;
        }

        public async Task CreateNew(NorrorelDomainSubType subtype, int? templateId, int? currentFolderId, bool isCustomerSpecific, bool isCustomerSelectedInFilter)
        {
            // A folder id of -1 is turned into null, so the FolderId step below is skipped and the
            // entity keeps whatever folder the API gave it.
            if (currentFolderId == -1)
                currentFolderId = null;

            // The API supplies the new entity, so the steps below only overwrite selected
            // properties of it.
            Entity = await ApiClient.Create<ProductionOrderProject>(new ApiFunctionWithArgumentCollection().ComposeChainedFunctionArgument());

            if (templateId.HasValue)
                Entity.TemplateId = templateId.Value;

            if (currentFolderId.HasValue)
                Entity.FolderId = currentFolderId.Value;

            Template = await ApiClient.Get<ProductionOrderProjectTemplate>(templateId.Value);
            // Runs after the template is loaded, because every default it copies comes from
            // Template.
            SetLookupFields();

            // Needs Template, whose screen settings are applied at the end of CreateFormContext.
            FormContext = await CreateFormContext();

            Buttons = CreateButtons();
            // The window setting is keyed by the entity's template id, so each template keeps its
            // own stored window settings.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                ProductionOrderProjectFormContextHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_Create_Dialog, Entity.TemplateId),
                    900, 500);

            _validator = new ProductionOrderProjectValidator(this, Template);
            // The validator is attached only after the entity and template are final, because it
            // is constructed with the template and subscribed to this entity.
            _validator.Subscribe(Entity, SubscriptionMode.Create);
        }

    

        /// <summary>
        /// Copies the template's subtype, price list, production line, animal type, optimization
        /// type and allowed deviation onto the new entity, so the form opens with the template's
        /// values.
        /// </summary>
        private void SetLookupFields()
        {
            Entity.DomainSubTypeName = Template.DomainSubTypeName;
            Entity.IngredientPricelistId = Template.IngredientPricelistId;
            Entity.ProductionLineId = Template.ProductionLineId;
            Entity.AnimalTypeId = Template.AnimalTypeId;
            Entity.OptimizationTypeName = Template.OptimizationTypeName;
            Entity.AllowedDeviation = Template.AllowedDeviation;
            
        }

        private async Task<NorrorelFormContext2<ProductionOrderProjectCreateDialogViewModel>> CreateFormContext()
        {
            // Form field settings for a new object are read from the template's property screen
            // settings.
            var templateSettings = Bestmix.Frontend.ViewModels.Helpers.TemplateSettingsHelper.GetFormTemplateSettingsForNew<ProductionOrderProjectFormFieldKey>(Template.TemplateSettings.FormPropertyScreenSettings, BestmixDomainType.ProductionOrderProject);
            var ctx = await HeaderFormContextBuilder.CreateHeaderForm<ProductionOrderProjectCreateDialogViewModel, ProductionOrderProject>(this);

            // The three lookup lists are loaded before the helper adds the form sections, so the
            // fields that use them have data when they are created.
            var anm = await ApiClient.GetListObjects<ListAnimalType>();
            AnimalTypes = anm.ToList();

            var pr = await ApiClient.GetListObjects<ListIngredientPricelist>();
            Pricelists = pr.ToList();

            var pl = await ApiClient.GetListObjects<ListProductionLine>();
            ProductionLines = pl.ToList();


            _formContextHelper.ExtendEntityHeaderFormContext(ctx, this, ProductionOrderProjectHeaderFormOrigin.CreateNewView);
            // The parameter section: price list, production line, optimization type and allowed
            // deviation.
            _formContextHelper.ExtendProductionOrderProjectFormContext(ctx, this);
           

            // Applied last, after the header and parameter sections exist, so that the template
            // settings can reach every field.
            ctx.ApplyTemplateSettings(templateSettings);

            return ctx;
        }

        IDomainObject IHasEntity.Entity => this.Entity;

        private ProductionOrderProject _entity;
        public ProductionOrderProject Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                // Assigning the same entity again raises no notifications.
                if (Equals(_entity, value))
                    return;

                _entity = value;
                // FieldErrors, HasValidationErrors, ShowAllowedDeviation and ValidationErrors are
                // all computed from Entity, so the setter raises each of them as well as Entity
                // itself.
                this.OnPropertyChanged(nameof(FieldErrors));
                this.OnPropertyChanged(nameof(HasValidationErrors));
                this.OnPropertyChanged(nameof(ShowAllowedDeviation));
                this.OnPropertyChanged(nameof(ValidationErrors));
                this.OnPropertyChanged(nameof(Entity));
            }

        }

        private bool _IsNewlyCreatedEntity;
        public bool IsNewlyCreatedEntity
        {
            get
            {
                return _IsNewlyCreatedEntity;
            }
            set
            {
                if (_IsNewlyCreatedEntity == value)
                    return;

                _IsNewlyCreatedEntity = value;
                this.OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }

        }

        private ProductionOrderProjectTemplate _templte;
        public ProductionOrderProjectTemplate Template
        {
            get
            {
                return _templte;
            }
            set
            {
                if (Equals(_templte, value))
                    return;

                _templte = value;
                this.OnPropertyChanged(nameof(Template));
            }
        }


        private List<ListAnimalType> _AnimalTypes;
        public List<ListAnimalType> AnimalTypes
        {
            get
            {
                return _AnimalTypes;
            }
            set
            {
                if (Equals(_AnimalTypes, value))
                    return;

                _AnimalTypes = value;
                this.OnPropertyChanged(nameof(AnimalTypes));
            }
        }


        private List<ListIngredientPricelist> _Pricelists;
        public List<ListIngredientPricelist> Pricelists
        {
            get
            {
                return _Pricelists;
            }
            set
            {
                if (Equals(_Pricelists, value))
                    return;

                _Pricelists = value;
                this.OnPropertyChanged(nameof(Pricelists));
            }
        }



        private List<ListProductionLine> _ProductionLines;
        public List<ListProductionLine> ProductionLines
        {
            get
            {
                return _ProductionLines;
            }
            set
            {
                if (Equals(_ProductionLines, value))
                    return;

                _ProductionLines = value;
                this.OnPropertyChanged(nameof(ProductionLines));
            }
        }

        #region Buttons
        private NorrorelMenuItemCollection _tabBarButtons;
        public NorrorelMenuItemCollection Buttons
        {
            get
            {
                return _tabBarButtons;
            }
            set
            {
                if (Equals(_tabBarButtons, value))
                    return;

                _tabBarButtons = value;
                this.OnPropertyChanged(nameof(Buttons));
            }
        }

        /// <summary>
        /// The automation id is built from the Navigation_Details token.
        /// </summary>
        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);
        #endregion

        #region WindowUserSetting

        private WindowUserSetting _windowUserSetting;
        public WindowUserSetting WindowUserSetting
        {
            get
            {
                return _windowUserSetting;
            }
            set
            {
                if (Equals(_windowUserSetting, value))
                    return;

                _windowUserSetting = value;
                this.OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        #endregion
        public override void NotifyValidation()
        {
            // Validation results are shown through a general refresh of the view model.
            this.Refresh();
        }

        /// <summary>
        /// A missing entity counts as invalid, because a null IsValid is not equal to true.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;
        public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

        #region Formula Form Context

        #region FormContext

        private NorrorelFormContext2<ProductionOrderProjectCreateDialogViewModel> _formContext;

        /// <summary>
        /// FormContext
        /// </summary>
        public NorrorelFormContext2<ProductionOrderProjectCreateDialogViewModel> FormContext
        {
            get
            {
                return _formContext;
            }
            set
            {
                if (Equals(_formContext, value))
                    return;

                _formContext = value;
                this.OnPropertyChanged(nameof(FormContext));
            }
        }
        #endregion

        #endregion

        #region Create Buttons

        private NorrorelMenuItemCollection CreateButtons()
        {
            NorrorelMenuItemCollection menuItemCollection = new NorrorelMenuItemCollection();
            // The numbers 10 and 50 are passed to the button builder with each button; both
            // buttons are always enabled because their predicates return true.
            menuItemCollection.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, 10));
            menuItemCollection.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));
            return menuItemCollection;
        }
        #endregion

        #region Save functions

        public async Task<bool> Save()
        {
            // Validation must finish before HasValidationErrors is read, because the check depends
            // on the entity's IsValid state.
            await _validator.Validate(Entity);

            if (this.HasValidationErrors)
            {
                ShowSaveFailedMessage(Entity);
                return false;
            }

            // The flag is set before the API call, so CanClose skips releasing the entity even
            // when this save attempt fails.
            _keepEntityOpenAfterClose = true;

            try
            {
                var result = await ExecuteFunction(NorrorelApiFunction.Save, Entity);
                // The method returns the API result's success flag; SaveAndClose relies on it to
                // decide whether to close.
                return result.Success;
            }
            catch (NorrorelException e) when (e.Code == NorrorelExceptionCode.Security)
            {
                // A security failure gets its own message about missing create rights on the
                // template, instead of the raw exception text.
                DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.SaveNoCreateRightsOnTemplate, NorrorelExceptionCode.Security.TranslateToken, MsgBoxButton.OK, MsgBoxImage.Information);
                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is shown with the exception's message as the text and reports
                // false, so the dialog stays open.
                DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                return false;
            }

        }

        protected override async Task OnCleanup()
        {
            // Releases the validator's subscription to the entity before the base cleanup runs.
            _validator.Dispose();
            await base.OnCleanup();
        }


        public bool CanSave => true;

        #endregion

        #region Close functions

        /// <summary>
        /// This method always lets the dialog close; the only effect of the flag is whether the
        /// entity is released through the API first.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            if (!_keepEntityOpenAfterClose)
            {
                // Caller (repo or projects) can't know if save was performed.
                 await ApiClient.Close(Entity);
            }
            
            return true;
        }

        public async Task SaveAndClose()
        {
            // The dialog closes, with true passed to TryCloseAsync, only when Save reports
            // success; after a failed save it stays open.
            if (await Save())
                await this.TryCloseAsync(true);
        }
        
        #endregion

    }
}
