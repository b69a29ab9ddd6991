/*
 * Drives the dialog that cleans up audit trail records. The user picks a cleanup type (ingredient
 * or recipe) and a required "older than" date, and defines a filter through a query definition
 * control. Changing the type rebuilds that control with a factory matching the type. OnInitialized
 * must build the form context and then the control, because both read the AuditTrailCleanUp form
 * created in the constructor. Confirm only passes to the base dialog confirm once both the filter
 * and the date are free of errors.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

namespace Bestmix.Frontend.ViewModels.Startup.Tools
{
    public class AuditTrailCleanUpViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        private NorrorelFormContext<AuditTrailCleanUpForm> auditTrailCleanUpFormContext;
        private AuditTrailCleanUpForm auditTrailCleanUp;
        private QueryDefinitionControlViewModel queryDefinitionControlViewModel;

        public override NorrorelImage Image => NorrorelImage.AuditTrail;

        public NorrorelFormContext<AuditTrailCleanUpForm> AuditTrailCleanUpFormContext
        {
            get { return this.auditTrailCleanUpFormContext; }
            set
            {
                if (Equals(this.auditTrailCleanUpFormContext, value)) return;
                this.auditTrailCleanUpFormContext = value;
                this.OnPropertyChanged(nameof(AuditTrailCleanUpFormContext));
            }
        }

        public AuditTrailCleanUpForm AuditTrailCleanUp
        {
            get { return this.auditTrailCleanUp; }
            set
            {
                if (Equals(this.auditTrailCleanUp, value)) return;
                this.auditTrailCleanUp = value;
                this.OnPropertyChanged(nameof(AuditTrailCleanUp));
            }
        }

        public QueryDefinitionControlViewModel QueryDefinitionControlViewModel
        {
            get { return this.queryDefinitionControlViewModel; }
            set
            {
                if (Equals(this.queryDefinitionControlViewModel, value)) return;
                this.queryDefinitionControlViewModel = value;
                this.OnPropertyChanged(nameof(QueryDefinitionControlViewModel));
            }
        }

        /// <summary>
        /// The form starts with the Ingredient type and no date, so
        /// GetViewModelFactoryBasedOnQueryDefinitionType has a valid type on first load.
        /// </summary>
        public AuditTrailCleanUpViewModel()
        {
            DialogTitle = BestmixToken.UiLabel_CleanUpAuditTrail;
            ConfirmOverrideToken = BestmixToken.Button_CleanUp;
            UseModernStyle = false;

            AuditTrailCleanUp = new AuditTrailCleanUpForm();
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            CreateCleanUpFormContext();
            LoadQueryDefinitionControl();
        }

        public override async Task<bool> Confirm()
        {
            // Returning false without calling the base keeps the dialog open so the user sees the
            // errors.
            if (!Validate())
            {
                return false;
            }

            return await base.Confirm();
        }

        /// <summary>
        /// Checks only that OlderThan is set, then passes the collected errors to the form context,
        /// whose FieldErrors Validate reads afterwards.
        /// </summary>
        public void ValidateFomrContext()
        {
            var fieldErrors = new NorrorelFieldErrors();
            if (!AuditTrailCleanUp.OlderThan.HasValue)
            {
                fieldErrors.AddError(this, nameof(AuditTrailCleanUp.OlderThan), BestmixToken.ErrMsg_RequiredValue);
            }

            AuditTrailCleanUpFormContext.ProcessFieldErrors(fieldErrors);
        }

        public bool Validate()
        {
            // Both validations run before the check so filter and date errors are shown together,
            // not just the first one found.
            QueryDefinitionControlViewModel.ShowValidationErrors();
            ValidateFomrContext();

            if (QueryDefinitionControlViewModel.FilterGroup.HasErrors || AuditTrailCleanUpFormContext.FieldErrors.HasErrors())
            {
                return false;
            }

            return true;
        }

        public void CreateCleanUpFormContext()
        {
            var norrorelFormContext = new NorrorelFormContext<AuditTrailCleanUpForm>();
            // Changing the type stores the new name and replaces the whole query definition
            // control, so any filter defined for the previous type is discarded.
            norrorelFormContext.AddFieldEnumLookup(BestmixToken.Field_CalveTixOptimizationOn, x => x.AuditTrailCleanUpTypeString, BestmixAuditTrailCleanUpType.GetAll(), arg =>
            {
                AuditTrailCleanUp.AuditTrailCleanUpTypeString = arg;
                LoadQueryDefinitionControl();
                return Task.FromResult(true);
            }, DisplayWidth.W150, false);

            // Revalidates on every change so the required-value error clears as soon as a date is
            // entered.
            norrorelFormContext.AddFieldDate(BestmixToken.Field_OlderThan, x => x.OlderThan, DisplayWidth.W150, arg =>
                {
                    AuditTrailCleanUp.OlderThan = arg;
                    ValidateFomrContext();
                    return Task.CompletedTask;
                })
                .WithIsRequired()
                .WithIndentation(25);

            // The entity is set before the context is published through the property, so bindings
            // never see a context without its form.
            norrorelFormContext.Entity = AuditTrailCleanUp;
            AuditTrailCleanUpFormContext = norrorelFormContext;
        }

        private void LoadQueryDefinitionControl()
        {
            var viewModelFactory = GetViewModelFactoryBasedOnQueryDefinitionType();
            var mapper = viewModelFactory.CreateViewModelToDtoMapper();
            // The query definition type is looked up by the same name as the cleanup type string.
            QueryDefinitionControlViewModel = new QueryDefinitionControlViewModel(this, viewModelFactory, mapper, BestmixQueryDefinitionType.GetByName(AuditTrailCleanUp.AuditTrailCleanUpTypeString), null, true);
        }

        private IViewModelFactory GetViewModelFactoryBasedOnQueryDefinitionType()
        {
            // The lambda reads the property when it is invoked, not now, so it sees the control
            // that replaces the current one in LoadQueryDefinitionControl. Only the ingredient
            // factory receives it.
            Func<string> getSelectedCustomerSpecificFilter = () => QueryDefinitionControlViewModel.SelectedCustomerSpecificFilterName;

            switch (AuditTrailCleanUp.AuditTrailCleanUpType.Name)
            {
                case nameof(BestmixAuditTrailCleanUpType.Ingredient):
                    return new IngredientAuditTrailViewModelFactory(DialogProvider, ApiClient.ListObjectCache, Permissions, getSelectedCustomerSpecificFilter);
                case nameof(BestmixAuditTrailCleanUpType.Recipe):
                    return new RecipeAuditTrailViewModelFactory(DialogProvider, ApiClient.ListObjectCache, Permissions);
                default:
                    // Any cleanup type other than Ingredient or Recipe fails here.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    public class AuditTrailCleanUpForm
    {
        public AuditTrailCleanUpForm()
        {
            AuditTrailCleanUpTypeString = BestmixAuditTrailCleanUpType.Ingredient.Name;
            OlderThan = null;
        }

        public BestmixAuditTrailCleanUpType AuditTrailCleanUpType
        {
            // Derived from the string on every read, so setting AuditTrailCleanUpTypeString is
            // enough to change the type.
            get { return BestmixAuditTrailCleanUpType.GetByName(AuditTrailCleanUpTypeString); }
        }

        public string AuditTrailCleanUpTypeString { get; set; }

        public DateTime? OlderThan { get; set; }
    }
}
