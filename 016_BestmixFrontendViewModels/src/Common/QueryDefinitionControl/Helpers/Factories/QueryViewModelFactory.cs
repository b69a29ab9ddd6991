/*
 * Turns stored query-definition filter DTOs into editable filter-clause view models, and creates
 * blank operator-and-value editors when a user picks a property, all scoped to the query type
 * fixed at construction. CreateInstance builds the shared pieces asynchronously from a
 * ViewModelBase: one working data set, application settings, unit converters and the recipe,
 * ration and declaration sub-factories. The instance then hands those same services to every
 * editor it creates, and passes itself to product composition editors as their sub-view-model
 * factory. CreateClause matches on the concrete filter type, turns stored names into enum values
 * with NorrorelEnum.GetByName and resolves ids through the list object cache, while
 * CreateViewModelToDtoMapper picks the mapper for the reverse direction.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition;
using Bestmix.Domain.Dtos.QueryDefinitions.Product.Composition.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Products;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Rations;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

public class QueryViewModelFactory : IViewModelFactory, IProductCompositionSubViewModelFactory
{
    /// <summary>
    /// Builds the parameter sub-editors (text, boolean, field list, numeric or price) in
    /// CreateClause, and is also handed to every parameters editor so that editor can build them
    /// itself.
    /// </summary>
    private readonly FormulaViewModelFactory _formulaViewModelFactory;
    private readonly IDialogProvider _dialogProvider;
    private readonly INorrorelApiClient _apiClient;
    private readonly IListObjectCache _listObjectCache;
    private readonly PermissionSet _permissions;
    /// <summary>
    /// Kept as a delegate rather than a bool, so each time an analysis or forecast editor invokes
    /// it, it reads the privacy state at that moment instead of the state when the factory was
    /// built.
    /// </summary>
    private readonly Func<bool> _isQueryDefinitionPrivate;
    /// <summary>
    /// Built once in CreateInstance and shared by every composition editor and sub-editor this
    /// factory creates, as well as by both composition sub-factories.
    /// </summary>
    private readonly UnitConverterComposition _compositionConverter;
    /// <summary>
    /// Used only by the forecast editor created in CreateForecastOperatorAndValue.
    /// </summary>
    private readonly UnitConverterConsumption _consumptionConverter;
    /// <summary>
    /// The same WorkingDataSet instance that CreateInstance gives to the formula factory and to the
    /// recipe and ration sub-factories, so all of them work on one data set.
    /// </summary>
    private readonly WorkingDataSet _workingDataSet;
    private readonly IUserSettingsService _userSettingsService;
    /// <summary>
    /// Shared with every recipe composition and recipe consolidated composition editor, which
    /// receive this factory rather than building sub-editors through this class.
    /// </summary>
    private readonly RecipeCompositionSubViewModelFactory _recipeCompositionSubViewModelFactory;
    /// <summary>
    /// Shared with both ration composition editor kinds, plain and consolidated.
    /// </summary>
    private readonly RationCompositionSubViewModelFactory _rationCompositionSubViewModelFactory;
    /// <summary>
    /// Used both by the declaration editors, which receive it in their constructor, and directly by
    /// CreateClause to rebuild a declaration sub-editor from stored values.
    /// </summary>
    private readonly IngredientDeclarationSubViewModelFactory _ingredientDeclarationSubViewModelFactory;
    private readonly IGridContextBuilder _gridContextBuilder;
    /// <summary>
    /// Decides which editor CreateOperatorAndValue returns for the properties that depend on query
    /// type, which mapper CreateViewModelToDtoMapper returns, and is passed to most editors. Its
    /// Name string is what the switches compare.
    /// </summary>
    private readonly BestmixQueryDefinitionType _queryType;
    /// <summary>
    /// Read only by the parameterless CreateClause, together with the two flags below, to work out
    /// which properties a new clause offers.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    private readonly bool _isComplianceSettingsQueryDefinition;
    /// <summary>
    /// Also passed to every product composition editor, so one flag both narrows the property list
    /// and changes how that editor is built.
    /// </summary>
    private readonly bool _buildFilterForCompendium;

    /// <summary>
    /// Builds a ready factory from a view model's services. It is async only because the unit
    /// converters must be awaited. The order matters: the working data set and composition
    /// converter must exist before the sub-factories that take them are created. Each call builds a
    /// new WorkingDataSet and new converters, so two factories never share them.
    /// </summary>
    public static async Task<QueryViewModelFactory> CreateInstance(ViewModelBase viewModelBase,
        Func<bool> isQueryDefinitionPrivate,
        BestmixQueryDefinitionType queryType,
        bool isComplianceSettingsQueryDefinition = false,
        bool buildFilterForCompendium = false)
    {
        var wds = new WorkingDataSet(viewModelBase.ClientContext);
        var appSettings = new ApplicationSettings(viewModelBase.ClientContext);

        // Wraps the view model's shared business services so the converter factory can use them;
        // the same wrapper serves both converter builds.
        var businessServices = new BestmixSharedBusinessServices(viewModelBase.SharedBusinessServices);

        // The two converters are awaited one after the other, not in parallel; if either build
        // fails, the task returned by CreateInstance faults and no factory is created.
        var compositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(businessServices);
        var consumptionConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(businessServices);

        var apiClient = viewModelBase.ApiClient;

        // Receives the same working data set as the sub-factories below, so formula parameter
        // editors and composition editors share it.
        var formulaViewModelFactory = new FormulaViewModelFactory(viewModelBase.UserSettingsService, wds);

        var userSettingsService = viewModelBase.UserSettingsService;

        // Both composition sub-factories get the query type too, so they can tailor the
        // sub-editors to the query kind this factory serves.
        var recipeCompositionSubViewModelFactory = new RecipeCompositionSubViewModelFactory(wds, userSettingsService, compositionConverter, queryType);
        var rationCompositionSubViewModelFactory = new RationCompositionSubViewModelFactory(wds, userSettingsService, compositionConverter, queryType);
        // The declaration sub-factory needs only the dialog provider, unlike the composition
        // sub-factories.
        var ingredientDeclarationSubViewModelFactory = new IngredientDeclarationSubViewModelFactory(viewModelBase.DialogProvider);

        var gridContextBuilder = viewModelBase.GridContextBuilder;


        // Arguments go in constructor order. The list object cache is read from the API client
        // itself, so editors and cache lookups in this class use the client's cache.
        // UserSettingsService is read from viewModelBase twice, once here and once into the local
        // passed to the sub-factories.
        return new QueryViewModelFactory(
            formulaViewModelFactory,
            viewModelBase.DialogProvider,
            apiClient,
            apiClient.ListObjectCache,
            viewModelBase.Permissions,
            isQueryDefinitionPrivate,
            wds,
            viewModelBase.UserSettingsService,
            compositionConverter,
            consumptionConverter,
            recipeCompositionSubViewModelFactory,
            rationCompositionSubViewModelFactory,
            ingredientDeclarationSubViewModelFactory,
            gridContextBuilder,
            queryType,
            appSettings,
            isComplianceSettingsQueryDefinition,
            buildFilterForCompendium);
    }

    /// <summary>
    /// Stores its dependencies as given, with no checks and no work of its own, so a factory can
    /// also be built without CreateInstance, for example with prebuilt converters. A null argument
    /// is kept and only shows up when a method that uses it runs.
    /// </summary>
    public QueryViewModelFactory(FormulaViewModelFactory formulaViewModelFactory,
        IDialogProvider dialogProvider,
        INorrorelApiClient apiClient,
        IListObjectCache listObjectCache,
        PermissionSet permissions,
        Func<bool> isQueryDefinitionPrivate,
        WorkingDataSet workingDataSet,
        IUserSettingsService userSettingsService,
        UnitConverterComposition compositionConverter,
        UnitConverterConsumption consumptionConverter,
        RecipeCompositionSubViewModelFactory recipeCompositionSubViewModelFactory,
        RationCompositionSubViewModelFactory rationCompositionSubViewModelFactory,
        IngredientDeclarationSubViewModelFactory ingredientDeclarationSubViewModelFactory,
        IGridContextBuilder gridContextBuilder,
        BestmixQueryDefinitionType queryType,
        ApplicationSettings applicationSettings,
        bool isComplianceSettingsQueryDefinition,
        bool buildFilterForCompendium)
    {
        _formulaViewModelFactory = formulaViewModelFactory;
        _dialogProvider = dialogProvider;
        _apiClient = apiClient;
        _listObjectCache = listObjectCache;
        _permissions = permissions;
        _isQueryDefinitionPrivate = isQueryDefinitionPrivate;
        _compositionConverter = compositionConverter;
        _consumptionConverter = consumptionConverter;
        _workingDataSet = workingDataSet;
        _userSettingsService = userSettingsService;
        _recipeCompositionSubViewModelFactory = recipeCompositionSubViewModelFactory;
        _rationCompositionSubViewModelFactory = rationCompositionSubViewModelFactory;
        _ingredientDeclarationSubViewModelFactory = ingredientDeclarationSubViewModelFactory;
        _gridContextBuilder = gridContextBuilder;
        _queryType = queryType;
        _applicationSettings = applicationSettings;
        _isComplianceSettingsQueryDefinition = isComplianceSettingsQueryDefinition;
        _buildFilterForCompendium = buildFilterForCompendium;
    }

    /// <summary>
    /// Returns an empty clause whose property list comes from QueryProperty.GetAllForType with the
    /// query type, application settings and both flags. The list is worked out again on every call,
    /// so each clause gets its own instance.
    /// </summary>
    public FilterClauseViewModel CreateClause()
    {
        return new FilterClauseViewModel(QueryProperty.GetAllForType(_queryType, _applicationSettings, _isComplianceSettingsQueryDefinition, _buildFilterForCompendium));
    }

    /// <summary>
    /// Rebuilds an editable clause from a stored filter. It returns null for a null filter.
    /// Otherwise it tests the filter's runtime type against the cases from top to bottom, and the
    /// first match wins. Each branch builds the matching editor, fills it from the DTO's names, ids
    /// and values, then sets Property and OperatorAndValue on one blank clause. Unknown filter
    /// types, property names or query-type names throw, which faults the returned task.
    /// </summary>
    public async Task<FilterClauseViewModel?> CreateClause(IFilterClause clause)
    {
        // Every branch fills in this one blank clause, so it already carries the property list the
        // user can switch between.
        var filterClauseViewModel = CreateClause();

        // A null filter gives null, not an empty clause, so callers must handle a missing result.
        if (clause == null)
        {
            return null;
        }

        switch (clause)
        {
            // Filters that compare against a framework recipe carry no stored value to restore.
            // Only the property name picks the editor, and the operator is always
            // IsEqualToFrameworkRecipe, whatever operator the editor would offer by default.
            case EqualToFrameworkFormulaFilter equalToFrameworkFormulaFilter:
                switch (equalToFrameworkFormulaFilter.PropertyName)
                {
                    case "Code":
                        {
                            // Code uses a maximum length of 20 with trimming, the same as a plain
                            // Code string clause. The operator is then replaced with the
                            // framework-recipe operator.
                            var operatorAndValue = CreateStringOperatorAndValue(20, true);
                            operatorAndValue.Operator = EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe;
                            filterClauseViewModel.Property = NorrorelEnum.GetByName<QueryProperty>(equalToFrameworkFormulaFilter.PropertyName);
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }
                        break;

                    case "Folder":
                        {
                            var filter = equalToFrameworkFormulaFilter;
                            // Uses the overload that takes an operator object directly and leaves
                            // the selection empty, because this filter type stores no ids.
                            var operatorAndValue = CreateForeignKeyOperatorAndValue<ListFolder>(EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe);
                            filterClauseViewModel.Property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }
                        break;

                    case "Site":
                        {
                            var filter = equalToFrameworkFormulaFilter;
                            var operatorAndValue =
                                CreateForeignKeyOperatorAndValue<ListSite>(EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe);
                            filterClauseViewModel.Property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }
                        break;

                    case "AnimalType":
                        {
                            var filter = equalToFrameworkFormulaFilter;
                            var operatorAndValue =
                                CreateForeignKeyOperatorAndValue<ListAnimalType>(EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe);
                            filterClauseViewModel.Property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }
                        break;

                    default:
                        // Property names other than Code, Folder, Site and AnimalType are rejected
                        // with ArgumentOutOfRangeException, which surfaces as a faulted task.
                        throw new ArgumentOutOfRangeException();
                }
                break;

            // Counterpart for framework ingredients. It supports only Code and Folder, and always
            // sets IsEqualToFrameworkIngredient as the operator.
            case EqualToFrameworkIngredientFilter equalToFrameworkFormulaFilter:
                switch (equalToFrameworkFormulaFilter.PropertyName)
                {
                    case "Code":
                        {
                            var operatorAndValue = CreateStringOperatorAndValue(20, true);
                            operatorAndValue.Operator = EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient;
                            filterClauseViewModel.Property = NorrorelEnum.GetByName<QueryProperty>(equalToFrameworkFormulaFilter.PropertyName);
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }
                        break;

                    case "Folder":
                        {
                            var filter = equalToFrameworkFormulaFilter;
                            var operatorAndValue = CreateForeignKeyOperatorAndValue<ListFolder>(EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient);
                            filterClauseViewModel.Property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                break;


            // Plain text filters. The property is resolved from the stored name before the editor
            // is chosen, and the editor's length limit depends on that name: Code 20 with
            // trimming, Description 100, ExtendedDescription 200, the last two without trimming.
            case StringFilter stringFilter:
                {
                    var property = NorrorelEnum.GetByName<QueryProperty>(stringFilter.PropertyName);
                    StringOperatorAndValueViewModel operatorAndValue;
                    switch (stringFilter.PropertyName)
                    {
                        case "Code":
                            operatorAndValue = CreateStringOperatorAndValue(20, true);
                            break;

                        case "Description":
                            operatorAndValue = CreateStringOperatorAndValue(100);
                            break;

                        case "ExtendedDescription":
                            operatorAndValue = CreateStringOperatorAndValue(200);
                            break;

                        default:
                            // An unknown text property throws NotImplementedException here, not
                            // the ArgumentOutOfRangeException the other branches use, so callers
                            // that catch by type see a different exception.
                            throw new NotImplementedException();
                    }

                    // The operator name is turned back into its enum value and the stored text is
                    // copied unchanged; trimming and length rules are left to the editor.
                    operatorAndValue.Operator = NorrorelEnum.GetByName<StringFilterOperator>(stringFilter.OperatorName);
                    operatorAndValue.Value = stringFilter.Value;
                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }

                break;

            // Lookup-list filters. The property name decides which list type the editor shows, and
            // CreateForeignKeyOperatorAndValue turns the stored ids back into list objects through
            // the cache.
            case ForeignKeyFilter foreignKeyFilter:
                switch (foreignKeyFilter.PropertyName)
                {
                    case "Folder":
                        {
                            var property = NorrorelEnum.GetByName<QueryProperty>(foreignKeyFilter.PropertyName);
                            var operatorAndValue =
                                CreateForeignKeyOperatorAndValue<ListFolder>(foreignKeyFilter.OperatorName, foreignKeyFilter.Value);
                            filterClauseViewModel.Property = property;
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }
                        break;

                    // Uses the same folder list type as Folder, but passes Recipe as the
                    // alternative folder type, so the editor is set up for recipe folders while
                    // Property stays RecipeFolder.
                    case "RecipeFolder":
                        {
                            var filter = foreignKeyFilter;
                            var property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            var operatorAndValue = CreateForeignKeyOperatorAndValue<ListFolder>(filter.OperatorName,
                                filter.Value,
                                BestmixDomainType.Recipe);
                            filterClauseViewModel.Property = property;
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }
                        break;

                    case "Site":
                        {
                            var filter = foreignKeyFilter;
                            var property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            var operatorAndValue = CreateForeignKeyOperatorAndValue<ListSite>(filter.OperatorName,
                                filter.Value);
                            filterClauseViewModel.Property = property;
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }

                        break;

                    case "AnimalType":
                        {
                            var filter = foreignKeyFilter;
                            var property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            var operatorAndValue = CreateForeignKeyOperatorAndValue<ListAnimalType>(filter.OperatorName,
                                filter.Value);
                            filterClauseViewModel.Property = property;
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }

                        break;

                    case "Customer":
                        {
                            var filter = foreignKeyFilter;
                            var property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            var operatorAndValue = CreateForeignKeyOperatorAndValue<ListCustomer>(filter.OperatorName,
                                filter.Value);
                            filterClauseViewModel.Property = property;
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }

                        break;

                    case "Status":
                        {
                            var filter = foreignKeyFilter;
                            var property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            var operatorAndValue = CreateForeignKeyOperatorAndValue<ListStatus>(filter.OperatorName,
                                filter.Value);
                            filterClauseViewModel.Property = property;
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }

                        break;

                    // Compendium rules follow the same pattern. Any property name not listed in
                    // this switch throws ArgumentOutOfRangeException below.
                    case "CompendiumRule":
                        {
                            var filter = foreignKeyFilter;
                            var property = NorrorelEnum.GetByName<QueryProperty>(filter.PropertyName);
                            var operatorAndValue = CreateForeignKeyOperatorAndValue<ListCompendiumRule>(filter.OperatorName,
                                filter.Value);
                            filterClauseViewModel.Property = property;
                            filterClauseViewModel.OperatorAndValue = operatorAndValue;
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                break;

            // The property is always Type, whatever name the DTO carries; only the operator is
            // restored, because this filter type has no separate value.
            case FormulaTypeFilter formulaTypeFilter:
                {
                    var property = QueryProperty.Type;
                    var operatorAndValue = CreateTypeOperator();
                    operatorAndValue.Operator = NorrorelEnum.GetByName<FormulaTypeOperator>(formulaTypeFilter.OperatorName);
                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Restores three parts in turn: the base the rate is measured against, the numeric
            // operator and the value, each taken from the DTO.
            case InclusionRateFilter inclusionRateFilter:
                {
                    var property = QueryProperty.InclusionRate;
                    var operatorAndValue = CreateInclusionRateOperatorAndValue();
                    operatorAndValue.InclusionRateBase = NorrorelEnum.GetByName<AmountBase>(inclusionRateFilter.InclusionRateBaseName);
                    operatorAndValue.Operator = NorrorelEnum.GetByName<NumericFilterOperator>(inclusionRateFilter.OperatorName);
                    operatorAndValue.Value = inclusionRateFilter.Value;
                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // The material type name is turned into an enum first, because it picks the editor's
            // default material type and the kind of materials the value view model looks up. The
            // query type name then decides how the materials were stored: "EntityIds" means a list
            // of ids with a logical operator, "SubQuery" means another query definition, and null
            // means one MaterialId.
            case RecipeCompositionValueFilter recipeCompositionValueFilter:
                {
                    var property = QueryProperty.Composition;
                    var materialType =
                        NorrorelEnum.GetByName<RecipeCompositionMaterialType>(recipeCompositionValueFilter.MaterialTypeName);
                    var operatorAndValue = CreateRecipeCompositionOperatorAndValue(materialType);
                    var filter = recipeCompositionValueFilter;


                    switch (filter.RecipeCompositionQueryTypeName)
                    {
                        case "All":
                            // "All" is a known name but is rejected on purpose with
                            // NotSupportedException; any unknown name throws
                            // ArgumentOutOfRangeException instead.
                            throw new NotSupportedException("We do not support EntitiesSelectedQueryType.All in the RecipeCompositionValueFilter");

                        case "EntityIds":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(filter.MaterialIds, _listObjectCache, materialType, filter.FilterLogicalOperatorName);
                            break;

                        case "SubQuery":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery(filter.QueryDefinitionId);
                            break;

                        case null:
                            operatorAndValue.ValueVM = new RecipeCompositionMaterialValueViewModel(filter.MaterialId, _listObjectCache, materialType);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    // SubqueryType is QueryDefinition only for "SubQuery". Every other accepted
                    // case, including null, gets Formula. Example: a null query type name with
                    // MaterialId 7 gives Formula and a single-material value.
                    operatorAndValue.SubqueryType = filter.RecipeCompositionQueryTypeName == "SubQuery" ? NorrorelEnum.GetByName<SubqueryType>(nameof(SubqueryType.QueryDefinition)) : NorrorelEnum.GetByName<SubqueryType>("Formula");
                    // The chosen query definition is looked up whenever an id is stored, whatever
                    // the query type name. An "EntityIds" filter that also carries a
                    // QueryDefinitionId still gets it selected.
                    operatorAndValue.SelectedQueryDefinition = filter.QueryDefinitionId != null ? _listObjectCache.Get<ListQueryDefinition>(filter.QueryDefinitionId.Value) : null;

                    // The value-type sub-editor is rebuilt only when MaterialIds holds at least
                    // one id; with null or empty MaterialIds, MaterialFilterOption and
                    // SubViewModel keep the editor's defaults.
                    if (filter.MaterialIds.IsNotNullOrEmpty())
                    {
                        var materialFilterOption = NorrorelEnum.GetByName<FormulaCompositionValueType>(filter.ValueTypeName);
                        operatorAndValue.MaterialFilterOption = materialFilterOption;
                        // The material type is read back from the editor, not from the local
                        // variable, and is passed along with the query type so the sub-editor
                        // matches the material kind. The usage operator, numeric operator and
                        // value come from the DTO.
                        operatorAndValue.SubViewModel = new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService, _compositionConverter, materialFilterOption, _queryType, operatorAndValue.MaterialType)
                        {
                            UsageOperator = NorrorelEnum.GetByName<UsageFilterOperator>(filter.UsageOperatorName),
                            Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName),
                            Value = filter.Value
                        };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Constraint variant of the recipe composition filter. Materials, subquery type and
            // the chosen query definition are resolved exactly as for the value filter above; only
            // the sub-editor differs.
            case RecipeCompositionConstraintFilter recipeCompositionConstraintFilter:
                {
                    var property = QueryProperty.Composition;
                    var materialType =
                        NorrorelEnum.GetByName<RecipeCompositionMaterialType>(recipeCompositionConstraintFilter.MaterialTypeName);
                    var operatorAndValue = CreateRecipeCompositionOperatorAndValue(materialType);
                    var filter = recipeCompositionConstraintFilter;

                    switch (filter.RecipeCompositionQueryTypeName)
                    {
                        case "All":
                            throw new NotSupportedException("We do not support EntitiesSelectedQueryType.All in the RecipeCompositionConstraintFilter");

                        case "EntityIds":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(filter.MaterialIds, _listObjectCache, materialType, filter.FilterLogicalOperatorName);
                            break;

                        case "SubQuery":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery(filter.QueryDefinitionId);
                            break;

                        case null:
                            operatorAndValue.ValueVM = new RecipeCompositionMaterialValueViewModel(filter.MaterialId, _listObjectCache, materialType);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    operatorAndValue.SubqueryType = filter.RecipeCompositionQueryTypeName == "SubQuery" ? NorrorelEnum.GetByName<SubqueryType>(nameof(SubqueryType.QueryDefinition)) : NorrorelEnum.GetByName<SubqueryType>("Formula");
                    operatorAndValue.SelectedQueryDefinition = filter.QueryDefinitionId != null ? _listObjectCache.Get<ListQueryDefinition>(filter.QueryDefinitionId.Value) : null;
                    
                    if (filter.MaterialIds.IsNotNullOrEmpty())
                    {
                        // For constraints, the filter option comes from ConstraintName. The
                        // sub-editor gets the constraint type, the constraint operator (not
                        // OperatorName) and the value.
                        operatorAndValue.MaterialFilterOption = NorrorelEnum.GetByName<FormulaCompositionConstraint>(filter.ConstraintName);
                        operatorAndValue.SubViewModel =
                            new RecipeCompositionConstraintViewModel(_workingDataSet, _userSettingsService,
                                _compositionConverter)
                            {
                                Type =
                                    NorrorelEnum.GetByName<BestmixFormulaMaterialConstraintType>(filter.ConstraintTypeName),
                                Operator =
                                    NorrorelEnum.GetByName<NumericFilterOperator>(filter.ConstraintOperatorName),
                                Value = filter.Value
                            };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Consolidated composition always uses Ingredient as the material type, so the DTO's
            // material type is never read, and the property is ConsolidatedComposition.
            case RecipeConsolidatedCompositionValueFilter recipeCompositionValueFilter:
                {
                    var property = QueryProperty.ConsolidatedComposition;
                    var operatorAndValue = CreateRecipeConsolidatedCompositionOperatorAndValue();
                    var filter = recipeCompositionValueFilter;

                    switch (filter.RecipeCompositionQueryTypeName)
                    {
                        case "All":
                            throw new NotSupportedException("We do not support EntitiesSelectedQueryType.All in the RecipeConsolidatedCompositionValueFilter");

                        case "EntityIds":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(filter.MaterialIds, _listObjectCache, RecipeCompositionMaterialType.Ingredient, filter.FilterLogicalOperatorName);
                            break;

                        case "SubQuery":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery(filter.QueryDefinitionId);
                            break;

                        case null:
                            operatorAndValue.ValueVM = new RecipeCompositionMaterialValueViewModel(filter.MaterialId, _listObjectCache, RecipeCompositionMaterialType.Ingredient);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    operatorAndValue.SubqueryType = filter.RecipeCompositionQueryTypeName == "SubQuery" ? NorrorelEnum.GetByName<SubqueryType>(nameof(SubqueryType.QueryDefinition)) : NorrorelEnum.GetByName<SubqueryType>("Formula");
                    operatorAndValue.SelectedQueryDefinition = filter.QueryDefinitionId != null ? _listObjectCache.Get<ListQueryDefinition>(filter.QueryDefinitionId.Value) : null;

                    if (filter.MaterialIds.IsNotNullOrEmpty())
                    {
                        var materialFilterOption = NorrorelEnum.GetByName<FormulaCompositionValueType>(filter.ValueTypeName);
                        operatorAndValue.MaterialFilterOption = materialFilterOption;
                        // Passes Ingredient explicitly as the material type, matching the value
                        // view model built above.
                        operatorAndValue.SubViewModel = new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService, _compositionConverter, materialFilterOption, _queryType, RecipeCompositionMaterialType.Ingredient)
                        {
                            UsageOperator = NorrorelEnum.GetByName<UsageFilterOperator>(filter.UsageOperatorName),
                            Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName),
                            Value = filter.Value
                        };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Consolidated constraint variant. It combines the Ingredient-only material handling
            // above with the consolidated constraint types, which are a different enum from the
            // per-material constraint types.
            case RecipeConsolidatedCompositionConstraintFilter recipeCompositionConsolidatedConstraintFilter:
                {
                    var property = QueryProperty.ConsolidatedComposition;
                    var operatorAndValue = CreateRecipeConsolidatedCompositionOperatorAndValue();
                    var filter = recipeCompositionConsolidatedConstraintFilter;

                    switch (filter.RecipeCompositionQueryTypeName)
                    {
                        case "All":
                            throw new NotSupportedException("We do not support EntitiesSelectedQueryType.All in the RecipeConsolidatedCompositionConstraintFilter");

                        case "EntityIds":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(filter.MaterialIds, _listObjectCache, RecipeCompositionMaterialType.Ingredient, filter.FilterLogicalOperatorName);
                            break;

                        case "SubQuery":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery(filter.QueryDefinitionId);
                            break;

                        case null:
                            operatorAndValue.ValueVM = new RecipeCompositionMaterialValueViewModel(filter.MaterialId, _listObjectCache, RecipeCompositionMaterialType.Ingredient);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    operatorAndValue.SubqueryType = filter.RecipeCompositionQueryTypeName == "SubQuery" ? NorrorelEnum.GetByName<SubqueryType>(nameof(SubqueryType.QueryDefinition)) : NorrorelEnum.GetByName<SubqueryType>("Formula");
                    operatorAndValue.SelectedQueryDefinition = filter.QueryDefinitionId != null ? _listObjectCache.Get<ListQueryDefinition>(filter.QueryDefinitionId.Value) : null;

                    if (filter.MaterialIds.IsNotNullOrEmpty())
                    {
                        operatorAndValue.MaterialFilterOption = NorrorelEnum.GetByName<FormulaCompositionConstraint>(filter.ConstraintName);
                        operatorAndValue.SubViewModel =
                            new RecipeConsolidatedCompositionConstraintViewModel(_workingDataSet, _userSettingsService,
                                _compositionConverter)
                            {
                                Type =
                                    NorrorelEnum.GetByName<BestmixFormulaConsolidatedMaterialConstraintType>(filter.ConstraintTypeName),
                                Operator =
                                    NorrorelEnum.GetByName<NumericFilterOperator>(filter.ConstraintOperatorName),
                                Value = filter.Value
                            };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Usage filters only ask whether a material is used. The sub-editor therefore gets
            // just the usage operator, and no numeric operator or value is restored.
            case RecipeCompositionUsageFilter recipeCompositionUsageFilter:
                {
                    var property = QueryProperty.Composition;
                    var materialType =
                        NorrorelEnum.GetByName<RecipeCompositionMaterialType>(recipeCompositionUsageFilter.MaterialTypeName);
                    var operatorAndValue = CreateRecipeCompositionOperatorAndValue(materialType);
                    var filter = recipeCompositionUsageFilter;

                    switch (filter.RecipeCompositionQueryTypeName)
                    {
                        case "All":
                            throw new NotSupportedException("We do not support EntitiesSelectedQueryType.All in the RecipeCompositionUsageFilter");

                        case "EntityIds":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSomeSelected(filter.MaterialIds, _listObjectCache, materialType, filter.FilterLogicalOperatorName);
                            break;

                        case "SubQuery":
                            operatorAndValue.ValueVM = RecipeCompositionMaterialValueViewModel.CreateSubquery(filter.QueryDefinitionId);
                            break;

                        case null:
                            operatorAndValue.ValueVM = new RecipeCompositionMaterialValueViewModel(filter.MaterialId, _listObjectCache, materialType);
                            break;

                        default: throw new ArgumentOutOfRangeException();
                    }

                    operatorAndValue.SubqueryType = filter.RecipeCompositionQueryTypeName == "SubQuery" ? NorrorelEnum.GetByName<SubqueryType>(nameof(SubqueryType.QueryDefinition)) : NorrorelEnum.GetByName<SubqueryType>("Formula");
                    operatorAndValue.SelectedQueryDefinition = filter.QueryDefinitionId != null ? _listObjectCache.Get<ListQueryDefinition>(filter.QueryDefinitionId.Value) : null;

                    if (filter.MaterialIds.IsNotNullOrEmpty())
                    {
                        // The filter option comes from UsageName. The sub-editor is given the
                        // editor's material type and the query type.
                        operatorAndValue.MaterialFilterOption = NorrorelEnum.GetByName<FormulaCompositionUsage>(filter.UsageName);
                        operatorAndValue.SubViewModel = new RecipeCompositionUsageViewModel(operatorAndValue.MaterialType, _queryType)
                        {
                            UsageOperator = NorrorelEnum.GetByName<UsageFilterOperator>(filter.UsageOperatorName)
                        };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }

                break;

            // Product composition stores exactly one material, so there is no query-type switch
            // here. MaterialType is set on the editor before CreateAndSetMaterial receives the
            // stored id.
            case ProductCompositionValueFilter productCompositionValueFilter:
                {
                    var property = QueryProperty.Composition;
                    var operatorAndValue = CreateProductCompositionOperatorAndValue();
                    var filter = productCompositionValueFilter;

                    var materialType = NorrorelEnum.GetByName<ProductCompositionMaterialType>(filter.MaterialTypeName);
                    operatorAndValue.MaterialType = materialType;
                    operatorAndValue.CreateAndSetMaterial(filter.MaterialId);

                    // The product-only steps run only for a product material. Linked products are
                    // loaded and awaited first, then the version is restored. A null Version means
                    // any version; otherwise that version is selected. Example: Version null gives
                    // AnyVersion and a null SelectedProductVersion.
                    if (materialType == ProductCompositionMaterialType.Product)
                    {
                        await operatorAndValue.SetLinkedProductsForSelectedOrPreloadedProductMaster();

                        operatorAndValue.ProductVersionSelectionType = filter.Version == null
                            ? ProductCompositionProductVersionSelectionType.AnyVersion
                            : ProductCompositionProductVersionSelectionType.Version;
                        operatorAndValue.SelectedProductVersion = filter.Version;
                    }

                    // The value type is parsed even when no material is stored, but it is used
                    // only when MaterialId has a value; with no material, the editor keeps its
                    // default option and sub-editor.
                    var materialFilterOption = NorrorelEnum.GetByName<FormulaCompositionValueType>(filter.ValueTypeName);
                    if (filter.MaterialId != null)
                    {
                        operatorAndValue.MaterialFilterOption = materialFilterOption;
                        // Unlike the recipe and ration versions, this sub-editor is built without
                        // a query type or material type, and no usage operator is restored.
                        operatorAndValue.SubViewModel = new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService, _compositionConverter, materialFilterOption)
                        {
                            Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName),
                            Value = filter.Value
                        };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Consolidated constraint for products. The material is set from the id, and the
            // constraint sub-editor is rebuilt only when an id is stored.
            case ProductConsolidatedCompositionConstraintFilter productCompositionConstraintFilter:
                {
                    var property = QueryProperty.ConsolidatedComposition;
                    var operatorAndValue = CreateProductConsolidatedCompositionOperatorAndValue();
                    var filter = productCompositionConstraintFilter;

                    operatorAndValue.CreateAndSetMaterial(filter.MaterialId);
                    if (filter.MaterialId != null)
                    {
                        operatorAndValue.MaterialFilterOption =
                            NorrorelEnum.GetByName<FormulaCompositionConstraint>(filter.ConstraintName);
                        operatorAndValue.SubViewModel =
                            new ProductConsolidatedCompositionConstraintViewModel(_workingDataSet, _userSettingsService,
                                _compositionConverter)
                            {
                                Type =
                                    NorrorelEnum.GetByName<BestmixFormulaConsolidatedMaterialConstraintType>(filter.ConstraintTypeName),
                                Operator =
                                    NorrorelEnum.GetByName<NumericFilterOperator>(filter.ConstraintOperatorName),
                                Value = filter.Value
                            };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Consolidated value filter for products; the same shape as the constraint case, with
            // a value-type sub-editor in place of the constraint one.
            case ProductConsolidatedCompositionValueFilter productConsolidatedCompositionValueFilter:
                {
                    var property = QueryProperty.ConsolidatedComposition;
                    var operatorAndValue = CreateProductConsolidatedCompositionOperatorAndValue();
                    var filter = productConsolidatedCompositionValueFilter;

                    operatorAndValue.CreateAndSetMaterial(filter.MaterialId);
                    var materialFilterOption = NorrorelEnum.GetByName<FormulaCompositionValueType>(filter.ValueTypeName);
                    if (filter.MaterialId != null)
                    {
                        operatorAndValue.MaterialFilterOption = materialFilterOption;
                        operatorAndValue.SubViewModel = new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService, _compositionConverter, materialFilterOption)
                        {
                            Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName),
                            Value = filter.Value
                        };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Parameter filters all follow one pattern: a parameters editor, the parameter set by
            // id, then a sub-editor from the formula factory that holds the operator and value.
            // Text parameters need only the text sub-editor.
            case FormulaParametersTextFilter formulaParametersTextFilter:
            {
                var property = QueryProperty.Parameters;
                var operatorAndValue = CreateParametersOperatorAndValue();
                var filter = formulaParametersTextFilter;
                operatorAndValue.CreateAndSetParameter(filter.ParameterId);

                var optionViewModel = _formulaViewModelFactory.CreateFormulaParametersTextViewModel();
                optionViewModel.Operator = NorrorelEnum.GetByName<StringFilterOperator>(filter.OperatorName);
                optionViewModel.Value = filter.Value;
                operatorAndValue.SubViewModel =  optionViewModel;

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }

            // The stored Value must not be null, because its logical operator and nutrient
            // conditions are read without a check; both go into a fresh analysis value view model.
            case FormulaAnalysisFilter formulaAnalysisFilter:
            {
                var property = QueryProperty.Analysis;
                var operatorAndValue = CreateAnalysisOperatorAndValue();
                var filter = formulaAnalysisFilter;

                operatorAndValue.Value = new AnalysisValueViewModel(filter.Value.FilterLogicalOperatorName,
                    filter.Value.NutrientConditions);

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }

            // Multi-language text parameters are restored into the same plain text sub-editor as
            // single-language text, with the same string operator and value.
            case FormulaParametersMultiLanguageTextFilter formulaParametersMultiLanguageTextFilter:
            {
                var property = QueryProperty.Parameters;
                var operatorAndValue = CreateParametersOperatorAndValue();
                var filter = formulaParametersMultiLanguageTextFilter;
                operatorAndValue.CreateAndSetParameter(filter.ParameterId);

                var optionViewModel = _formulaViewModelFactory.CreateFormulaParametersTextViewModel();
                optionViewModel.Operator = NorrorelEnum.GetByName<StringFilterOperator>(filter.OperatorName);
                optionViewModel.Value = filter.Value;
                operatorAndValue.SubViewModel =  optionViewModel;

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }

            case FormulaParametersBooleanFilter formulaParametersBooleanFilter:
            {
                var property = QueryProperty.Parameters;
                var operatorAndValue = CreateParametersOperatorAndValue();
                var filter = formulaParametersBooleanFilter;
                operatorAndValue.CreateAndSetParameter(filter.ParameterId);

                var optionViewModel = _formulaViewModelFactory.CreateFormulaParametersBooleanViewModel();
                // A stored true becomes Checked and false becomes Unchecked, since the boolean
                // filter keeps no operator name.
                optionViewModel.Operator = filter.Value ? BooleanOperator.Checked : BooleanOperator.Unchecked;
                operatorAndValue.SubViewModel =  optionViewModel;

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }

            // Field-list parameters need the parameter definition to build their sub-editor. If
            // ParameterId is null or the cache has no entry, the parameter is still set on the
            // editor but no sub-editor is attached.
            case ParametersFieldListFilter parametersFieldListFilter:
            {
                var property = QueryProperty.Parameters;
                var operatorAndValue = CreateParametersOperatorAndValue();
                var filter = parametersFieldListFilter;
                operatorAndValue.CreateAndSetParameter(filter.ParameterId);

                var parameter = filter.ParameterId != null ? _listObjectCache.Get<ListParameter>(filter.ParameterId.Value) : null;
                if (parameter != null)
                {
                    var optionViewModel = _formulaViewModelFactory.CreateFormulaParametersFieldListViewModel(parameter);
                    optionViewModel.Operator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(filter.OperatorName);
                    // Keeps only the list values whose Code is in filter.Codes, which must not be
                    // null here. Example: codes A and C against values A, B, C keep A and C. Where
                    // is deferred, so the filter runs each time Values is enumerated.
                    optionViewModel.Values = parameter.ListValues.Where(x => filter.Codes.Contains(x.Code));
                    operatorAndValue.SubViewModel =  optionViewModel;
                }

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }

            // Numeric and price parameters share one sub-editor builder, which takes the parameter
            // definition. As with field lists, no sub-editor is attached when the parameter cannot
            // be found.
            case FormulaParametersNumericFilter formulaParametersNumericFilter:
            {
                var property = QueryProperty.Parameters;
                var operatorAndValue = CreateParametersOperatorAndValue();
                var filter = formulaParametersNumericFilter;
                operatorAndValue.CreateAndSetParameter(filter.ParameterId);

                var parameter = filter.ParameterId != null ? _listObjectCache.Get<ListParameter>(filter.ParameterId.Value) : null;
                if (parameter != null)
                {
                    var optionViewModel = _formulaViewModelFactory.CreateFormulaParametersNumericOrPriceViewModel(parameter);
                    optionViewModel.Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName);
                    optionViewModel.Value = filter.Value;
                    operatorAndValue.SubViewModel =  optionViewModel;
                }

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }

            case FormulaParametersPriceFilter formulaParametersPriceFilter:
            {
                var property = QueryProperty.Parameters;
                var operatorAndValue = CreateParametersOperatorAndValue();
                var filter = formulaParametersPriceFilter;
                operatorAndValue.CreateAndSetParameter(filter.ParameterId);

                var parameter = filter.ParameterId != null ? _listObjectCache.Get<ListParameter>(filter.ParameterId.Value) : null;
                if (parameter != null)
                {
                    var optionViewModel = _formulaViewModelFactory.CreateFormulaParametersNumericOrPriceViewModel(parameter);
                    optionViewModel.Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName);
                    optionViewModel.Value = filter.Value;
                    operatorAndValue.SubViewModel =  optionViewModel;
                }

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }
            
            // Library filters store a library id and one code. Value is the first list value with
            // that code, and null when the library id is missing, the cache has no entry, or no
            // value matches.
            case FormulaLibraryFieldListFilter libraryFieldListFilter:
            {
                var property = QueryProperty.Library;
                var operatorAndValue = CreateFormulaLibraryOperatorAndValueViewModel();
                var filter = libraryFieldListFilter;
                var library = filter.LibraryId != null ? _listObjectCache.Get<ListLibrary>(filter.LibraryId.Value) : null;

                operatorAndValue.Library = library;
                operatorAndValue.Operator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(filter.OperatorName);
                operatorAndValue.Value = library?.ListValues.FirstOrDefault(x => x.Code == libraryFieldListFilter.Code);
                

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }


            // Restores the GHS editor field by field. The display text is refreshed only after the
            // operator, type, logical operator, library ids and any single selection are in place.
            case FormulaGhsLibraryFilter formulaGhsLibraryFilter:
                {
                    var property = QueryProperty.Ghs;
                    var operatorAndValue = CreateFormulaGhsLibraryOperatorAndValueViewModel();
                    var filter = formulaGhsLibraryFilter;

                    operatorAndValue.Operator = NorrorelEnum.GetByName<StringFilterOperator>(filter.OperatorName);
                    operatorAndValue.GhsFilterType = NorrorelEnum.GetByName<GhsFilterType>(filter.LibraryTypeName);
                    operatorAndValue.FilterLogicalOperatorName = filter.FilterLogicalOperatorName;
                    operatorAndValue.LibraryIds = filter.LibraryIds;
                    // The single-library shortcut applies only to exactly one id. With null ids,
                    // Count is null and the test is false; with two or more ids, no single library
                    // is set.
                    if (operatorAndValue.LibraryIds?.Count == 1)
                    {
                        operatorAndValue.SingleSelectedListLibrary = _listObjectCache.Get<ListLibrary>(operatorAndValue.LibraryIds.First());
                    }
                    operatorAndValue.SetDisplayText();

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }

                break;

            // The property comes from the stored name, so one filter type covers the base, site
            // and customer analysis properties that CreateOperatorAndValue offers for ingredient
            // queries. Site and customer are looked up only when their ids are stored, and Value
            // must not be null.
            case IngredientAnalysisFilter ingredientAnalysisFilter:
                {
                    var property = NorrorelEnum.GetByName<QueryProperty>(ingredientAnalysisFilter.PropertyName);
                    var operatorAndValue = CreateIngredientAnalysisOperatorAndValue(property);
                    var filter = ingredientAnalysisFilter;

                    if (filter.SiteId != null)
                    {
                        operatorAndValue.SiteOperator = _listObjectCache.Get<ListSite>(filter.SiteId.Value);
                    }

                    if (filter.CustomerId != null)
                    {
                        operatorAndValue.CustomerOperator = _listObjectCache.Get<ListCustomer>(filter.CustomerId.Value);
                    }

                    operatorAndValue.Value = new AnalysisValueViewModel(filter.Value.FilterLogicalOperatorName,
                        filter.Value.NutrientConditions);

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // The property comes from the formula domain type name, so one filter type covers
            // Recipe, ActiveProduct and Ration. The same property picks the editor and is used
            // when looking up selected formulas.
            case IngredientFormulaFilter ingredientFormulaFilter:
                {
                    var property = NorrorelEnum.GetByName<QueryProperty>(ingredientFormulaFilter.FormulaDomainTypeName);
                    var operatorAndValue = CreateIngredientFormulaOperatorAndValueViewModel(property);
                    operatorAndValue.Operator = NorrorelEnum.GetByName<IngredientFormulaFilterOperator>(ingredientFormulaFilter.OperatorName);
                    var filter = ingredientFormulaFilter;
                    // "All" keeps the stored ids as they are, "EntityIds" resolves them through
                    // the cache for the given property, and "SubQuery" keeps only the query
                    // definition id. Any other name, including null, throws
                    // ArgumentOutOfRangeException.
                    operatorAndValue.Value = filter.IngredientFormulaQueryTypeName switch
                    {
                        "All" => IngredientFormulaValueViewModel.CreateAllSelected(filter.FormulaIds),
                        "EntityIds" => IngredientFormulaValueViewModel.CreateSomeSelected(filter.FormulaIds, _listObjectCache,
                            property),
                        "SubQuery" => IngredientFormulaValueViewModel.CreateSubquery(filter.QueryDefinitionId),
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    // Same rule as for composition: QueryDefinition for "SubQuery", Formula
                    // otherwise. The query definition is looked up whenever an id is stored.
                    operatorAndValue.SubqueryType = filter.IngredientFormulaQueryTypeName == "SubQuery" ? NorrorelEnum.GetByName<SubqueryType>(nameof(SubqueryType.QueryDefinition)) : NorrorelEnum.GetByName<SubqueryType>("Formula");
                    operatorAndValue.SelectedQueryDefinition = filter.QueryDefinitionId != null ? _listObjectCache.Get<ListQueryDefinition>(filter.QueryDefinitionId.Value) : null;

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }

                break;

            // The property is always Availability. Both "All" and "EntityIds" pass the stored site
            // ids, the logical operator and the permissions; any other name throws. Value must not
            // be null.
            case IngredientAvailabilityFilter ingredientAvailabilityFilter:
                {
                    var operatorAndValue = CreateIngredientAvailabilityOperatorAndValueViewModel();
                    operatorAndValue.Operator = NorrorelEnum.GetByName<IngredientAvailabilityFilterOperator>(ingredientAvailabilityFilter.OperatorName);
                    var filter = ingredientAvailabilityFilter;
                    operatorAndValue.Value = filter.IngredientAvailabilityQueryTypeName switch
                    {
                        "All" => IngredientAvailabilityValueViewModel.CreateAllSelected(filter.Value.SiteIds, _listObjectCache, filter.Value.FilterLogicalOperatorName, _permissions),
                        "EntityIds" => IngredientAvailabilityValueViewModel.CreateSomeSelected(filter.Value.SiteIds, _listObjectCache, filter.Value.FilterLogicalOperatorName, _permissions),
                        _ => throw new ArgumentOutOfRangeException()
                    };

                    filterClauseViewModel.Property = QueryProperty.Availability;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }

                break;
            // Declaration filters need a declaration set. Without one, the branch exits early and
            // the blank clause is returned with neither Property nor OperatorAndValue set, not
            // null.
            case IngredientDeclarationFilter ingredientDeclarationFilter:
            {
                var property = QueryProperty.Declaration;
                var operatorAndValue = CreateDefaultIngredientDeclarationOperatorAndValue();
                var filter = ingredientDeclarationFilter;
                
                if (filter.DeclarationSetId == null)
                {
                    break;
                }

                // Initialises the editor from the set, option name and method id. Property and
                // editor are assigned before the option check, so a clause whose option does not
                // resolve still shows the declaration editor.
                operatorAndValue.InitializeValues(filter.DeclarationSetId!.Value, filter.DeclarationOptionName, filter.DeclarationMethodId);
                
                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;

                if (operatorAndValue.DeclarationOption == null)
                {
                    break;
                }

                // Reached only when the editor resolved a declaration option. DeclarationOptionId
                // must then hold a value, and it is wrapped in a one-item list along with the
                // operator name and value.
                var subViewModel = _ingredientDeclarationSubViewModelFactory.CreateDeclarationSubViewModel(operatorAndValue.DeclarationOption,
                    filter.DeclarationSetId!.Value, _listObjectCache);
                subViewModel.InitializeValues(new List<int> { filter.DeclarationOptionId!.Value }, filter.OperatorName, filter.Value);
                operatorAndValue.SubViewModel = subViewModel;
            }
                break;
            // Origin and allergen declarations follow the same early exits as plain declarations,
            // but restore a list of option ids and an ingredient query type name instead of a
            // single id, operator and value.
            case IngredientDeclarationOriginOrAllergenFilter ingredientDeclarationAllergenFilter:
            {
                var property = QueryProperty.Declaration;
                var operatorAndValue = CreateDefaultIngredientDeclarationOperatorAndValue();
                var filter = ingredientDeclarationAllergenFilter;

                if (filter.DeclarationSetId == null)
                {
                    break;
                }
                operatorAndValue.InitializeValues(filter.DeclarationSetId.Value, filter.DeclarationOptionName, filter.DeclarationMethodId);
                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;

                if (operatorAndValue.DeclarationOption == null)
                {
                    break;
                }

                var subViewModel = _ingredientDeclarationSubViewModelFactory.CreateDeclarationSubViewModel(operatorAndValue.DeclarationOption,
                    filter.DeclarationSetId.Value, _listObjectCache);
                subViewModel.InitializeValues(filter.DeclarationOptionIds, filter.IngredientQueryTypeName);
                operatorAndValue.SubViewModel = subViewModel;
            }
                break;

            // A weight, volume or other unit converter is built fresh for each such clause from
            // the application-wide services on ViewModelBase, not from the view model
            // CreateInstance received. The editor then restores itself from the whole filter and
            // is awaited before being attached.
            case IngredientAllergenValueFilter ingredientAllergenValueFilter:
            {
                var property = QueryProperty.AllergenValue;
                var allergenValueUnitConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(new BestmixSharedBusinessServices(ViewModelBase.ApplicationServices.SharedBusinessServices));
                var operatorAndValue = CreateDefaultIngredientAllergenOperatorAndValueViewModel(allergenValueUnitConverter);
                await operatorAndValue.InitializeFilter(ingredientAllergenValueFilter);

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }
            // The claim editor gets the factory's query type and restores itself from the filter;
            // no converter is needed.
            case ClaimValueFilter claimValueFilter:
            {
                var property = QueryProperty.ClaimValue;
                var operatorAndValue = CreateDefaultClaimOperatorAndValueViewModel(_queryType);
                await operatorAndValue.InitializeFilter(claimValueFilter);

                filterClauseViewModel.Property = property;
                filterClauseViewModel.OperatorAndValue = operatorAndValue;
                break;
            }
       
         // Formula allergen values need no converter, unlike the ingredient version, so the editor
         // is created at once and then initialised from the filter.
         case FormulaAllergenValueFilter formulaAllergenValueFilter:
                {
                    var property = QueryProperty.AllergenValue;
                    var operatorAndValue = CreateDefaultFormulaAllergenOperatorAndValueViewModel();
                    await operatorAndValue.InitializeFilter(formulaAllergenValueFilter);

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                    break;
                }


            // The operator and value are restored before SetFormulaForecastProperty receives the
            // stored forecast list id.
            case RecipeForecastValueFilter recipeForecastValueFilter:
                {
                    var property = QueryProperty.Forecast;
                    var operatorAndValue = CreateForecastOperatorAndValue();
                    var filter = recipeForecastValueFilter;

                    operatorAndValue.Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName);
                    operatorAndValue.Value = filter.Value;
                    operatorAndValue.SetFormulaForecastProperty(filter.ForecastListId);

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }

                break;

            // All parsing of the selection operator, logical operator and ids is delegated to
            // CreateSelectionOperatorAndValue, which also handles missing ids.
            case SelectionFilter selectionFilter:
                {
                    var property = QueryProperty.Selection;
                    var operatorAndValue = CreateSelectionOperatorAndValue(selectionFilter.OperatorName, selectionFilter.FilterLogicalOperatorName, selectionFilter.SelectionIds);

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }

                break;

            // The ration composition type name picks the property: "Composition" gives
            // Composition, "CompositionBasis" gives CompositionBasis, and any other name,
            // including null, gives CompositionConcentrate. The raw name is also passed to the
            // editor.
            case RationCompositionValueFilter rationCompositionValueFilter:
                {
                    QueryProperty property;
                    if (rationCompositionValueFilter.RationCompositionTypeName == "Composition") property = QueryProperty.Composition;
                    else if (rationCompositionValueFilter.RationCompositionTypeName == "CompositionBasis") property = QueryProperty.CompositionBasis;
                    else property = QueryProperty.CompositionConcentrate;
                    var operatorAndValue = CreateRationCompositionOperatorAndValue(rationCompositionValueFilter.RationCompositionTypeName);
                    var filter = rationCompositionValueFilter;
                    operatorAndValue.MaterialType = NorrorelEnum.GetByName<RationCompositionMaterialType>( filter.MaterialTypeName);
                    operatorAndValue.CreateAndSetMaterial(filter.MaterialId);
   

                    var materialFilterOption = NorrorelEnum.GetByName<FormulaCompositionValueType>(filter.ValueTypeName);
                    // The value-type sub-editor is rebuilt only when a material id is stored; it
                    // gets the query type and the editor's restored material type.
                    if (filter.MaterialId != null)
                    {
                        operatorAndValue.MaterialFilterOption = materialFilterOption;
                        operatorAndValue.SubViewModel = new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService, _compositionConverter, materialFilterOption, _queryType, operatorAndValue.MaterialType)
                        {
                            UsageOperator = NorrorelEnum.GetByName<UsageFilterOperator>(filter.UsageOperatorName),
                            Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName),
                            Value = filter.Value
                        };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Constraint variant for rations. The type name is mapped to a property the same way,
            // and the constraint sub-editor is rebuilt only when a material id is stored.
            case RationCompositionConstraintFilter rationCompositionConstraintFilter:
                {
                    QueryProperty property;
                    if (rationCompositionConstraintFilter.RationCompositionTypeName == "Composition") property = QueryProperty.Composition;
                    else if (rationCompositionConstraintFilter.RationCompositionTypeName == "CompositionBasis") property = QueryProperty.CompositionBasis;
                    else property = QueryProperty.CompositionConcentrate;
                    var operatorAndValue = CreateRationCompositionOperatorAndValue(rationCompositionConstraintFilter.RationCompositionTypeName);
                    var filter = rationCompositionConstraintFilter;
                    operatorAndValue.MaterialType =
                        NorrorelEnum.GetByName<RationCompositionMaterialType>(filter.MaterialTypeName);
                    operatorAndValue.CreateAndSetMaterial(filter.MaterialId);

                    if (filter.MaterialId != null)
                    {
                        operatorAndValue.MaterialFilterOption = NorrorelEnum.GetByName<FormulaCompositionConstraint>(filter.ConstraintName);
                        operatorAndValue.SubViewModel =
                            new RationCompositionConstraintViewModel(_workingDataSet, _userSettingsService,
                                _compositionConverter)
                            {
                                Type =
                                    NorrorelEnum.GetByName<BestmixFormulaMaterialConstraintType>(filter.ConstraintTypeName),
                                Operator =
                                    NorrorelEnum.GetByName<NumericFilterOperator>(filter.ConstraintOperatorName),
                                Value = filter.Value
                            };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

          

            // Usage variant for rations: the same property mapping, with a usage sub-editor that
            // holds only the usage operator.
            case RationCompositionUsageFilter rationCompositionUsageFilter:
                {
                    QueryProperty property;
                    if (rationCompositionUsageFilter.RationCompositionTypeName == "Composition") property = QueryProperty.Composition;
                    else if (rationCompositionUsageFilter.RationCompositionTypeName == "CompositionBasis") property = QueryProperty.CompositionBasis;
                    else property = QueryProperty.CompositionConcentrate;
                    var operatorAndValue = CreateRationCompositionOperatorAndValue(rationCompositionUsageFilter.RationCompositionTypeName);
                    var filter = rationCompositionUsageFilter;
                    operatorAndValue.MaterialType =
                        NorrorelEnum.GetByName<RationCompositionMaterialType>(filter.MaterialTypeName);
                    operatorAndValue.CreateAndSetMaterial(filter.MaterialId);

                    if (filter.MaterialId != null)
                    {
                        operatorAndValue.MaterialFilterOption = NorrorelEnum.GetByName<FormulaCompositionUsage>(filter.UsageName);
                        operatorAndValue.SubViewModel =
                            new RationCompositionUsageViewModel(operatorAndValue.MaterialType, _queryType)
                            {
                                UsageOperator =
                                    NorrorelEnum.GetByName<UsageFilterOperator>(filter.UsageOperatorName)
                            };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Consolidated ration filters map to the consolidated properties: "Composition" gives
            // ConsolidatedComposition, "CompositionBasis" gives ConsolidatedCompositionBasis, and
            // anything else gives ConsolidatedCompositionConcentrate. The material type is always
            // Ingredient.
            case RationConsolidatedCompositionValueFilter rationCompositionValueFilter:
                {
                    QueryProperty property;
                    if (rationCompositionValueFilter.RationCompositionTypeName == "Composition") property = QueryProperty.ConsolidatedComposition;
                    else if (rationCompositionValueFilter.RationCompositionTypeName == "CompositionBasis")
                        property = QueryProperty.ConsolidatedCompositionBasis;
                    else property = QueryProperty.ConsolidatedCompositionConcentrate;

                    var operatorAndValue = CreateRationConsolidatedCompositionOperatorAndValue(rationCompositionValueFilter.RationCompositionTypeName);
                    var filter = rationCompositionValueFilter;
                    
                    operatorAndValue.CreateAndSetMaterial(filter.MaterialId);

                    var materialFilterOption = NorrorelEnum.GetByName<FormulaCompositionValueType>(filter.ValueTypeName);
                    if (filter.MaterialId != null)
                    {
                        operatorAndValue.MaterialFilterOption = materialFilterOption;
                        operatorAndValue.SubViewModel = new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService, _compositionConverter, materialFilterOption, _queryType, RationCompositionMaterialType.Ingredient)
                        {
                            UsageOperator = NorrorelEnum.GetByName<UsageFilterOperator>(filter.UsageOperatorName),
                            Operator = NorrorelEnum.GetByName<NumericFilterOperator>(filter.OperatorName),
                            Value = filter.Value
                        };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            // Consolidated constraint for rations; the same consolidated property mapping, with
            // the consolidated constraint types.
            case RationConsolidatedCompositionConstraintFilter rationCompositionConstraintFilter:
                {
                    QueryProperty property;
                    if (rationCompositionConstraintFilter.RationCompositionTypeName == "Composition") property = QueryProperty.ConsolidatedComposition;
                    else if (rationCompositionConstraintFilter.RationCompositionTypeName == "CompositionBasis") property = QueryProperty.ConsolidatedCompositionBasis;
                    else property = QueryProperty.ConsolidatedCompositionConcentrate;
                    var operatorAndValue = CreateRationConsolidatedCompositionOperatorAndValue(rationCompositionConstraintFilter.RationCompositionTypeName);
                    var filter = rationCompositionConstraintFilter;
                    operatorAndValue.CreateAndSetMaterial(filter.MaterialId);

                    if (filter.MaterialId != null)
                    {
                        operatorAndValue.MaterialFilterOption =
                            NorrorelEnum.GetByName<FormulaCompositionConstraint>(filter.ConstraintName);
                        operatorAndValue.SubViewModel =
                            new RationConsolidatedCompositionConstraintViewModel(_workingDataSet,
                                _userSettingsService, _compositionConverter)
                            {
                                Type =
                                    NorrorelEnum.GetByName<BestmixFormulaConsolidatedMaterialConstraintType>(filter.ConstraintTypeName),
                                Operator =
                                    NorrorelEnum.GetByName<NumericFilterOperator>(filter.ConstraintOperatorName),
                                Value = filter.Value
                            };
                    }

                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;
                }
                break;

            case RecipeUsedAsFilter recipeUsedAsFilter:
                {
                    var property = QueryProperty.RecipeUsedAs;
                    var operatorAndValue = CreateRecipeUsedAsViewModel();
                    // Picks the option whose Name equals the stored name. First throws
                    // InvalidOperationException when no option matches, which faults the returned
                    // task.
                    operatorAndValue.RecipeUsedAsOption = operatorAndValue.RecipeUsedAsOptions.Where(x => x.Name == recipeUsedAsFilter.RecipeUsedAsName).First();
                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;

                }
                break;

            // The operator and approval type are parsed from their names. Users are fetched from
            // the cache only when ids are stored, and stay null otherwise.
            case RecipeToApproveByFilter recipeToApproveByFilter:
                {
                    var property = QueryProperty.RecipeToApproveBy;
                    var filterOperator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(recipeToApproveByFilter.OperatorName);
                    var userApprovalType = NorrorelEnum.GetByName<RecipeUserApprovalType>(recipeToApproveByFilter.UserApprovalTypeName);
                    var users = recipeToApproveByFilter.UserIds != null ? _listObjectCache.Get<ListUser>(recipeToApproveByFilter.UserIds) : null;
                    var operatorAndValue = CreateRecipeToApproveByViewModel(filterOperator, userApprovalType, users);
                    filterClauseViewModel.Property = property;
                    filterClauseViewModel.OperatorAndValue = operatorAndValue;

                }
                break;

            default:
                // A filter type not listed above throws, so each new filter DTO needs its own case
                // here.
                throw new ArgumentOutOfRangeException();
        }

        return filterClauseViewModel;
    }

    /// <summary>
    /// Creates an empty editor for a property the user just picked. Null gives null. Properties
    /// that only make sense for some query kinds are switched on the query type name, and fall
    /// through to the final throw when that kind is not listed. Example: Recipe under a
    /// RecipeQueryDefinition throws, while Code gives a string editor under every query type.
    /// </summary>
    public async Task<IOperatorAndValueViewModel?> CreateOperatorAndValue(NorrorelEnum? clauseProperty)
    {
        if (clauseProperty == null) return null;
        // Only QueryProperty values are handled; any other NorrorelEnum falls through to the throw
        // at the end.
        if (clauseProperty is QueryProperty)
        {
            switch (clauseProperty.Name)
            {
                case "Composition":
                    // Composition depends on the query kind: product and compliance queries get
                    // the product editor, recipe and used-in-recipe queries get the recipe editor
                    // with Ingredient as the default material, and ration queries get the ration
                    // editor.
                    switch (_queryType.Name)
                    {
                        case "ProductQueryDefinition":
                        case "ComplianceFrameworkQueryDefinition":
                            return CreateProductCompositionOperatorAndValue();
                        case "RecipeQueryDefinition":
                        case "UsedInRecipeQueryDefinition":
                            return CreateRecipeCompositionOperatorAndValue(RecipeCompositionMaterialType.Ingredient);
                        case "RationQueryDefinition":
                            // nameof gives the string "Composition", the same name CreateClause
                            // compares when mapping stored ration filters to properties.
                            return CreateRationCompositionOperatorAndValue(nameof(QueryProperty.Composition));
                    }
                    break;
               
                // Consolidated composition uses the same query-kind split, and the ration editor
                // again gets "Composition" as its type name.
                case "ConsolidatedComposition":
                    switch (_queryType.Name)
                    {
                        case "ProductQueryDefinition":
                        case "ComplianceFrameworkQueryDefinition":
                            return CreateProductConsolidatedCompositionOperatorAndValue();
                        case "RecipeQueryDefinition":
                        case "UsedInRecipeQueryDefinition":
                            return CreateRecipeConsolidatedCompositionOperatorAndValue();
                        case "RationQueryDefinition":
                            return CreateRationConsolidatedCompositionOperatorAndValue(nameof(QueryProperty.Composition));
                    }
                    break;

                case "RecipeUsedAs":
                    switch (_queryType.Name)
                    {
                        case "RecipeQueryDefinition":
                        case "UsedInRecipeQueryDefinition":
                            return CreateRecipeUsedAsViewModel();
                    }
                    break;

             
                // The three analysis properties exist only for ingredient queries; each passes its
                // own property, which the editor keeps.
                case "BaseAnalysis":
                    switch (_queryType.Name)
                    {
                        case "IngredientQueryDefinition":
                            return CreateIngredientAnalysisOperatorAndValue(QueryProperty.BaseAnalysis);
                    }
                    break;

                case "SiteAnalysis":
                    switch (_queryType.Name)
                    {
                        case "IngredientQueryDefinition":
                            return CreateIngredientAnalysisOperatorAndValue(QueryProperty.SiteAnalysis);
                    }
                    break;

                case "CustomerAnalysis":
                    switch (_queryType.Name)
                    {
                        case "IngredientQueryDefinition":
                            return CreateIngredientAnalysisOperatorAndValue(QueryProperty.CustomerAnalysis);
                    }
                    break;
                // Recipe, ActiveProduct and Ration all build the same ingredient-formula editor
                // for ingredient queries and differ only in the property passed.
                case "Recipe":
                    switch (_queryType.Name)
                    {
                        case "IngredientQueryDefinition":
                            return CreateIngredientFormulaOperatorAndValueViewModel(QueryProperty.Recipe);
                    }
                    break;


                case "ActiveProduct":
                    switch (_queryType.Name)
                    {
                        case "IngredientQueryDefinition":
                            return CreateIngredientFormulaOperatorAndValueViewModel(QueryProperty.ActiveProduct);
                    }
                    break;
                case "Ration":
                    switch (_queryType.Name)
                    {
                        case "IngredientQueryDefinition":
                            return CreateIngredientFormulaOperatorAndValueViewModel(QueryProperty.Ration);
                    }
                    break;

                case "Availability":
                    switch (_queryType.Name)
                    {
                        case "IngredientQueryDefinition":
                            return CreateIngredientAvailabilityOperatorAndValueViewModel();
                    }
                    break;

                case "RecipeToApproveBy":
                    switch (_queryType.Name)
                    {
                        case "RecipeQueryDefinition":
                        case "UsedInRecipeQueryDefinition":
                            return CreateRecipeToApproveByViewModel();
                    }
                    break;

                // AllergenValue differs by query kind: ingredient queries build a unit converter
                // first, awaited from the application-wide services, while product queries use the
                // formula allergen editor, which needs none.
                case "AllergenValue":
                    switch (_queryType.Name)
                    {
                        case "IngredientQueryDefinition":
                            var allergenValueUnitConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(new BestmixSharedBusinessServices(ViewModelBase.ApplicationServices.SharedBusinessServices));
                            return CreateDefaultIngredientAllergenOperatorAndValueViewModel(allergenValueUnitConverter);
                        case "ProductQueryDefinition":
                            return CreateDefaultFormulaAllergenOperatorAndValueViewModel();
                    }
                    break;

                case "ClaimValue":
                    switch (_queryType.Name)
                    {
                        case "ProductQueryDefinition":
                            return CreateDefaultClaimOperatorAndValueViewModel(_queryType);
                    }
                    break;

                // From here on the cases do not check the query type, so these editors are
                // returned for any query kind. The string limits match those used when restoring
                // stored text filters.
                case "Code":
                    return CreateStringOperatorAndValue(20, true);

                case "Description":
                    return CreateStringOperatorAndValue(100);

                case "ExtendedDescription":
                    return CreateStringOperatorAndValue(200);

                case "Folder":
                    return CreateDefaultForeignKeyOperatorAndValue<ListFolder>();

                // Uses the folder list type with Recipe as the alternative folder type, the same
                // pairing CreateClause uses for stored RecipeFolder filters.
                case "RecipeFolder":
                    return CreateDefaultForeignKeyOperatorAndValue<ListFolder>(BestmixDomainType.Recipe);

                case "Site":
                    return CreateDefaultForeignKeyOperatorAndValue<ListSite>();

                case "Status":
                    return CreateDefaultForeignKeyOperatorAndValue<ListStatus>();

                case "Type":
                    return CreateTypeOperator();

                case "AnimalType":
                    return CreateDefaultForeignKeyOperatorAndValue<ListAnimalType>();

                case "InclusionRate":
                    return CreateInclusionRateOperatorAndValue();

                // Basis and concentrate properties always get the ration editor, since only ration
                // filters use them; the type name passed matches the stored ration composition
                // names.
                case "CompositionBasis":
                    return CreateRationCompositionOperatorAndValue(nameof(QueryProperty.CompositionBasis));

                case "CompositionConcentrate":
                    return CreateRationCompositionOperatorAndValue(nameof(QueryProperty.CompositionConcentrate));

                // The consolidated basis and concentrate editors receive the plain names
                // "CompositionBasis" and "CompositionConcentrate", not the consolidated property
                // names.
                case "ConsolidatedCompositionBasis":
                    return CreateRationConsolidatedCompositionOperatorAndValue(nameof(QueryProperty.CompositionBasis));

                case "ConsolidatedCompositionConcentrate":
                    return CreateRationConsolidatedCompositionOperatorAndValue(nameof(QueryProperty.CompositionConcentrate));

                case "Analysis":
                    return CreateAnalysisOperatorAndValue();

                case "Customer":
                    return CreateDefaultForeignKeyOperatorAndValue<ListCustomer>();

                case "Forecast":
                    return CreateForecastOperatorAndValue();

                case "Selection":
                    return CreateDefaultSelectionOperatorAndValue();
                case "Parameters":
                    return CreateParametersOperatorAndValue();
                case "Library":
                    return CreateFormulaLibraryOperatorAndValueViewModel();
                case "Ghs":
                    return CreateFormulaGhsLibraryOperatorAndValueViewModel();
                case "CompendiumRule":
                    return CreateDefaultForeignKeyOperatorAndValue<ListCompendiumRule>();
                case "Declaration":
                    return CreateDefaultIngredientDeclarationOperatorAndValue();
            }
        }

        // Reached for a non-QueryProperty value, for a property name with no case, or for a
        // query-kind case whose query type is not listed.
        throw new ArgumentOutOfRangeException();
    }


    /// <summary>
    /// Picks the mapper that turns clause view models back into DTOs for this query kind. Two cases
    /// use nameof and the rest use literals, but all compare against the same Name string; an
    /// unlisted query type throws NotImplementedException naming that type.
    /// </summary>
    public IViewModelToDtoMapper CreateViewModelToDtoMapper()
    {
        switch (_queryType.Name)
        {
            case "IngredientQueryDefinition":
                return new IngredientViewModelToDtoMapper();

            case "RecipeQueryDefinition":
                return new RecipeViewModelToDtoMapper();

            case "UsedInRecipeQueryDefinition":
                return new UsedInRecipeViewModelToDtoMapper();

            case "ProductQueryDefinition":
                return new ProductViewModelToDtoMapper();
            case "FormulaPushPullFrameworkQueryDefinition":
                return new FormulaPushPullFrameworkViewModelToDtoMapper();
            case "IngredientPushPullFrameworkQueryDefinition":
                return new IngredientPushPullFrameworkViewModelToDtoMapper();

            case nameof(BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition):
                return new ComplianceFrameworkViewModelToDtoMapper();

            case "RationQueryDefinition":
                return new RationViewModelToDtoMapper();

            case nameof(BestmixQueryDefinitionType.RecipeWorkflowQueryDefintion):
                return new RecipeWorkflowViewModelToDtoMapper();

            default:
                throw new NotImplementedException($"{_queryType} is not implemented as a valid query type");
        }
    }
    
    /// <summary>
    /// Builds the sub-editor that belongs to a product composition filter option. This factory
    /// passes itself to product composition editors through this interface. A null option gives
    /// null, a constraint option gives the consolidated constraint editor, a value type gives a
    /// value editor without query type, and anything else throws.
    /// </summary>
    public IProductCompositionSubViewModel CreateProductCompositionSubViewModel(NorrorelEnum? option)
    {
        switch (option)
        {
            case null:
                return null;
            case FormulaCompositionConstraint:
                return CreateFormulaCompositionConstraintViewModel();
            case FormulaCompositionValueType formulaCompositionValueType:
                return new FormulaCompositionValueTypeViewModel(_workingDataSet, _userSettingsService,
                    _compositionConverter, formulaCompositionValueType);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #region Private Methods

    /// <summary>
    /// The query type goes with the length limit and trim flag, so the string editor knows which
    /// query it belongs to.
    /// </summary>
    private StringOperatorAndValueViewModel CreateStringOperatorAndValue(int maxLength, bool doTrim = false)
    {
        return new StringOperatorAndValueViewModel(maxLength, doTrim, _queryType);
    }

    /// <summary>
    /// A new lookup-list editor starts with the IsIn operator and no selected items. The
    /// alternative folder type is passed on, and is null except for recipe folders.
    /// </summary>
    private ForeignKeyOperatorAndValueViewModel CreateDefaultForeignKeyOperatorAndValue<TList>(
        NorrorelDomainType? alternativeFolderType = null)
        where TList : class, IListObject
    {
        var filterOperator = ForeignKeyFilterOperator.IsIn;

        return new ForeignKeyOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions, typeof(TList),
            filterOperator, null, _queryType, alternativeFolderType);
    }

    /// <summary>
    /// Rebuilds a lookup-list editor from stored names and ids. The operator name is parsed, and
    /// the cache turns the ids into list objects of the requested type. The ids may be null and are
    /// handed to the cache as they are.
    /// </summary>
    private ForeignKeyOperatorAndValueViewModel CreateForeignKeyOperatorAndValue<TList>(string operatorName,
        IEnumerable<int>? selectedIds,
        NorrorelDomainType? alternativeFolderType = null)
        where TList : class, IListObject
    {
        var filterOperator = NorrorelEnum.GetByName<ForeignKeyFilterOperator>(operatorName);
        var list = _listObjectCache.Get<TList>(selectedIds);
        return new ForeignKeyOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions, typeof(TList),
            filterOperator, list, _queryType, alternativeFolderType);
    }

    /// <summary>
    /// Used for framework-equality filters: the caller supplies the operator object itself, and
    /// there is no selection and no alternative folder type.
    /// </summary>
    private ForeignKeyOperatorAndValueViewModel CreateForeignKeyOperatorAndValue<TList>(
        NorrorelEnum? filterOperator)
        where TList : class, IListObject
    {
        return new ForeignKeyOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions, typeof(TList),
            filterOperator, null, _queryType, null);
    }

    private FormulaTypeOperatorViewModel CreateTypeOperator()
    {
        return new FormulaTypeOperatorViewModel(_queryType);
    }

    private InclusionRateOperatorAndValueViewModel CreateInclusionRateOperatorAndValue()
    {
        return new InclusionRateOperatorAndValueViewModel();
    }

    /// <summary>
    /// The analysis editor receives the privacy delegate itself, so it can check privacy whenever
    /// it needs to.
    /// </summary>
    private FormulaAnalysisOperatorAndValueViewModel CreateAnalysisOperatorAndValue()
    {
        return new FormulaAnalysisOperatorAndValueViewModel(_isQueryDefinitionPrivate, _dialogProvider , _queryType);
    }


    /// <summary>
    /// Passes this factory as the product composition sub-view-model factory, so the editor's
    /// sub-editors come from CreateProductCompositionSubViewModel. The compendium flag also goes to
    /// the editor.
    /// </summary>
    private ProductCompositionOperatorAndValueViewModel CreateProductCompositionOperatorAndValue()
    {
        return new ProductCompositionOperatorAndValueViewModel(_dialogProvider, _listObjectCache, this, _apiClient, _gridContextBuilder, _buildFilterForCompendium);
    }

    /// <summary>
    /// The consolidated product editor also receives this factory, plus the query type, which the
    /// plain product editor does not get.
    /// </summary>
    private ProductConsolidatedCompositionOperatorAndValueViewModel CreateProductConsolidatedCompositionOperatorAndValue()
    {
        return new ProductConsolidatedCompositionOperatorAndValueViewModel(_dialogProvider, _listObjectCache, this, _queryType, _gridContextBuilder, _apiClient);
    }

    /// <summary>
    /// Each parameters editor gets the formula factory, so it can build the same text, boolean,
    /// field-list and numeric sub-editors that CreateClause restores.
    /// </summary>
    private FormulaParametersOperatorAndValueViewModel CreateParametersOperatorAndValue()
    {
        return new FormulaParametersOperatorAndValueViewModel(_formulaViewModelFactory, _dialogProvider, _listObjectCache);
    }

    private FormulaLibraryOperatorAndValueViewModel CreateFormulaLibraryOperatorAndValueViewModel()
    {
        return new FormulaLibraryOperatorAndValueViewModel(_userSettingsService, _dialogProvider);
    }

    private FormulaGhsLibraryOperatorAndValueViewModel CreateFormulaGhsLibraryOperatorAndValueViewModel()
    {
        return new FormulaGhsLibraryOperatorAndValueViewModel(_dialogProvider);
    }



    
    /// <summary>
    /// Public so the interface method above and other callers can get a product consolidated
    /// constraint editor that shares this factory's data set, settings and converter.
    /// </summary>
    public ProductConsolidatedCompositionConstraintViewModel CreateFormulaCompositionConstraintViewModel()
    {
        return new ProductConsolidatedCompositionConstraintViewModel(_workingDataSet, _userSettingsService,
            _compositionConverter);
    }

    /// <summary>
    /// The query type is always IngredientQueryDefinition here, not the factory's own query type,
    /// because these analysis properties are only offered for ingredient queries.
    /// </summary>
    private AnalysisOperatorAndValueViewModel CreateIngredientAnalysisOperatorAndValue(QueryProperty analysisType)
    {
        return new AnalysisOperatorAndValueViewModel(analysisType, _isQueryDefinitionPrivate, _dialogProvider  ,_listObjectCache, BestmixQueryDefinitionType.IngredientQueryDefinition);
    }

    /// <summary>
    /// The declaration editor gets the declaration sub-factory, so it can build option sub-editors
    /// itself once the user picks an option.
    /// </summary>
    private IngredientDeclarationOperatorAndValueViewModel CreateDefaultIngredientDeclarationOperatorAndValue()
    {
        return new IngredientDeclarationOperatorAndValueViewModel(_listObjectCache, _ingredientDeclarationSubViewModelFactory);
    }

    /// <summary>
    /// The converter is a parameter, not a field, because it is built on demand for each allergen
    /// clause and not in CreateInstance.
    /// </summary>
    private IngredientAllergenValueViewModel CreateDefaultIngredientAllergenOperatorAndValueViewModel(
        UnitConverterWeightOrVolumeOrOther allergenValueUnitConverter)
    {
        return new IngredientAllergenValueViewModel(_dialogProvider, _listObjectCache, allergenValueUnitConverter);
    }
    
    private ClaimValueViewModel CreateDefaultClaimOperatorAndValueViewModel(BestmixQueryDefinitionType queryType)
    {
        return new ClaimValueViewModel(_dialogProvider, queryType, _listObjectCache);
    }

    private FormulaAllergenValueViewModel CreateDefaultFormulaAllergenOperatorAndValueViewModel()
    {
        return new FormulaAllergenValueViewModel(_dialogProvider, _listObjectCache);
    }

    private IngredientFormulaOperatorAndValueViewModel CreateIngredientFormulaOperatorAndValueViewModel(
        QueryProperty property)
    {
        return new IngredientFormulaOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions,
            property);
    }

    private IngredientAvailabilityOperatorAndValueViewModel CreateIngredientAvailabilityOperatorAndValueViewModel()
    {
        return new IngredientAvailabilityOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions);
    }

    /// <summary>
    /// Takes the query type's name rather than the enum, together with the recipe sub-factory and
    /// the default material type the editor starts with.
    /// </summary>
    private RecipeCompositionOperatorAndValueViewModel CreateRecipeCompositionOperatorAndValue(
        RecipeCompositionMaterialType defaultMaterialType)
    {
        return new RecipeCompositionOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions,
            _recipeCompositionSubViewModelFactory, _queryType.Name, _gridContextBuilder, _apiClient, defaultMaterialType);
    }

    private RecipeConsolidatedCompositionOperatorAndValueViewModel CreateRecipeConsolidatedCompositionOperatorAndValue()
    {
        return new RecipeConsolidatedCompositionOperatorAndValueViewModel(_dialogProvider, _listObjectCache,
            _recipeCompositionSubViewModelFactory, _queryType.Name, _gridContextBuilder, _apiClient);
    }

    private RecipeUsedAsViewModel CreateRecipeUsedAsViewModel()
    {
        return new RecipeUsedAsViewModel();
    }

    /// <summary>
    /// The ration composition type name ("Composition", "CompositionBasis" or
    /// "CompositionConcentrate") tells the editor which variant it is. The shared working data set
    /// is passed too.
    /// </summary>
    private RationCompositionOperatorAndValueViewModel CreateRationCompositionOperatorAndValue(
        string rationCompositionTypeName)
    {
        return new RationCompositionOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions,
            _rationCompositionSubViewModelFactory, _queryType.Name, _gridContextBuilder, rationCompositionTypeName, _workingDataSet, _apiClient);
    }
    private RationConsolidatedCompositionOperatorAndValueViewModel CreateRationConsolidatedCompositionOperatorAndValue(
        string rationCompositionTypeName)
    {
        return new RationConsolidatedCompositionOperatorAndValueViewModel(_dialogProvider, _listObjectCache, _permissions,
            _rationCompositionSubViewModelFactory, _queryType.Name, _gridContextBuilder, rationCompositionTypeName, _workingDataSet, _apiClient);
    }

    /// <summary>
    /// The only editor that receives the consumption converter, together with the privacy delegate
    /// and the working data set.
    /// </summary>
    private RecipeForecastOperatorAndValueViewModel CreateForecastOperatorAndValue()
    {
        return new RecipeForecastOperatorAndValueViewModel(_isQueryDefinitionPrivate, _dialogProvider, _listObjectCache, _workingDataSet, _consumptionConverter);
    }

    /// <summary>
    /// A new selection editor starts with IsIn and the And logical operator and no selections. Its
    /// domain type comes from the factory's query type.
    /// </summary>
    private SelectionOperatorAndValueViewModel CreateDefaultSelectionOperatorAndValue()
    {
        var filterOperator = SelectionFilterOperator.IsIn;
        return new SelectionOperatorAndValueViewModel(_dialogProvider, _queryType.GetDomainType(), filterOperator, FilterLogicalOperator.And, null);
    }

    /// <summary>
    /// Rebuilds a selection editor. The cache is queried only when at least one id is stored; null
    /// or empty ids give an empty list, not null. Example: null ids give an empty list, while ids 5
    /// and 9 are both looked up.
    /// </summary>
    private SelectionOperatorAndValueViewModel CreateSelectionOperatorAndValue(string? operatorName,
        string? logicalOperatorName,
        IEnumerable<int>? selectedIds)
    {
        var filterOperator = NorrorelEnum.GetByName<SelectionFilterOperator>(operatorName);
        var logicalOperator = NorrorelEnum.GetByName<FilterLogicalOperator>(logicalOperatorName);
        var list = selectedIds is not null && selectedIds.Any()
            ? _listObjectCache.Get<ListSelection>(selectedIds)
            : new List<ListSelection>();
        var domainType = _queryType.GetDomainType();

        return new SelectionOperatorAndValueViewModel(_dialogProvider, domainType, filterOperator, logicalOperator, list);
    }

    /// <summary>
    /// Every argument is optional: CreateOperatorAndValue passes none to get an empty editor, and
    /// CreateClause passes the parsed operator, approval type and cached users.
    /// </summary>
    private RecipeToApproveByViewModel CreateRecipeToApproveByViewModel(
        ForeignKeyFilterOperator? filterOperator = null,
        RecipeUserApprovalType? userApprovalType = null,
        List<ListUser>? users = null)
    {
        return new RecipeToApproveByViewModel(_dialogProvider, filterOperator, userApprovalType, users);
    }


    #endregion Private Methods

 
}
