/*
 * Lets the user pick a declaration ingredient for one composition value and writes the chosen id
 * back on confirm. The constructor stores the inputs and seeds the current selection from any
 * ingredient already on the value. OnInitialized then builds a form with a lookup over the
 * prefetched ingredients, limited to one declaration set. The lookup callback and Confirm share
 * _selectedDeclarationIngredient, and the id is copied to the composition value only when Confirm
 * runs.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Autofac;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class SelectDeclarationIngredientDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
  private readonly IHasDeclarationValues _selectedDeclarationCompositionValue;
  private readonly int _selectedDeclarationSetId;
  private readonly IEnumerable<ListDeclarationIngredient> _prefetchedDeclarationIngredients;
  private ListDeclarationIngredient? _selectedDeclarationIngredient;

  public SelectDeclarationIngredientDialogViewModel(
    IHasDeclarationValues selectedDeclarationCompositionValue,
    int selectedDeclarationSetId,
    IEnumerable<ListDeclarationIngredient> prefetchedDeclarationIngredients,
    string materialDescription)
  {
    _selectedDeclarationCompositionValue = selectedDeclarationCompositionValue;
    _selectedDeclarationSetId = selectedDeclarationSetId;
    _prefetchedDeclarationIngredients = prefetchedDeclarationIngredients;

    // Seeding the selection from an existing ingredient id means Confirm is enabled right away
    // when the value already has an ingredient.
    if (_selectedDeclarationCompositionValue.DeclarationIngredientId.HasValue)
    {
      _selectedDeclarationIngredient = _selectedDeclarationCompositionValue.DeclarationIngredient;
    }

    // With material "Wheat", the title becomes "Wheat - " followed by the translated declaration
    // label.
    DialogTitle = string.Join(" - ", materialDescription, BestmixToken.UiLabel_DeclarationForThisRecipe.TokenTranslatedValue).AsToken();
    UseModernStyle = false;
  }

  public override NorrorelImage Image => BestmixImage.Label;

  public NorrorelTranslateToken ChooseDeclarationIngredientToken => BestmixToken.UILabel_ChooseDeclarationIngredient.WithParamsToLower(_selectedDeclarationCompositionValue.MaterialTypeName!);

  private INorrorelFormContext? _editDeclarationFormContext;

  public INorrorelFormContext? EditDeclarationFormContext
  {
    get => _editDeclarationFormContext;
    private set
    {
      // Assigning the same context again raises no change notification.
      if (Equals(_editDeclarationFormContext, value)) return;
      _editDeclarationFormContext = value;
      OnPropertyChanged(nameof(EditDeclarationFormContext));
    }
  }

  /// <summary>
  /// Stays false until an ingredient has been picked or seeded, so an empty selection cannot be
  /// confirmed.
  /// </summary>
  public override bool CanConfirm => _selectedDeclarationIngredient != null;

  public override Task OnInitialized()
  {
    // The form is built here rather than in the constructor, so EditDeclarationFormContext is null
    // until initialization runs.
    EditDeclarationFormContext = CreateEditDeclarationFormContext();
    return base.OnInitialized();
  }

  public INorrorelFormContext CreateEditDeclarationFormContext()
  {
    var formContext = new NorrorelFormContext<IHasDeclarationValues>();

    // Only ingredients whose DeclarationSetId equals the set passed to the constructor are
    // offered.
    var declarationSetIdFilter = new NorrorelFilter<ListDeclarationIngredient>(x => x.DeclarationSetId, NorrorelFilterOperator.Equal, _selectedDeclarationSetId);

    formContext.AddFieldForeignKeyLookup(
        null,
        this,
        BestmixDomainType.DeclarationIngredient.TranslateToken,
        x => x.DeclarationIngredient!,
        _prefetchedDeclarationIngredients,
        declarationSetIdFilter,
        null,
        declarationIngredient =>
        {
          // Raising CanConfirm after storing the pick lets the view re-check whether the confirm
          // action is enabled.
          _selectedDeclarationIngredient = declarationIngredient;
          OnPropertyChanged(nameof(CanConfirm));
          return Task.CompletedTask;
        },
        true)
      .WithIsRequired(true)
      .WithHideClear(true);

    // The form binds to the same composition value the dialog was given.
    formContext.DynamicEntity = () => _selectedDeclarationCompositionValue;

    return formContext;
  }

  public override Task<bool> Confirm()
  {
    // A null selection writes a null id.
    _selectedDeclarationCompositionValue.DeclarationIngredientId = _selectedDeclarationIngredient?.Id;
    return base.Confirm();
  }
}
