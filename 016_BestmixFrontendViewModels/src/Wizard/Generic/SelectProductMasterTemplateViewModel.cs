/*
 * Lets a wizard page pick the template for a product master from the templates the user may
 * update, and checks that a usable template is set before the wizard moves on. OnInitialized first
 * builds the form context, which can reset the template foreign key when the current one is not
 * allowed. Only after that does it fetch the template by the entity's TemplateId and subscribe a
 * validator to the entity. EvaluatePage and Cleanup both rely on that validator, so they assume
 * OnInitialized has already run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    public class SelectProductMasterTemplateViewModel : WizardPageViewModelBase, IHasEntity<ProductMaster>
    {
        /// <summary>
        /// Created in OnInitialized, so it is null until then.
        /// </summary>
        private IValidator _validator;
        private readonly ProductMaster _productMaster;
        private readonly HashSet<string> _permissionVersionsForSecurityCheck;
        private INorrorelFormContext _formContext;
        public INorrorelFormContext FormContext
        {
            get => _formContext;
            private set
            {
                // Skips the change notice when the same context is assigned again.
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Template;
        /// <summary>
        /// Starts as true, so the page treats its entity as new unless told otherwise.
        /// </summary>
        private bool _isNewlyCreatedEntity = true;


        public SelectProductMasterTemplateViewModel(ProductMaster productMaster, HashSet<string> permissionVersionsForSecurityCheck)
        {
            _productMaster = productMaster;
            _permissionVersionsForSecurityCheck = permissionVersionsForSecurityCheck;
            Header = BestmixToken.SelectTemplate;
        }

        /// <summary>
        /// The form context must be built first, because CreateFormContext may change TemplateId
        /// before the template is fetched for the validator.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            FormContext = await CreateFormContext();

            ICanExecuteApiFunction apiCall = this;
            var productMasterTemplate = await ((ViewModelBase)this).ApiClient.Get<ProductMasterTemplate>(_productMaster.TemplateId);

            _validator = new ProductMasterValidator(apiCall, productMasterTemplate, new WorkingDataSet(ClientContext).DataLanguageId);
            _validator.Subscribe(_productMaster);
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            // Only templates that pass the Update permission check on the TemplateId security
            // property stay in the lookup list.
            var templates = await ApiClient.GetListObjects<ListProductMasterTemplate>();
            templates = Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.ProductMaster, "TemplateId", EntityPermission.Update, _permissionVersionsForSecurityCheck);
            var allowedTemplateIds = new HashSet<int>(templates.Select(t => t.Id));
            // If the current id is not among the allowed ones, the SetForeignKey function is run
            // on TemplateId. For example, with allowed ids {3, 7} and TemplateId 5, the function
            // is called; with TemplateId 7 it is not.
            if (!allowedTemplateIds.Contains(_productMaster.TemplateId))
            {
                await ExecuteFunction(NorrorelApiFunction.SetForeignKey, _productMaster, new FunctionArgument { String = "TemplateId" });
            }
            var formContext = new NorrorelFormContext<ProductMaster>();
            // Binds the lookup to the ProductMasterTemplate navigation, with the filtered
            // templates as its choices. ApiFunction.ProductMasterSetTemplate is passed as the
            // function to run, and OnTemplateEdited is passed as the edit callback.
            formContext.AddFieldForeignKeyLookup(
                this,
                this,
                BestmixToken.Field_Template,
                x => x.ProductMasterTemplate,
                templates,
                null,
                ApiFunction.ProductMasterSetTemplate,
                OnTemplateEdited,
                true,
                false,
                null,
                false,
                false,
                null,
                false);
            // A delegate is used, so the form always reads the page's current entity.
            formContext.DynamicEntity = () => _productMaster;
            return formContext;
        }

        private Task OnTemplateEdited(ListProductMasterTemplate arg)
        {
            // Old errors are cleared only once a template is chosen; clearing the selection keeps
            // them. The wizard is told about pending changes in both cases.
            if (arg != null)
            {
                Errors.Clear();
            }
            return Wizard.TriggerPendingChanges();
        }
        public override async Task<bool> EvaluatePage()
        {
            // Starts each evaluation from an empty error list, so it reports only the errors found
            // now.
            Errors.Clear();
            if (IsActive)
            {
                await _validator.Validate(_productMaster, nameof(_productMaster.TemplateId));
            }
            // A missing template, a template blocked by security, or one without read permission
            // all count as "no template". Each adds the same required-template error.
            if (_productMaster.ProductMasterTemplate == null || _productMaster.ProductMasterTemplate.BlockedBySecurity || !_productMaster.ProductMasterTemplate.HasReadPermission)
            {
                Errors.Add(BestmixToken.UILabel_TemplateIsRequired);
            }

            return !Errors.Any();
        }

        public override Task Cleanup()
        {
            // Null-conditional, because the validator exists only after OnInitialized.
            _validator?.Dispose();
            return base.Cleanup();
        }

        /// <summary>
        /// Both explicit implementations return the same product master instance.
        /// </summary>
        IDomainObject IHasEntity.Entity => _productMaster;
        ProductMaster IHasEntity<ProductMaster>.Entity => _productMaster;


        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value) return;
                _isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }
    }
}
