/*
 * Wizard page where the user picks the recipe price calculation equation, which is stored as a
 * foreign key in the settings of the shared Configuration. OnInitialized builds a validator and a
 * lookup form limited to readable equations of the recipe price calculation type. OnActivated then
 * binds the page to the shared Configuration, subscribes the validator and a field-error handler,
 * and clears a stored equation the user may not read. Selecting an equation calls a server
 * function to write the key and sets the pending-changes flag, which makes the preview page
 * rebuild. The page only counts as valid once an equation id is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Validators;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.RecipeCalculatePrices
{
    /// <summary>
    /// Wizard equation page viewmodel
    /// </summary>
    public class WizardEquationViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// The Configuration here is replaced by other pages, so OnActivated compares its own copy
        /// against it on every activation.
        /// </summary>
        private readonly ISharedConfiguration _sharedState;
        private IValidator _validator;
        private INorrorelFormContext _equationFormContext;
        private Configuration _configuration;

        /// <summary>
        /// Display token for equation page title
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Equation;

        /// <summary>
        /// Constructs a new instance of the <see cref="WizardEquationViewModel"/> class
        /// </summary>
        /// <param name="sharedState">The shared configuration state</param>
        public WizardEquationViewModel(ISharedConfiguration sharedState)
        {
            _sharedState = sharedState;
        }

        /// <summary>
        /// Represents the current equation form context
        /// </summary>
        public INorrorelFormContext EquationFormContext
        {
            get { return _equationFormContext; }
            private set
            {
                if (Equals(_equationFormContext, value))
                    return;
                _equationFormContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Configuration
        /// </summary>
        public Configuration Configuration
        {
            get { return _configuration; }
            private set
            {
                if (Equals(_configuration, value))
                    return;
                _configuration = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Occurs after initialization has been completed
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The validator has to exist before OnActivated runs, because OnActivated subscribes
            // it to the Configuration.
            await CreateValidator();
            await BuildEquationFormContext();
        }

        /// <summary>
        /// Occurs when activated
        /// </summary>
        public override async Task OnActivated()
        {
            // This is a reference comparison, so rebinding happens only when the shared state
            // holds a different Configuration object. Rebinding moves the error handler from the
            // old object to the new one, so only one Configuration ever notifies this page.
            if (Configuration != _sharedState.Configuration)
            {
                if (Configuration != null)
                    Configuration.FieldErrors.CollectionChanged -= FieldErrorsChanged;
                Configuration = _sharedState.Configuration;
                Configuration.FieldErrors.CollectionChanged += FieldErrorsChanged;
                _validator.Subscribe(Configuration);
            }

            if (Configuration != null)
            {
                // This check runs on every activation, because read rights on an already stored
                // equation can differ from those that the lookup filter enforces.
                await RemoveFromConfigurationEquationWithoutReadRights();
            }
        }

        private async Task RemoveFromConfigurationEquationWithoutReadRights()
        {
            // The equation is cleared only when an id is set and the referenced equation reports
            // no read permission. Clearing also marks the page as having pending changes.
            if (Configuration.Settings.RecipePriceCalculationEquationId.HasValue && !Configuration.Settings.RecipePriceCalculationEquation.HasReadPermission)
            {
                await SetConfigurationSettingsForeignKey(null, "RecipePriceCalculationEquationId");
            }
        }

        private async Task CreateValidator()
        {
            var parameters = await ApiClient.GetListObjects<ListParameter>(null, forceRefetch: false);
            // The rule for the report language is removed from the standard configuration rules,
            // so this page is not checked on that setting.
            _validator = new ConfigurationValidator(this, parameters, false)
                .RemoveRules(x => x.Settings.ReportLanguageId);
        }

        private void FieldErrorsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The error list is rebuilt only when field errors are removed. Added field errors
            // leave Errors unchanged here.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                Errors.Clear();
                Errors.AddRange(GetEquationStepValidationErrors());
            }
        }

        private IEnumerable<NorrorelTranslateToken> GetEquationStepValidationErrors()
        {
            var errorTokens = new List<NorrorelTranslateToken>();
            // The equation id is the only thing this page checks, so at most one error token is
            // returned.
            if (!_sharedState.Configuration.Settings.RecipePriceCalculationEquationId.HasValue)
            {
                errorTokens.Add(BestmixToken.UILabel_NeedToSelectEquation);
            }

            return errorTokens;
        }

        private async Task BuildEquationFormContext()
        {
            var ctx = new NorrorelFormContext<Configuration>();
            // The lookup offers only equations of the recipe price calculation type that the user
            // can read.
            var filter = new NorrorelFilter<ListEquation>(x => x.EquationType.Name, NorrorelFilterOperator.Equal, BestmixEquationType.RecipePriceCalculation.Name);
            filter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
            // On selection, the lookup sets the navigation property, and the extra callback also
            // writes the id to the server under the settings field name.
            ctx.AddFieldForeignKeyLookup(null, this,
                BestmixToken.Field_Equation,
                x => x.Settings.RecipePriceCalculationEquation,
                await ApiClient.GetListObjects<ListEquation>(null, forceRefetch: false),
                filter: filter,
                additionalOnSelectItemChanged: async x => await SetConfigurationSettingsForeignKey(x, "RecipePriceCalculationEquationId"))
                .WithIsRequired();
            // The form reads the current Configuration lazily, so it follows rebinding in
            // OnActivated without being rebuilt.
            ctx.DynamicEntity = () => Configuration;
            EquationFormContext = ctx;
        }

        private Task SetConfigurationSettingsForeignKey(ListObject listObject, string fieldName)
        {
            SetPendingChangesFlag();
            // A null listObject sends a null id, which clears the foreign key.
            return ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Configuration, new FunctionArgument().WithInt(listObject?.Id).WithString(fieldName));
        }

        private void SetPendingChangesFlag()
        {
            // Both flags are set: the page flag covers this page, and the shared flag makes the
            // preview page rebuild on its next activation.
            _sharedState.HasPendingChanges = HasPendingChanges = true;
        }


        /// <inheritdoc />
        public override Task<bool> EvaluatePage()
        {
            Errors.Clear();
            Errors.AddRange(GetEquationStepValidationErrors());
            // The page is valid only when no error tokens remain, which means an equation id is
            // set.
            return Task.FromResult(!Errors.Any());
        }

        /// <summary>
        /// Occurs on leave
        /// </summary>
        public override async Task<bool> OnLeave(Norrorel.Framework.Frontend.Classes.Wizard.WizardPageDirection direction)
        {
            // Full validation runs only when moving forward; going back never validates, and the
            // page is never blocked from being left.
            if (direction == Norrorel.Framework.Frontend.Classes.Wizard.WizardPageDirection.Next)
                await _validator.Validate(Configuration);
            return true;
        }

        /// <summary>
        /// Occurs on cleanup
        /// </summary>
        public override Task Cleanup()
        {
            if (Configuration != null)
            {
                Configuration.FieldErrors.CollectionChanged -= FieldErrorsChanged;
            }

            // The validator can still be null if initialization did not run, so it is disposed
            // only when it exists.
            _validator?.Dispose();
            return base.Cleanup();
        }
    }
}
