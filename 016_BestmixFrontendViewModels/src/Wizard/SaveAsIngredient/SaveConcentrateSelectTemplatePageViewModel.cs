/*
 * The template-selection step of the save-as-ingredient wizard: the lookup lists ingredient
 * templates the user may create ingredients from. Picking a template creates a new Ingredient in
 * one chained API call, which sets the code, the descriptions, the template and the customer. When
 * the page evaluates without errors, the new Ingredient is stored in the shared wizard state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;



namespace Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient
{
    /// <summary>
    /// Reuses the view registered for the generic base page.
    /// </summary>
    [UseViewFromAttribute(typeof(Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient.SaveConcentrateSelectEntityPageViewModel<ListIngredientTemplate>))]
    public class SaveConcentrateSelectTemplatePageViewModel : SaveConcentrateSelectEntityPageViewModel<ListIngredientTemplate> 
    {
        private readonly ISharedIngredient _sharedState;
        private readonly ApplicationSettings _appSettings;
        private readonly MultiLanguageText _description;
        private readonly MultiLanguageText _extendedDescription;
        private readonly string _code;
        /// <summary>
        /// -1 stands for no customer.
        /// </summary>
        private readonly int _customerId;

        protected override bool IsCustomerSpecific { get; }
        protected override bool IsCustomerReadonly { get; }
        /// <summary>
        /// Example: customer-specific with _customerId 42 gives a filter on Id equal to 42; with
        /// -1, or when not customer-specific, no filter is used.
        /// </summary>
        protected override NorrorelFilter<ListCustomer>? CustomerFilter =>
            IsCustomerSpecific && _customerId != -1
                ? new NorrorelFilter<ListCustomer>(x => x.Id, NorrorelFilterOperator.Equal, _customerId)
                : null;

        /// <summary>
        /// Always creates a new Ingredient with the SaveAsNew origin and shows the parameter grid.
        /// </summary>
        public SaveConcentrateSelectTemplatePageViewModel(
            ISharedIngredient sharedState,
            int customerId,
            bool isCustomerSpecific,
            bool isCustomerReadonly,
            string code,
            MultiLanguageText description,
            MultiLanguageText extendedDescription
        ) 
            : base(
                selectEntityLabelToken: BestmixToken.Field_Template,
                selectEntityErrorToken: BestmixToken.UILabel_TemplateIsRequired,
                saveConcentrateFormOrigin: IngredientFormOrigin.SaveAsNew,
                isNewlyCreatedEntity: true,
                shouldParameterGridContextBeAvailable: true
            )
        {
            _sharedState = sharedState;
            _customerId = customerId;
            _code = code;
            _description = description;
            _extendedDescription = extendedDescription;
            _appSettings = new ApplicationSettings(ClientContext);

            IsCustomerSpecific = isCustomerSpecific;
            IsCustomerReadonly = isCustomerReadonly;
        }
        
        
        /// <summary>
        /// Keeps only templates on which the user may create an Ingredient through the TemplateId
        /// property, under the customer or the general permission version.
        /// </summary>
        protected override async Task<IList<ListIngredientTemplate>> GetAvailableListObjectsForEntitySelection()
        {
            var permissions = Permissions;
            IList< ListIngredientTemplate> listIngredientTemplates = await base.GetAvailableListObjectsForEntitySelection();
            return permissions.FilterForGivenDomainTypeSecurityProperty(listIngredientTemplates,
                BestmixDomainType.Ingredient, "TemplateId", EntityPermission.Create, 
                new HashSet<string>([(IsCustomerSpecific ? PermissionVersions.HasCustomerPermissionVersion.Customer : PermissionVersions.HasCustomerPermissionVersion.General).Name]));
        }
        
        protected override Task<IngredientTemplate> GetIngredientTemplate()
            => ApiClient.Get<IngredientTemplate>(SelectedEntity!.Id);
        
        
        /// <summary>
        /// Functions are chained in this order and sent in one Create call.
        /// </summary>
        protected override async Task LoadEntity()
        {
            var arg = new ApiFunctionWithArgumentCollection();

            // A null code adds no SetCode step.
            if (_code != null)
            {
                arg.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetCode, new FunctionArgument { String = _code }));
            }

            // Descriptions are applied only when the application setting allows it and at least
            // one of them is non-null.
            if (_appSettings.UpdateIngredientDecriptions)
            {
                if (_description != null || _extendedDescription != null)
                {
                    arg.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetDescriptions, new SetDescriptionsArg(_description, _extendedDescription)));
                }
            }

            arg.Add(new ApiFunctionWithArgument(ApiFunction.IngredientSetTemplate, new IngredientSetTemplateArg(SelectedEntity!.Id)));

            // The customer key is set to -1 when the ingredient is not customer-specific, and to
            // _customerId when it is and the id is not -1. A customer-specific ingredient with -1
            // leaves the key unset. Example: customer-specific with id 7 sets CustomerId 7.
            if (!IsCustomerSpecific || _customerId != -1)
            {
                arg.Add(new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument
                {
                    String = nameof(Ingredient.CustomerId),
                    Int = IsCustomerSpecific ? _customerId : -1
                }));
            }

            Entity = await ApiClient.Create<Ingredient>(arg.ComposeChainedFunctionArgument());
        }

        /// <summary>
        /// Only a page that passes evaluation publishes its Entity to the shared state.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            var evaluatePage = await base.EvaluatePage();

            if (evaluatePage)
            {
                _sharedState.Ingredient = Entity;
            }
            return evaluatePage;
        }
    }
}
