/*
 * Builds the list of wizard pages for copying a domain object, picking a builder method from the
 * runtime type of the copy context. CreateCopyPages pattern-matches the context and hands it to a
 * type-specific method, and any context type it does not list falls through to a non-specific
 * builder. The unit, user, status and customer builders shown here add a page for choosing the
 * target object only when the copy method is CopyToExisting, and then add pages for editing
 * fields. The same copy context instance is passed to every page those builders construct. Every
 * builder shown finishes synchronously and wraps its list in a completed task.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects.SyncTenants;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Multiblend;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Articles;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Contracts;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Customers;
using Bestmix.Frontend.ViewModels.Wizard.Copy.IngredientTemplates;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Lots;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Nutrients;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Parameters;
using Bestmix.Frontend.ViewModels.Wizard.Copy.ProductionRules;
using Bestmix.Frontend.ViewModels.Wizard.Copy.RecipePricelists;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Statuses;
using Bestmix.Frontend.ViewModels.Wizard.Copy.TaskDefinitions;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Users;
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

public partial class CopyFactory
{
    /// <summary>
    /// TDomain and TList come from the caller, but many cases replace them with fixed domain and
    /// list types, so the list type a page queries depends on which case matches rather than on the
    /// caller's TList.
    /// </summary>
    private Task<List<IWizardPageViewModel>> CreateCopyPages<TDomain, TList>(CopyContext<TDomain> copyContext)
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject
    {
        // The switch tests cases from top to bottom and takes the first type pattern the context
        // fits, so the more specific formula, project, customer, user and status context patterns
        // must stay ahead of any broader pattern they could also match; reordering cases can
        // change which builder runs.
        switch (copyContext)
        {
            case FormulaCopyContext<Recipe> recipeFormulaCopyContext:
                return CreateCopyPagesForRecipe<TDomain, ListRecipe>(recipeFormulaCopyContext);
            case FormulaCopyContext<Ration> rationFormulaCopyContext:
                return CreateRationCopyPages<TDomain, ListRation>(rationFormulaCopyContext);
            case FormulaProjectCopyContext<RecipeProject, Recipe> recipeProjectFormulaCopyContext:
                return CreateCopyPagesForRecipeProject<TDomain, ListRecipeProject>(recipeProjectFormulaCopyContext);
            // The variable name says forecast, but the pattern matches a copy context for
            // RecipeMultiblend objects and sends it to the multiblend builder.
            case CopyContext<RecipeMultiblend> forecastCopyContext:
                return CreateCopyPagesForRecipeMultiblend<TDomain, ListRecipeMultiblend>(forecastCopyContext);
            case FormulaProjectCopyContext<RationProject, Ration> rationProjectFormulaCopyContext:
                return CreateCopyPagesForRationProject<TDomain, ListRationProject>(rationProjectFormulaCopyContext);
            case IngredientCopyContext<Ingredient> ingredientCopyContext:
                return CreateCopyPagesForIngredient(ingredientCopyContext);
            case CopyContext<IngredientPricelist> ingredientPricelistCopyContext:
                // Ingredient price lists, material price lists, forecast lists and samples all
                // share the one builder for entities that carry a customer, each with its own list
                // type.
                return CreateCopyPagesForEntitiesWithCustomer<IngredientPricelist, ListIngredientPricelist>(ingredientPricelistCopyContext);
            case CopyContext<MaterialPriceList> materialPricelistCopyContext:
                return CreateCopyPagesForEntitiesWithCustomer<MaterialPriceList, ListMaterialPriceList>(materialPricelistCopyContext);
            case CopyContext<IngredientTemplate> ingredientTemplateCopyContext:
                return CreateCopyPagesForIngredientTemplate<IngredientTemplate, ListIngredientTemplate>(ingredientTemplateCopyContext);
            case CopyContext<RecipePricelist> recipePricelistCopyContext:
                return CreateCopyPagesForRecipePricelist<RecipePricelist, ListRecipePricelist>(recipePricelistCopyContext);
            case CopyContext<ForecastList> forecastListCopyContext:
                return CreateCopyPagesForEntitiesWithCustomer<ForecastList, ListForecastList>(forecastListCopyContext);
            case CopyContext<Stocklist> stocklistCopyContext:
                return CreateCopyPagesForStocklist<Stocklist, ListStocklist>(stocklistCopyContext);
            case CopyContext<Sample> sampleCopyContext:
                return CreateCopyPagesForEntitiesWithCustomer<Sample, ListSample>(sampleCopyContext);
            case CopyContext<NutrientSelectionTable> nutrientSelectionTableCopyContext:
                // The permission argument is passed on to the shared builder for entities with an
                // IsPrivate flag; the selection case below uses the same builder with its own
                // permission value.
                return CreateCopyPagesForEntitiesWithIsPrivate<NutrientSelectionTable, TList>(nutrientSelectionTableCopyContext,
                    BestmixFunctionPermission.NutrientSelectionTableFunction_CreatePublicItem);
            case CopyContext<Configuration> configurationCopyContext:
                return CreateCopyPagesForConfiguration<TDomain, ListConfiguration>(configurationCopyContext);
            case CopyContext<Selection> selectionCopyContext:
                return CreateCopyPagesForEntitiesWithIsPrivate<Selection, TList>(selectionCopyContext, BestmixFunctionPermission.SelectionFunction_CreatePublicItem);
            case CustomerCopyContext<Customer, CustomerRelationValue> customerCopyContext:
                return CreateCopyPagesForCustomer<TDomain, TList>(customerCopyContext);
            case UserCopyContext userCopyContext:
                return CreateCopyPagesForUser<TDomain, TList>(userCopyContext);
            case StatusCopyContext statusCopyContext:
                return CreateCopyPagesForStatus<TDomain, TList>(statusCopyContext);
            case CopyContext<RecipeTemplate> recipeTemplateCopyContext:
                // Templates, equations, report definitions and the other objects routed to
                // CreateCopyPagesForEntitiesWithDomainSubType keep the caller's TList as their
                // list type instead of a fixed one.
                return CreateCopyPagesForEntitiesWithDomainSubType<RecipeTemplate, TList>(recipeTemplateCopyContext);
            case CopyContext<RationTemplate> rationTemplateCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<RationTemplate, TList>(rationTemplateCopyContext);
            case CopyContext<RecipeProjectTemplate> recipeProjectTemplateCopyContext:
                return CreateCopyPagesForRecipeProjectTemplate<RecipeProjectTemplate, ListRecipeProjectTemplate>(recipeProjectTemplateCopyContext);
            case CopyContext<RationProjectTemplate> rationProjectTemplateCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<RationProjectTemplate, TList>(rationProjectTemplateCopyContext);
            case CopyContext<ProductMasterTemplate> productMasterTemplateCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<ProductMasterTemplate, TList>(productMasterTemplateCopyContext);
            case CopyContext<Parameter> parameterCopyContext:
                return CreateCopyPagesForParameter<TDomain, TList>(parameterCopyContext);
            case CopyContext<Library> libraryCopyContext:
                return CreateCopyPagesForText<TDomain, TList>(libraryCopyContext);
            case CopyContext<Nutrient> nutrientCopyContext:
                return CreateCopyPagesForNutrient<Nutrient, ListNutrient>(nutrientCopyContext);
            case CopyContext<Equation> equationCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<Equation, TList>(equationCopyContext);
            case CopyContext<ReportDefinition> reportDefinitionCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<ReportDefinition, TList>(reportDefinitionCopyContext);
            case CopyContext<Unit> unitCopyContext:
                return CreateCopyPagesForUnit<Unit, ListUnit>(unitCopyContext);
            case CopyContext<EnzymeModel> enzymeModelCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<EnzymeModel, TList>(enzymeModelCopyContext);
            case CopyContext<ExternalConstraint> externalConstraintCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<ExternalConstraint, TList>(externalConstraintCopyContext);
            case CopyContext<CrossReferenceTable> crossReferenceTableCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<CrossReferenceTable, TList>(crossReferenceTableCopyContext);
            case CopyContext<ProductMaster> productMasterCopyContext:
                return CreateCopyPagesForProductMaster<ProductMaster, ListProductMaster>(productMasterCopyContext);
            case CopyContext<LotPackaging> lotPackagingCopyContext:
                return CreateCopyPagesForPackaging<TDomain, TList>(lotPackagingCopyContext);
            case CopyContext<ProductionRule> productionRuleCopyContext:
                return CreateCopyPagesForProductionRule<TDomain, TList>(productionRuleCopyContext);
            case CopyContext<Coefficient> coefficientCopyContext:
                return CreateCopyPagesForCoefficient<Coefficient, TList>(coefficientCopyContext);
            case CopyContext<Lot> lotCopyContext:
                return CreateCopyPagesForLot<Coefficient, TList>(lotCopyContext);
            case CopyContext<Contract> contractCopyContext:
                return CreateCopyPagesForContract(contractCopyContext);
            case CopyContext<Article> articleCopyContext:
                return CreateCopyPagesForArticle<TList>(articleCopyContext);

            case CopyContext<SyncConfiguration> syncConfigurationCopyContext:
                return CreateCopyPagesForSyncConfiguration<TList>(syncConfigurationCopyContext);
            case CopyContext<SpreadsheetDefinition> spreadsheetDefinitionCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<SpreadsheetDefinition, TList>(spreadsheetDefinitionCopyContext);

            case CopyContext<LayoutComponent> layoutComponentCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<LayoutComponent, TList>(layoutComponentCopyContext);
            case CopyContext<QueryDefinition> queryDefinitionCopyContext:
                return CreateCopyPagesForECreateCopyPagesForQueryDefinition(queryDefinitionCopyContext);
            case CopyContext<CommunicationRoute> communicationRouteCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<CommunicationRoute, TList>(communicationRouteCopyContext);
            case CopyContext<Bestmix.Domain.DomainObjects.PushPullFramework> pushPullFrameworkCopyContext:
                return CreateCopyPagesForPushPullFramework<Bestmix.Domain.DomainObjects.PushPullFramework, TList>(pushPullFrameworkCopyContext);
            case CopyContext<Serving> servingCopyContext:
                return CreateCopyPagesForServing<TDomain, TList>(servingCopyContext);
            case CopyContext<ApprovalRole> approvalRoleCopyContext:
                return CreateCopyPagesForEntitiesWithDomainSubType<ApprovalRole, TList>(approvalRoleCopyContext);
            case CopyContext<TaskDefinition> taskDefinitionCopyContext:
                return CreateCopyPagesForTaskDefinition<TaskDefinition, ListTaskDefinition>(taskDefinitionCopyContext);

            case CopyContext<PackagingMaterial> packagingMaterialCopyContext:
                return CreateCopyPagesForPackagingMaterial<PackagingMaterial, ListPackagingMaterial>(packagingMaterialCopyContext);
            case CopyContext<SecurityRole> securityRoleCopyContext:
                return CreateCopyPagesForSecurityRole<SecurityRole, ListSecurityRole>(securityRoleCopyContext);

            // Any context whose runtime type matches none of the cases above gets the generic
            // pages, keeping the caller's TDomain and TList.
            default:
                return CreateNonSpecificCopyPages<TDomain, TList>(copyContext);
        }
    }

    /// <summary>
    /// TList must implement IHasDomainSubType because the target filter below compares
    /// DomainSubTypeName on the list rows; TDomain is not used inside the method.
    /// </summary>
    private Task<List<IWizardPageViewModel>> CreateCopyPagesForUnit<TDomain, TList>(CopyContext<Unit> copyContext)
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject, IHasDomainSubType
    {
        // The order of the Add calls fixes the order of the returned list, so a target-selection
        // page, when present, always comes before the field-editing page.
        List<IWizardPageViewModel> result = [];

        // All conditions are joined with And, so a candidate target must pass every one of them;
        // the filter is built on every call even though only the CopyToExisting branch passes it
        // to a page.
        var sourceQueryFilter = new NorrorelFilter<TList>();
        // These three lines remove the base currency, other and weight units configured in the
        // application settings, so none of them can be offered as a target to overwrite.
        sourceQueryFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEquals, _applicationSettings.BaseUnitCurrencyId);
        sourceQueryFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEquals, _applicationSettings.BaseUnitOtherId);
        sourceQueryFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEquals, _applicationSettings.BaseUnitWeightId);
        // The cast requires the source entity to implement IHasDomainSubType and throws
        // InvalidCastException if it does not; it limits targets to units of the same sub-type as
        // the source.
        sourceQueryFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, ((IHasDomainSubType)copyContext.SourceEntity).DomainSubTypeName);
        // Excluding the source's own id stops a unit from being picked as its own target. Example:
        // for a source with sub-type X and id 42, the list shows units of sub-type X apart from id
        // 42 and the three base unit ids.
        sourceQueryFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEquals, copyContext.SourceEntity.Id);

        // When copying into a new object no target is chosen, so the list then holds only the edit
        // page.
        if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            result.Add(new SelectEntityToCopyToViewModel<Unit, TList>(copyContext, ViewModel.TabManager, sourceQueryFilter));
        }

        // The sub-type edit page is added for every copy method and is always the last page.
        result.Add(new ChangeEntityWithDomainSubTypeViewModel<Unit>(copyContext));

        // No work is awaited, so the list is wrapped in a completed task to fit the Task-returning
        // signature shared with the other builders.
        return Task.FromResult(result);
    }

    /// <summary>
    /// Users get their own context type and page classes, so there is no generic type parameter in
    /// the pages themselves; TDomain and TList are not used here.
    /// </summary>
    private Task<List<IWizardPageViewModel>> CreateCopyPagesForUser<TDomain, TList>(UserCopyContext copyContext)
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject
    {
        List<IWizardPageViewModel> result = [];

        if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            // The target picker is limited by the default filter from UserHelper instead of a
            // filter built from the source user, so the source user is not excluded here.
            result.Add(new SelectUserToCopyToViewModel(copyContext, ViewModel.TabManager, UserHelper.GetDefaultUserFilter()));
        }

        result.Add(new ChangeUserFieldsViewModel(copyContext));

        return Task.FromResult(result);
    }

    /// <summary>
    /// The flow is the same as for users: an optional target picker, followed by the status field
    /// page.
    /// </summary>
    private Task<List<IWizardPageViewModel>> CreateCopyPagesForStatus<TDomain, TList>(StatusCopyContext copyContext)
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject
    {
        List<IWizardPageViewModel> result = [];

        if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            // A null filter is passed, so this method adds no restriction of its own on which
            // statuses the picker lists.
            result.Add(new SelectEntityToCopyToViewModel<Status, TList>(copyContext, ViewModel.TabManager, null));
        }

        result.Add(new ChangeStatusFieldsViewModel(copyContext));

        return Task.FromResult(result);
    }

    private Task<List<IWizardPageViewModel>> CreateCopyPagesForCustomer<TDomain, TList>(CustomerCopyContext<Customer, CustomerRelationValue> copyContext)
        where TDomain : class, IDomainObject, new()
        where TList : class, IListObject
    {
        List<IWizardPageViewModel> result = [];

        // This test and the next one are complementary, so every customer copy gets exactly one of
        // the two selection pages: a target picker for CopyToExisting, and a template picker for
        // any other copy method.
        if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            result.Add(new SelectEntityToCopyToViewModel<Customer, TList>(copyContext, ViewModel.TabManager, null));
        }

        if (copyContext.CopyMethod != CopyMethod.CopyToExisting)
        {
            // The template page receives only the target entity and not the whole context, so it
            // works on the object that is being filled.
            result.Add(new SelectCustomerTemplateViewModel(copyContext.TargetEntity));
        }

        // The field page comes before the relation page, and both are added for every copy method,
        // so a customer copy has three pages in all.
        result.Add(new ChangeCustomerFieldsViewModel(copyContext));
        result.Add(new SelectCustomerRelationsViewModel(copyContext));


        return Task.FromResult(result);
    }
}
