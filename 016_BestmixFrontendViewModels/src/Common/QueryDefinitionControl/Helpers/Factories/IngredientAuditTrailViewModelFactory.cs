/*
 * Builds the filter-clause view models for an ingredient audit-trail query definition, either
 * blank for a new clause or restored from a saved filter clause DTO. CreateClause() sets the
 * selectable properties. The DTO overload starts from that blank clause, matches the clause type
 * and property name to pick an operator-and-value view model, and loads the saved operator and
 * value into it. CreateOperatorAndValue supplies the default editor when a property is picked,
 * using the same string lengths as the restore path. The dialog provider, list object cache and
 * permissions are handed to the view models created here.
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
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

public class IngredientAuditTrailViewModelFactory : IViewModelFactory
{
    private IDialogProvider _dialogProvider;
    private readonly IListObjectCache _listObjectCache;
    private readonly PermissionSet _permissions;
    /// <summary>
    /// Called on each CreateClause, so the customer-specific filter name is read when a clause is
    /// created, not when the factory is built.
    /// </summary>
    private readonly Func<string> _ingredientCustomerSpecificFilterName;

    public IngredientAuditTrailViewModelFactory(IDialogProvider dialogProvider, IListObjectCache listObjectCache, PermissionSet permissions, Func<string> ingredientCustomerSpecificFilterName)
    {
        _dialogProvider = dialogProvider;
        _listObjectCache = listObjectCache;
        _permissions = permissions;
        _ingredientCustomerSpecificFilterName = ingredientCustomerSpecificFilterName;
    }

    /// <summary>
    /// Offers six properties: three string, two foreign-key and availability. When the current
    /// filter name equals the General filter's name, the Customer property is hidden on the new
    /// clause.
    /// </summary>
    public FilterClauseViewModel CreateClause()
    {
        var ingredientCustomerSpecificFilterName = _ingredientCustomerSpecificFilterName();
        var clauseViewModel = new FilterClauseViewModel([
            IngredientStringProperty.Code,
            IngredientStringProperty.Description,
            IngredientStringProperty.ExtendedDescription,
            IngredientForeignKeyProperty.Folder,
            IngredientForeignKeyProperty.Customer,
            IngredientProductionProperty.Availability
        ]);

        if (ingredientCustomerSpecificFilterName == IngredientCustomerSpecificFilter.General.Name)
        {
            clauseViewModel.HideProperty(IngredientForeignKeyProperty.Customer);
        }

        return clauseViewModel;
    }

    public Task<FilterClauseViewModel> CreateClause(IFilterClause clause)
    {
        // The blank clause is built first, so the filter-name delegate runs even when clause is
        // null.
        var viewModel = CreateClause();

        switch (clause)
        {
            // A null clause returns null itself, not a Task wrapping null.
            case null:
                return null;
            case StringFilter stringFilter:
                {
                    // The property is looked up by name before the length switch. Code gets a
                    // 20-character limit with trimming, Description gets 100 and
                    // ExtendedDescription 200, and any other string property name throws
                    // NotImplementedException. The saved operator name and value are then copied
                    // onto the editor.
                    var sf=NorrorelEnum.GetByName<IngredientStringProperty>(stringFilter.PropertyName);
                    var operatorAndValueViewModel = stringFilter.PropertyName switch
                    {
                        nameof(ListIngredient.Code) => CreateStringOperatorAndValue(20, true),
                        nameof(ListIngredient.Description) => CreateStringOperatorAndValue(100),
                        nameof(ListIngredient.ExtendedDescription) => CreateStringOperatorAndValue(200),
                        _ => throw new NotImplementedException()
                    };
                    
                    operatorAndValueViewModel.Operator = NorrorelEnum.GetByName<StringFilterOperator>(stringFilter.OperatorName);
                    operatorAndValueViewModel.Value = stringFilter.Value;

                    viewModel.Property = sf;
                    viewModel.OperatorAndValue = operatorAndValueViewModel;
                    break;
                }
            // The when guards route Folder ids to ListFolder and Customer ids to ListCustomer. A
            // ForeignKeyFilter for any other property matches neither guard and falls to the
            // default throw. A Customer clause is still restored and assigned when CreateClause
            // hid that property.
            case ForeignKeyFilter foreignKeyFilter when foreignKeyFilter.PropertyName == nameof(ListIngredient.Folder):
                {
                    var sf=NorrorelEnum.GetByName<IngredientForeignKeyProperty>(foreignKeyFilter.PropertyName);
                    var operatorAndValueViewModel = CreateForeignKeyOperatorAndValue<ListFolder>(foreignKeyFilter.OperatorName, foreignKeyFilter.Value);
                    
                    viewModel.Property = sf;
                    viewModel.OperatorAndValue = operatorAndValueViewModel;
                    break;
                }
            case ForeignKeyFilter foreignKeyFilter when foreignKeyFilter.PropertyName == nameof(ListIngredient.Customer):
                {
                    var sf=NorrorelEnum.GetByName<IngredientForeignKeyProperty>(foreignKeyFilter.PropertyName);
                    var operatorAndValueViewModel = CreateForeignKeyOperatorAndValue<ListCustomer>(foreignKeyFilter.OperatorName, foreignKeyFilter.Value);
                    
                    viewModel.Property = sf;
                    viewModel.OperatorAndValue = operatorAndValueViewModel;
                    break;
                }
            case IngredientAvailabilityFilter availabilityFilter:
                {
                    var operatorAndValueViewModel = CreateIngredientAvailabilityOperatorAndValueViewModel();
                    operatorAndValueViewModel.Operator = NorrorelEnum.GetByName<IngredientAvailabilityFilterOperator>(availabilityFilter.OperatorName);
                    // The saved query type picks the value factory: All goes to CreateAllSelected
                    // and EntityIds to CreateSomeSelected. Each receives the saved site ids, the
                    // logical operator name, the cache and the permissions, and any other query
                    // type name throws.
                    operatorAndValueViewModel.Value = availabilityFilter.IngredientAvailabilityQueryTypeName switch
                    {
                        nameof(EntitiesSelectedQueryType.All) => IngredientAvailabilityValueViewModel.CreateAllSelected(availabilityFilter.Value.SiteIds, _listObjectCache, availabilityFilter.Value.FilterLogicalOperatorName, _permissions),
                        nameof(EntitiesSelectedQueryType.EntityIds) => IngredientAvailabilityValueViewModel.CreateSomeSelected(availabilityFilter.Value.SiteIds, _listObjectCache, availabilityFilter.Value.FilterLogicalOperatorName, _permissions),
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    viewModel.Property = IngredientProductionProperty.Availability;
                    viewModel.OperatorAndValue = operatorAndValueViewModel;
                    break;
                }
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Every step above is synchronous, so the result is wrapped in a completed task.
        return Task.FromResult(viewModel);
    }

    /// <summary>
    /// Awaiting the completed task only lets the method be async; no work is deferred. Matching
    /// goes by property type, then by name, so a known type with an unexpected name throws, as does
    /// an unknown type, while a null property yields null. For example, ExtendedDescription gives
    /// an untrimmed string editor limited to 200 characters.
    /// </summary>
    public async Task<IOperatorAndValueViewModel> CreateOperatorAndValue(NorrorelEnum clauseProperty)
    {
        await Task.CompletedTask;
        return clauseProperty switch
        {
            IngredientStringProperty clause =>
                clause.Name switch
                {
                    nameof(ListIngredient.Code) => CreateStringOperatorAndValue(20, true),
                    nameof(ListIngredient.Description) => CreateStringOperatorAndValue(100),
                    nameof(ListIngredient.ExtendedDescription) => CreateStringOperatorAndValue(200),
                    _ => throw new ArgumentOutOfRangeException()
                },
            IngredientForeignKeyProperty clause =>
                clause.Name switch
                {
                    nameof(ListIngredient.Folder) => CreateDefaultForeignKeyOperatorAndValue<ListFolder>(),
                    nameof(ListIngredient.Customer) => CreateDefaultForeignKeyOperatorAndValue<ListCustomer>(),
                    _ => throw new ArgumentOutOfRangeException()
                },
            IngredientProductionProperty clause =>
                clause.Name switch
                {
                    nameof(IngredientProductionProperty.Availability) => CreateIngredientAvailabilityOperatorAndValueViewModel(),
                    _ => throw new ArgumentOutOfRangeException()
                },
            null => null,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    public IViewModelToDtoMapper CreateViewModelToDtoMapper()
    {
        return new IngredientViewModelToDtoMapper();
    }

    /// <summary>
    /// doTrim defaults to false, so only the Code editor asks for trimming.
    /// </summary>
    private StringOperatorAndValueViewModel CreateStringOperatorAndValue(int maxLength, bool doTrim = false)
    {
        return new StringOperatorAndValueViewModel(maxLength, doTrim);
    }

    /// <summary>
    /// A new foreign-key clause starts with the IsIn operator and no selected entities. TList fixes
    /// which list object type the editor selects from, and the query definition type is always
    /// IngredientQueryDefinition.
    /// </summary>
    private ForeignKeyOperatorAndValueViewModel CreateDefaultForeignKeyOperatorAndValue<TList>() where TList : class, IListObject
    {
        var operatorName = ForeignKeyFilterOperator.IsIn;
        return new ForeignKeyOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions, typeof(TList), operatorName, null, BestmixQueryDefinitionType.IngredientQueryDefinition, null);
    }

    private ForeignKeyOperatorAndValueViewModel CreateForeignKeyOperatorAndValue<TList>(string operatorName, IEnumerable<int> selectedIds) where TList : class, IListObject
    {
        // Resolves the saved operator by name and turns the saved ids into list objects through
        // the cache, so the editor receives entities rather than raw ids.
        var @operator=NorrorelEnum.GetByName<ForeignKeyFilterOperator>(operatorName);
        var selectedEntities = _listObjectCache.Get<TList>(selectedIds);

        return new ForeignKeyOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions, typeof(TList), @operator, selectedEntities, BestmixQueryDefinitionType.IngredientQueryDefinition, null);
    }

    private IngredientAvailabilityOperatorAndValueViewModel CreateIngredientAvailabilityOperatorAndValueViewModel()
    {
        // Built with no operator or value; the restore path sets both afterwards.
        return new IngredientAvailabilityOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions);
    }
}
