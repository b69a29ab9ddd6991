/*
 * Drives the copy-wizard page for a product master and hands the actual field editing to a
 * ProductMasterIntermediateViewModel built around the target entity. The constructor sets the
 * header and decides whether the result counts as a newly created entity. It also reads the
 * customer from a working data set. Each activation copies the customer-specific flag from the
 * copy context. When HasPendingChanges is set, an activation also rebuilds the intermediate view
 * model, loads the target's product master template and attaches a fresh ProductMasterValidator,
 * then clears the flag. OnFinish deals with automatic code generation before handing over to the
 * base finish.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.ProductMasters
{
    public class ChangeProductMasterFieldsViewModel : CopyWizardFinisherPageViewModelBase<ProductMaster>, IHasEntity<ProductMaster>
    {
        /// <summary>
        /// Set once in the constructor; true when the working data set's CustomerId is greater than
        /// -1.
        /// </summary>
        private readonly bool                                                                  _isCustomerSelectedInFilter;
        /// <summary>
        /// Refreshed from CopyContext on every activation, before the intermediate view model is
        /// built with it.
        /// </summary>
        private          bool                                                                  _isCustomerSpecific;
        private readonly NorrorelFilter<ListCustomer>                                             _customerFilter;
        private          bool                                                                  _isParametersVisible;
        private          WorkingDataSet                                                        _wds;
        private          ProductMasterIntermediateViewModel                                    _productMasterIntermediate;
        private          NorrorelFilter<IngredientPricelist>                                      _customerPricelistFilter;
        private          List<ListSite>                                                        _allowedSites;
        private          bool                                                                  _isNewlyCreatedEntity;

        public bool IsParametersVisible
        {
            get => _isParametersVisible;
            set
            {
                if (_isParametersVisible == value) return;

                _isParametersVisible = value;
                OnPropertyChanged(nameof(IsParametersVisible));
            }
        }

        /// <summary>
        /// Picks the customer or the general permission version name from _isCustomerSpecific, so
        /// the result depends on the last activation.
        /// </summary>
        private string PermissionVersionName =>
            _isCustomerSpecific ? HasCustomerPermissionVersion.Customer.Name : HasCustomerPermissionVersion.General.Name;

        private WorkingDataSet Wds
        {
            get => _wds;
            set
            {
                if (Equals(_wds, value)) return;

                _wds = value;
                OnPropertyChanged(nameof(Wds));
            }
        }

        public ProductMasterIntermediateViewModel ProductMasterIntermediate
        {
            get => _productMasterIntermediate;
            set
            {
                if (Equals(_productMasterIntermediate, value)) return;

                _productMasterIntermediate = value;
                OnPropertyChanged(nameof(ProductMasterIntermediate));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.ProductMaster.TranslateToken;

        public ChangeProductMasterFieldsViewModel(CopyContext<ProductMaster> copyContext, NorrorelFilter<ListCustomer> customerFilter) : base(copyContext)
        {
            Header          = null;
            _customerFilter = customerFilter;
            // CopyContext and this view model get the same flag: true for every copy method other
            // than CopyToExisting.
            CopyContext.IsNewlyCreatedEntity = IsNewlyCreatedEntity =
                                                   (CopyContext.CopyMethod != CopyMethod.CopyToExisting);

            // Header stays null when the copy method is neither CopyToNew nor CopyToExisting.
            if (CopyContext.CopyMethod == CopyMethod.CopyToNew)
                Header = (BestmixToken.UILabel_NewEntity.WithParamsToLower(
                              BestmixDomainType.ProductMaster.TranslateToken.TokenTranslatedValue));
            else if (CopyContext.CopyMethod == CopyMethod.CopyToExisting)
                Header = BestmixToken.UILabel_ExistingEntity.WithParamsToLower(
                    BestmixDomainType.ProductMaster.TranslateToken.TokenTranslatedValue);

            // Created once per page from ClientContext; its DataLanguageId is later passed to the
            // validator.
            Wds = new WorkingDataSet(ClientContext);

            _isCustomerSelectedInFilter = Wds.CustomerId > -1;
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // Read before the early return, so the flag stays current even when nothing is
            // rebuilt.
            _isCustomerSpecific = CopyContext.IsCustomerSpecific;

            // Without pending changes, the intermediate view model and validator from an earlier
            // activation are kept as they are.
            if (!HasPendingChanges) return;

            // Errors left by a previous validator are cleared before a new one is attached.
            Entity.FieldErrors.Clear();

            await InitializeIntermediateViewModel();

            // The template is fetched by the id of the target's ProductMasterTemplate, which must
            // be set at this point.
            var productMasterTemplate = await ApiClient.Get<ProductMasterTemplate>(CopyContext.TargetEntity.ProductMasterTemplate.Id);

            Validator = new ProductMasterValidator(this, productMasterTemplate, Wds.DataLanguageId);

            Validator.Subscribe(CopyContext.TargetEntity, SubscriptionMode.ModifyValidationProfile);

            // Clearing the flag makes later activations skip the rebuild until HasPendingChanges
            // is set again.
            HasPendingChanges = false;
        }

        private async Task InitializeIntermediateViewModel()
        {
            ProductMasterIntermediate = new ProductMasterIntermediateViewModel(CopyContext.TargetEntity, _customerFilter,
                                                                               _isCustomerSpecific, _isCustomerSelectedInFilter);
            // The argument tells the intermediate view model whether the copy goes into an
            // existing product master.
            await ProductMasterIntermediate.Initialize(CopyContext.CopyMethod == CopyMethod.CopyToExisting);
            IsParametersVisible =
                ProductMasterIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;

            if (ProductMasterIntermediate.Entity is ISupportsAutogeneratedCode progeneratedInstance) progeneratedInstance.InitialCode = (CopyContext.SourceEntity as IHasCode)?.Code;
        }

        public override async Task<bool> OnFinish()
        {
            if (ProductMasterIntermediate.Entity.IsAutoGenerationSelected)
            {
                // The ResetBinding of the Code field, or null if the form has no such field; the
                // helper receives it together with ValidateEntity.
                var codeField = ProductMasterIntermediate.FormContext.GetField(x => x.Code)?.ResetBinding;

                var validOperation = await
                        CodeGenerationHelper.HandleCodeGenerationAndValidation(ProductMasterIntermediate.Entity, ClientContext, ValidateEntity, codeField);

                // If generation or validation fails, the method returns false and the base finish
                // does not run.
                if (validOperation == false) return false;
            }
            // Runs whether or not auto generation was selected, just before the base finish.
            CodeGenerationHelper.TrySetCodeOrigin(ProductMasterIntermediate.Entity, ClientContext);
            return await base.OnFinish();
        }

        public NorrorelFilter<IngredientPricelist> CustomerPricelistFilter
        {
            get => _customerPricelistFilter;
            set
            {
                if (Equals(_customerPricelistFilter, value)) return;

                _customerPricelistFilter = value;
                OnPropertyChanged(nameof(CustomerPricelistFilter));
            }
        }

        public List<ListSite> AllowedSites
        {
            get => _allowedSites;
            set
            {
                if (Equals(_allowedSites, value)) return;

                _allowedSites = value;
                OnPropertyChanged(nameof(AllowedSites));
            }
        }

        /// <summary>
        /// The untyped interface member returns the same target entity as Entity.
        /// </summary>
        IDomainObject IHasEntity.Entity => Entity;

        public ProductMaster Entity => CopyContext.TargetEntity;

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
