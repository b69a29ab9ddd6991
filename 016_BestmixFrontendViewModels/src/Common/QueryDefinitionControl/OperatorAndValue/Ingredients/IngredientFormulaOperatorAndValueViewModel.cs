/*
 * Holds the operator and the value of an ingredient filter that matches formulas, which are
 * recipes, rations or product masters depending on the query property passed in. The value takes
 * one of three forms: an explicit id list picked in a selection dialog, an "all selected" marker,
 * or a subquery that points at a query definition picked from a lookup grid. Changing SubqueryType
 * throws away the current value and starts an empty one of the new kind. Picking a query
 * definition replaces the value with a subquery that carries its id. Validate sets the error flags
 * that HasErrors combines, and setting Operator or Value clears its own flag again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

/// <summary>
/// The PropertyChanged attribute weaves change notifications into the property setters, including
/// the ones with hand-written bodies below.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class IngredientFormulaOperatorAndValueViewModel : IOperatorAndValueViewModel
{
  private readonly IDialogProvider _dialogProvider;
  private readonly IListObjectCache _listObjectCache;
  private readonly PermissionSet _permissions;
  private IngredientFormulaValueViewModel? _value;
  private ListQueryDefinition? _selectedQueryDefinition;
  private IngredientFormulaFilterOperator? _operator;
  /// <summary>
  /// Set in the constructor; it decides which list type the dialog shows, which query definitions
  /// the lookup grid offers, and which of the composition and subquery options appear.
  /// </summary>
  private QueryProperty _formulaDomainType;
  private SubqueryType? _subqueryType;

  public NorrorelGridContext<ListQueryDefinition>? QueryDefinitionContext { get; set; }

  public IReadOnlyCollection<SubqueryType>? SubqueryTypes { get; private set; }

  public SubqueryType? SubqueryType
  {
    get => _subqueryType;
    set
    {
      // Assigning the same subquery type again returns here, so the current value is not reset.
      if (_subqueryType == value) return;
      _subqueryType = value;
      SubqueryTypeChanged();
    }
  }

  public NorrorelEnum? CompositionFilterOption { get; set; }

  public RelayCommand SelectFormulasCommand { get; }

  public IngredientFormulaOperatorAndValueViewModel(IDialogProvider dialogProvider, IListObjectCache listObjectCache, PermissionSet permissions, 
    QueryProperty formulaDomainType)
  {
    _dialogProvider = dialogProvider;
    _listObjectCache = listObjectCache;
    _permissions = permissions;
    _formulaDomainType = formulaDomainType;

    // The operator defaults to OfferedIn, so a new filter starts without an operator error.
    Operators = NorrorelEnum.GetAll<IngredientFormulaFilterOperator>().ToReadOnlyCollection();
    Operator = IngredientFormulaFilterOperator.OfferedIn;

    // This has to come after _formulaDomainType is assigned, because building the grid filters
    // query definitions by it.
    QueryDefinitionContext = BuildQueryDefinitionContext();
    SelectFormulasCommand = new(SelectFormulas);

    
    // True for Recipe and ActiveProduct; Composition is preselected so the flag set by Validate
    // starts out clear.
    if (ShowCompositionFilterOption)
    {
      CompositionFilterOptions = NorrorelEnum.GetAll<FormulaCompositionTypes>().ToReadOnlyCollection();
      CompositionFilterOption = FormulaCompositionTypes.Composition;
    }

    // Going through the SubqueryType setter runs SubqueryTypeChanged, which creates the first
    // Value; for any other property, SubqueryTypes and Value stay null until formulas are
    // selected.
    if (formulaDomainType == QueryProperty.Recipe || formulaDomainType == QueryProperty.Ration)
    {
      SubqueryTypes = SubqueryType.GetAllForQueryProperty(formulaDomainType);
      SubqueryType = SubqueryTypes.FirstOrDefault();
    }
    else if (formulaDomainType == QueryProperty.ActiveProduct)
    {
      SubqueryTypes = SubqueryType.GetSingleQueryProperty(formulaDomainType);
      SubqueryType = SubqueryTypes.FirstOrDefault();
    }
  }

  /// <summary>
  /// Recipe shows both options, ActiveProduct shows only the composition option, and Ration shows
  /// only the subquery type.
  /// </summary>
  public bool ShowCompositionFilterOption => _formulaDomainType == QueryProperty.Recipe || _formulaDomainType == QueryProperty.ActiveProduct;
  public bool ShowSubqueryType => _formulaDomainType == QueryProperty.Recipe || _formulaDomainType == QueryProperty.Ration;

  public IReadOnlyCollection<NorrorelEnum>? CompositionFilterOptions { get; }

  public IReadOnlyCollection<IngredientFormulaFilterOperator> Operators { get; }

  public IngredientFormulaFilterOperator? Operator
  {
    get => _operator;
    set
    {
      if (Equals(_operator, value)) return;
      _operator = value;
      // Any assignment clears the flag, even null; only Validate sets it again.
      OperatorHasErrors = false;
    }
  }

  public bool OperatorHasErrors { get; set; }

  public List<int>? FormulaIds => Value!.FormulaIds;

  public int? QueryDefinitionId => Value!.QueryDefinitionId;

  public ListQueryDefinition? SelectedQueryDefinition
  {
    get => _selectedQueryDefinition;
    set
    {
      if (Equals(_selectedQueryDefinition, value)) return;
      // SetValue ignores null, so clearing the lookup leaves both the selected definition and the
      // Value as they were.
      SetValue(value);
    }
  }

  public bool CompositionFilterHasErrors { get; private set; }
  public bool ValueHasErrors { get; private set; }

  public bool HasErrors => OperatorHasErrors || ValueHasErrors || CompositionFilterHasErrors;

  public IngredientFormulaValueViewModel? Value
  {
    get => _value;
    set
    {
      if (Equals(_value, value)) return;
      _value = value;
      ValueHasErrors = false;
    }
  }

  public void Validate()
  {
    OperatorHasErrors = Operator == null;
    // A value counts as missing unless it is all-selected, has ids, or has a query definition id.
    // For example, the empty subquery made by SubqueryTypeChanged fails until a definition is
    // picked.
    ValueHasErrors = Value == null || (!Value.AllSelected && Value.FormulaIds.IsNullOrEmpty() && Value.QueryDefinitionId.HasValue == false);

    // When the option is hidden, the composition flag keeps its previous value, which starts as
    // false.
    if (ShowCompositionFilterOption)
    {
      CompositionFilterHasErrors = CompositionFilterOption == null;
    }
  }

  /// <summary>
  /// The command handler maps the query property to its list type; any other property throws
  /// ArgumentException.
  /// </summary>
  private async Task SelectFormulas(object? obj)
  {
    if (_formulaDomainType == QueryProperty.Recipe)
    {
      await Select<ListRecipe>(BestmixDomainType.Recipe.Name);
    }
    else if (_formulaDomainType == QueryProperty.Ration)
    {
      await Select<ListRation>(BestmixDomainType.Ration.Name);
    }
    else if (_formulaDomainType == QueryProperty.ActiveProduct)
    {
      await Select<ListProductMaster>(BestmixDomainType.ProductMaster.Name);
    }
    else
    {
      throw new ArgumentException();
    }
  }

  private async Task Select<T>(string domainTypeName) where T : class, IListObject
  {
    // The dialog offers only the saved selections and query definitions of this domain type that
    // the user may read.
    var selections = _listObjectCache.Get<ListSelection>().Where(x => x.DomainTypeName == domainTypeName && x.HasReadPermission).ToList();
    var queryDefinitions = _listObjectCache.Get<ListQueryDefinition>().Where(x => x.DomainTypeName == domainTypeName && x.HasReadPermission).ToList();

    QueryDefinitionSelectEntityFromListDialogViewModel<T>? dlg = CreateSelectFormulasDialog<T>(selections, queryDefinitions);

    // If the dialog is cancelled, Value stays unchanged.
    if (await _dialogProvider.ShowDialog(dlg))
    {
      var formulaIds = dlg.SelectedItems.Select(r => r.Id).ToList();

      if (dlg.SelectFromListViewModel.FolderNavigation?.RootFolderIsChecked is true)
      {
        //all selected
        Value = IngredientFormulaValueViewModel.CreateAllSelected(formulaIds);
      }
      else
      {
        // An explicit pick; the display text comes from how many ids were picked.
        Value = IngredientFormulaValueViewModel.CreateSomeSelected(formulaIds, _listObjectCache, _formulaDomainType);
      }
    }
  }

  private QueryDefinitionSelectEntityFromListDialogViewModel<T> CreateSelectFormulasDialog<T>(IEnumerable<ISelection>? selections = null, IEnumerable<IQueryDefinition>? queryDefinitions = null)
    where T : class, IListObject
  {
    var listContext = new SelectFromListContext<T>()
    {
      HideFolderNavigationPane = false,
      HideSelectedItemsPane = false
    };


    // For an all-selected value, every cached item of T is checked, which includes items added
    // since the pick. Otherwise the stored ids are checked, or none when Value or its FormulaIds
    // is null, as with a subquery value.
    IEnumerable<int> checkedItemsIds = Value?.EntitiesSelectedQueryType == EntitiesSelectedQueryType.All ? _listObjectCache.Get<T>().Select(x => x.Id) : Value?.FormulaIds ?? Enumerable.Empty<int>();

    return new QueryDefinitionSelectEntityFromListDialogViewModel<T>(null, listContext, false, checkedItemsIds, selections, queryDefinitions, true, null, null, false);
  }

  private NorrorelGridContext<ListQueryDefinition> BuildQueryDefinitionContext()
  {
    // A single-select lookup with no headers, filter row or grid lines, showing each definition's
    // DisplayValue.
    NorrorelGridContext<ListQueryDefinition>? context = new NorrorelGridContext<ListQueryDefinition>
    {
      ShowAutoFilterRow = false,
      ShowColumnHeaders = false,
      ShowGridLines = false,
      IsMultiSelect = false,
      AlternateRowColor = NorrorelColor.None,
      LookupDisplayMember = "DisplayValue"
    };


    context.AddFieldLabel(BestmixToken.Field_QueryDefinition, x => x.DisplayValue)
      .WithWidthInStars(1);

    // A row picked through the list button goes through the SelectedQueryDefinition setter, and
    // from there into SetValue.
    context.WithSelectFromListButton(x =>
    {
      SelectedQueryDefinition = x;
      return Task.CompletedTask;
    });

    var items = _listObjectCache.Get<ListQueryDefinition>()
      .Where(x => x.HasReadPermission);

    // Recipe accepts both recipe and used-in-recipe query definitions; other properties match the
    // definition's DomainTypeName against the property name.
    items = _formulaDomainType == QueryProperty.Recipe
      ? items.Where(x => x.QueryDefinitionType == BestmixQueryDefinitionType.RecipeQueryDefinition || x.QueryDefinitionType == BestmixQueryDefinitionType.UsedInRecipeQueryDefinition)
      : items.Where(x => x.DomainTypeName == _formulaDomainType.Name);

    context.Items = items.OrderBy(x => x.Code);

    context.WatermarkToken = BestmixToken.UILabel_SelectQueryDefinition;

    return context;
  }


  private void SubqueryTypeChanged()
  {
    // The backing field is cleared directly, so SetValue does not run and the previous definition
    // pick is dropped.
    _selectedQueryDefinition = null;

    // QueryDefinition starts a subquery with no id, which waits for a pick; Formula starts an
    // empty id list whose text prompts for a selection. Any other value leaves Value as it is.
    if (SubqueryType == Domain.Dtos.QueryDefinitions.Formula.Enums.SubqueryType.QueryDefinition)
    {
      Value = IngredientFormulaValueViewModel.CreateSubquery();
    }
    else if (SubqueryType == Domain.Dtos.QueryDefinitions.Formula.Enums.SubqueryType.Formula)
    {
      Value = IngredientFormulaValueViewModel.CreateSomeSelected([], _listObjectCache, _formulaDomainType);
    }
  }

  private void SetValue(ListQueryDefinition? newQueryDefinition)
  {
    // Null and the already selected definition are both ignored; a new one becomes a subquery
    // value that carries its id.
    if (newQueryDefinition != null && _selectedQueryDefinition != newQueryDefinition)
    {
      _selectedQueryDefinition = newQueryDefinition;
      Value = IngredientFormulaValueViewModel.CreateSubquery(newQueryDefinition.Id);
    }
  }
}
