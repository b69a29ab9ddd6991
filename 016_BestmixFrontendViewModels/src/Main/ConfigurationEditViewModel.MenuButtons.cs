/*
 * Builds the add buttons, search filters and grid contexts that the configuration editor uses for
 * its lists of entity ids, and applies a select-all or clear-all to the function permissions. Each
 * plus button opens a searchable flyout; the ids the user picks are passed as an int list to an
 * API function run against the edited Entity. The filter in that flyout depends on the domain type
 * and on the Entity's configuration type and composed type names. Grid contexts can get a remove
 * menu that is enabled only while HasAccessUpdate holds. Bulk permission changes also write each
 * new value into the Entity's selection custom values and then update related permissions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.ApplicationInsights;

namespace Bestmix.Frontend.ViewModels.Main;

public sealed partial class ConfigurationEditViewModel : EditViewModelBase<Configuration>, IHasTabIndexValidation
{
    /// <summary>
    /// Sets every visible function permission to the given value, skipping any whose prerequisite
    /// is currently off, and runs the same follow-up updates that a single change gets.
    /// </summary>
    private void FunctionalPermissionColumnSelect(bool selected)
    {
        // OrderByDescending on a bool puts true first, so permissions that report dependent
        // permissions are handled before the rest. The prerequisite checks below read Allowed
        // values that earlier iterations of this loop may already have changed.
        foreach (FunctionPermission functionPermission in VisibleFunctionPermissions?.ConvertTo<IList<FunctionPermission>, List<FunctionPermission>, FunctionPermission>()
            .OrderByDescending(x => NorrorelFunctionPermission.GetDependentPermissions(x.Enum).Any()))
        {
            // Inside this switch, break leaves only the switch and falls through to the assignment
            // below, while continue skips the current permission entirely.
            switch (functionPermission.Enum.ApiFunction)
            {
                // ProjectOptimize is gated on ShowPrices. It is changed when ShowPrices is allowed
                // or is absent from FunctionalPermissions, and it is left untouched when
                // ShowPrices exists but is off.
                case var _ when functionPermission.Enum.ApiFunction == ApiFunction.ProjectOptimize:
                    FunctionPermission optimize = FunctionalPermissions
                        .FirstOrDefault(row => row.Enum == NorrorelFunctionPermission.ShowPrices);
                    if (optimize == null || optimize.Allowed)
                    {
                        break;
                    }

                    continue;
                default:
                {
                    // A permission with no required permission is always changed. One whose
                    // required permission row is missing is also changed, because only a row that
                    // is found and has Allowed false causes a skip.
                    NorrorelFunctionPermission requiredPermissionEnum = NorrorelFunctionPermission.GetRequiredFunctionPermission(functionPermission.Enum);
                    if (requiredPermissionEnum != null)
                    {
                        FunctionPermission requiredFp = FunctionalPermissions
                            .FirstOrDefault(row => Equals(requiredPermissionEnum.Name, row.Enum.Name));
                        if (requiredFp is { Allowed: false })
                        {
                            continue;
                        }
                    }

                    break;
                }
            }

            // The new value is assigned before the three calls below, because each of them reads
            // functionPermission.Allowed.
            functionPermission.Allowed = selected;

            // Order matters here: the custom values are synced first, then parent and child
            // permissions, then required permissions.
            FunctionalPermissionValueChanged(functionPermission);
            UpdateChildAndParentPermissions(functionPermission);
            UpdateRequiredPermissions(functionPermission, true);
        }
    }

    /// <summary>
    /// Copies the permission's Allowed flag into every custom value whose TokenName equals the
    /// permission name. When no entry matches, nothing changes.
    /// </summary>
    private void FunctionalPermissionValueChanged(FunctionPermission functionPermission)
    {
        Entity.Selections.CustomValueCollection.Where(x => x.TokenName == functionPermission.PermissionName)
            .ForEach(x => x.Value = functionPermission.Allowed);
    }

    /// <summary>
    /// Builds a menu with a plus button that adds the chosen entities through apiFunctionToExecute,
    /// plus an info button when infoCmd is supplied.
    /// </summary>
    private NorrorelMenuItemCollection CreateMenuButtons(NorrorelDomainType domainType, NorrorelApiFunction apiFunctionToExecute, ICommand infoCmd = null)
    {
        // A null domain type yields a null menu, not an empty collection.
        if (domainType == null)
        {
            return null;
        }

        INorrorelFilter filter = CreateMenuPlusButtonFilter(domainType);
        // The label is the add text with the domain type's translated name inserted, lower-cased
        // according to the UI language's capitalization rules.
        NorrorelTranslateToken token = BestmixToken.UILabel_Add
            .WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        ISelectModelsFromSearchableFlyoutViewModel flyoutVm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(domainType);
        flyoutVm.Filter = filter;
        flyoutVm.ActOnAsyncNotification = true;
        // The handler runs once per selection in the flyout and sends the ids of all selected
        // entities in a single function call.
        flyoutVm.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(apiFunctionToExecute, Entity,
                new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
        };

        NorrorelMenuFlyoutButton plusButton = NorrorelPlusButtonBuilder.Create(token, flyoutVm);

        NorrorelMenuItemCollection menuItems = new NorrorelMenuItemCollection();

        // The builder's result is null-checked, so when it returns null the menu may hold only the
        // info button or nothing at all.
        if (plusButton != null)
        {
            menuItems.Add(plusButton);
        }

        if (infoCmd != null)
        {
            // The info button has an empty label, no border and a can-execute that always returns
            // true.
            NorrorelMenuButton infoButton =
                new NorrorelMenuButton(NorrorelTranslateToken.Empty, NorrorelImage.Information, infoCmd, () => true).WithHideBorder(true);

            menuItems.Add(infoButton);
        }

        return menuItems;
    }

    /// <summary>
    /// Ingredient variant of the plus menu that adds the picked ingredients to the material
    /// evaluation collection. Its filter still comes from CreateMenuPlusButtonFilter, so it depends
    /// on the Entity's configuration type.
    /// </summary>
    private NorrorelMenuItemCollection CreateMenuButtonsForMaterialEvaluation()
    {
        INorrorelFilter filter = CreateMenuPlusButtonFilter(BestmixDomainType.Ingredient);
        NorrorelTranslateToken token = BestmixToken.UILabel_Add
            .WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        ISelectModelsFromSearchableFlyoutViewModel flyoutVm =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
        flyoutVm.Filter = filter;
        flyoutVm.ActOnAsyncNotification = true;
        flyoutVm.EntitiesSelected += async (_, args) =>
        {
            // The selected ingredient ids go to the material-evaluation specific API function
            // rather than to a caller-supplied one.
            await ExecuteFunction(ApiFunction.ConfigurationAddMaterialEvaluationIngredientIdsToCollection, Entity, new FunctionArgument()
                .WithIntList(args.Entities.Select(x => x.Id)));
        };

        NorrorelMenuFlyoutButton plusButton = NorrorelPlusButtonBuilder.Create(token, flyoutVm);

        NorrorelMenuItemCollection menuItems = new NorrorelMenuItemCollection();

        menuItems.Add(plusButton);

        return menuItems;
    }

    /// <summary>
    /// Ingredient plus menu whose flyout offers only the given ingredient ids; the picks are added
    /// through AddIdsToMainObjectCollection.
    /// </summary>
    private NorrorelMenuItemCollection CreateMenuButtonsForUpdatePremixIngredients(IEnumerable<int> ingredientsIdsThatHaveProductSources)
    {
        NorrorelFilter<ListIngredient> filter = CreateMenuPlusButtonFilterForUpdatePremixIngredients(ingredientsIdsThatHaveProductSources);
        NorrorelTranslateToken token = BestmixToken.UILabel_Add
            .WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        ISelectModelsFromSearchableFlyoutViewModel flyoutVm =
            SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
        flyoutVm.Filter = filter;
        flyoutVm.ActOnAsyncNotification = true;
        flyoutVm.EntitiesSelected += async (_, args) =>
        {
            await ExecuteFunction(ApiFunction.AddIdsToMainObjectCollection, Entity, new FunctionArgument()
                .WithIntList(args.Entities.Select(x => x.Id)));
        };

        NorrorelMenuFlyoutButton plusButton = NorrorelPlusButtonBuilder.Create(token, flyoutVm);

        NorrorelMenuItemCollection menuItems = new NorrorelMenuItemCollection();

        menuItems.Add(plusButton);

        return menuItems;
    }

    /// <summary>
    /// Limits the ingredient list to the given ids by adding them as OR-combined fields on Id.
    /// </summary>
    private static NorrorelFilter<ListIngredient> CreateMenuPlusButtonFilterForUpdatePremixIngredients(IEnumerable<int> ingredientIdsThatHaveProductSources)
    {
        NorrorelFilter<ListIngredient> filter = new NorrorelFilter<ListIngredient>();

        filter.AddFilterOrFields(x => x.Id, ingredientIdsThatHaveProductSources);

        return filter;
    }

    /// <summary>
    /// Picks the flyout filter by domain type and by the Entity's configuration names. It returns
    /// null for domain types not handled here, and also for handled types whose configuration names
    /// match none of the cases.
    /// </summary>
    private INorrorelFilter CreateMenuPlusButtonFilter(NorrorelDomainType domainType)
    {
        // Stays null unless one of the branches below assigns a filter.
        INorrorelFilter filter = default;

        if (domainType == BestmixDomainType.Ingredient)
        {
            filter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();

            // For these four batch-processing composed types, the site filters are AND-combined
            // with a CustomerId condition. The material evaluation branch is reached only when
            // none of the four applies.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsCustomerAnalysis.Name
                || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientsSiteAnalysis.Name
                || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientCustomerPrices.Name
                || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingIngredientPricelistsIngredientSitePrices.Name)
            {
                NorrorelFilter<ListIngredient> forbiddenFilter = new NorrorelFilter<ListIngredient>(x => x.CustomerId,
                    NorrorelFilterOperator.LikeDontUse, -1);

                filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, filter, forbiddenFilter);
            }
            else if (Entity.ConfigurationTypeName == BestmixConfigurationType.MaterialEvaluation.Name)
            {
                // For material evaluation, the site filters are replaced rather than combined,
                // leaving only the CustomerId condition.
                NorrorelFilter<ListIngredient> materialEvaluationFilter = new NorrorelFilter<ListIngredient>();
                materialEvaluationFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.CustomerId,
                    NorrorelFilterOperator.LikeDontUse, -1);

                filter = materialEvaluationFilter;
            }
        }
        else if (domainType == BestmixDomainType.Recipe)
        {
            // Recipes are filtered only in the parameter-values batch, where the list is
            // restricted to recipes with update permission.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipesParameterValues.Name)
            {
                filter = new NorrorelFilter<ListRecipe>(x => x.HasUpdatePermission,
                    NorrorelFilterOperator.LikeDontUse, true);
            }
        }
        else if (domainType.Name == BestmixDomainType.ReportDefinition.Name)
        {
            // ReportDefinition is matched by Name in the outer test. ItemReportProducts filters by
            // DomainType3Name, while the branch below filters by DomainType2Name and also needs
            // the domain type itself to compare equal.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportProducts.Name)
            {
                NorrorelFilter<ListReportDefinition> filterReportsWithIdAndTypeName = new NorrorelFilter<ListReportDefinition>();
                filterReportsWithIdAndTypeName.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainTypeName,
                    NorrorelFilterOperator.LikeDontUse, Entity?.DomainType3Name);
                // The IsOverviewReport condition is true only when the configuration type is
                // OverviewReport, so item reports and overview reports list separate report
                // definitions.
                filterReportsWithIdAndTypeName.AddFilterField(NorrorelBooleanOperator.And, x => x.IsOverviewReport,
                    NorrorelFilterOperator.LikeDontUse, Entity?.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name);

                filter = filterReportsWithIdAndTypeName;
            }
            else if (domainType == BestmixDomainType.ReportDefinition &&
                     (Entity.ConfigurationTypeName == BestmixConfigurationType.ItemReport.Name ||
                      Entity.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name))
            {
                NorrorelFilter<ListReportDefinition> filterReportsWithIdAndTypeName = new NorrorelFilter<ListReportDefinition>();
                filterReportsWithIdAndTypeName.AddFilterField(NorrorelBooleanOperator.And, x => x.DomainTypeName,
                    NorrorelFilterOperator.LikeDontUse, Entity?.DomainType2Name);
                filterReportsWithIdAndTypeName.AddFilterField(NorrorelBooleanOperator.And, x => x.IsOverviewReport,
                    NorrorelFilterOperator.LikeDontUse, Entity?.ConfigurationTypeName == BestmixConfigurationType.OverviewReport.Name);

                filter = filterReportsWithIdAndTypeName;
            }
        }
        else if (domainType == BestmixDomainType.Parameter)
        {
            // Parameters default to the no-table, no-report filter. This is swapped for the
            // unit-system filter when the Entity's domain type is UnitSystem.
            NorrorelFilter<ListParameter> filterParameters = Helpers.ParameterFilterHelper.ParameterFilterNoTableNoReport();

            if (Entity?.DomainTypeName == BestmixDomainType.UnitSystem.Name)
            {
                filterParameters = ParameterFilterHelper.ParameterFilterUnitSystem();
            }

            filter = filterParameters;
        }
        else if (domainType == BestmixDomainType.Customer)
        {
            NorrorelFilter<ListCustomer> customerFilter = new NorrorelFilter<ListCustomer>();
            // Customers, sites and security roles are each filtered the same way, excluding the
            // row whose Id is -1.
            customerFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Id, NorrorelFilterOperator.NotEquals, -1);

            filter = customerFilter;
        }
        else if (domainType == BestmixDomainType.Site)
        {
            NorrorelFilter<ListSite> customerFilter = new NorrorelFilter<ListSite>();
            customerFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Id, NorrorelFilterOperator.NotEquals, -1);

            filter = customerFilter;
        }
        else if (domainType == BestmixDomainType.SecurityRole)
        {
            NorrorelFilter<ListSecurityRole> customerFilter = new NorrorelFilter<ListSecurityRole>();
            customerFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.Id, NorrorelFilterOperator.NotEquals, -1);

            filter = customerFilter;
        }
        else if (domainType == BestmixDomainType.RecipePricelist)
        {
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.BatchProcessingRecipePriceCalculation.Name)
            {
                // Recipe pricelists are restricted to readable ones only for the price-calculation
                // batch; in every other case the filter stays null.
                filter = new NorrorelFilter<ListRecipePricelist>(x => x.HasReadPermission,
                    NorrorelFilterOperator.LikeDontUse, true);
            }
        }

        return filter;
    }

    /// <summary>
    /// Builds the grid context for an entity-id collection and returns it as an already completed
    /// task.
    /// </summary>
    private Task<INorrorelGridContext> CreateGridContext(Expression<Func<IEnumerable>> collectionAsDynamic,
        NorrorelDomainType domainType, NorrorelApiFunction removeFunction, bool addContextMenu, bool addSelectColumn,
        bool hideBlockedBySecurity = false)
    {
        // Without a domain type, an empty grid context is returned, with no context menu and no
        // empty-states setup.
        if (domainType == null)
        {
            return Task.FromResult((INorrorelGridContext)new NorrorelGridContext<IDomainObject>());
        }

        // The collection expression and the domain type's list object type determine which rows
        // the grid shows.
        INorrorelGridContext ctx = CommonGridContexts.CreateGridContextForEntityIdBlobCollection(collectionAsDynamic,
            domainType.ListObjectType);

        if (addContextMenu)
        {
            NorrorelTranslateToken secondGroupToken =
                BestmixToken.Button_RemoveEntities.WithParams(domainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            // ctx is captured by the closure, so SelectedItems is read when the command runs, not
            // when the menu is built.
            ICommand removeCmd = CommandBuilder.CreateAsync(async _ =>
            {
                await EntityIdBlobCollectionHelper.RemoveFromCollection(this, domainType, removeFunction, ctx.SelectedItems);
            });

            // The remove item is enabled through a lambda, so HasAccessUpdate is evaluated each
            // time the item is checked rather than once here.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuItem[]
            {
                new NorrorelMenuButton(secondGroupToken, NorrorelImage.Delete, removeCmd, () => HasAccessUpdate),
            });
        }

        // The flag is set after the optional context menu, on both paths.
        ctx.HideEntitiesBlockedBySecurity = hideBlockedBySecurity;

        bool hasCreatePermission = Permissions.HasPermissionForGivenDomainType(domainType,
            EntityPermission.Create);

        // The empty states include the permission check, fed with whether the user may create
        // entities of this domain type.
        ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesAndPermissionCheck(hasCreatePermission));

        return Task.FromResult((INorrorelGridContext)ctx);
    }
}
