/*
 * Validates a query definition's filter before it is saved. The constructor registers default
 * rules, a synchronization between UserId and IsPublic, and a rule on Filter that runs
 * ValidateFilter. That rule checks three things in order: the filter group tree is complete, no
 * logical operator carries more selected materials than its maximum, and the caller has rights to
 * the selected items. It returns the first failing translate token, or null when all pass. The
 * public checks can also be called on their own, and BeforeValidate lets subscribers see the
 * entity when the base hook runs.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.QueryDefinitions.Helpers;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Label;
using Bestmix.Domain.Dtos.QueryDefinitions.PackagingMaterial;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.ProductCommunication;
using Bestmix.Domain.Dtos.QueryDefinitions.ProductMaster;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Sample;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Validators.QueryDefinitions;

public class QueryDefinitionValidator : Validator<QueryDefinition>
{
    public delegate void BeforeValidateEventHandler(object sender, QueryDefinition entity);

    /// <summary>
    /// Raised synchronously from OnBeforeValidate with the entity being validated; with no
    /// subscribers nothing happens.
    /// </summary>
    public event BeforeValidateEventHandler? BeforeValidate;
    private readonly QueryDefinitionRightsHelper _queryDefinitionRightsHelper;
    
    public QueryDefinitionValidator(ICanExecuteApiFunction canExecuteApiFunction, IListObjectCache listObjectCache, PermissionSet permissions) : base(canExecuteApiFunction)
    {
        // Built from the list object cache and permissions passed in, and used only by
        // ValidateSelectedItemsRights to check rights on the filter's selected items.
        _queryDefinitionRightsHelper = new QueryDefinitionRightsHelper(listObjectCache, permissions);

        AddDefaultRules(true)
            .AddSynchronization(x => x.UserId, x => x.IsPublic);
        AddRule(x => x.Filter, ValidateFilter);
    }

    protected override Task OnBeforeValidate(QueryDefinition entity)
    {
        BeforeValidate?.Invoke(this, entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A null query, filter or filter group is passed on as null, so QueryDefinitionCompleteHelper
    /// decides how that case is judged.
    /// </summary>
    public bool ValidateQueryIsComplete(QueryDefinition query)
    {
        return ValidateFilterGroupIsComplete(query?.Filter?.FilterGroup);
    }

    public List<FilterValidationResult> ValidateMaximumMaterialCount(QueryDefinition query)
    {
        var filterGroup = query?.Filter?.FilterGroup;
        // With no filter group there are no material clauses to count, so an empty list is
        // returned and ValidateFilter passes this step.
        if (filterGroup == null)
        {
            return new List<FilterValidationResult>();
        }

        // Collects the top-level group plus all its descendants, skips groups whose FiltersToUse
        // is null or empty, keeps only multi-select material reference clauses and sums their
        // MaterialIds per logical operator name. For example, two clauses under the same operator
        // with 3 and 4 materials give one result with NumberOfMaterials 7, paired with that
        // operator's maximum from QueryDefinitionFilterHelper.
        return new[] {filterGroup}.Concat(FilterGroupHelper.GetDescendantFilterGroups(filterGroup)).Where(x => x.FiltersToUse.IsNotNullOrEmpty()).SelectMany(x => x.FiltersToUse.OfType<MultiSelectMaterialReferenceFilterClause>()).ToList().GroupBy(x => x.FilterLogicalOperatorName).Select(g => new FilterValidationResult
        {
            FilterLogicalOperatorName = g.Key,
            MaximumNumberOfMaterials = QueryDefinitionFilterHelper.GetMaximumNumberOfMaterialsForLogicalOperatorName(g.Key),
            NumberOfMaterials = g.Sum(x => x.MaterialIds.Count)
        }).ToList();
    }

    public bool ValidateFilterGroupIsComplete(IFilterGroup topLevelFilterGroup)
    {
        return QueryDefinitionCompleteHelper.ValidateFilterGroupIsComplete(topLevelFilterGroup);
    }

    public Task<bool> ValidateSelectedItemsRights(IFilter filter)
    {
        // The rights check needs a domain type, chosen here from the concrete filter group type;
        // UsedInRecipe groups are checked as recipes and ProductCommunication groups as products.
        // A null filter or group passes, and any other group type throws
        // ArgumentOutOfRangeException.
        return filter?.FilterGroup switch
        {
            null => Task.FromResult(true),
            IngredientFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.Ingredient),
            RecipeFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.Recipe),
            UsedInRecipeFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.Recipe),
            RationFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.Ration),
            ProductFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.Product),
            ProductMasterFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.ProductMaster),
            LabelFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.Label),
            SampleFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.Sample),
            ProductCommunicationFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.Product),
            PackagingMaterialFilterGroup => _queryDefinitionRightsHelper.ValidateSelectedItemsRights(filter.FilterGroup, BestmixDomainType.PackagingMaterial),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Returns the token of the first failed check, or null when the filter passes. Completeness is
    /// checked first, so an incomplete query reports only that and is never counted or
    /// rights-checked.
    /// </summary>
    private async Task<TokenWithParameters> ValidateFilter(QueryDefinition queryDefinition)
    {
        if (!ValidateQueryIsComplete(queryDefinition))
        {
            return new TokenWithParameters(BestmixToken.UILabel_TheQueryYouBuiltIsNotComplete);
        }

        var maximumMaterialValidationResults = ValidateMaximumMaterialCount(queryDefinition);
        foreach (var maximumMaterialValidationResult in maximumMaterialValidationResults)
        {
            // Only the first operator over its maximum is reported, with the maximum and the
            // operator's translate token as message parameters; the operator is looked up by its
            // stored name.
            if (!maximumMaterialValidationResult.IsValid)
            {
                var filterLogicalOperator = NorrorelEnum.GetByName<DialogLogicalOperator>(maximumMaterialValidationResult.FilterLogicalOperatorName);

                return new TokenWithParameters(BestmixToken.ErrMsg_CannotSelectMoreThanXMaterials)
                    .WithParameter(maximumMaterialValidationResult.MaximumNumberOfMaterials.ToString())
                    .WithParameter(filterLogicalOperator.TranslateToken);
            }
        }

        // The rights check runs last and is the only awaited step, reached only once structure and
        // material counts are valid.
        if (!await ValidateSelectedItemsRights(queryDefinition.Filter))
        {
            return new TokenWithParameters(BestmixToken.UiLabel_SaveQueryDefinitionFilterEntitiesInsufficientRights);
        }

        return null;
    }
}
