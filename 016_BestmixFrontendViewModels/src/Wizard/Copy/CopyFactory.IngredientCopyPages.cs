/*
 * Builds the ordered list of wizard pages for copying each kind of entity; list order is page
 * order. Every builder follows one pattern: when the copy method is CopyToExisting it first adds a
 * page for picking the target entity, often narrowed by a filter built from the source entity, and
 * it always ends with that entity's field-editing page. The ingredient builder adds a
 * selective-copy page, a template page and a label chosen from the copy method. The builders share
 * the factory's TabManager, application settings and SaveAsSourceEntity. They do no asynchronous
 * work and return already-completed tasks.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Configurations;
using Bestmix.Frontend.ViewModels.Wizard.Copy.FormulaProjects;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Ingredients;
using Bestmix.Frontend.ViewModels.Wizard.Copy.IngredientTemplates;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Nutrients;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Parameters;
using Bestmix.Frontend.ViewModels.Wizard.Copy.QueryDefinitions;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Texts;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
    public partial class CopyFactory
    {
        /// <summary>
        /// Page order depends on the copy method. CopyToExisting gives two pages: target selection,
        /// then field editing. A selective CopyToNew gives three pages: selective copy, template
        /// selection, then field editing.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForIngredient(IngredientCopyContext<Ingredient> copyContext)
        {
            // Chooses the heading text for the fields page. A non-null SaveAsSourceEntity wins
            // over the copy method. Otherwise the == tests match only the exact CopyToNew or
            // CopyToExisting value. Any other method, such as CopyToNewCustomerSpecific, leaves
            // the text null.
            NorrorelTranslateToken newIngredientTypeText = SaveAsSourceEntity != null?
                (BestmixToken.UILabel_SaveAsNewEntity).WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue):
                copyContext.CopyMethod == CopyMethod.CopyToNew?
                (BestmixToken.UILabel_NewEntity).WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue):
                copyContext.CopyMethod == CopyMethod.CopyToExisting?
                (BestmixToken.UILabel_ExistingEntity).WithParamsToLower(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue):
                null;

            // Built for every copy method but used only by the fields page added last.
            NorrorelFilter<ListCustomer> customerFilter = CreateCustomerFilter(copyContext.CopyMethod);

            List<IWizardPageViewModel> viewModels = [];

            // The selective page is offered only when a new ingredient is created, so copying onto
            // an existing ingredient never shows it.
            if (copyContext.IsSelectiveCopy && 
                (copyContext.CopyMethod == CopyMethod.CopyToNew || copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific))
            {
                viewModels.Add(new SelectiveIngredientViewModel(copyContext));
            }

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                // The picker lists only ingredients that pass GetCopyToExistingEntityFilter, so
                // the source itself and read-only targets are not offered.
                viewModels.Add(new SelectIngredientToCopyToViewModel(copyContext, this.ViewModel.TabManager, GetCopyToExistingEntityFilter(copyContext)));
            }

            // Any method other than CopyToExisting creates an entity, so the user picks the
            // template it is created from.
            if (copyContext.CopyMethod != CopyMethod.CopyToExisting)
            {
                // HasFlag tests bits, so a method that contains the CopyToNew or SaveAs bit asks
                // for templates of the general permission version. Any other non-existing method
                // asks for the customer version. The set always holds exactly one name.
                HashSet<string> permissionVersion = new()
                {
                    copyContext.CopyMethod.HasFlag(CopyMethod.CopyToNew) || copyContext.CopyMethod.HasFlag(CopyMethod.SaveAs) ? 
                        PermissionVersions.HasCustomerPermissionVersion.General.Name :
                        PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                };

                viewModels.Add(new SelectIngredientTemplateViewModel(copyContext.TargetEntity, permissionVersion));
            }

            // Every ingredient flow ends on this page, whatever the copy method.
            viewModels.Add(new CopyChangeIngredientFieldsViewModel(copyContext, customerFilter, newIngredientTypeText, copyContext.IsCustomerSpecific));

            // Nothing is awaited, so the list is wrapped in a completed task to fit the
            // asynchronous signature shared by the builders.
            return Task.FromResult(viewModels);
        }

        /// <summary>
        /// Two pages for CopyToExisting (target selection, then template fields), otherwise one.
        /// The target picker gets no extra filter.
        /// </summary>
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForIngredientTemplate<TDomain, TList>(CopyContext<IngredientTemplate> copyContext) 
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<IngredientTemplate, TList>(copyContext, this.ViewModel.TabManager));
            }

            viewModels.Add(new ChangeIngredientTemplateFieldsViewModel(copyContext));

            return Task.FromResult(viewModels);
        }

        /// <summary>
        /// Combines three conditions with And. A candidate must pass the site filters, must not be
        /// the source ingredient, and must be updatable by the user. Excluding the source stops an
        /// ingredient being copied onto itself.
        /// </summary>
        private NorrorelFilter<ListIngredient> GetCopyToExistingEntityFilter(CopyContext<Ingredient> copyContext)
        {
            NorrorelFilter<ListIngredient> ingredientSiteFilter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();

            NorrorelFilter<ListIngredient> ignoreCurrentIngredient = new(x => x.Id, NorrorelFilterOperator.NotEquals, copyContext.SourceEntity.Id);
            NorrorelFilter<ListIngredient> onlyWithUpdatePermission = new(x => x.HasUpdatePermission, true);

            return new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, [ingredientSiteFilter, ignoreCurrentIngredient, onlyWithUpdatePermission]);
        }


        // Kun til at oprette kopi-flow'et for Norrorel-baserede entiteter med customer
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForEntitiesWithCustomer<TDomain, TList>(CopyContext<TDomain> copyContext)
            where TDomain : class, IDomainObject, IHasCustomer, new()
            where TList : class, IListObject, IHasCustomer
        {
            // Same two-step pattern: the target picker only for CopyToExisting, then a page that
            // edits the customer-related fields of the copy.
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<TDomain, TList>(copyContext, ViewModel.TabManager));
            }

            viewModels.Add(new ChangeEntityWithCustomerViewModel<TDomain>(copyContext));

            return Task.FromResult(viewModels);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForStocklist<TDomain, TList>(CopyContext<Stocklist> copyContext)
            where TDomain : class, IDomainObject, IHasCustomer, new()
            where TList : class, IListObject, IHasCustomer
        {
            // Stocklists use their own fields page but the same unfiltered target picker as other
            // entities.
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<Stocklist, TList>(copyContext, ViewModel.TabManager));
            }

            viewModels.Add(new ChangeStocklistsFieldsViewModel(copyContext));

            return Task.FromResult(viewModels);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForConfiguration<TDomain, TList>(CopyContext<Configuration> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject, IHasConfigurationComposedTypeName
        {
            List<IWizardPageViewModel> viewModels = [];

            // Built for every copy method but read only for CopyToExisting. It limits targets to
            // configurations whose composed type name equals the source's. The explicit cast
            // throws InvalidCastException at run time if the source does not implement
            // IHasConfigurationComposedTypeName.
            var configurationComposedTypeName = new NorrorelFilter<TList>(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.EqualTo, 
                ((IHasConfigurationComposedTypeName)copyContext.SourceEntity).ConfigurationComposedTypeName);


            // Without the type-name filter, configurations of a different composed type could be
            // chosen as the target.
            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<Configuration, TList>(copyContext, ViewModel.TabManager, configurationComposedTypeName));
            }

            viewModels.Add(new ChangeConfigurationFieldsViewModel(copyContext));

            return Task.FromResult(viewModels);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForECreateCopyPagesForQueryDefinition(CopyContext<QueryDefinition> copyContext)
        {
            // Query definitions fix both generic types, so the target picker lists
            // ListQueryDefinition rows without extra filtering.
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<QueryDefinition, ListQueryDefinition>(copyContext, ViewModel.TabManager));
            }

            viewModels.Add(new ChangeQueryDefinitionFieldsViewModel(copyContext));

            return Task.FromResult(viewModels);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForEntitiesWithIsPrivate<TDomain, TList>(CopyContext<TDomain> copyContext, NorrorelFunctionPermission functionPermissionForCreateNewEntity)
            where TDomain : class, IDomainObject, IHasIsPrivate, new()
            where TList : class, IListObject
        {
            // The function permission is passed only to the fields page. The target picker is not
            // narrowed by it.
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<TDomain, TList>(copyContext, ViewModel.TabManager));
            }

            // The fields page receives the permission needed to create a new entity, alongside the
            // copy context.
            viewModels.Add(new ChangeEntityWithIsPrivateViewModel<TDomain>(copyContext, functionPermissionForCreateNewEntity));

            return Task.FromResult(viewModels);
        }
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForParameter<TDomain, TList>(CopyContext<Parameter> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            // Parameters use the plain pattern: an unfiltered target picker for CopyToExisting,
            // then the parameter fields page.
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<Parameter, TList>(copyContext, ViewModel.TabManager));
            }

            viewModels.Add(new ChangeParameterFieldsViewModel(copyContext));

            return Task.FromResult(viewModels);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForText<TDomain, TList>(CopyContext<Library> copyContext)
            where TDomain : class, IDomainObject, new()
            where TList : class, IListObject
        {
            // Texts are copied as Library entities, so the picker and the fields page are typed on
            // Library.
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<Library, TList>(copyContext, ViewModel.TabManager));
            }

            viewModels.Add(new ChangeTextFieldsViewModel(copyContext));

            return Task.FromResult(viewModels);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForNutrient<TDomain, TList>(CopyContext<Nutrient> copyContext)
            where TDomain : class, IDomainObject, IHasDomainSubType, new()
            where TList : class, IListObject, IHasDomainSubType
        {
            // Nutrient targets are narrowed more than most, because several fixed ids must never
            // receive a copy.
            List<IWizardPageViewModel> viewModels = [];

            // Four conditions joined by And exclude the system dry matter and moisture nutrients
            // and the source itself, and keep only nutrients of the source's subtype. For example,
            // if the source has subtype X, the picker offers every nutrient of subtype X except
            // those three ids.
            NorrorelFilter<TList> systemFilter = new NorrorelFilter<TList>(x => x.Id, NorrorelFilterOperator.NotEquals, _applicationSettings.SystemNutrientDryMatterId);
            systemFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEquals, _applicationSettings.SystemNutrientMoistureId);
            systemFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Id, NorrorelFilterOperator.NotEquals, copyContext.SourceEntity.Id);
            // The cast to IHasDomainSubType throws at run time if the source nutrient does not
            // implement it.
            systemFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainSubTypeName, NorrorelFilterOperator.EqualTo, ((IHasDomainSubType)copyContext.SourceEntity).DomainSubTypeName);

            // The filter is built for every method but used only here, when picking an existing
            // target.
            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<Nutrient, TList>(copyContext, ViewModel.TabManager, systemFilter));
            }

            viewModels.Add(new ChangeNutrientFieldsViewModel(copyContext));

            return Task.FromResult(viewModels);
        }

        // Kun til at oprette kopi-flow'et for Norrorel-baserede entiteter med HasDomainSubType
        private Task<List<IWizardPageViewModel>> CreateCopyPagesForEntitiesWithDomainSubType<TDomain, TList>(CopyContext<TDomain> copyContext)
            where TDomain : class, IDomainObject, IHasDomainSubType, new()
            where TList : class, IListObject
        {
            // Generic flow for subtype entities. The target picker applies no subtype filter,
            // unlike the nutrient flow.
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                viewModels.Add(new SelectEntityToCopyToViewModel<TDomain, TList>(copyContext, ViewModel.TabManager));
            }

            viewModels.Add(new ChangeEntityWithDomainSubTypeViewModel<TDomain>(copyContext));

            return Task.FromResult(viewModels);
        }

        private Task<List<IWizardPageViewModel>> CreateCopyPagesForRecipeProjectTemplate<TDomain, TList>(CopyContext<RecipeProjectTemplate> copyContext)
            where TDomain : class, IDomainObject, IHasDomainSubType, new()
            where TList : class, IListObject, IHasProjectType
        {
            // The project-type filter is built only inside the CopyToExisting branch, because no
            // other method uses it.
            List<IWizardPageViewModel> viewModels = [];

            if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
            {
                // Limits targets to templates with the same project type name as the source. The
                // cast requires the source to implement IHasProjectType.
                var projectTypeNameFilter = new NorrorelFilter<TList>(x => x.ProjectTypeName, NorrorelFilterOperator.EqualTo,
                ((IHasProjectType)copyContext.SourceEntity).ProjectTypeName);
                viewModels.Add(new SelectEntityToCopyToViewModel<RecipeProjectTemplate, TList>(copyContext, ViewModel.TabManager, projectTypeNameFilter));
            }

            // Like every other builder, this one ends on the entity's field-editing page.
            viewModels.Add(new ChangeRecipeProjectTemplateFieldsViewModel(copyContext));

            return Task.FromResult(viewModels);
        }
    }
}
