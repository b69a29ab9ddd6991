/*
 * Converts sync-configuration filters between the query-editor view models and the stored Filter,
 * Condition and Value model, in both directions. On the way to storage, GetMappedConditions
 * flattens the editor's clauses into conditions that hold plain codes. On the way back,
 * CreateClauseFromCondition rebuilds clauses from those codes, looking up status and folder ids in
 * the ApiClient list-object cache. CreateFiltersForQueryDefinition maps stored "In"/"Not in"
 * operators to editor operator names, and CreateFiltersForPlugin cleans and merges filters by
 * table and operator before mapping editor names back. The only outside state is the
 * application-wide ApiClient, read again on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs.SyncTenants;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using Bestmix.Frontend.ViewModels.Management.SyncTenants;

namespace Bestmix.Frontend.ViewModels.Helpers.SyncTenants;

/// <summary>
/// Converteix els filtres de sincronitzacio entre el ViewModel de l'editor de consultes i el model persistit.
/// El model desa noms de taula i codis; els identificadors d'estats i carpetes es resolen a partir de la
/// cache de l'ApiClient.
/// </summary>
public static class SyncConfigurationFilterJsonMapper
{
    /// <summary>
    /// Resolved through the current application on every read, so the cache consulted is the one in
    /// place at call time; only ResolveEntityIdsFromCodes uses it.
    /// </summary>
    private static INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

    /// <summary>
    /// Clona els filtres i tradueix els operadors al format de QueryDefinition.
    /// </summary>
    public static List<Filter> CreateFiltersForQueryDefinition(List<Filter> filters)
    {
        if (filters == null)
        {
            // A null input yields a new empty list rather than null, so callers can iterate the
            // result directly.
            return [];
        }

        // The operator rewrite below changes Value objects in place, and it runs on the result of
        // Clone rather than on the argument.
        filters = filters.Clone();
        ApplyQueryDefinitionOperator(filters);
        return filters;
    }

    private static void ApplyQueryDefinitionOperator(List<Filter> filters)
    {
        // Visits every Value of every Condition and overwrites its Operator; filters or conditions
        // with nothing in them are simply skipped.
        filters
            .SelectMany(f => f.Conditions)
            .SelectMany(c => c.Values)
            .ForEach(MapQueryOperator);
    }

    /// <summary>
    /// Example: ("In", "Alphanumeric") becomes "EqualsString", while ("In", "Date") stays "In",
    /// because any pair not listed keeps its operator. For these four pairs it is the inverse of
    /// MapPluginOperator.
    /// </summary>
    private static void MapQueryOperator(Value value)
    {
        // Mapping minim per StringFilter i ForeignKeyFilter del QueryDefinition frontal.
        value.Operator = (value.Operator, value.FieldType) switch
        {
            ("In", "Alphanumeric") => "EqualsString",
            ("Not in", "Alphanumeric") => "DoesNotEqual",
            ("In", "SelectFromList") => "IsIn",
            ("Not in", "SelectFromList") => "IsNotIn",
            _ => value.Operator
        };
    }

    /// <summary>
    /// Divideix els valors de les condicions de la taula propia en un valor per fila.
    /// </summary>
    public static List<Filter> SplitFilterValues(List<Filter> filters)
    {
        // Unlike CreateFiltersForQueryDefinition, this changes and returns the list it receives,
        // without cloning.
        if (filters == null || !filters.Any())
        {
            return [];
        }

        foreach (var filter in filters)
        {
            // Only conditions on the filter's own table are split. Conditions on Status or Folder
            // keep their multi-code values, which CreateClauseFromCondition turns into a single
            // clause.
            foreach (var condition in filter.Conditions.Where(c => c.Table == filter.Table))
            {
                // Values sharing Column, Operator and FieldType are pooled first, then emitted one
                // per text value. Example: {Code, "In", "Alphanumeric", ["A","B"]} becomes two
                // Values holding ["A"] and ["B"]. Duplicates are kept because nothing
                // deduplicates.
                condition.Values = condition.Values
                    .GroupBy(v => (v.Column, v.Operator, v.FieldType))
                    .SelectMany(g => g
                        .SelectMany(v => v.TextValues)
                        .Select(tv => new Value
                        {
                            Column = g.Key.Column,
                            Operator = g.Key.Operator,
                            FieldType = g.Key.FieldType,
                            TextValues = [tv]
                        }))
                    .ToList();
            }
        }

        return filters;
    }

    /// <summary>
    /// Converteix el FilterGroup en un Filter persistible amb codis plans.
    /// </summary>
    public static Filter CreateFilterConfiguration(string tableName, SyncConfigurationFilterQueryDefinitionViewModel queryViewModel)
    {
        // Clauses with no usable value are dropped, so the Filter returned can have an empty
        // Conditions list.
        var conditions = GetMappedConditions(tableName, queryViewModel.FilterGroup);

        return new Filter
        {
            Table = tableName,
            Conditions = conditions
        };
    }

    /// <summary>
    /// Detecta codis duplicats dins de les condicions d'una mateixa taula.
    /// </summary>
    public static bool HasFilterDuplicateConditions(string tableName, SyncConfigurationFilterQueryDefinitionViewModel queryViewModel)
    {
        // The mapping is the same one CreateFilterConfiguration uses, so the codes checked are
        // exactly those that would be saved.
        var filters = GetMappedConditions(tableName, queryViewModel.FilterGroup);

        // Grouping is by each condition's resolved Table, so a code counts as a duplicate only
        // within one table. The same code under the own table and under Status is not reported.
        foreach (var filter in filters.GroupBy(x => x.Table))
        {
            var values = filter.SelectMany(x => x.Values.SelectMany(y => y.TextValues)).ToList();
            var detected = new HashSet<string>();

            // HashSet.Add returns false on a repeat, and Any stops there. Example: ["A","B","A"]
            // returns true at the third item.
            if (values.Any(x => !detected.Add(x)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Crea un FilterGroup a partir d'un Filter de la configuracio de sincronitzacio.
    /// </summary>
    public static async Task<FilterGroupViewModel> CreateFilterGroupViewModel(Filter filter, IViewModelFactory viewModelFactory)
    {
        // The rebuilt clauses are joined with Or. This fits own-table codes being split into one
        // clause each, since a record then matches if any code matches.
        var filterGroup = new FilterGroupViewModel { Operator = FilterLogicalOperator.Or };

        if (filter.Conditions.Any())
        {
            foreach (var condition in filter.Conditions)
            {
                // Each condition can yield zero, one or several clauses. Conditions are awaited
                // one after another, so the clause order follows the stored order.
                foreach (var clauseVm in await CreateClauseFromCondition(condition, filter.Table, viewModelFactory))
                {
                    filterGroup.Add(clauseVm);
                }
            }
        }

        return filterGroup;
    }

    private static List<Condition> GetMappedConditions(string tableName, FilterGroupViewModel filterGroup)
    {
        // Only leaf clauses are collected, because the stored model has no nested groups; logical
        // operators of inner groups are not carried over.
        return filterGroup
            .GetDescendantFilterClauses()
            .Select(x => MapClauseToCondition(x, tableName))
            .Where(x => x != null)
            .ToList();
    }

    private static Condition MapClauseToCondition(FilterClauseViewModel clause, string tableName)
    {
        var values = MapClauseValues(clause);

        if (!values.Any())
        {
            // Null marks a clause with nothing to store, and GetMappedConditions filters these
            // out.
            return null;
        }

        return new Condition
        {
            Table = ResolveConditionTableName(clause.Property.Name, tableName),
            Values = values
        };
    }

    private static List<Value> MapClauseValues(FilterClauseViewModel clause)
    {
        switch (clause.OperatorAndValue)
        {
            case StringOperatorAndValueViewModel stringValue:
                // Trimming before the blank check means a value made only of spaces is dropped
                // rather than stored.
                var normalizedTextValue = stringValue.Value.Trim();
                if (string.IsNullOrWhiteSpace(normalizedTextValue))
                {
                    return [];
                }

                return
                [
                    new Value
                    {
                        // The Column is always Code because stored values are codes; which
                        // property was filtered is carried by the condition's Table instead.
                        Column = QueryProperty.Code.Name,
                        Operator = stringValue.Operator?.Name,
                        FieldType = "Alphanumeric",
                        TextValues = [normalizedTextValue]
                    }
                ];

            case ForeignKeyOperatorAndValueViewModel urlValue:
                // Selected entities are stored as codes and deduplicated. An empty selection still
                // produces one Value with no text values, so MapClauseToCondition keeps that
                // condition.
                var codeValuesInList = urlValue.Value.SelectedEntities.ToList();
                return
                [
                    new Value
                    {
                        Column = QueryProperty.Code.Name,
                        Operator = urlValue.Operator.Name,
                        FieldType = "SelectFromList",
                        TextValues = codeValuesInList.Select(GetEntityCode).Distinct().ToList()
                    }
                ];

            case SelectionOperatorAndValueViewModel collectionValue:
                var codeValuesInCollection = collectionValue.Value.SelectedEntities.ToList();
                return
                [
                    new Value
                    {
                        Column = QueryProperty.Code.Name,
                        Operator = collectionValue.Operator?.Name,
                        FieldType = "SelectFromList",
                        TextValues = codeValuesInCollection.Select(GetEntityCode).Distinct().ToList()
                    }
                ];

            // Other operator-and-value kinds produce no Value, so their clauses are not persisted.
            default:
                return [];
        }
    }

    private static async Task<List<FilterClauseViewModel>> CreateClauseFromCondition(Condition condition, string filterTable, IViewModelFactory viewModelFactory)
    {
        var clauses = new List<FilterClauseViewModel>();
        // Collects codes from all Values of the condition; the set drops repeats before clauses
        // are built.
        var selected = condition.Values.SelectMany(x => x.TextValues).ToHashSet();

        if (!selected.Any())
        {
            return clauses;
        }

        // The first Value's operator is applied to the whole condition.
        var operatorName = condition.Values.Select(x => x.Operator).FirstOrDefault();

        // Own-table conditions become one Code StringFilter clause per code, so {"A","B"} gives
        // two clauses. Conditions on other tables go through id resolution instead.
        if (filterTable == condition.Table)
        {
            foreach (var selectedValue in selected)
            {
                var selectionFilter = new StringFilter
                {
                    PropertyName = QueryProperty.Code.Name,
                    OperatorName = SyncConfigurationFilterOperatorMapper.NormalizeStringOperator(operatorName),
                    Value = selectedValue
                };

                var selectionClause = await viewModelFactory.CreateClause(selectionFilter);
                clauses.Add(selectionClause);
            }

            return clauses;
        }

        // Codes with no matching cache entry are left out, and if none resolve, no clause is
        // rebuilt.
        var codeValuesInList = ResolveEntityIdsFromCodes(filterTable, condition.Table, selected);

        if (!codeValuesInList.Any())
        {
            return clauses;
        }

        // Status codes become a single clause carrying every resolved id, joined with Or.
        if (condition.Table == QueryProperty.Status.Name)
        {
            var statusFilter = new StatusFilter
            {
                OperatorName = SyncConfigurationFilterOperatorMapper.NormalizeForeignKeyOperator(operatorName),
                FilterLogicalOperatorName = FilterLogicalOperator.Or.Name,
                StatusIds = codeValuesInList
            };

            var statusClause = await viewModelFactory.CreateClause(statusFilter);
            clauses.Add(statusClause);
            return clauses;
        }

        // Folder is the only other table handled, so any other table yields no clause.
        if (condition.Table == QueryProperty.Folder.Name)
        {
            var folderFilter = new ForeignKeyFilter
            {
                PropertyName = condition.Table,
                OperatorName = SyncConfigurationFilterOperatorMapper.NormalizeForeignKeyOperator(operatorName),
                Value = codeValuesInList
            };

            var folderClause = await viewModelFactory.CreateClause(folderFilter);
            clauses.Add(folderClause);
        }

        return clauses;
    }

    /// <summary>
    /// Clauses on Code belong to the filter's own table. Any other property name, such as Status or
    /// Folder, becomes the condition's Table, which CreateClauseFromCondition later tests to pick
    /// the clause type.
    /// </summary>
    private static string ResolveConditionTableName(string clausePropertyName, string tableName)
    {
        if (clausePropertyName == QueryProperty.Code.Name)
        {
            return tableName;
        }

        return clausePropertyName;
    }

    /// <summary>
    /// Entities without IHasCode fall back to DisplayValue. ResolveIds matches only IHasCode
    /// entries, so such stored text cannot resolve back to an id.
    /// </summary>
    private static string GetEntityCode(IListObject entity)
    {
        if (entity is IHasCode hasCode)
        {
            return hasCode.Code;
        }

        return entity.DisplayValue;
    }

    /// <summary>
    /// The flow is property name, then list-object type, then cached entries scoped to the filter's
    /// table, then ids whose code is in the set. Any missing step returns an empty list.
    /// </summary>
    private static List<int> ResolveEntityIdsFromCodes(string filterTable, string conditionTable, IEnumerable<string> codes)
    {
        var resolved = new List<int>();
        var listObjectType = ResolveListObjectTypeForProperty(conditionTable);

        if (listObjectType == null)
        {
            return resolved;
        }

        // Despite its name, this variable holds folder entries too when the condition is on
        // Folder.
        var statuses = ApiClient.ListObjectCache.Get(listObjectType);

        if (!statuses.Any())
        {
            return resolved;
        }

        var codeSet = codes.ToHashSet();

        if (listObjectType == typeof(ListStatus))
        {
            // Statuses are scoped by ForDomainTypeName to the filter's table, so a code shared
            // across domain types resolves only to this table's status.
            var statusesForTable = statuses
                .OfType<ListStatus>()
                .Where(x => x.ForDomainTypeName == filterTable)
                .ToList();

            if (statusesForTable.Any())
            {
                resolved = ResolveIds(codeSet, statusesForTable);
            }

            return resolved;
        }

        if (listObjectType == typeof(ListFolder))
        {
            // Folders are matched on DomainTypeName, not ForDomainTypeName as statuses are.
            var foldersForTable = statuses
                .OfType<ListFolder>()
                .Where(x => x.DomainTypeName == filterTable)
                .ToList();

            if (foldersForTable.Any())
            {
                resolved = ResolveIds(codeSet, foldersForTable);
            }

            return resolved;
        }

        return resolved;
    }

    private static List<int> ResolveIds(HashSet<string> codeSet, IEnumerable<IListObject> statusesForTable)
    {
        // Entries without IHasCode never match. Distinct keeps an id that appears more than once
        // in the cache from being repeated.
        return statusesForTable
            .Where(x => x is IHasCode hasCode && codeSet.Contains(hasCode.Code))
            .Select(x => x.Id)
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Only Folder and Status map to list-object types; for anything else, null makes
    /// ResolveEntityIdsFromCodes return no ids.
    /// </summary>
    private static Type ResolveListObjectTypeForProperty(string propertyName)
    {
        if (propertyName == QueryProperty.Folder.Name)
        {
            return typeof(ListFolder);
        }
        
        if (propertyName == QueryProperty.Status.Name)
        {
            return typeof(ListStatus);
        }

        return null;
    }

    /// <summary>
    /// Clona i fusiona els filtres i tradueix els operadors al format del plugin.
    /// </summary>
    public static List<Filter> CreateFiltersForPlugin(List<Filter> filters)
    {
        if (filters == null)
        {
            return [];
        }

        // CloneFilter builds new objects, dropping blank tables, conditions and values. Filters
        // whose HasValue is false are then removed too.
        var clonedFilters = filters
            .Select(CloneFilter)
            .Where(x => x != null && x.HasValue)
            .ToList();

        // The first merge runs within each filter, before filters are combined.
        MergeSameConditions(clonedFilters);

        // Filters sharing a table are combined and merged again. Example: two "X" filters, each
        // with an X condition holding "IsIn" Code values ["A"] and ["B"], become one filter whose
        // single condition has one Code value ["A","B"].
        var groupedFilters = clonedFilters
            .GroupBy(x => x.Table)
            .Select(CreateMergedFilter)
            .Where(x => x != null && x.HasValue)
            .ToList();

        // Operators are rewritten only after merging, so grouping uses editor names. Values with
        // "EqualsString" and "IsIn" for one table stay in separate conditions even though both end
        // up as "In".
        ApplyPluginOperator(groupedFilters);

        return groupedFilters;
    }

    private static Filter CreateMergedFilter(IGrouping<string, Filter> filterGroup)
    {
        // Takes the first non-blank table in the group; a group without one is dropped.
        var table = filterGroup.Select(x => x.Table).FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));

        if (string.IsNullOrWhiteSpace(table))
        {
            return null;
        }

        var conditions = filterGroup
            .SelectMany(x => x.Conditions)
            .ToList();
            
        var mergedFilter = new Filter
        {
            Table = table,
            Conditions = conditions
        };

        // A second merge is needed because conditions coming from different filters of the same
        // table arrive separately.
        MergeSameConditions([mergedFilter]);

        return mergedFilter;
    }

    /// <summary>
    /// For each filter, rebuilds Conditions as one condition per (table, Operator, FieldType). Each
    /// holds one Value per column, with all the text values concatenated and no deduplication.
    /// </summary>
    private static void MergeSameConditions(List<Filter> filters)
    {
        foreach (var filter in filters)
        {
            var mergedConditions = new List<Condition>();

            foreach (var conditionTableGroup in filter.Conditions.GroupBy(c => c.Table))
            {
                var valuesGrouped = conditionTableGroup
                    .SelectMany(c => c.Values)
                    .GroupBy(v => new { v.Operator, v.FieldType });

                foreach (var operatorGroup in valuesGrouped)
                {
                    mergedConditions.Add(new Condition
                    {
                        Table = conditionTableGroup.Key,
                        Values = operatorGroup
                            .GroupBy(v => v.Column)
                            .Select(columnGroup => new Value
                            {
                                Column = columnGroup.Key,
                                Operator = operatorGroup.Key.Operator,
                                FieldType = operatorGroup.Key.FieldType,
                                TextValues = columnGroup.SelectMany(v => v.TextValues).ToList()
                            })
                            .ToList()
                    });
                }
            }

            filter.Conditions = mergedConditions;
        }
    }

    private static Filter CloneFilter(Filter filter)
    {
        // The null-conditional handles a null filter and a blank table alike by returning null.
        if (string.IsNullOrWhiteSpace(filter?.Table))
        {
            return null;
        }

        var conditions = filter.Conditions
            .Select(CloneCondition)
            .Where(x => x != null)
            .ToList();

        return new Filter
        {
            Table = filter.Table,
            Conditions = conditions
        };
    }

    private static Condition CloneCondition(Condition condition)
    {
        if (string.IsNullOrWhiteSpace(condition?.Table))
        {
            return null;
        }

        var values = condition.Values
            .Select(CloneValue)
            .Where(x => x != null)
            .ToList();

        return new Condition
        {
            Table = condition.Table,
            Values = values
        };
    }
    
    private static Value CloneValue(Value value)
    {
        // Column and Operator are required, but a blank FieldType is allowed through.
        if (value == null || string.IsNullOrWhiteSpace(value.Column) || string.IsNullOrWhiteSpace(value.Operator))
        {
            return null;
        }

        // Null TextValues become an empty list, and blank entries are removed.
        var textValues = value.TextValues?
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList() ?? [];

        return new Value
        {
            Column = value.Column,
            Operator = value.Operator,
            FieldType = value.FieldType,
            TextValues = textValues
        };
    }

    private static void ApplyPluginOperator(List<Filter> clonedFilters)
    {
        clonedFilters
            .SelectMany(f => f.Conditions)
            .SelectMany(c => c.Values)
            .ForEach(MapPluginOperator);
    }
    
    private static void MapPluginOperator(Value value)
    {
        // The mapping is many to one and ignores FieldType: both "EqualsString" and "IsIn" become
        // "In". Names not listed pass through unchanged.
        value.Operator = value.Operator switch
        {
            "EqualsString" => "In",
            "DoesNotEqual" => "Not in",
            "IsIn" => "In",
            "IsNotIn" => "Not in",
            _ => value.Operator
        };
    }    
}
