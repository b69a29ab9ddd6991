/*
 * Builds the ordered lists of copy-wizard pages for recipes, recipe projects, recipe multiblends
 * and ration projects, choosing pages by the copy context's CopyMethod. Copy-to-existing adds a
 * page to pick a target whose list filter is tied to the source's customer. Other methods add a
 * template page limited to the General or Customer permission version. Each builder adds a page
 * for editing the copied fields. The recipe builder first asks the backend whether the source
 * holds only customer base materials, then runs CheckIfCopyAllowed, and returns null instead of
 * pages when that check shows an error.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Tasks = System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;

using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Frontend.ViewModels.Wizard.Copy.FormulaProjects;
using DynamicQueries = Norrorel.Framework.DynamicQueries;
using Formulas = Bestmix.Domain.DomainObjects.Formulas;
using FunctionArguments = Bestmix.Domain.FunctionArguments;
using SharedFunctions = Bestmix.Domain.SharedFunctions;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy;

/// <summary>
/// Factory to create the Copy Wizard for Formulas
/// </summary>
public partial class CopyFactory
{
    // Private methods
    private async Task<List<IWizardPageViewModel>> CreateCopyPagesForRecipe<TDomain, TList>(FormulaCopyContext<Recipe> copyContext) where TDomain : class, IDomainObject, new() where TList : class, IListObject, IHasCustomer
    {
        // Check if the recipe contains only customer specific materials in the Composition BLOB field or recipe static user properties
        bool containsOnlyCustomerBaseMaterials;

        // Copying a recipe whose CustomerId is not -1 to a new one takes a dedicated API check,
        // which is given the source id and the target's ingredient pricelist id and returns a bare
        // JSON bool.
        if (copyContext.CopyMethod == CopyMethod.CopyToNew && ((IHasCustomerId)copyContext.SourceEntity).CustomerId != -1)
        {
            // CustomCopyType is written onto the shared context, so every later page and
            // CheckIfCopyAllowed see it; because it is no longer SelectiveCopyToNew, the
            // multilevel check in CheckIfCopyAllowed is skipped on this path.
            copyContext.CustomCopyType = CustomCopyType.RecipeCopyCustomerSpecificClusterToNewGeneral;

            containsOnlyCustomerBaseMaterials = (await ViewModel.ExecuteFunction(ApiFunction.RecipeCheckForCopyCustomerSpecificToNew, new Recipe(), new FunctionArguments.Recipes.RecipeCheckForCopyCustomerSpecificToNewArg(copyContext.SourceEntity.Id, copyContext.TargetEntity.IngredientPricelistId))).Result.Json.FromJson<bool>();
        }
        else
        {
            // All other cases use the shared customer-specific check, keyed by the source's typed
            // id.
            FunctionArguments.Formulas.FormulaCheckForCustomerSpecificArg arg = new FunctionArguments.Formulas.FormulaCheckForCustomerSpecificArg(copyContext.SourceEntity.GetTypedId());

            // The reply is deserialized into the same argument type and its flag is read; the
            // null-forgiving operator means a null JSON payload throws here rather than yielding
            // false.
            containsOnlyCustomerBaseMaterials = (await ViewModel.ExecuteSharedFunction<Recipe>(SharedFunctions.SharedFunction.FormulaCheckForCustomerSpecific, copyContext.TargetEntity, arg)).Result.Json.FromJson<FunctionArguments.Formulas.FormulaCheckForCustomerSpecificArg>()!.ContainsOnlyCustomerBaseMaterials;
        }

        // True means the copy is refused and an error box has already been shown.
        if (await CheckIfCopyAllowed(copyContext, containsOnlyCustomerBaseMaterials))
        {
            // Callers get null, not an empty list, when the copy is refused, so they must test for
            // null before using the pages.
            return null;
        }

        // The header text is only set for a save-as; otherwise ChangeFormulaFieldsViewModel
        // receives null.
        NorrorelTranslateToken headerToken = SaveAsSourceEntity == null
            ? null
            : BestmixToken.UILabel_SaveAsNewEntity.WithParamsToLower(BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue);

        List<IWizardPageViewModel> pages = new List<IWizardPageViewModel>();
        // The selective page is added first, and only for a selective copy whose method is
        // CopyToNew or CopyToNewCustomerSpecific.
        if (copyContext.IsSelectiveCopy)
        {
            if (copyContext.CopyMethod == CopyMethod.CopyToNew || copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific)
            {
                pages.Add(new SelectiveFormulaViewModel<Recipe>(copyContext));
            }
        }

        if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            // The target list starts from a customer filter built from the source entity; the
            // conditions below are ANDed onto it.
            DynamicQueries::NorrorelFilter<TList> recipeFilter = CommonFilters.CreateCustomerFilter<TList>((IHasCustomer)copyContext.SourceEntity, true);

            // Without the ignore-blocked permission, blocked recipes are removed from the
            // choosable targets. The clause is typed on ListRecipe but nested into the TList
            // filter.
            if (!ViewModel.Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false))
            {
                DynamicQueries::NorrorelFilter<Domain.ListObjects.Formulas.ListRecipe> notBlockedFilter = new DynamicQueries::NorrorelFilter<Domain.ListObjects.Formulas.ListRecipe>(x => x.BlockedRecipe, DynamicQueries::NorrorelFilterOperator.Equal, false);
                recipeFilter = new DynamicQueries::NorrorelFilter<TList>(DynamicQueries::NorrorelBooleanOperator.And, recipeFilter, notBlockedFilter);
            }
            // A disallowed concentrate recipe id, when present, is excluded from the targets.
            if (copyContext.NotAllowedConcentrateRecipeId.HasValue)
            {
                DynamicQueries::NorrorelFilter<Domain.ListObjects.Formulas.ListRecipe> notAllowedConcentrateFilter = new DynamicQueries::NorrorelFilter<Domain.ListObjects.Formulas.ListRecipe>(x => x.Id, DynamicQueries::NorrorelFilterOperator.NotEqual, copyContext.NotAllowedConcentrateRecipeId);
                recipeFilter = new DynamicQueries::NorrorelFilter<TList>(DynamicQueries::NorrorelBooleanOperator.And, recipeFilter, notAllowedConcentrateFilter);
            }

            // Do not copy to a recipe with sub recipe levels because those recipes are just linked and will not be updated/cased
            await ExtendFilterWithSubRecipeIds(copyContext.SourceEntity, recipeFilter);

            // The lock helper is passed so that the chosen target can be locked while it is being
            // overwritten.
            pages.Add(new SelectFormulaToCopyToViewModel<Recipe, TList>(copyContext, ViewModel.TabManager, recipeFilter, _entityLockHelper, containsOnlyCustomerBaseMaterials));
        }

        if (copyContext.CopyMethod != CopyMethod.CopyToExisting)
        {
            // HasFlag is used here, unlike the equality tests elsewhere, so any CopyMethod value
            // carrying the CopyToNew or SaveAs bit limits templates to the General version, and
            // every other non-existing method limits them to Customer.
            var specificCustomersOnly = new HashSet<string>() { copyContext.CopyMethod.HasFlag(CopyMethod.CopyToNew) || copyContext.CopyMethod.HasFlag(CopyMethod.SaveAs) ? PermissionVersions.HasCustomerPermissionVersion.General.Name : PermissionVersions.HasCustomerPermissionVersion.Customer.Name };
            pages.Add(new SelectRecipeTemplateViewModel(copyContext, x => x.RecipeTemplate, specificCustomersOnly));
        }

        // The field-editing page is added last on every path that gets past the check.
        pages.Add(new ChangeFormulaFieldsViewModel<Recipe>(copyContext, headerToken, containsOnlyCustomerBaseMaterials));

        // Task.FromResult wraps an already-built list, so awaiting it simply yields pages.
        return await Tasks.Task.FromResult(pages);
    }

    /// <summary>
    /// Returns true when the copy must stop, after an error message box has been shown; false lets
    /// page building continue.
    /// </summary>
    private async Task<bool> CheckIfCopyAllowed<TFormula>(CopyContext<TFormula> copyContext, bool? containsOnlyCustomerBaseMaterials) where TFormula : Domain.DomainObjects.Formulas.Formula, new()
    {
        if (copyContext.CopyMethod == CopyMethod.CopyToNew || copyContext.CopyMethod == CopyMethod.SaveAs)
        {
            // A null containsOnlyCustomerBaseMaterials never blocks here, because only an explicit
            // false fails the comparison.
            if (copyContext.TargetEntity.CustomerId == -1 && containsOnlyCustomerBaseMaterials == false)
            {
                // Only CopyToNew and SaveAs reach this branch, so exactly one of the two messages
                // is shown.
                if (copyContext.CopyMethod == CopyMethod.CopyToNew)
                {
                    ViewModel.DialogProvider.ShowMessageBox(ViewModel, BestmixToken.MsgBox_YouCanOnlyCopyToNewWhenNoSpecificSelected, BestmixToken.UiLabel_Copy, MsgBoxButton.OK, MsgBoxImage.Error, false, false, MsgBoxResult.OK);
                }
                else if (copyContext.CopyMethod == CopyMethod.SaveAs)
                {
                    ViewModel.DialogProvider.ShowMessageBox(ViewModel, BestmixToken.MsgBox_YouCanOnlySaveAsNewWhenNoSpecificSelected, BestmixToken.UiLabel_SaveAs, MsgBoxButton.OK, MsgBoxImage.Error, false, false, MsgBoxResult.OK);
                }
                return true;
            }
        }

        // This check runs when the custom type asks for a selective copy to new but the context is
        // not marked as selective.
        if (copyContext.CustomCopyType == CustomCopyType.SelectiveCopyToNew && copyContext.IsSelectiveCopy == false)
        {
            // The || short-circuits: if any composition line is not an Ingredient, the API is not
            // called. Otherwise FormulaCheckMultilevel decides, and a Bool of false fails. Its
            // first argument is always true here, since the enclosing condition already requires
            // SelectiveCopyToNew.
            bool multiLevelFailed = copyContext.TargetEntity.Composition.Any(x => x.MaterialTypeName != BestmixDomainType.Ingredient.Name) || (await ViewModel.ExecuteFunction(ApiFunction.FormulaCheckMultilevel, copyContext.TargetEntity, new FunctionArguments.Formulas.FormulaCheckMultiLevelArg(copyContext.CustomCopyType == CustomCopyType.SelectiveCopyToNew, false, copyContext.SourceEntity.Id))).Result.Bool == false;
            if (multiLevelFailed)
            {
                ViewModel.DialogProvider.ShowMessageBox(ViewModel, BestmixToken.MsgBox_YouCanOnlyCopyASingleLevelRecipe, BestmixToken.UiLabel_Copy, MsgBoxButton.OK, MsgBoxImage.Error, false, false, MsgBoxResult.OK);
                return true;
            }
        }

        // No rule applied, so the copy may proceed.
        return false;
    }

    // Copy from recipeProject
    private Tasks.Task<List<IWizardPageViewModel>> CreateCopyPagesForRecipeProject<TDomain, TList>(FormulaProjectCopyContext<Domain.DomainObjects.Formulas.RecipeProject, Domain.DomainObjects.Formulas.Recipe> copyContext) where TDomain : class, IDomainObject, new() where TList : class, IListObject, IHasCustomer
    {
        // Unlike the recipe path, no backend check runs here and a list is returned for every
        // method.
        List<IWizardPageViewModel> pages = new List<IWizardPageViewModel>();

        if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            // The filter lambda is built at run time because TList is only known to implement
            // IHasCustomer, so the CustomerId property is looked up by name; Expression.Property
            // throws ArgumentException if TList has no such property.
            System.Linq.Expressions.ParameterExpression param = Expression.Parameter(typeof(TList), "x");
            // The property is boxed to object to fit Func<TList, object>, and the filter keeps
            // only targets whose CustomerId equals the source's.
            DynamicQueries::NorrorelFilter<TList> recipeFilter = new DynamicQueries::NorrorelFilter<TList>(Expression.Lambda<Func<TList, object>>(Expression.Convert(Expression.Property(param, nameof(IHasCustomerId.CustomerId)), typeof(object)), param), DynamicQueries::NorrorelFilterOperator.Equal, ((IHasCustomerId)copyContext.SourceEntity).CustomerId);
            pages.Add(new SelectEntityToCopyToViewModel<Domain.DomainObjects.Formulas.RecipeProject, TList>(copyContext, ViewModel.TabManager, recipeFilter));
        }

        // This customer filter is computed for every method and shared by the field-editing and
        // formula-update pages.
        DynamicQueries::NorrorelFilter<ListCustomer> customerPageFilter = CreateCustomerFilter(copyContext.CopyMethod);
        if (copyContext.CopyMethod != CopyMethod.CopyToExisting)
        {
            // Equality is used here, so only exactly CopyToNew gets the General version; SaveAs
            // and every other non-existing method get Customer.
            HashSet<string> specificCustomersOnly = new HashSet<string>() { copyContext.CopyMethod == CopyMethod.CopyToNew ? PermissionVersions.HasCustomerPermissionVersion.General.Name : PermissionVersions.HasCustomerPermissionVersion.Customer.Name };
            // The template page receives the target entity itself rather than the whole context.
            pages.Add(new SelectFormulaProjectTemplateViewModel<Domain.DomainObjects.Formulas.RecipeProject, ListRecipeProjectTemplate>(copyContext.TargetEntity, x => x.RecipeProjectTemplate, specificCustomersOnly));
        }

        pages.Add(new ChangeFormulaProjectFieldsViewModel<Domain.DomainObjects.Formulas.RecipeProject, Domain.DomainObjects.Formulas.Recipe>(copyContext, customerPageFilter));
        // The selector points each contained formula at its RecipeTemplate, so the last page can
        // update the project's recipes against recipe templates.
        pages.Add(new UpdateFormulaProjectFormulasViewModel<Domain.DomainObjects.Formulas.RecipeProject, Domain.DomainObjects.Formulas.Recipe, ListRecipeTemplate>(copyContext, x => x.Entity.RecipeTemplate, customerPageFilter));

        // The method is not async, so the list is handed back in an already-completed task.
        return Tasks.Task.FromResult(pages);
    }

    private Tasks.Task<List<IWizardPageViewModel>> CreateCopyPagesForRecipeMultiblend<TDomain, TList>(CopyContext<RecipeMultiblend> copyContext) where TDomain : class, IDomainObject, new() where TList : class, IListObject, IHasCustomer
    {
        List<IWizardPageViewModel> pages = new List<IWizardPageViewModel>();

        if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            // Same by-name CustomerId filter as for recipe projects, here keyed to the multiblend
            // source's customer.
            ParameterExpression param = Expression.Parameter(typeof(TList), "x");
            DynamicQueries::NorrorelFilter<TList> recipeFilter = new DynamicQueries::NorrorelFilter<TList>(Expression.Lambda<Func<TList, object>>(Expression.Convert(Expression.Property(param, nameof(IHasCustomerId.CustomerId)), typeof(object)), param), DynamicQueries::NorrorelFilterOperator.Equal, ((IHasCustomerId)copyContext.SourceEntity).CustomerId);
            pages.Add(new SelectEntityToCopyToViewModel<Domain.DomainObjects.Multiblend.RecipeMultiblend, TList>(copyContext, ViewModel.TabManager, recipeFilter));
        }

        // The customer filter is only consumed by the multiblend field page, since this path has
        // no formula-update page.
        DynamicQueries::NorrorelFilter<ListCustomer> customerPageFilter = CreateCustomerFilter(copyContext.CopyMethod);
        if (copyContext.CopyMethod != CopyMethod.CopyToExisting)
        {
            // Only exactly CopyToNew maps to the General version; every other non-existing method
            // maps to Customer.
            HashSet<string> specificCustomersOnly = new HashSet<string>() { copyContext.CopyMethod == CopyMethod.CopyToNew ? PermissionVersions.HasCustomerPermissionVersion.General.Name : PermissionVersions.HasCustomerPermissionVersion.Customer.Name };
            // Multiblend templates are chosen from the recipe project template list through the
            // RecipeProjectTemplate property.
            pages.Add(new SelectRecipeMultiBlendTemplateViewModel<Domain.DomainObjects.Multiblend.RecipeMultiblend, ListRecipeProjectTemplate>(copyContext.TargetEntity, x => x.RecipeProjectTemplate, specificCustomersOnly));
        }

        // The field page is the last page here; no page updates contained recipes, unlike the
        // project builders.
        pages.Add(new ChangeRecipeMultiblendFieldsViewModel<Domain.DomainObjects.Multiblend.RecipeMultiblend, Recipe>(copyContext, customerPageFilter));

        return Tasks.Task.FromResult(pages);
    }

    private Tasks.Task<List<IWizardPageViewModel>> CreateCopyPagesForRationProject<TDomain, TList>(FormulaProjectCopyContext<Domain.DomainObjects.Formulas.RationProject, Domain.DomainObjects.Formulas.Ration> copyContext) where TDomain : class, IDomainObject, new() where TList : class, IListObject, IHasCustomer
    {
        List<IWizardPageViewModel> pages = new List<IWizardPageViewModel>();

        // Ration projects follow the recipe project flow with ration types swapped in.
        if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
        {
            ParameterExpression param = Expression.Parameter(typeof(TList), "x");
            // The by-name lookup requires TList to expose a CustomerId property; the filter
            // matches the source ration project's customer.
            DynamicQueries::NorrorelFilter<TList> recipeFilter = new DynamicQueries::NorrorelFilter<TList>(Expression.Lambda<Func<TList, object>>(Expression.Convert(Expression.Property(param, nameof(IHasCustomerId.CustomerId)), typeof(object)), param), DynamicQueries::NorrorelFilterOperator.Equal, ((IHasCustomerId)copyContext.SourceEntity).CustomerId);
            pages.Add(new SelectEntityToCopyToViewModel<Domain.DomainObjects.Formulas.RationProject, TList>(copyContext, ViewModel.TabManager, recipeFilter));
        }

        DynamicQueries::NorrorelFilter<ListCustomer> customerPageFilter = CreateCustomerFilter(copyContext.CopyMethod);
        if (copyContext.CopyMethod != CopyMethod.CopyToExisting)
        {
            // Equality again: only CopyToNew selects General, everything else Customer.
            HashSet<string> specificCustomersOnly = new HashSet<string>() { copyContext.CopyMethod == CopyMethod.CopyToNew ? PermissionVersions.HasCustomerPermissionVersion.General.Name : PermissionVersions.HasCustomerPermissionVersion.Customer.Name };
            pages.Add(new SelectFormulaProjectTemplateViewModel<Domain.DomainObjects.Formulas.RationProject, ListRationProjectTemplate>(copyContext.TargetEntity, x => x.RationProjectTemplate, specificCustomersOnly));
        }

        pages.Add(new ChangeFormulaProjectFieldsViewModel<Domain.DomainObjects.Formulas.RationProject, Domain.DomainObjects.Formulas.Ration>(copyContext, customerPageFilter));
        // The selector maps each contained ration to its RationTemplate for the final update page.
        pages.Add(new UpdateFormulaProjectFormulasViewModel<Domain.DomainObjects.Formulas.RationProject, Domain.DomainObjects.Formulas.Ration, ListRationTemplate>(copyContext, x => x.Entity.RationTemplate, customerPageFilter));

        // Returned as a completed task, like the other non-async builders.
        return Tasks.Task.FromResult(pages);
    }
}
