/*
 * This wizard page lets the user pick a template for a new customer. OnInitialized builds a form
 * with a lookup over the customer templates the user may create with, then subscribes a validator
 * with default rules to the customer. Picking a template clears the errors and triggers the
 * wizard's pending-change handling. EvaluatePage validates TemplateId and rejects zero, and
 * Cleanup disposes the validator.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;


namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Customers
{
    public class SelectCustomerTemplateViewModel : WizardPageViewModelBase, IHasEntity<Customer>
    {
        private readonly Customer _customer;
        /// <summary>
        /// Starts as true and raises a change notification when altered.
        /// </summary>
        private bool _isNewlyCreatedEntity = true;
        private IValidator _validator;
        private INorrorelFormContext _formContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectCustomerTemplateViewModel"/> class.
        /// </summary>
        public SelectCustomerTemplateViewModel(Customer customer)
        {
            _customer = customer;
            Header = BestmixToken.SelectTemplate;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The form context is created before the validator subscribes to the customer.
            FormContext = await CreateFormContext();
            
            _validator = new Validator<Customer>(this).AddDefaultRules();
            _validator.Subscribe(_customer, SubscriptionMode.ScreenLevel);
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var ctx = new NorrorelFormContext<Customer>();
            
            var listCustomerTemplate = await ApiClient.GetListObjects<ListCustomerTemplate>();
            // Keeps only the templates the user may set as Customer.TemplateId when creating a
            // customer.
            listCustomerTemplate = Permissions.FilterForGivenDomainTypeSecurityProperty(listCustomerTemplate, 
                BestmixDomainType.Customer, nameof(Customer.TemplateId), EntityPermission.Create);
            
            // The lookup binds to CustomerTemplate, and OnTemplateEdited runs in addition whenever
            // the selection changes.
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Template, x => x.CustomerTemplate, listCustomerTemplate, additionalOnSelectItemChanged: OnTemplateEdited);
            
            // The form reads the customer through a delegate each time it needs the entity.
            ctx.DynamicEntity = () =>_customer;
            return ctx;
        }
        
        private Task OnTemplateEdited(ListCustomerTemplate arg)
        {
            // Errors are cleared only when a template was chosen, while clearing the selection
            // keeps them. The wizard's pending changes are triggered in both cases.
            if (arg != null)
            {
                Errors.Clear();
            }
            return Wizard.TriggerPendingChanges(null);
        }

        public override async Task<bool> EvaluatePage()
        {
            Errors.Clear();
            // The validator runs only while the page is active, but the zero check below always
            // runs; for example, TemplateId 0 adds an error and the method returns false.
            if (IsActive)
            {
                await _validator.Validate(_customer, nameof(Customer.TemplateId));
            }
            
            if (_customer.TemplateId == 0)
            {
                Errors.Add(BestmixToken.UILabel_TemplateIsRequired);
            }
            
            return !Errors.Any();
        }


        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Template;

        public override Task Cleanup()
        {
            // The null-conditional call handles a cleanup that happens before OnInitialized
            // created the validator.
            _validator?.Dispose();
            return base.Cleanup();
        }

        /// <summary>
        /// Both interface views of Entity return the same customer instance.
        /// </summary>
        IDomainObject IHasEntity.Entity => _customer;

        Customer IHasEntity<Customer>.Entity => _customer;

        public bool IsNewlyCreatedEntity
        {
            get => _isNewlyCreatedEntity;
            set
            {
                if (_isNewlyCreatedEntity == value) return;
                _isNewlyCreatedEntity = value;
                OnPropertyChanged();
            }
        }
        
        public INorrorelFormContext FormContext
        {
            get => _formContext;
            private set
            {
                if (Equals(_formContext, value)) return;
                _formContext = value;
                OnPropertyChanged();
            }
        }
    }
}
