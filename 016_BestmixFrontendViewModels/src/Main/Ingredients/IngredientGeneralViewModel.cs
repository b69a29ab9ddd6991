/*
 * Builds the general form of the ingredient editor and routes the form's change callbacks to the
 * parent IngredientEditViewModel. The form context is created on the first initialization and
 * rebuilt after each entity refresh, each time followed by the parent's template property
 * settings. Several callbacks mark the parent's analysis changes as pending and its equation as
 * not yet run, or ask the parent to rebuild its coefficients or framework part. Validation covers
 * the bound fields of the parent's header form and of this general form.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Entity = Bestmix.Domain.DomainObjects.Ingredient;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientGeneralViewModel : EditViewModelPartBase<Entity>
{
  /// <summary>
  /// Stays 0 until the first OnInitialized call, then 1; it is never reset.
  /// </summary>
  private int _initialized;

  public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;

  public IngredientEditViewModel IngredientEditViewModel => ParentViewModel as IngredientEditViewModel;

  #region Context

  private NorrorelFormContext<Entity> _generalFormContext;

  public NorrorelFormContext<Entity> GeneralFormContext
  {
    get => _generalFormContext;
    set
    {
      if (Equals(_generalFormContext, value))
      {
        return;
      }

      _generalFormContext = value;
      OnPropertyChanged(nameof(GeneralFormContext));
    }
  }

  #endregion Context

  #region OnInitialized

  public override async Task OnInitialized()
  {
    // Exchange sets the flag and returns the old value atomically, so only the first call
    // continues, and any later or concurrent call returns at once, even while the first is still
    // awaiting.
    if (Interlocked.Exchange(ref _initialized, 1) == 1)
    {
      return;
    }

    await base.OnInitialized();
    await CreateAndSetGeneralFormContext();
  }

  private async Task CreateAndSetGeneralFormContext()
  {
    // Builds a new context on every call; the last argument is true only when the entity's
    // CustomerId is not -1.
    GeneralFormContext = await IngredientHelper.CreateOrExtendGeneralFormContext(
      this,
      IngredientEditViewModel.GetPropertySettings(),
      IngredientFormOrigin.Edit,
      SetAnalysisBase,
      RefreshCoefficientSet,
      SetPriceBase,
      ChangeEnzymeType,
      RefreshEquation,
      PushPullFrameworkChanged,
      LockSiteAnalysisChanged,
      LockCustomerAnalysisChanged,
      null,
      null,
      Entity.CustomerId != -1);

    // Template settings are applied to the returned context after it is created.
    GeneralFormContext.ApplyTemplateSettings(IngredientEditViewModel.GetPropertySettings());
  }

  /// <summary>
  /// The selected value is not passed on; the parent's parameterless method is called, as in
  /// ChangeEnzymeType and SetPriceBase.
  /// </summary>
  public Task SetAnalysisBase(BestmixAnalysisBase analysisBase)=> IngredientEditViewModel.SetAnalysisBase();

  private async Task RefreshCoefficientSet()
  {
    // The server function is awaited first, so the flags and coefficients part change only after
    // it completes, and not at all if it throws.
    await ExecuteFunction(ApiFunction.SetIngredientCoefficientSet, Entity);
    IngredientEditViewModel.HasPendingAnalysisChanges = true;
    IngredientEditViewModel.AlreadyExecutedEquation = false;
    IngredientEditViewModel.SetCoefficientsViewModel();
  }

  Task PushPullFrameworkChanged()
  {
    // The work is synchronous, so a completed task is returned to match the callback signature.
    IngredientEditViewModel.SetFrameworkViewModel();
    return Task.CompletedTask;
  }

  Task LockSiteAnalysisChanged(bool value)
  {
    IngredientEditViewModel.LockSiteAnalysisChanged(value);
    return Task.CompletedTask;
  }

  Task LockCustomerAnalysisChanged(bool value)
  {
    IngredientEditViewModel.LockCustomerAnalysisChanged(value);
    return Task.CompletedTask;
  }

  public Task ChangeEnzymeType(BestmixEnzymeType enzymeType)=> IngredientEditViewModel.ChangeEnzymeType();

  public Task SetPriceBase(BestmixPriceBase priceBase)=> IngredientEditViewModel.SetPriceBase();

  /// <summary>
  /// Sets the same flags as RefreshCoefficientSet, without the server call.
  /// </summary>
  Task RefreshEquation()
  {
    IngredientEditViewModel.HasPendingAnalysisChanges = true;
    IngredientEditViewModel.AlreadyExecutedEquation = false;
    return Task.CompletedTask;
  }

  #endregion OnInitialized

  #region OnAfterEntityRefresh

  /// <summary>
  /// Not guarded by _initialized, so every refresh replaces the form context.
  /// </summary>
  protected override async Task OnAfterEntityRefresh()
  {
    await base.OnAfterEntityRefresh();
    await CreateAndSetGeneralFormContext();
  }

  #endregion OnAfterEntityRefresh

  #region Validation
  public override List<string> GetFieldsForValidation()
  {
    // The parent is cast directly, so a parent without IHasHeaderFormContext throws
    // InvalidCastException here.
    return GetBoundFields(new INorrorelFormContext[]
      {
        ((IHasHeaderFormContext)ParentViewModel).HeaderFormContext,
        GeneralFormContext
      }
    );
  }
  #endregion
}
