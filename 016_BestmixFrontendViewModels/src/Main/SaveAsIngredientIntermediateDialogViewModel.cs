/*
 * Shows a button bar for turning a formula into an ingredient, with three choices: update an
 * existing ingredient, create a new one, or create a customer-specific one. The constructor picks
 * an icon from the formula type, stores the access flags and the two save callbacks, builds the
 * buttons, and then sets the preselected choice. Each button's state lambda reads one of the Is*
 * properties derived from SaveAsIngredientType, and each button's availability lambda reads the
 * matching access flag. A click closes the dialog first and only then runs the chosen callback.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main
{
  /// <summary>The save as ingredient intermediate dialog view model (as existing / as new / as customer specific)</summary>
  /// <seealso cref="ButtonBarDialogViewModelBase" />
  public class SaveAsIngredientIntermediateDialogViewModel<TFormula> : ButtonBarDialogViewModelBase where TFormula : Formula
  {
    /// <summary>
    /// Runs when the update button is clicked, after the dialog has closed.
    /// </summary>
    private readonly Func<Task> _saveAsExistingIngredient;
    /// <summary>
    /// Called with (false, false) for a plain new ingredient and with (true, _isCustomerReadonly)
    /// for a customer-specific one.
    /// </summary>
    private readonly Func<bool, bool, Task> _saveAsNewIngredient;
    /// <summary>
    /// Used only as the second argument of the customer-specific save call.
    /// </summary>
    private readonly bool _isCustomerReadonly;

    public bool HasAccessSaveAsExistingIngredient { get; }

    public bool HasAccessCreate { get; }

    public bool HasAccessCreateCustomerSpecific { get; }

    private EProcessToIngredient _saveAsIngredientType;
    public EProcessToIngredient SaveAsIngredientType
    {
      get => _saveAsIngredientType;
      set
      {
        // Assigning the current value again returns here, so no change notification is raised.
        if (_saveAsIngredientType == value)
          return;

        _saveAsIngredientType = value;

        // The three Is* properties are computed from this field and have no setters, so they must
        // be announced here or bindings and button states would keep stale values.
        OnPropertyChanged(nameof(IsExistingIngredient));
        OnPropertyChanged(nameof(IsNewIngredient));
        OnPropertyChanged(nameof(IsCustomerSpecificIngredient));
        OnPropertyChanged(nameof(SaveAsIngredientType));
      }
    }

    public bool IsExistingIngredient => SaveAsIngredientType == EProcessToIngredient.Existing;

    public bool IsNewIngredient => SaveAsIngredientType == EProcessToIngredient.New;

    public bool IsCustomerSpecificIngredient => SaveAsIngredientType == EProcessToIngredient.CustomerSpecific;

    public override NorrorelTranslateToken DisplayToken { get; }

    public SaveAsIngredientIntermediateDialogViewModel(bool hasAccessSaveAsExistingIngredient, bool hasAccessCreate, bool hasAccessCreateCustomerSpecific, Func<Task> saveAsExistingIngredient, Func<bool, bool, Task> saveAsNewIngredient, NorrorelTranslateToken displayToken, bool isCustomerReadonly, EProcessToIngredient saveAsIngredientType)
    {
      // The type check is exact, so subclasses of these types do not match, and any other TFormula
      // leaves Icon unset.
      if (typeof(TFormula) == typeof(Recipe) || typeof(TFormula) == typeof(Ration))
      {
        Icon = BestmixImage.SaveRecipeAsIngredient;
      }
      else if (typeof(TFormula) == typeof(Product))
      {
        Icon = BestmixImage.SaveProductAsIngredient;
      }

      HasAccessSaveAsExistingIngredient = hasAccessSaveAsExistingIngredient;
      HasAccessCreate = hasAccessCreate;
      HasAccessCreateCustomerSpecific = hasAccessCreateCustomerSpecific;
      _saveAsExistingIngredient = saveAsExistingIngredient;
      _saveAsNewIngredient = saveAsNewIngredient;
      _isCustomerReadonly = isCustomerReadonly;
      DisplayToken = displayToken;
      // Buttons are built before the selection is set. Their lambdas read the properties only when
      // evaluated, so the later assignment is still reflected.
      Buttons = CreateButtons();
      // If the passed value equals the field's default, the setter's guard returns early and
      // raises no notifications.
      SaveAsIngredientType = saveAsIngredientType;
    }

    private NorrorelMenuItemCollection CreateButtons()
    {
      var buttons = new NorrorelMenuItemCollection();

      buttons.Add(new NorrorelMenuButton(
        BestmixToken.Button_UpdateIngredient,
        BestmixImage.UpdateExisting,
        () => IsExistingIngredient,
        isTwoWay: false,
        CommandBuilder.CreateAsync(async o =>
        {
          await TryCloseAsync(null);
          await _saveAsExistingIngredient();
        }), () => HasAccessSaveAsExistingIngredient));

      buttons.Add(new NorrorelMenuButton(
       NorrorelTranslateToken.Button_CreateNew,
       NorrorelImage.CreateNew,
       () => IsNewIngredient,
       isTwoWay: false,
       CommandBuilder.CreateAsync(async o =>
       {
         await TryCloseAsync(null);
         await _saveAsNewIngredient(false, false);
       }), () => HasAccessCreate));

      buttons.Add(new NorrorelMenuButton(
        BestmixToken.Button_CreateCustomerSpecificIngredient,
        BestmixImage.CreateCustomerSpecific,
        () => IsCustomerSpecificIngredient,
        isTwoWay: false,
        CommandBuilder.CreateAsync(async o =>
       {
         await TryCloseAsync(null);
         // The customer read-only flag matters only for this path; the plain create-new button
         // always passes false for it.
         await _saveAsNewIngredient(true, _isCustomerReadonly);
       }), () => HasAccessCreateCustomerSpecific));

      return buttons;
    }
  }
}
