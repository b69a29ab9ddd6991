/*
 * Edits one foreign-key condition of a query definition: an operator picked from a list, plus a
 * set of selected entities of one list-object type. The constructor builds the full operator list
 * and creates the first value. For the two push-pull framework query definition types it also
 * appends a framework operator. SelectEntitiesCommand opens a selection dialog chosen by the
 * list-object type and, on save, replaces the value. ApplyAllowedOperators hands the shared
 * operator collections to OperatorAndValueViewModelHelper, which narrows them in place, and
 * Validate sets the two error flags that HasErrors combines.
 */
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.SyncConfiguration;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Fody's PropertyChanged weaver adds INotifyPropertyChanged and raises notifications from the
/// property setters, so the setters below only assign fields and reset flags.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class ForeignKeyOperatorAndValueViewModel : IOperatorAndValueViewModel, ISyncConfigurationFilterOperatorAndValueViewModel
{
    private readonly IDialogProvider _dialogProvider;
    private readonly IListObjectCache _listObjectCache;
    private readonly PermissionSet _permissions;

    private readonly NorrorelDomainType _folderDomainType;
    private readonly Type _listObjectType;
    /// <summary>
    /// Full operator list, built once in the constructor; the helper always filters from this list,
    /// so a later call can restore operators an earlier call removed.
    /// </summary>
    private readonly List<NorrorelEnum> _operatorsInOriginalOrder;

    /// <summary>
    /// Operators currently offered. The helper clears and refills this same instance, and Operators
    /// wraps it read-only so bindings see those changes.
    /// </summary>
    private readonly ObservableCollection<NorrorelEnum> _operators;
    private SelectedEntitiesValueViewModel _value;
    private NorrorelEnum _operator;
    private bool _operatorHasErrors;
    private bool _valueHasErrors;

    public ForeignKeyOperatorAndValueViewModel(
        IDialogProvider dialogProvider,
        IListObjectCache listObjectCache,
        PermissionSet permissions,
        Type listObjectType,
        NorrorelEnum foreignKeyFilterOperator,
        IEnumerable<IListObject> selectedObjects,
        BestmixQueryDefinitionType queryDefinitionType,
        NorrorelDomainType? alternativeFolderType = null)
    {
        _dialogProvider = dialogProvider;
        _listObjectCache = listObjectCache;
        _permissions = permissions;

        _listObjectType = listObjectType;

        // Folder and status lookups both compare against this domain type's Name, so an
        // alternative folder type redirects both of them.
        _folderDomainType = alternativeFolderType ?? queryDefinitionType.GetDomainType();

        NorrorelTranslateToken? overrideDisplayToken = null;
        NorrorelTranslateToken? overrideDisplayTokenPlural = null;
        // Only folder lists get override labels. The singular token labels the initial value, and
        // the plural one goes to every folder dialog opened by the command.
        if (listObjectType.Name == nameof(ListFolder))
        {
            (overrideDisplayToken, overrideDisplayTokenPlural) = GetAlternativeFolderDisplayTokens(alternativeFolderType);
        }

        _operatorsInOriginalOrder = new List<NorrorelEnum>();
        NorrorelEnum.GetAll<ForeignKeyFilterOperator>().ForEach(_operatorsInOriginalOrder.Add);
        // The extra framework operator is appended after the standard ones; customer lists under
        // an ingredient push-pull definition get no extra operator.
        if (queryDefinitionType == BestmixQueryDefinitionType.FormulaPushPullFrameworkQueryDefinition)
        {
            _operatorsInOriginalOrder.Add(EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe);
        }
        else if (queryDefinitionType == BestmixQueryDefinitionType.IngredientPushPullFrameworkQueryDefinition && listObjectType.Name != nameof(ListCustomer))
        {
            _operatorsInOriginalOrder.Add(EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient);
        }

        _operators = new ObservableCollection<NorrorelEnum>(_operatorsInOriginalOrder);
        Operators = new ReadOnlyObservableCollection<NorrorelEnum>(_operators);

        SelectEntitiesCommand = new RelayCommand(_ => SelectEntities(overrideDisplayTokenPlural));

        Operator = foreignKeyFilterOperator;
        Value = CreateSelectedEntitiesValueViewModel(selectedObjects, overrideDisplayToken);
    }

    public RelayCommand SelectEntitiesCommand { get; }

    public ReadOnlyObservableCollection<NorrorelEnum> Operators { get; }

    public NorrorelEnum Operator
    {
        get => _operator;
        set
        {
            // Assigning the operator already selected returns early and leaves the error flag as
            // it was.
            if (Equals(_operator, value))
            {
                return;
            }

            _operator = value;
            // Choosing an operator clears an earlier missing-operator error until Validate runs
            // again.
            OperatorHasErrors = false;

            CreateSelectedEntitiesValueViewModel(Enumerable.Empty<IListObject>());
        }
    }

    public bool OperatorHasErrors
    {
        get => _operatorHasErrors;
        set
        {
            if (_operatorHasErrors == value)
            {
                return;
            }

            _operatorHasErrors = value;
        }
    }

    /// <summary>
    /// The two framework operators need no entity selection, so the value editor is hidden for
    /// them; Validate uses the same two exceptions.
    /// </summary>
    public bool IsValueVisible => Operator != EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe
                                  && Operator != EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient;

    public SelectedEntitiesValueViewModel Value
    {
        get => _value;
        private set
        {
            if (Equals(_value, value))
            {
                return;
            }

            _value = value;
            // A new selection clears the value error; only Validate sets it again.
            ValueHasErrors = false;
        }
    }

    public bool ValueHasErrors
    {
        get => _valueHasErrors;
        private set
        {
            if (_valueHasErrors == value)
            {
                return;
            }

            _valueHasErrors = value;
        }
    }

    /// <summary>
    /// Reflects the last Validate call, adjusted by any setter resets that happened since.
    /// </summary>
    public bool HasErrors => OperatorHasErrors || ValueHasErrors;

    public void ApplyAllowedOperators(IReadOnlyCollection<string> allowedOperatorNames)
    {
        var helper = new OperatorAndValueViewModelHelper(_operators, _operatorsInOriginalOrder);
        helper.ApplyAllowedOperators(allowedOperatorNames);

        // If the current operator was filtered out, or none was set, the first remaining operator
        // is taken, which is null only when the collection is empty; going through the setter also
        // clears the operator error.
        if (Operator is null || !_operators.Contains(Operator))
        {
            Operator = _operators.FirstOrDefault();
        }
    }

    public void Validate()
    {
        OperatorHasErrors = Operator is null;
        // Framework operators never produce a value error. For the other operators, a null Value
        // gives a null selection, and IsNullOrEmpty decides.
        ValueHasErrors = Operator != EqualToFrameworkFormulaFilterOperator.IsEqualToFrameworkRecipe
                         && Operator != EqualToFrameworkIngredientFilterOperator.IsEqualToFrameworkIngredient
                         && (Value?.SelectedEntities).IsNullOrEmpty();
    }

    private Tuple<NorrorelTranslateToken?, NorrorelTranslateToken?> GetAlternativeFolderDisplayTokens(NorrorelDomainType? alternativeFolderType)
    {
        NorrorelTranslateToken? singularToken = null;
        NorrorelTranslateToken? pluralToken = null;
        // Only Recipe has dedicated tokens; any other type returns two nulls, so the default
        // labels stay.
        if (alternativeFolderType == BestmixDomainType.Recipe)
        {
            singularToken = QueryProperty.RecipeFolder.TranslateToken;
            pluralToken = BestmixToken.UiLabel_Equation_RecipeFolders;
        }

        return Tuple.Create(singularToken, pluralToken);
    }

    private async Task SelectEntities(NorrorelTranslateToken? overrideDisplayToken = null)
    {
        // The dialog is chosen by exact Type match. Each branch awaits the dialog, so Value
        // changes only after the user closes it.
        if (_listObjectType == typeof(ListFolder))
        {
            var selectFolderDialog = CreateSelectFolderDialog(overrideDisplayToken);
            await ShowSelectEntityFromListDialog(selectFolderDialog);
        }
        else if (_listObjectType == typeof(ListCustomer))
        {
            var selectCustomerDialog = CreateSelectCustomerDialog();
            await ShowSelectEntityFromListDialog(selectCustomerDialog);
        }
        else if (_listObjectType == typeof(ListSite))
        {
            var selectSiteDialog = CreateSelectEntityDialog<ListSite>(useBaseEntityFilter: true);
            await ShowSelectEntityFromListDialog(selectSiteDialog);
        }
        else if (_listObjectType == typeof(ListAnimalType))
        {
            var selectAnimalTypeDialog = CreateSelectEntityDialog<ListAnimalType>();
            await ShowSelectEntityFromListDialog(selectAnimalTypeDialog);
        }
        else if (_listObjectType == typeof(ListCompendiumRule))
        {
            var selectCompendiumRuleDialog = CreateSelectEntityDialog<ListCompendiumRule>();
            await ShowSelectEntityFromListDialog(selectCompendiumRuleDialog);
        }
        else if (_listObjectType == typeof(ListStatus))
        {
            // Offers only status entries whose ForDomainTypeName equals the folder domain type's
            // Name; a null domain type compares against null.
            var customFilter = new NorrorelFilter<ListStatus>(s => s.ForDomainTypeName, NorrorelFilterOperator.Equals, _folderDomainType?.Name);
            var selectStatusDialog = CreateSelectEntityDialog<ListStatus>(customFilter: customFilter);
            await ShowSelectEntityFromListDialog(selectStatusDialog);
        }
        else
        {
            // Any list-object type without a branch above ends here.
            throw new ArgumentException();
        }
    }

    private QueryDefinitionSelectEntityFromListDialogViewModel<ListFolder> CreateSelectFolderDialog(NorrorelTranslateToken? overrideDisplayToken)
    {
        // Folders are narrowed first to the folder domain type and then to those the permissions
        // allow reading. The dialog lists only these, passed as CustomItems.
        var allFolders = _listObjectCache.Get<ListFolder>().Where(f => f.DomainTypeName == _folderDomainType.Name).ToList();
        var allowedFolders = _permissions.FilterFoldersForGivenDomainTypeFolderSecurityProperty(allFolders, _folderDomainType, EntityPermission.Read, _listObjectCache);
        var context = new SelectFromListContext<ListFolder>
        {
            HideFolderNavigationPane = true,
            HideSelectedItemsPane = true,
            CustomItems = allowedFolders,
        };

        // This is the only multi-select dialog, and the current selection is preselected in it.
        return new QueryDefinitionSelectEntityFromListDialogViewModel<ListFolder>(
            filter: null,
            selectContext: context,
            isLogicalOperatorVisible: false,
            preselectedIds: Value.SelectedIds,
            selections: null,
            queryDefinitions: null,
            isMultiSelectMode: true,
            selectedDialogLogicalOperatorName: null,
            overrideDisplayToken: overrideDisplayToken);
    }

    private QueryDefinitionSelectEntityFromListDialogViewModel<ListCustomer> CreateSelectCustomerDialog()
    {
        var context = new SelectFromListContext<ListCustomer>
        {
            HideFolderNavigationPane = true,
            HideSelectedItemsPane = true,
            GridOptions = new SelectGridOptions()
                .WithExcludeHeaders(NorrorelTranslateToken.Field_ModifiedBy, NorrorelTranslateToken.Field_ModifiedOn, BestmixToken.Field_Template, BestmixToken.Field_Responsible),
        };

        // Excludes customers with Id -1, allows a single selection, and hides the modified-by,
        // modified-on, template and responsible columns.
        return new QueryDefinitionSelectEntityFromListDialogViewModel<ListCustomer>(
            filter: new NorrorelFilter<ListCustomer>(c => c.Id, NorrorelFilterOperator.NotEquals, -1),
            selectContext: context,
            isLogicalOperatorVisible: false,
            isMultiSelectMode: false,
            preselectedIds: Value.SelectedIds,
            overrideDisplayToken: null);
    }

    private QueryDefinitionSelectEntityFromListDialogViewModel<T> CreateSelectEntityDialog<
        T>(bool useBaseEntityFilter = false, NorrorelFilter<T>? customFilter = null) where T : class, IListObject
    {
        var context = new SelectFromListContext<T>
        {
            GridOptions = new SelectGridOptions()
                .WithExcludeHeaders(NorrorelTranslateToken.Field_ModifiedBy, NorrorelTranslateToken.Field_ModifiedOn),
        };

        // The base filter excludes entries with Id -1 and applies only when requested, as it is
        // for sites.
        var baseEntityFilter = !useBaseEntityFilter ? null :
            new NorrorelFilter<T>(s => s.Id, NorrorelFilterOperator.NotEquals, -1);
        // Neither filter gives null, and one filter alone is used as is. When both are present
        // they are joined with And. ListSite gets only the base filter and ListStatus only the
        // custom one.
        var defaultFilter = baseEntityFilter is null
            ? customFilter
            : customFilter is null
                ? baseEntityFilter
                : new NorrorelFilter<T>(NorrorelBooleanOperator.And, baseEntityFilter, customFilter);

        return new QueryDefinitionSelectEntityFromListDialogViewModel<T>(
                filter: defaultFilter,
                selectContext: context,
                isLogicalOperatorVisible: false,
                isMultiSelectMode: false,
                preselectedIds: Value.SelectedIds,
                overrideDisplayToken: null);
    }

    private async Task ShowSelectEntityFromListDialog<T>(QueryDefinitionSelectEntityFromListDialogViewModel<T> dialog) where T : class, IListObject
    {
        // A false result keeps the current Value and its error flag unchanged.
        var dialogIsSaved = await _dialogProvider.ShowDialog(dialog);
        if (dialogIsSaved)
        {
            // Building a new view model from the dialog's items replaces the whole selection
            // rather than merging it.
            Value = CreateSelectedEntitiesValueViewModel(dialog.SelectedItems);
        }
    }

    /// <summary>
    /// Selected entities are always joined with Or and typed by this view model's list-object type;
    /// the override token only changes the label.
    /// </summary>
    private SelectedEntitiesValueViewModel CreateSelectedEntitiesValueViewModel(
        IEnumerable<IListObject> selectedListObjects,
        NorrorelTranslateToken? overrideDisplayToken = null)
        => new(FilterLogicalOperator.Or,
            selectedListObjects,
            _listObjectType,
            overrideDisplayToken);
}

/// <summary>
/// Narrows an operator collection owned by a view model. It keeps references to that model's two
/// lists and changes the visible one in place.
/// </summary>
public class OperatorAndValueViewModelHelper
{
    private readonly ObservableCollection<NorrorelEnum> _operators;
    private readonly List<NorrorelEnum> _operatorsInOriginalOrder;

    public OperatorAndValueViewModelHelper(
        ObservableCollection<NorrorelEnum> operators,
        List<NorrorelEnum> operatorsInOriginalOrder)
    {
        _operators = operators;
        _operatorsInOriginalOrder = operatorsInOriginalOrder;
    }

    public void ApplyAllowedOperators(IReadOnlyCollection<string>? allowedOperatorNames)
    {
        var allowedOperatorNamesList = allowedOperatorNames?.ToList();
        // A null or empty configuration leaves the current operators exactly as they are.
        if (allowedOperatorNamesList is null || !allowedOperatorNamesList.Any())
        {
            return;
        }

        // Iterating the original list keeps its order whatever order the configured names come in,
        // and each operator is added at most once.
        var visibleOperators = _operatorsInOriginalOrder
                               .Where(x => allowedOperatorNamesList.Any(name => IsOperatorAllowedForName(x, name)))
                               .ToList();
        // When no configured name matches, the list is left unchanged rather than emptied.
        if (!visibleOperators.Any())
        {
            return;
        }

        // Clearing and refilling keeps the same collection instance, so read-only wrappers and
        // bindings over it follow the change.
        _operators.Clear();
        _operators.AddRange(visibleOperators);
    }

    private static bool IsOperatorAllowedForName(NorrorelEnum? operatorEnum, string? configuredOperatorName)
    {
        if (operatorEnum is null || string.IsNullOrWhiteSpace(configuredOperatorName))
        {
            return false;
        }

        // For example, a configured " abc " is trimmed to "abc" and matches an operator named
        // "ABC". Null or blank names and null operators match nothing.
        return string.Equals(operatorEnum.Name, configuredOperatorName.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
