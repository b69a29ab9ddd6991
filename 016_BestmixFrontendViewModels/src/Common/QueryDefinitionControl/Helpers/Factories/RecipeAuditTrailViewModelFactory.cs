/*
 * Supplies the filter clause editors for recipe audit trail queries over six recipe properties.
 * Three are text properties (code, description, extended description) and three are lookup
 * properties (folder, site, animal type). CreateClause() gives a blank clause that offers those
 * properties, and the overload rebuilds an editor from a stored filter. CreateOperatorAndValue
 * builds a fresh editor when the user picks a property. The same length limits and list types
 * appear in both switches. The dialog provider, list object cache and permission set are only
 * forwarded to the lookup editors.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

public class RecipeAuditTrailViewModelFactory : IViewModelFactory
{
    private readonly IDialogProvider _dialogProvider;
    private readonly IListObjectCache _listObjectCache;
    private readonly PermissionSet _permissions;

    public RecipeAuditTrailViewModelFactory(IDialogProvider dialogProvider, IListObjectCache listObjectCache, PermissionSet permissions)
    {
        _dialogProvider = dialogProvider;
        _listObjectCache = listObjectCache;
        _permissions = permissions;
    }

    public FilterClauseViewModel CreateClause()
    {
        // This list decides which properties the user can choose in a clause. A property added
        // here also needs an arm in CreateOperatorAndValue, whose fallback throws.
        List<NorrorelEnum> availableClauseProperties =
        [
            RecipeProperty.Code,
            RecipeProperty.Description,
            RecipeProperty.ExtendedDescription,
            RecipeProperty.Folder,
            RecipeProperty.Site,
            RecipeProperty.AnimalType
        ];
        return new FilterClauseViewModel(availableClauseProperties);
    }

    /// <summary>
    /// Restores a saved filter into an editor and returns an already completed task, since nothing
    /// here awaits. A clause of an unmatched type, or a foreign key filter on a property other than
    /// folder, site or animal type, comes back as the blank clause from CreateClause(). A null
    /// clause yields a null result.
    /// </summary>
    public Task<FilterClauseViewModel> CreateClause(IFilterClause clause)
    {
        FilterClauseViewModel clauseViewModel = CreateClause();
        switch (clause)
        {
            case StringFilter stringFilter:
            {
                // For example, a stored filter on Code gives an editor limited to 20 characters
                // that trims input, and its stored operator and value are then copied onto it. The
                // switch's fallback throws NotImplementedException for any name other than the
                // three text properties.
                RecipeProperty parentFormulaProperty = NorrorelEnum.GetByName<RecipeProperty>(stringFilter.PropertyName);
                StringOperatorAndValueViewModel stringOption = stringFilter.PropertyName switch
                {
                    nameof(RecipeProperty.Code) => CreateStringOperatorAndValue(20, true),
                    nameof(RecipeProperty.Description) => CreateStringOperatorAndValue(100),
                    nameof(RecipeProperty.ExtendedDescription) => CreateStringOperatorAndValue(200),
                    _ => throw new NotImplementedException()
                };
                stringOption.Operator = NorrorelEnum.GetByName<StringFilterOperator>(stringFilter.OperatorName);
                stringOption.Value = stringFilter.Value;
                clauseViewModel.Property = parentFormulaProperty;
                clauseViewModel.OperatorAndValue = stringOption;
                break;
            }
            case ForeignKeyFilter forFilter:
            {
                // The three lookup arms differ only in the list object type, which picks the
                // cached list the stored ids are resolved against. The operator name and id list
                // are restored the same way in each arm.
                switch (forFilter.PropertyName)
                {
                    case nameof(RecipeProperty.Folder):
                    {
                        RecipeProperty prop = NorrorelEnum.GetByName<RecipeProperty>(forFilter.PropertyName);
                        ForeignKeyOperatorAndValueViewModel option =
                            CreateForeignKeyOperatorAndValue<ListFolder>(forFilter.OperatorName, forFilter.Value);
                        clauseViewModel.Property = prop;
                        clauseViewModel.OperatorAndValue = option;
                        break;
                    }
                    case nameof(RecipeProperty.Site):
                    {
                        ForeignKeyFilter foreignKeyFilter = forFilter;
                        RecipeProperty prop = NorrorelEnum.GetByName<RecipeProperty>(foreignKeyFilter.PropertyName);
                        ForeignKeyOperatorAndValueViewModel option =
                            CreateForeignKeyOperatorAndValue<ListSite>(foreignKeyFilter.OperatorName, foreignKeyFilter.Value);
                        clauseViewModel.Property = prop;
                        clauseViewModel.OperatorAndValue = option;
                        break;
                    }
                    case nameof(RecipeProperty.AnimalType):
                    {
                        ForeignKeyFilter foreignKeyFilter = forFilter;
                        RecipeProperty prop = NorrorelEnum.GetByName<RecipeProperty>(foreignKeyFilter.PropertyName);
                        ForeignKeyOperatorAndValueViewModel option =
                            CreateForeignKeyOperatorAndValue<ListAnimalType>(foreignKeyFilter.OperatorName, foreignKeyFilter.Value);
                        clauseViewModel.Property = prop;
                        clauseViewModel.OperatorAndValue = option;
                        break;
                    }
                }
                break;
            }
            case null:
                return Task.FromResult<FilterClauseViewModel>(null);
        }
        return Task.FromResult(clauseViewModel);
    }

    public async Task<IOperatorAndValueViewModel> CreateOperatorAndValue(NorrorelEnum clauseProperty)
    {
        // Awaiting an already completed task satisfies the async signature without yielding, so
        // the switch below runs synchronously.
        await Task.CompletedTask;
        // Only RecipeProperty values are accepted. Any other enum type, or a recipe property
        // without an arm, throws ArgumentOutOfRangeException, and null yields no editor.
        IOperatorAndValueViewModel operatorAndValue = clauseProperty switch
        {
            RecipeProperty { } recipeProperty => recipeProperty.Name switch
            {
                nameof(RecipeProperty.Code) => CreateStringOperatorAndValue(20, true),
                nameof(RecipeProperty.Description) => CreateStringOperatorAndValue(100),
                nameof(RecipeProperty.ExtendedDescription) => CreateStringOperatorAndValue(200),
                nameof(RecipeProperty.Folder) =>
                    CreateDefaultForeignKeyOperatorAndValue<ListFolder>(),
                nameof(RecipeProperty.Site) =>
                    CreateDefaultForeignKeyOperatorAndValue<ListSite>(),
                nameof(RecipeProperty.AnimalType) =>
                    CreateDefaultForeignKeyOperatorAndValue<ListAnimalType>(),
                _ => throw new ArgumentOutOfRangeException(),
            },
            null => null,
            _ => throw new ArgumentOutOfRangeException(),
        };

        return operatorAndValue;
    }

    public IViewModelToDtoMapper CreateViewModelToDtoMapper() => new RecipeViewModelToDtoMapper();

    StringOperatorAndValueViewModel CreateStringOperatorAndValue(int maxLength, bool doTrim = false) =>
        new(maxLength, doTrim);

    /// <summary>
    /// A new lookup editor starts with the IsIn operator and no selection (a null list) and is
    /// tagged as a recipe query definition.
    /// </summary>
    ForeignKeyOperatorAndValueViewModel CreateDefaultForeignKeyOperatorAndValue<TList>() where TList : class, IListObject
    {
        ForeignKeyFilterOperator defaultOperator = ForeignKeyFilterOperator.IsIn;

        return new ForeignKeyOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions,
            typeof(TList), defaultOperator,
            null, BestmixQueryDefinitionType.RecipeQueryDefinition);
    }

    /// <summary>
    /// Resolves the stored ids to list objects through the cache and the operator name to its enum
    /// value. It then builds the same editor as the default one, but with that operator and
    /// selection.
    /// </summary>
    ForeignKeyOperatorAndValueViewModel CreateForeignKeyOperatorAndValue<TList>(
        string operatorName, IEnumerable<int> selectedIds) where TList : class, IListObject
    {
        IEnumerable<TList> availableObjects = _listObjectCache.Get<TList>();
        List<TList> selectedObjects = _listObjectCache.Get<TList>(selectedIds);
        ForeignKeyFilterOperator foreignKeyFilterOperator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(operatorName);

        return new ForeignKeyOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions,
            typeof(TList), foreignKeyFilterOperator,
            selectedObjects, BestmixQueryDefinitionType.RecipeQueryDefinition);
    }
}
