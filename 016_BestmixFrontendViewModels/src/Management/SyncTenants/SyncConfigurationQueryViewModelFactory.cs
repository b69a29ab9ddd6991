/*
 * Wraps the general query view-model factory for sync-configuration query definitions. It builds
 * status and folder filter clauses itself and passes every other clause, property and the DTO
 * mapper to the inner factory. The table group stored by SetTableContext is read each time a
 * status or folder operator-and-value is built, so it should be set before those clauses are
 * created. Statuses are then narrowed to that table's domain type. The owner view model supplies
 * the list-object cache, dialog provider and permissions used by the built views.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BfIQueryFolderClause = Bestmix.Domain.Dtos.QueryDefinitions.Shared.ForeignKeyFilter;
using BfIQueryStatusClause = Bestmix.Domain.Dtos.QueryDefinitions.Shared.StatusFilter;

namespace Bestmix.Frontend.ViewModels.Management.SyncTenants;

public class SyncConfigurationQueryViewModelFactory : IViewModelFactory
{
    private readonly QueryViewModelFactory _innerFactory;
    private readonly ViewModelBase _owner;
    /// <summary>
    /// Null until SetTableContext is called. A null or blank value resolves to no domain type, so
    /// selected statuses are then not filtered by domain.
    /// </summary>
    private string _currentTableGroup;

    private SyncConfigurationQueryViewModelFactory(QueryViewModelFactory innerFactory, ViewModelBase owner)
    {
        _innerFactory = innerFactory;
        _owner = owner;
    }

    /// <summary>
    /// The constructor is private, so instances come only through this method. It awaits the
    /// asynchronous creation of the inner factory, which is fixed to the sync-configuration query
    /// definition type.
    /// </summary>
    public static async Task<SyncConfigurationQueryViewModelFactory> CreateInstance(ViewModelBase viewModelBase)
    {
        var factory = await QueryViewModelFactory.CreateInstance(
            viewModelBase,
            () => false,
            BestmixQueryDefinitionType.SyncConfigurationQueryDefinition,
            false,
            false);

        return new SyncConfigurationQueryViewModelFactory(factory, viewModelBase);
    }

    public void SetTableContext(string tableGroup)
    {
        _currentTableGroup = tableGroup;
    }

    public FilterClauseViewModel CreateClause()
    {
        return _innerFactory.CreateClause();
    }

    /// <summary>
    /// Dispatches on the runtime filter type. Status and folder filters get foreign-key operator
    /// views built here, and any other clause goes to the inner factory.
    /// </summary>
    public async Task<FilterClauseViewModel> CreateClause(IFilterClause clause)
    {
        switch (clause)
        {
            case BfIQueryStatusClause statusFilter:
                return await CreateStatusClause(statusFilter);
            case BfIQueryFolderClause folderFilter:
                return CreateFolderClause(folderFilter);
            default:
                return await _innerFactory.CreateClause(clause);
        }
    }

    public Task<IOperatorAndValueViewModel> CreateOperatorAndValue(NorrorelEnum clauseProperty)
    {
        // Matched by enum name. A null property fails both checks and reaches the inner factory.
        // For status or folder, the result uses IsIn with nothing selected.
        if (clauseProperty?.Name == "Status") return Task.FromResult<IOperatorAndValueViewModel>(CreateOperatorAndValue<ListStatus>());
        if (clauseProperty?.Name == "Folder") return Task.FromResult<IOperatorAndValueViewModel>(CreateOperatorAndValue<ListFolder>());
        return _innerFactory.CreateOperatorAndValue(clauseProperty);
    }

    public IViewModelToDtoMapper CreateViewModelToDtoMapper()
    {
        return _innerFactory.CreateViewModelToDtoMapper();
    }

    private async Task<FilterClauseViewModel> CreateStatusClause(BfIQueryStatusClause statusFilter)
    {
        var result = _innerFactory.CreateClause();
        result.Property = QueryProperty.Status;
        result.OperatorAndValue = CreateOperatorAndValue<ListStatus>(statusFilter?.OperatorName, statusFilter?.StatusIds);
        return await Task.FromResult(result);
    }

    private FilterClauseViewModel CreateFolderClause(BfIQueryFolderClause folderFilter)
    {
        var result = _innerFactory.CreateClause();
        result.Property = QueryProperty.Folder;
        // The folder filter's Value supplies the selected id list.
        result.OperatorAndValue = CreateOperatorAndValue<ListFolder>(folderFilter?.OperatorName, folderFilter?.Value);
        return result;
    }

    private ForeignKeyOperatorAndValueViewModel CreateOperatorAndValue<TList>(string operatorName = null, IEnumerable<int> selectedIds = null)
        where TList : ListObject, new()
    {
        // A null or blank operator name, or a name the lookup returns null for, falls back to
        // IsIn.
        var op = !string.IsNullOrWhiteSpace(operatorName)
            ? NorrorelEnum.GetByName<ForeignKeyFilterOperator>(operatorName) ?? ForeignKeyFilterOperator.IsIn
            : ForeignKeyFilterOperator.IsIn;

        // Resolved on every call from the current table group, so changing the context affects
        // only views built afterwards.
        var domainType = ResolveDomainTypeForTable(_currentTableGroup);
        // Ids are materialised once. With none, the cache is not queried and the selection is
        // empty.
        var ids = selectedIds?.ToList() ?? [];
        var selectedItems = ids.Any()
            ? _owner.ApiClient.ListObjectCache.Get<TList>(ids)
            : Enumerable.Empty<TList>();

        IEnumerable<IListObject> candidateItems = null;
        // Only statuses are checked against the domain type. For example, if ids [3, 5] are
        // selected and only status 3 is for the resolved domain type, the candidates hold just 3.
        // Null cache entries are dropped in both branches.
        if (typeof(TList) == typeof(ListStatus))
        {
            candidateItems = selectedItems
                .Cast<ListStatus>()
                .Where(x => x != null && (domainType == null || x.ForDomainTypeName == domainType.Name))
                .Cast<IListObject>();
        }
        else
        {
            candidateItems = selectedItems
                .Where(x => x != null)
                .Cast<IListObject>();
        }

        return new ForeignKeyOperatorAndValueViewModel(
            _owner.DialogProvider,
            _owner.ApiClient.ListObjectCache,
            _owner.Permissions,
            typeof(TList),
            op,
            candidateItems,
            BestmixQueryDefinitionType.SyncConfigurationQueryDefinition,
            domainType);
    }

    private static NorrorelDomainType ResolveDomainTypeForTable(string tableGroup)
    {
        // A group of " X " is trimmed and looked up as "X". Null or blank input returns null
        // without a lookup.
        var normalizedTableGroup = tableGroup?.Trim();
        return string.IsNullOrWhiteSpace(normalizedTableGroup)
            ? null
            : NorrorelDomainType.GetByName(normalizedTableGroup);
    }
}
