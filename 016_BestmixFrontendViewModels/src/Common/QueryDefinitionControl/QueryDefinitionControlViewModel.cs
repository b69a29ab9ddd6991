/*
 * Backs an editable query filter: a root group holding clauses and nested groups, which the user
 * changes through add, group, ungroup and delete commands. LoadFilter fills the state. It reads
 * the customer-specific filter name from the typed filter DTO, maps its group tree into view
 * models asynchronously, can sync the Customer property on clauses, builds the query-in lookup
 * form and validates. Edits go through OnChanges, which sets HasChanges and clears the error
 * message, and GetFilterDto maps the tree back. Free text can also be sent to a server function,
 * and the JSON it returns is passed to a callback that the owner supplies.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.IngredientPushPullFramework;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.UsedInRecipe;
using Bestmix.Domain.Dtos.QueryDefinitions.Workflow;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;

/// <summary>
/// Each property setter returns early when the value is unchanged, so PropertyChanged is raised
/// only for real changes.
/// </summary>
public class QueryDefinitionControlViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Created in the constructor from the factory, while the reverse mapper is passed in.
    /// </summary>
    private readonly DtoToViewModelMapper _dtoToViewModelMapper;
    private readonly IViewModelToDtoMapper _viewModelToDtoMapper;
    private readonly BestmixQueryDefinitionType _queryDefinitionType;
    private readonly IViewModelFactory _viewModelFactory;
    /// <summary>
    /// Fixed at construction from the query definition type; it controls the Customer-property and
    /// query-in steps below.
    /// </summary>
    private readonly bool _hasCustomerSpecificFilter;
    /// <summary>
    /// Supplies the command builder, dialog provider, permissions and server function execution
    /// used below.
    /// </summary>
    private readonly ViewModelBase _parent;
    private readonly Func<string, Task> _processGeneratedJson;
    private bool _hasChanges;
    private NorrorelTranslateToken _errorMessageToken;
    /// <summary>
    /// Starts as an empty root group, so the root is not null before LoadFilter assigns one.
    /// </summary>
    private FilterGroupViewModel _filterGroup = new FilterGroupViewModel();
    private string _selectedCustomerSpecificFilterName;
    /// <summary>
    /// Stays null until LoadFilter builds it, which happens only for types that have a
    /// customer-specific filter.
    /// </summary>
    private NorrorelFormContext<QueryDefinitionControlViewModel> _queryInFormContext;
    private bool _queryInVisible;
    private string _aiGenerateText;
    private NorrorelTranslateToken _aiGenerateTextWaterMark = "Type here the description of the query you want to generate e.g. 'Give me all recipes that contain minimum 10% lactation milk'".AsToken();
    /// <summary>
    /// The commands are created before the dependency fields are assigned; their handlers read
    /// those fields only when invoked. The AI command is async and comes from the parent's command
    /// builder, not from RelayCommand.
    /// </summary>
    public QueryDefinitionControlViewModel(ViewModelBase parent, IViewModelFactory viewModelFactory, IViewModelToDtoMapper viewModelToDtoMapper, BestmixQueryDefinitionType queryDefinitionType, Func<string, Task> processGeneratedJson, bool queryInVisible = true)
    {
        _parent = parent;
        AddClauseCommand = new RelayCommand(AddClause);
        GroupCommand = new RelayCommand(Group, CanGroup);
        UndoGroupingCommand = new RelayCommand(UndoGrouping);
        DeleteCommand = new RelayCommand(Delete, CanDelete);
        AiGenerateCommand = _parent.CommandBuilder.CreateAsync(AiGenerate);
        QueryInVisible = queryInVisible;
        _viewModelFactory = viewModelFactory;
        _dtoToViewModelMapper = new DtoToViewModelMapper(_viewModelFactory);
        _viewModelToDtoMapper = viewModelToDtoMapper;
        _queryDefinitionType = queryDefinitionType;
        _hasCustomerSpecificFilter = BestmixQueryDefinitionType.HasCustomerSpecificFilter(queryDefinitionType);
        _processGeneratedJson = processGeneratedJson;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool HasChanges
    {
        get => _hasChanges;
        private set
        {
            if (_hasChanges == value)
            {
                return;
            }

            _hasChanges = value;
            OnPropertyChanged();
        }
    }

    public bool ShowErrorMessage => ErrorMessageToken != null;

    public NorrorelTranslateToken ErrorMessageToken
    {
        get => _errorMessageToken;
        private set
        {
            // The static Equals handles null on either side, so clearing an already-null token
            // raises nothing.
            if (Equals(_errorMessageToken, value))
            {
                return;
            }

            _errorMessageToken = value;
            // ShowErrorMessage has no setter of its own, so its notification is raised here
            // together with the token's.
            OnPropertyChanged(nameof(ShowErrorMessage));
            OnPropertyChanged(nameof(ErrorMessageToken));
        }
    }

    /// <summary>
    /// Only LoadFilter replaces the root; the other edits change the existing tree in place.
    /// </summary>
    public FilterGroupViewModel FilterGroup
    {
        get => _filterGroup;
        private set
        {
            if (Equals(_filterGroup, value))
            {
                return;
            }

            _filterGroup = value;
            OnPropertyChanged();
        }
    }

    public string SelectedCustomerSpecificFilterName
    {
        get => _selectedCustomerSpecificFilterName;
        // Only stores the name, compared case-sensitively; setting it directly does not touch the
        // clauses, which OnCustomerSpecificFilterChanged updates.
        set
        {
            if (string.Equals(_selectedCustomerSpecificFilterName, value, StringComparison.Ordinal))
            {
                return;
            }

            _selectedCustomerSpecificFilterName = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFormContext<QueryDefinitionControlViewModel> QueryInFormContext
    {
        get => _queryInFormContext;
        set
        {
            if (Equals(_queryInFormContext, value))
            {
                return;
            }

            _queryInFormContext = value;
            OnPropertyChanged();
        }
    }

    public bool QueryInVisible
    {
        get => _queryInVisible;
        // Assigned only in the constructor.
        private set
        {
            if (_queryInVisible == value)
            {
                return;
            }

            _queryInVisible = value;
            OnPropertyChanged();
        }
    }

    public ICommand AddClauseCommand { get; }
    public ICommand GroupCommand { get; }
    public ICommand UndoGroupingCommand { get; }
    public ICommand DeleteCommand { get; }

    /// <summary>
    /// The DTO must be the concrete filter class that matches the query definition type, or the
    /// cast throws InvalidCastException.
    /// </summary>
    public async Task LoadFilter(IFilter filterDto, bool cleanUpCustomerProperties = false)
    {
        // An unknown type name throws ArgumentOutOfRangeException, and types without a
        // customer-specific filter get a null name.
        SelectedCustomerSpecificFilterName = _queryDefinitionType.Name switch
        {
            "RecipeQueryDefinition" => ((RecipeFilter)filterDto).CustomerSpecificFilterName,
            "UsedInRecipeQueryDefinition" => ((UsedInRecipeFilter)filterDto).CustomerSpecificFilterName,
            "IngredientQueryDefinition" => ((IngredientFilter)filterDto).CustomerSpecificFilterName,
            "ProductQueryDefinition" => null,
            "FormulaPushPullFrameworkQueryDefinition" => null,
            "IngredientPushPullFrameworkQueryDefinition" => ((IngredientPushPullFrameworkFilter)filterDto).CustomerSpecificFilterName,
            "ComplianceFrameworkQueryDefinition" => null,
            "RationQueryDefinition" => null,
            "RecipeWorkflowQueryDefintion" => ((RecipeWorkflowFilter)filterDto).CustomerSpecificFilterName,
            _ => throw new ArgumentOutOfRangeException()
        };

        // The mapped tree replaces the old root as a whole and raises the FilterGroup
        // notification.
        FilterGroup = await _dtoToViewModelMapper.Map(filterDto.FilterGroup);

        if (_hasCustomerSpecificFilter)
        {
            // When requested, clauses in every group get their Customer property shown or hidden
            // to match the loaded name; otherwise the clauses are left as mapped.
            if (cleanUpCustomerProperties)
            {
                AddOrDeleteCustomerFilterClauseInGroup(SelectedCustomerSpecificFilterName);
            }
            
            // A new form context is built and assigned on each load.
            QueryInFormContext = GetQueryInFormContext();
        }

        // HasChanges is not reset here; SetStateToNoChanges does that.
        ShowValidationErrors();
    }

    /// <summary>
    /// Maps the current root back to a DTO without validating it first.
    /// </summary>
    public IFilterGroup GetFilterDto()
    {
        return _viewModelToDtoMapper.Map(FilterGroup);
    }

    public void SetStateToNoChanges()
    {
        HasChanges = false;
    }

    /// <summary>
    /// Validates the tree but only clears the message when it is valid. It never sets a message
    /// itself; AddClause copies the root's token when there are errors.
    /// </summary>
    public void ShowValidationErrors()
    {
        FilterGroup.Validate();

        if (!FilterGroup.HasErrors)
        {
            ErrorMessageToken = null;
        }
    }

    /// <summary>
    /// Builds a one-field form: an enum lookup over the customer-specific filters for the current
    /// type, bound to SelectedCustomerSpecificFilterName, with OnCustomerSpecificFilterChanged as
    /// its change handler. The ingredient types share one enum and the three recipe-based types
    /// share the other; any other type throws ArgumentOutOfRangeException.
    /// </summary>
    private NorrorelFormContext<QueryDefinitionControlViewModel> GetQueryInFormContext()
    {
        var builder = new NorrorelFormContext<QueryDefinitionControlViewModel>();

        var customerSpecificFilters = NorrorelEnum.GetAll(_queryDefinitionType.Name switch
        {
            "IngredientQueryDefinition" => typeof(IngredientCustomerSpecificFilter),
            "IngredientPushPullFrameworkQueryDefinition" => typeof(IngredientCustomerSpecificFilter),
            "RecipeQueryDefinition" => typeof(RecipeCustomerSpecificFilter),
            "UsedInRecipeQueryDefinition" => typeof(RecipeCustomerSpecificFilter),
            "RecipeWorkflowQueryDefintion" => typeof(RecipeCustomerSpecificFilter),
            _ => throw new ArgumentOutOfRangeException(),
        });

        builder.AddFieldEnumLookup(
            BestmixToken.UILabel_QueryIn,
            static x => x.SelectedCustomerSpecificFilterName,
            customerSpecificFilters,
            (Func<string, Task>)OnCustomerSpecificFilterChanged, DisplayWidth.Auto);

        builder.DynamicEntity = () => this;

        return builder;
    }

    /// <summary>
    /// Stores the name first. For types with a customer filter, picking General deletes every
    /// Customer clause and prunes the groups, then hides Customer in the remaining clauses. Any
    /// other choice shows Customer in clauses that lack it. Only that branch marks a change.
    /// </summary>
    private Task OnCustomerSpecificFilterChanged(string customerSpecificFilterName)
    {
        SelectedCustomerSpecificFilterName = customerSpecificFilterName;

        if (_hasCustomerSpecificFilter)
        {
            if (IsGeneralCustomerFilterSelected(customerSpecificFilterName))
            {
                RemoveAllCustomerFilters();
            }

            AddOrDeleteCustomerFilterClauseInGroup(customerSpecificFilterName);
            OnChanges();
        }

        return Task.CompletedTask;
    }
    
    /// <summary>
    /// One call to the helper touches only a group's direct clauses, so it is applied to the root
    /// and to each nested group.
    /// </summary>
    private void AddOrDeleteCustomerFilterClauseInGroup(string customerSpecificFilterName)
    {
        var filterGroups = GetFlattenedListOfFilterGroups();

        foreach (var filterGroup in filterGroups)
        {
            AddOrDeleteCustomerFilterClause(customerSpecificFilterName, filterGroup);
        }
    }

    private static void AddOrDeleteCustomerFilterClause(string customerSpecificFilterName, FilterGroupViewModel filterGroup)
    {
        // Only this group's direct clauses are visited; nested groups are not.
        var filterClauses = filterGroup.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>();

        if (IsGeneralCustomerFilterSelected(customerSpecificFilterName))
        {
            filterClauses.ForEach(fc =>
            {
                fc.HideProperty(QueryProperty.Customer);
            });
        }
        else
        {
            filterClauses.ForEach(fc =>
            {
                if (!fc.Properties.Contains(QueryProperty.Customer))
                {
                    fc.ShowProperty(QueryProperty.Customer);
                }
            });
        }
    }
    
    /// <summary>
    /// Compares against the General entry of both enums by name, so the ingredient and recipe
    /// families share one check.
    /// </summary>
    private static bool IsGeneralCustomerFilterSelected(string customerSpecificFilterName)
    {
        return customerSpecificFilterName == IngredientCustomerSpecificFilter.General.Name || customerSpecificFilterName == RecipeCustomerSpecificFilter.General.Name;
    }
    
    /// <summary>
    /// Removes every clause whose property is Customer from every group, then prunes each group
    /// once all removals are done.
    /// </summary>
    private void RemoveAllCustomerFilters()
    {
        var filterGroups = GetFlattenedListOfFilterGroups();

        foreach (var filterGroup in filterGroups)
        {
            filterGroup.FilterClauseOrGroupCollection
                .OfType<FilterClauseViewModel>()
                .Where(x => x.Property == QueryProperty.Customer)
                .ToList()
                .ForEach(x =>
                {
                    filterGroup.Remove(x);
                });
        }

        filterGroups.ForEach(x => x.Prune());
    }

    /// <summary>
    /// Refuses to add a clause while the tree has errors and shows the root's error token instead.
    /// Null appends to the root, a group appends into that group, and any other clause or group
    /// inserts a new clause right after itself in its parent. Other argument types throw
    /// ArgumentException.
    /// </summary>
    private void AddClause(object commandParameter)
    {
        ShowValidationErrors();

        if (FilterGroup.HasErrors)
        {
            ErrorMessageToken = FilterGroup.ErrorMessageToken;

            return;
        }

        switch (commandParameter)
        {
            case null:
                FilterGroup.Add(_viewModelFactory.CreateClause());

                // The Customer rule is applied here to the root's direct clauses, including the
                // new one.
                if (_hasCustomerSpecificFilter)
                {
                    AddOrDeleteCustomerFilterClause(SelectedCustomerSpecificFilterName, FilterGroup);
                }

                break;
            // Switch cases match in order, so a group argument is caught here before the general
            // case below.
            case FilterGroupViewModel filterGroup:
                filterGroup.Add(_viewModelFactory.CreateClause());
                break;
            case IFilterClauseOrGroupViewModel filterClauseOrGroup:
                {
                    // For example, an item at index 2 of its parent gets the new clause at index
                    // 3.
                    var index = filterClauseOrGroup.Parent.FilterClauseOrGroupCollection.IndexOf(filterClauseOrGroup) + 1;

                    filterClauseOrGroup.Parent.Insert(index, _viewModelFactory.CreateClause());
                    break;
                }
            default:
                throw new ArgumentException();
        }

        OnChanges();
    }

    /// <summary>
    /// Enabled only when all selected clauses sit in one group, more than one is selected, and not
    /// every item in that group is selected. With 4 items and 2 selected clauses it is enabled;
    /// with 4 of 4, with only 1, or with selections in two groups it is not.
    /// </summary>
    private bool CanGroup(object commandParameter)
    {
        var filterGroups = GetFlattenedListOfFilterGroups()
            .Where(x => x.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>().Any(fr => fr.IsSelected))
            .ToList();

        if (filterGroups.Count() != 1)
        {
            return false;
        }

        var filterGroup = filterGroups.Single();

        var count = filterGroup.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>().ToList().Count(x => x.IsSelected);

        return count > 1 && count != filterGroup.FilterClauseOrGroupCollection.Count;
    }

    /// <summary>
    /// Single throws unless exactly one group has selected clauses, the same condition CanGroup
    /// checks. The selected clauses move into a new group with the parent's operator, placed where
    /// the first of them stood.
    /// </summary>
    private void Group(object commandParameter)
    {
        var filterGroup = GetFlattenedListOfFilterGroups()
            .Single(x => x.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>().Any(fr => fr.IsSelected));

        var filterClauses = filterGroup.FilterClauseOrGroupCollection
            .OfType<FilterClauseViewModel>()
            .Where(x => x.IsSelected)
            .ToList();

        // Taken before the removals; for [A, B*, C, D*] it is 1, the list becomes [A, C], and the
        // new group lands at 1 to give [A, (B, D), C].
        var index = filterGroup.FilterClauseOrGroupCollection.IndexOf(filterClauses.First());

        // Selections are cleared so the moved clauses do not stay selected inside the new group.
        filterClauses.ForEach(x => { x.IsSelected = false; });
        filterClauses.ForEach(x => { filterGroup.Remove(x); });

        var newFilterGroup = new FilterGroupViewModel
        {
            Operator = filterGroup.Operator
        };

        filterClauses.ForEach(x =>
        {
            newFilterGroup.Add(x);
        });

        filterGroup.Insert(index, newFilterGroup);
        OnChanges();
    }

    /// <summary>
    /// The argument is cast to a group, so any other type throws. The group is replaced in its
    /// parent by its own items, placed at the group's former position.
    /// </summary>
    private void UndoGrouping(object commandParameter)
    {
        var filterGroup = (FilterGroupViewModel)commandParameter;

        var parentFilterGroup = filterGroup.Parent;
        var index = parentFilterGroup.FilterClauseOrGroupCollection.IndexOf(filterGroup);

        parentFilterGroup.Remove(filterGroup);

        // Inserting in reverse at a fixed index keeps the order: X and Y at index 2 are inserted Y
        // then X, ending at 2 and 3 as X, Y.
        foreach (var filterClauseOrGroup in filterGroup.FilterClauseOrGroupCollection.Reverse())
        {
            parentFilterGroup.Insert(index, filterClauseOrGroup);
        }

        OnChanges();
    }

    private bool CanDelete(object commandParameter)
    {
        // Checks all descendant clauses, so a selection in any nested group enables deletion.
        return FilterGroup.GetDescendantFilterClauses().Any(x => x.IsSelected);
    }

    private void Delete(object commandParameter)
    {
        // The list is taken once; selected clauses are removed from every group before any group
        // is pruned.
        var filterGroups = GetFlattenedListOfFilterGroups();

        foreach (var filterGroup in filterGroups)
        {
            filterGroup.FilterClauseOrGroupCollection.Where(x => x is FilterClauseViewModel fc && fc.IsSelected)
                .ToList()
                .ForEach(x =>
                {
                    filterGroup.Remove(x);
                });
        }

        foreach (var filterGroup in filterGroups)
        {
            filterGroup.Prune();
        }

        OnChanges();
    }

    /// <summary>
    /// Replaces the clause's operator-and-value editor with one built for its new property. The
    /// change is marked only after the factory call completes, and callers cannot await it.
    /// </summary>
    public async void OnFilterClausePropertyChanged(FilterClauseViewModel clause)
    {
        clause.OperatorAndValue = await _viewModelFactory.CreateOperatorAndValue(clause.Property);
        OnChanges();
    }

    /// <summary>
    /// Each of these three public hooks only marks a change and clears the error.
    /// </summary>
    public void OnLogicalOperatorChanged()
    {
        OnChanges();
    }

    public void OnFilterClauseOperatorChanged()
    {
        OnChanges();
    }

    public void OnFilterClauseValueChanged()
    {
        OnChanges();
    }

    private List<FilterGroupViewModel> GetFlattenedListOfFilterGroups()
    {
        // Returns a new list with the root first, so groups can be changed while a caller loops
        // over it.
        return new[] { FilterGroup }.Concat(FilterGroup.GetDescendantFilterGroups()).ToList();
    }

    private void OnChanges()
    {
        // Any edit dismisses the current error message, even though the tree is not validated
        // again.
        HasChanges = true;
        ErrorMessageToken = null;
    }

    public ICommand AiGenerateCommand { get; }
    /// <summary>
    /// Read from the parent's permissions each time it is accessed; no change notification is
    /// raised for it.
    /// </summary>
    public bool IsAiGenerateVisible => _parent.Permissions.HasFeature(BestmixFeature.ShowHidden);

    public string AiGenerateText
    {
        get => _aiGenerateText;
        set
        {
            if (string.Equals(_aiGenerateText, value, StringComparison.Ordinal))
            {
                return;
            }

            _aiGenerateText = value;
            OnPropertyChanged();
        }
    }

    public NorrorelTranslateToken AiGenerateTextWaterMark
    {
        get => _aiGenerateTextWaterMark;
        set
        {
            if (Equals(_aiGenerateTextWaterMark, value))
            {
                return;
            }

            _aiGenerateTextWaterMark = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Blank or whitespace text shows a message box and stops. Otherwise the text and the query
    /// definition type are sent to a server function along with an empty QueryDefinition. On
    /// success, non-blank JSON from the result goes to the owner's callback; a failed response ends
    /// the method with no further action.
    /// </summary>
    public async Task AiGenerate()
    {
        if (string.IsNullOrWhiteSpace(AiGenerateText))
        {
            _parent.DialogProvider.ShowMessageBox(
                null,
                "Please enter the description of the query you want to generate".AsToken(),
                "Empty text".AsToken(),
                MsgBoxButton.Ok,
                MsgBoxImage.Asterisk
            );

            return;
        }

        var response = await _parent.ExecuteFunction(
            ApiFunction.AiGenerateQueryDefinition,
            new QueryDefinition(),
            new FunctionArgument().WithString(AiGenerateText).WithEnum(_queryDefinitionType)
        );

        if (response.Success)
        {
            var json = response.Result.Json;

            if (!string.IsNullOrWhiteSpace(json))
            {
                await _processGeneratedJson(json);
            }
        }
    }

    /// <summary>
    /// The property name defaults to the calling member, so setters can call this without
    /// arguments.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
