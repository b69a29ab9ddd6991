/*
 * Lets the user pick one declaration category from a given declaration set, together with a
 * comparison operator and an optional numeric value. The categories are loaded from the
 * list-object cache when the object is constructed, without waiting for the load to finish, and
 * ActivateCommand reloads them. The lookup grid reads the observable list through a delegate, so
 * it shows the current contents after each reload. InitializeValues restores an earlier selection
 * by Id and operator name, and Validate sets the error flags.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces; // IListObjectCache
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using PropertyChanged; // Fody: INotifyPropertyChanged

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

[AddINotifyPropertyChangedInterface]
public class DeclarationCategorySubViewModel : IIngredientDeclarationSubViewModel
{
  private IListObjectCache _listObjectCache;
  private NorrorelEnum? _operator;
  private ListDeclarationCategory? _declarationCategory;

  public ObservableCollection<ListDeclarationCategory> ListDeclarationCategories { get; } = new();
  public bool OperatorVisible { get; private set; }
  public ICommand ActivateCommand { get; }
  public int DeclarationSetId { get; set; }
  /// <summary>
  /// Yields an empty list when nothing is selected, otherwise a single-element list with the
  /// category Id.
  /// </summary>
  public List<int> DeclarationSubModelIds =>
    _declarationCategory == null ? new List<int>() : [_declarationCategory.Id];
  public double? Value { get; set; }
  public IReadOnlyCollection<NorrorelEnum> Operators { get; set; }
  public NorrorelGridContext<ListDeclarationCategory>? DeclarationCategoryContext { get; set; } // uses ListDeclarationCategory
  public NorrorelEnum? Operator { get => _operator; set 
  { 
    if (Equals(_operator, value))
      return;
    _operator = value;
    OperatorHasErrors = false;
  } }
  public ListDeclarationCategory? DeclarationCategory { get => _declarationCategory; set 
  {
    if (Equals(_declarationCategory, value))
      return;
    // A null value is ignored, so a chosen category is never cleared, and OperatorVisible stays
    // true once set.
    if (value is not null)
    {
      _declarationCategory = value;
      OperatorVisible = true;
      LookUpHasErrors = false;
    }
  } }
  public bool LookUpHasErrors { get; private set; }

  public bool OperatorHasErrors { get; private set; }

  public DeclarationCategorySubViewModel(IListObjectCache listObjectCache, int declarationSetID)
  {
    _listObjectCache = listObjectCache;
    DeclarationSetId = declarationSetID;
    Operators = NorrorelEnum.GetAll<AssignementFilterOperator>();
    // Defaults to the first AssignementFilterOperator value.
    Operator = Operators.First();
    DeclarationCategoryContext = BuildDeclarationCategoryContext();
    // The task is not awaited, so the constructor returns before the list is filled; an
    // InitializeValues call made before then finds no matching category.
    _ = LoadListDeclarationCategory();
    ActivateCommand = new RelayCommand(Load);
  }

  private async Task LoadListDeclarationCategory()
  {
    using (new WaitCursor().CreateWaitCursor(false))
    {
      await _listObjectCache.CacheListObjects<ListDeclarationCategory>();
      Load(null);
    }
  }

  private void Load(object? commandParameter)
  {
    // Clearing first means a repeated activation replaces the entries instead of adding them
    // twice.
    ListDeclarationCategories.Clear();
    var items = _listObjectCache.Get<ListDeclarationCategory>().Where(x => x.DeclarationSetId == DeclarationSetId);
    ListDeclarationCategories.AddRange(items);
  }

  private NorrorelGridContext<ListDeclarationCategory> BuildDeclarationCategoryContext()
  {
    var context = new NorrorelGridContext<ListDeclarationCategory>
    {
      ShowAutoFilterRow = false,
      ShowColumnHeaders = false,
      ShowGridLines = false,
      IsMultiSelect = false,
      AlternateRowColor = NorrorelColor.None,
      LookupDisplayMember = "DisplayValue"
    };
    context.AddFieldLabel(BestmixToken.Field_DeclarationCategories, x => x.DisplayValue)
      .WithWidthInStars(1);
    context.WithSelectFromListButton(x =>
    {
      DeclarationCategory = x;
      return Task.CompletedTask;
    });
    // The delegate is evaluated when the grid asks for items, so it picks up whatever Load last
    // placed in the collection.
    context.DynamicItems = () => this.ListDeclarationCategories;
    context.WatermarkToken = BestmixToken.UiLabel_SelectDeclarationCategory;
    return context;
  }

  public void InitializeValues(List<int> declarationCategoryIds, string operatorName, double? value)
  {
    // Any count other than exactly one Id leaves the current selection untouched.
    if (declarationCategoryIds.Count is not 1)
      return;
    // An Id that is not in the loaded list yields null, which the setter ignores; an unknown
    // operator name sets Operator to null, which Validate then reports.
    var declarationCategory = ListDeclarationCategories.FirstOrDefault(x => x.Id == declarationCategoryIds[0]);
    DeclarationCategory = declarationCategory;
    Operator = Operators.FirstOrDefault(x => x.Name == operatorName);
  }

  public void Validate()
  {
    LookUpHasErrors = DeclarationCategory == null;
    // The operator is only checked once a category has made it visible.
    OperatorHasErrors = OperatorVisible && Operator == null;
  }
}
