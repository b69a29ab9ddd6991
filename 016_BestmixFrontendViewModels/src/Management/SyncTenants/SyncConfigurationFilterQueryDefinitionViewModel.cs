/*
 * Holds one filter group of clauses for a sync configuration and builds clause and operator view
 * models through a factory, which InitializePreview must create before filters are loaded, clauses
 * added or table context set. ApplyRule stores the allowed property names, the operator list for
 * each property and a default property. It then hides disallowed properties on each direct clause,
 * presets the default, and narrows operators, translating rule operator names into the names the
 * string and foreign-key operator view models use. Edits go through OnChanges, which marks
 * changes, clears the error token and raises QueryChanged. Validation sets ErrorMessageToken, and
 * a failed validation stops AddClause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.Blobs.SyncTenants;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.Dtos.SyncTenants;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.SyncConfiguration;
using Bestmix.Frontend.ViewModels.Helpers.SyncTenants;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Management.SyncTenants;

[AddINotifyPropertyChangedInterface]
public class SyncConfigurationFilterQueryDefinitionViewModel
{
    /// <summary>
    /// Operator names as rule definitions spell them; NormalizeOperatorNamesForRule maps them to
    /// the names the string and foreign-key operator view models use.
    /// </summary>
    private const string RuleEqualsString = nameof(StringFilterOperator.Equals);
    private const string RuleDoesNotEqual = nameof(StringFilterOperator.DoesNotEqual);
    private const string RuleIs = "Is";
    private const string RuleIsNot = "IsNot";
    private readonly ViewModelBase _owner;
    /// <summary>
    /// Null until InitializePreview completes, so methods that dereference it need that call to
    /// have finished first.
    /// </summary>
    private SyncConfigurationQueryViewModelFactory _syncViewModelFactory;
    /// <summary>
    /// Null until ApplyRule runs; while null, ApplyRuleToClause hides no properties.
    /// </summary>
    private HashSet<string> _allowedPropertiesByName;
    /// <summary>
    /// When a rule lists a property name twice, only the first entry's operators are used.
    /// </summary>
    private Dictionary<string, SyncConfigurationFilterRulePropertyDto> _rulePropertiesByName;
    private QueryProperty _defaultProperty;

    public SyncConfigurationFilterQueryDefinitionViewModel(ViewModelBase owner)
    {
        _owner = owner;
        AddClauseCommand = new RelayCommand(AddClause);
        DeleteCommand = new RelayCommand(Delete, CanDelete);
        QueryInVisible = false;
    }

    public bool HasChanges { get; private set; }

    public bool HasSelectedClauses
    {
        get
        {
            // A null descendant list counts as no selection.
            List<FilterClauseViewModel> filterClauses = FilterGroup.GetDescendantFilterClauses();
            if (filterClauses == null)
            {
                return false;
            }

            return filterClauses.Any(x => x.IsSelected);
        }
    }

    /// <summary>
    /// Counts only direct clauses, not nested groups; true from two clauses upward.
    /// </summary>
    public bool HasAdditionalClauses => FilterGroup.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>()?.Count() > 1;

    public bool ShowErrorMessage => ErrorMessageToken != null;

    public NorrorelTranslateToken ErrorMessageToken { get; set; }

    public FilterGroupViewModel FilterGroup { get; set; } = new();

    public ICommand AddClauseCommand { get; }

    public ICommand DeleteCommand { get; }

    public NorrorelFormContext<SyncConfigurationFilterQueryDefinitionViewModel> QueryInFormContext { get; set; }

    public bool QueryInVisible { get; private set; }

    public event Action QueryChanged;

    public async Task InitializePreview()
    {
        // The factory is created before the change flag is reset.
        _syncViewModelFactory = await SyncConfigurationQueryViewModelFactory.CreateInstance(_owner);
        SetStateToNoChanges();
    }

    public async Task LoadFilter(Filter filter)
    {
        // Replaces the whole group, then validates at once so a loaded invalid filter shows its
        // error.
        FilterGroup = await SyncConfigurationFilterJsonMapper.CreateFilterGroupViewModel(filter, _syncViewModelFactory);
        ShowValidationErrors();
    }

    public void SetStateToNoChanges()
    {
        HasChanges = false;
    }

    public bool ShowValidationErrors()
    {
        ErrorMessageToken = SyncConfigurationFilterValidation.ValidateFilterGroup(FilterGroup);
        return ErrorMessageToken != null;
    }

    public void ResetChanges()
    {
        ErrorMessageToken = null;
        SetStateToNoChanges();
    }

    public void SetTableContext(string tableGroup)
    {
        _syncViewModelFactory.SetTableContext(tableGroup);
    }

    /// <summary>
    /// Complete means the group passes validation and holds at least one clause or group.
    /// </summary>
    public bool IsSelectionComplete()
    {
        if (ShowValidationErrors())
        {
            return false;
        }

        return FilterGroup.FilterClauseOrGroupCollection.Any();
    }

    public async Task ResetToSingleEmptyClause()
    {
        // Loading an empty Filter leaves an empty group to which one clause is added; the error is
        // cleared afterwards so the validation run by LoadFilter leaves no message.
        await LoadFilter(new Filter());
        FilterClauseViewModel clause = _syncViewModelFactory.CreateClause();
        FilterGroup.Add(clause);
        await ApplyRuleToClause(clause);
        ErrorMessageToken = null;
        SetStateToNoChanges();
    }

    public async Task ApplyRule(SyncConfigurationFilterRuleDto rule)
    {
        if (rule == null)
        {
            return;
        }

        // Duplicate property names collapse into one entry in the set.
        _allowedPropertiesByName = rule.Properties.Select(x => x.PropertyName).ToHashSet();
        _rulePropertiesByName = rule.Properties
            .GroupBy(x => x.PropertyName)
            .ToDictionary(x => x.Key, x => x.First());
        _defaultProperty = ResolveDefaultProperty(rule.DefaultProperty);

        // Only direct clauses of the group are adjusted; clauses inside nested groups keep their
        // properties and operators.
        foreach (FilterClauseViewModel clause in FilterGroup.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>())
        {
            await ApplyRuleToClause(clause);
        }
    }

    private async Task ApplyRuleToClause(FilterClauseViewModel clause)
    {
        string selectedPropertyName = clause.Property?.Name;
        // A property stays visible when no rule is loaded, when the rule allows it, or when the
        // clause has it selected. Example: rule allows A, clause has B selected, properties A, B,
        // C leave C as the only hidden one.
        foreach (NorrorelEnum property in clause.Properties.ToList())
        {
            if (_allowedPropertiesByName == null || _allowedPropertiesByName.Contains(property.Name))
            {
                continue;
            }

            if (!string.IsNullOrWhiteSpace(selectedPropertyName) && selectedPropertyName == property.Name)
            {
                continue;
            }

            clause.HideProperty(property);
        }

        // The default is applied only to a clause without a property, and only while the default
        // is still in its list; it gets a fresh operator/value view model.
        if (clause.Property == null && _defaultProperty != null && clause.Properties.Any(x => x.Name == _defaultProperty.Name))
        {
            clause.Property = _defaultProperty;
            clause.OperatorAndValue = await _syncViewModelFactory.CreateOperatorAndValue(clause.Property);
        }

        ApplyAllowedOperatorsToClause(clause);
    }

    private void ApplyAllowedOperatorsToClause(FilterClauseViewModel clause)
    {
        // Without a property, an operator/value view model or a loaded rule, the clause keeps
        // every operator.
        if (clause.Property == null || clause.OperatorAndValue == null || _rulePropertiesByName == null)
        {
            return;
        }

        if (!_rulePropertiesByName.TryGetValue(clause.Property.Name, out SyncConfigurationFilterRulePropertyDto ruleProperty))
        {
            return;
        }

        // A null or empty operator list passes through unchanged and is handed on as is.
        List<string> operatorNames = NormalizeOperatorNamesForRule(ruleProperty.Operators, clause.OperatorAndValue);

        if (clause.OperatorAndValue is ISyncConfigurationFilterOperatorAndValueViewModel operatorAndValue)
        {
            operatorAndValue.ApplyAllowedOperators(operatorNames);
        }
    }

    private static List<string> NormalizeOperatorNamesForRule(List<string> operatorNames, IOperatorAndValueViewModel operatorAndValue)
    {
        if (operatorNames == null || operatorNames.Count == 0)
        {
            return operatorNames;
        }

        if (operatorAndValue is StringOperatorAndValueViewModel)
        {
            // Example: ["Equals", "DoesNotEqual"] becomes [EqualsString.Name, DoesNotEqual.Name];
            // other names are kept.
            return operatorNames
                .Select(x => x == RuleEqualsString ? StringFilterOperator.EqualsString.Name : x)
                .Select(x => x == RuleDoesNotEqual ? StringFilterOperator.DoesNotEqual.Name : x)
                .ToList();
        }

        if (operatorAndValue is ForeignKeyOperatorAndValueViewModel)
        {
            // Example: ["Is", "IsNot"] becomes [IsIn.Name, IsNotIn.Name].
            return operatorNames
                .Select(x => x == RuleIs ? ForeignKeyFilterOperator.IsIn.Name : x)
                .Select(x => x == RuleIsNot ? ForeignKeyFilterOperator.IsNotIn.Name : x)
                .ToList();
        }

        return operatorNames;
    }

    /// <summary>
    /// When the clause passed as parameter is in the group, the new clause goes right after it; if
    /// it is not found, IndexOf returns -1 and the clause is inserted at position 0. Without a
    /// clause parameter it is appended.
    /// </summary>
    private async void AddClause(object commandParameter)
    {
        if (ShowValidationErrors())
        {
            return;
        }

        FilterClauseViewModel filterClause = _syncViewModelFactory.CreateClause();
        if (commandParameter is FilterClauseViewModel currentFilterClause)
        {
            int currentIndex = FilterGroup.FilterClauseOrGroupCollection.IndexOf(currentFilterClause);
            FilterGroup.Insert(currentIndex + 1, filterClause);
        }
        else
        {
            FilterGroup.Add(filterClause);
        }

        await ApplyRuleToClause(filterClause);
        OnChanges();
    }

    private bool CanDelete(object commandParameter)
    {
        // Enabled while any direct clause is selected.
        return FilterGroup.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>().Any(x => x.IsSelected);
    }

    private void Delete(object commandParameter)
    {
        // The selection is copied to a list first, so removing items does not change the
        // collection being enumerated.
        FilterGroup.FilterClauseOrGroupCollection.OfType<FilterClauseViewModel>()
            .Where(x => x.IsSelected)
            .ToList()
            .ForEach(FilterGroup.Remove);

        OnChanges();
    }

    public async void OnFilterClausePropertyChanged(FilterClauseViewModel clause)
    {
        // A property change discards the old operator and value, builds ones that fit the new
        // property, then narrows them to the rule's operators.
        clause.OperatorAndValue = await _syncViewModelFactory.CreateOperatorAndValue(clause.Property);
        ApplyAllowedOperatorsToClause(clause);
        OnChanges();
    }

    public void OnLogicalOperatorChanged()
    {
        // The group's operator always ends up Or: a switch to And, for example, is set back to Or
        // and still counts as a change.
        if (FilterGroup?.Operator?.Name != FilterLogicalOperator.Or.Name)
        {
            FilterGroup.Operator = FilterLogicalOperator.Or;
        }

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

    public void OnClauseSelectionChanged()
    {
        // A selection change raises QueryChanged but leaves HasChanges and the error message as
        // they were.
        QueryChanged?.Invoke();
    }

    public bool DeleteSelectedClauses()
    {
        // Returns false and leaves the group untouched when nothing is selected.
        if (!HasSelectedClauses)
        {
            return false;
        }

        Delete(null);
        return true;
    }

    public void SetCustomError(NorrorelTranslateToken errorToken)
    {
        ErrorMessageToken = errorToken;
    }

    private static QueryProperty ResolveDefaultProperty(string propertyName)
    {
        return QueryProperty.GetByName(propertyName);
    }

    private void OnChanges()
    {
        // Any edit clears the current error, so the message shows again only after the next
        // validation.
        HasChanges = true;
        ErrorMessageToken = null;
        QueryChanged?.Invoke();
    }
}
