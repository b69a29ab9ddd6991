// IsProduct/IsRecipe/IsRation, OnInitialized and HasPendingChanges of FormulaEditViewModel.SubViewModelProperties.cs as the first commit has them (moved here unchanged,
// below ActivateItemFromBaseAsync): OnInitialized starts with DetermineLinkedActiveMasterData, and HasPendingChanges asks
// every sub-view for DataChanged and the product approval status view for ApprovalStatusChanged. None of these members
// exists anywhere in the tree and no part sets such a flag (the linked product comes with RecipeEditViewModel's
// initialization data; the sub-views record their edits on the entity's change tracker), so the compiled .SubViewModelProperties.cs builds
// OnInitialized on base.OnInitialized and HasPendingChanges on HasChangesGuard.
// ApplyTemplateSettings(formContext) of another generation of FormulaEditViewModel: it keys the header form's code,
// description, extended description and folder fields and applies the template settings to them, and calls
// ApplyRevisionCodeSettingsAsync, which exists nowhere. Nothing calls ApplyTemplateSettings (the header form is built by
// EditViewModelBase.CreateHeaderFormContext and FormulaGeneralViewModel applies the template settings to its own form),
// so it was moved here unchanged from FormulaEditViewModel.ChangesGuardAndSaveAs.cs and this file is left out of the build.
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Events;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using Constants = Norrorel.Framework.Constants;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula>
    : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    public async Task ApplyTemplateSettings(Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<TFormula> formContext)
    {
        // Opening from a multiblend main or sub recipe locks the code, description and extended
        // description fields below.
        var isCopiedFromSingleFormula =
            FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);

        var codeField = formContext.GetField(x => x.Code);
        codeField.Key = FormulaFormFieldKey.Code;

        // A new formula gets its code elsewhere, so the user may not type or edit it here; the
        // same applies to copies from a multiblend.
        if (IsNewlyCreatedEntity || isCopiedFromSingleFormula)
        {
            codeField.IsReadOnly = true;
            codeField.EditButtonIsEnabled = false; // PBI 565 Disable a number of functions
        }

        await ApplyRevisionCodeSettingsAsync(formContext);

        var descField = (NorrorelFormField<MultiLanguageText>)formContext.GetField(x => x.Description);
        descField.Key = FormulaFormFieldKey.Descr;
        descField.IsReadOnly = isCopiedFromSingleFormula;
        // Editing the description marks the formula as having changed properties, so the change
        // tracker reports it dirty even when no other tracked property changed.
        descField.OnFieldUserEdited = (x) =>
        {
            ((ChangesTrackerBase<SingleFormulaChanges, SingleFormulaChangedEventArgs>)Entity.ChangeManagement.FormulaChanges).MakeDirty(
                SingleFormulaChanges.PropertiesChanged);
            return Task.CompletedTask;
        };

        var extDescrField = (NorrorelFormField<MultiLanguageText>)formContext.GetField(x => x.ExtendedDescription);
        extDescrField.Key = FormulaFormFieldKey.ExtDescr;
        extDescrField.IsReadOnly = isCopiedFromSingleFormula;
        // Same dirty marking as for the description, so an edited extended description is also
        // seen as an unsaved change.
        extDescrField.OnFieldUserEdited = (x) =>
        {
            ((ChangesTrackerBase<SingleFormulaChanges, SingleFormulaChangedEventArgs>)Entity.ChangeManagement.FormulaChanges).MakeDirty(
                SingleFormulaChanges.PropertiesChanged);
            return Task.CompletedTask;
        };

        // A new formula binds the Folder object itself, while an existing one binds its display
        // value; both use the same form key so template settings find the field either way.
        if (IsNewlyCreatedEntity)
        {
            var folderField = formContext.GetField(m => m.Folder);
            folderField.Key = FormulaFormFieldKey.Folder;
        }
        else
        {
            // The null-forgiving operator assumes an existing formula always has a folder when
            // this binding is evaluated.
            var folderField = formContext.GetField(m => m.Folder!.DisplayValue);
            folderField.Key = FormulaFormFieldKey.Folder;
        }

        // Template settings are applied last so they act on the keys set on the fields above.
        var formSettings = GetPropertySettings();
        formContext.ApplyTemplateSettings(formSettings!);
    }

    // From FormulaEditViewModel.RefreshAndDeactivation.cs: OpenSaveAsIngredientModalScreen of another generation (SaveAsIngredientModalViewModel,
    // MainQueryScope, MainCache ... exist nowhere); the save-as-ingredient button calls the version in .ChangesGuardAndSaveAs,
    // SaveAsIngredientMenuButton_OnExecute.
    /// <summary>
    /// This loop keeps showing the add-ingredient dialog while it returns false or true. A true
    /// result on a linked recipe returns at once. A false result runs the create-and-save path and
    /// shows the dialog again; a null result (cancel) ends the loop with false.
    /// </summary>
    protected async Task<bool> OpenSaveAsIngredientModalScreen(Func<Task> saveAsExistingIngredient,
        Func<bool, bool, Task> saveAsNewIngredient, NorrorelTranslateToken displayToken)
    {
        // This scope is created here and destroyed in the finally block, so every exit path,
        // including an early return or an exception, releases it.
        await MainQueryScopeFactory.CreateAsync();
        try
        {
            var formulaObject = (RecipeBase)Entity;

            var ingredient = new Ingredient();

            var viewModel = new SaveAsIngredientModalViewModel<Ingredient>();

            await viewModel.LazyInit(MainQueryScope, MainUserSession, MainCache, ingredient);

            viewModel.HeaderFormContext.SuppressLabelToOneWayTranslations = false;
            viewModel.HeaderFormContext.RegularLabelCount = 12;
            viewModel.ViewModelConfiguration.DisplayToken = NorrorelTranslateToken.Add_ingredient;

            // This counts ingredients added through the false-result path. It chooses which comment
            // text the dialog header shows on the next pass.
            var amountAdded = 0;

            bool? result;
            bool overrideParams = false;
            var usesAutomaticNutritionalData = false;
            var parameterizationReadOnly = true;
            var ignoreExistingIngredientOwner = false;

            do
            {
                viewModel.HeaderFormContext.AddReplaceValue(NorrorelTranslateToken.Comment,
                    NorrorelTranslateToken.Ingredient_will_be_added_to_the_following_recipe_alt_formula_,
                    WorkingSet.GetByName(NorrorelWorkingDatasetKey.ItemTypeFamily, formulaObject.ItemTypeId.ToString()),
                    formulaObject.Name);

                // With 0 added, only the base comment above applies. With 1 or more, the comment
                // is replaced and shows amountAdded + 1. For example, after two additions the
                // header reads as the third ingredient.
                switch (amountAdded)
                {
                    case 1:
                        viewModel.HeaderFormContext.AddReplaceValue(NorrorelTranslateToken.Comment,
                            NorrorelTranslateToken.Ingredient_will_be_added_to_the_following_recipe_alt_formula__Ingredient_count_, (amountAdded + 1));
                        break;
                    case >1:
                        viewModel.HeaderFormContext.AddReplaceValue(NorrorelTranslateToken.Comment,
                            NorrorelTranslateToken._alt_ingredients_already_added_to_the_following_recipe_alt_formula__Ingredient_count_, amountAdded + 1);
                        break;
                }

                // The dialog is run and waited on inside Task.Run, so the blocking Wait happens on
                // a pool thread and not on the caller's thread.
                result = await Task.Run< bool? >(() => {
                    var task = viewModel.HeaderFormContext.HandleAsyncWith<Ingredient, ViewModelBase<Ingredient, MainQueryScopeBase>>(viewModel,
                        ingredient,
                        DataEditorMode.NorrorelEditor,
                        DataOperation.Add,
                        displayToken, ignoreExistingIngredientOwner);
                    task.Wait();
                    return task.Result;
                });
                // A true result only saves as existing on a linked recipe. Recipe and Component
                // save as new without leaving the loop.
                if (result == true)
                {
                    // Ingredient added.
                    if(Entity is Formula { IsLinkedRecipe: true })
                    {
                        await saveAsExistingIngredient();
                        ViewModelHelper.Refresh(PriceAnalysisConstraintsViewModel);
                        return true;
                    } 
                    else if(Entity is Recipe)
                    {
                        // The first flag is parameterization read-only; the second says the
                        // ingredient is a component. Here both are false for a recipe.
                        await saveAsNewIngredient(false, false);
                    }
                    else if (Entity is Component)
                    {
                        await saveAsNewIngredient(false, true);
                    }
                }
                else if (result == false)
                {
                    // The override and nutrition flags are read only for an unowned or own-firm
                    // ingredient. Otherwise they keep their defaults of false, false and read-only
                    // true.
                    if (ingredient.OwnerId is null || ingredient.OwnerId == CachedSettings.OwnFirmId)
                    {
                        overrideParams = viewModel.HeaderFormContext.GetDynamicLookupValue(NorrorelTranslateToken.Override_analytical_parameterisation__and_limits_);
                        usesAutomaticNutritionalData = viewModel.HeaderFormContext.GetDynamicLookupValue(NorrorelTranslateToken.Always_use_current_analytical_data_for_this_ingredient);
                        // Parameterization is read-only when no own firm is set, or when that
                        // firm's owner properties hold any true value in BoolValue1.
                        parameterizationReadOnly = !CachedSettings.OwnFirmId.HasValue || NorrorelCollections.Arrays.Contains(WorkingSet.GetByName(NorrorelWorkingDatasetKey.ProductOwnerProperties, CachedSettings.OwnFirmId.Value.ToString()).BoolValue1, true);
                    }
                    // A null id means the ingredient was not created, and the existing-ingredient
                    // lookup below handles that case.
                    var ingredientId = await Task.Run(() => NorrorelClient.Call<IIngredientExchange, int?>(x => x.CreateCustomerIngredient(ingredient.GetExchangeModel(), overrideParams, usesAutomaticNutritionalData
                    ), ApiAccess.CreateFromMainQueryScope(MainQueryScope)));

                    if(!ingredientId.HasValue)
                    {
                        var response = NorrorelClient.GetDocumentSnapshot<IIngredientExchange, IEnumerable<FunctionDialog>>(x => x.ApiIngredientExistsDialog(ingredient.Name, null), ApiAccess.CreateFromMainQueryScope(MainQueryScope), null);
                        var viewModelCompare = new ContinueIngredientSearchViewModel();

                        var dialog = response.ToModalDialog(viewModelCompare);
                        dialog.SetTranslationTokens(NorrorelTranslateToken.The_ingredient_already_exists__do_you_want_to_use_that_ingredient_instead_, NorrorelTranslateToken.Ingredient_already_exists, buttons: NorrorelButtonProperty.Yes | NorrorelButtonProperty.Cancel);

                        // An empty lookup response ends the method with false, with no dialog and
                        // no save.
                        if (response.Count > 0)
                            ShowDialog("MainQueryScope", dialog);
                        else
                            return false;

                        // If the user declines the existing ingredient, result is set to null and
                        // ingredientId stays null. Nothing is saved and the loop ends.
                        if (!viewModelCompare.Success)
                        {
                            result = null;
                        }
                        else
                        {
                            // Only the first matching row is used, for both the id and the domain
                            // object passed on to the save.
                            ingredientId = viewModelCompare.Rows[0].IngredientId;
                            ingredient = viewModelCompare.Rows[0].DomainObject;
                        }
                        
                    }

                    if (ingredientId != null)
                    {
                        // Ingredient added.
                        await saveAsNewIngredient(parameterizationReadOnly, ingredient.Type == IngredientTypeKey.Component);

                        amountAdded++;

                        // An open result-parameters window is refreshed so it reflects the newly
                        // added ingredient.
                        if (_resultParametersWindow != null)
                        {
                            var inputData = await CreateInputResultParametersForDialog();
                            _resultParametersWindow.Refresh(Entity, inputData);
                        }
                    }
                    
                    // The header form data is cleared so the next dialog pass starts empty.
                    viewModel.HeaderFormContext.Data.Clear();
                }
            } while (result != null);

            ReportProgress("Add ingredient cancelled.");
            // Ingredient aborted.
            return false;
        }
        finally
        {
            MainQueryScopeFactory.Destroy();
        }
    }

    // From FormulaEditViewModel.Open.cs: the tab guard for an unsaved wizard copy through a base
    // ActivateItemFromBaseAsync that exists nowhere; FormulaEditViewModel.OpenEntityAndBackup holds the same guard as its
    // ChangeActiveItemAsync override, which builds.
    /// <summary>
    /// Only a copy made by the wizard that has not been saved yet is intercepted, and only when
    /// moving to the product masters or declaration tab. Every other tab change goes straight to
    /// the base activation.
    /// </summary>
    public override async Task ActivateItemFromBaseAsync(IScreen newItem,
        bool closePrevious = true,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        if (FormulaOpenedFrom == FormulaOpenedFrom.CopyWizardWithoutSaving
            && (newItem is RecipeProductMastersViewModel or RecipeDeclarationViewModel))
        {
            var saveChecked = ShowSavePendingChangesDialog();
            if (saveChecked == true)
            {
                // After the save completes, activation continues to the requested tab below.
                await Save();
            }
            else
            {
                // If the user declines or closes the dialog, the current tab is re-activated and
                // the requested tab is never opened. The dialog result can be null, so anything
                // other than true counts as a refusal.
                await ChangeActiveItemAsync(ActiveItem, closePrevious, cancellationToken);
                return;
            }
        }

        await base.ActivateItemFromBaseAsync(newItem, closePrevious, cancellationToken);
    }

    // From FormulaEditViewModel.SubViewModelProperties.cs: TryLoadCompositionViewModel, OnInitialized and HasPendingChanges of another
    // generation. They load the tabs through LoadDataAsync and register them in Handlers, determine the linked master data
    // (DetermineLinkedActiveMasterData) and ask every tab for DataChanged/ApprovalStatusChanged (and a BatchSetViewModel),
    // all of which exist nowhere; the compiled .SubViewModelProperties initializes the parts through OnInitialized, calls base.OnInitialized and
    // reads the entity's change tracker through HasChangesGuard.
    /// <summary>
    /// load the composition and if the composition is null create the overview to get there
    /// as this is what happens in the desktop as well.
    /// </summary>
    /// <returns></returns>
    public async Task TryLoadCompositionViewModel()
    {
        // An already loaded composition is left as it is, so calling this again never reloads
        // or replaces it.
        if (FormulaCompositionViewModel != null)
        {
            return;
        }
        // Load general tab first, so you do not get stuck with the other all allergens.
        await FormulaGeneralViewModel.LoadDataAsync().ConfigureAwait(continueOnCapturedContext: false);
        // FormulaCompositionViewModel was null at the guard above and nothing in this method
        // assigns it, so this call only works if loading the general tab set it as a side
        // effect; otherwise it throws a NullReferenceException before the null check below is
        // reached.
        await FormulaCompositionViewModel.LoadDataAsync();
        // Registering only when no FormulaCompositionViewModel handler is present keeps
        // repeated loads from adding a second handler that would receive every message twice.
        if (FormulaCompositionViewModel != null && !Handlers.Any(p => p is FormulaCompositionViewModel))
        {
            Handlers.Add(FormulaCompositionViewModel);
        }
    }

    public override async Task OnInitialized()
    {
        FormulaPerformanceTimer.Report($"{GetType().Name}-OnInitialized");
        // The linked master data is determined before the settings are read, which keeps the
        // original order of these steps.
        await DetermineLinkedActiveMasterData();

        // A missing setting falls back to Always, so constraints are saved by default until
        // the user picks another option.
        var constraintSaving = UserSettingsService.Data.GetValueForKey(UserSettingKey.ConstraintSaving.Name).FromJson<string>()
                               ?? BestmixConstraintSaving.Always.Name;
        AlwaysSaveConstraints = BestmixConstraintSaving.GetByName(constraintSaving) == BestmixConstraintSaving.Always;
        // For recipes the swing saving choice can only narrow the result, because &= cannot
        // turn a false from the constraint setting back into true.
        if (IsRecipe)
        {
            // A missing swing setting falls back to UseConstraintSettings, so the swing choice
            // follows the general constraint setting unless the user sets it separately.
            var swingSaving = UserSettingsService.Data.GetValueForKey(UserSettingKey.SwingSaving.Name).FromJson<string>()
                              ?? BestmixSwingSaving.UseConstraintSettings.Name;
            AlwaysSaveConstraints &= BestmixSwingSaving.SaveAlwaysSwingConstraints(BestmixConstraintSaving.GetByName(constraintSaving), BestmixSwingSaving.GetByName(swingSaving));
        }
    }

    public override async Task<bool> HasPendingChanges()
    {
        // Each sub-view is tested with a property pattern, so a tab that was never created
        // counts as unchanged instead of throwing; the first changed one short-circuits the
        // rest, and the base check runs last.
        return ProductApprovalStatusViewModel is { ApprovalStatusChanged: true }
            || BatchSetViewModel is { DataChanged: true }
            || PriceComparisonViewModel is { DataChanged: true }
            || FormulaGeneralViewModel is { DataChanged: true }
            || FormulaConsolidatedInternalConstraintsViewModel is { DataChanged: true }
            || FormulaExternalConstraintsViewModel is { DataChanged: true }
            || FormulaSwingViewModel is { DataChanged: true }
            || FormulaCostConstraintsViewModel is { DataChanged: true }
            || FormulaNutrientDeviationViewModel is { DataChanged: true }
            || FormulaGhsViewModel is { DataChanged: true }
            || FormulaGeneralConstraintsViewModel is { DataChanged: true }
            || FormulaServingsViewModel is { DataChanged: true }
            || FormulaAllergensViewModel is { DataChanged: true }
            || FormulaClaimsViewModel is { DataChanged: true }
            || FormulaProductMastersViewModel is { DataChanged: true }
            || FormulaDeclarationViewModel is { DataChanged: true }
            || FormulaPackagingSetsViewModel is { DataChanged: true }
            || FormulaFeedingSheetViewModel is { DataChanged: true }
            || FormulaCommunicationStatusViewModel is { DataChanged: true }
            || FormulaLibraryValuesViewModel is { DataChanged: true }
            || FormulaLinkValuesViewModel is { DataChanged: true }
            || FormulaCompositionViewModel is { DataChanged: true }
            || MeasuresViewModel is { DataChanged: true }
            // last one not null check needed due to FormulaFrameworkViewModel which tries to check hasPendingChanges after lockstuff is done (which has a form with wg needing jsdataservice)
            || FrameworkViewModel is { DataChanged: true }
            || (await base.HasPendingChanges());
    }

    // From FormulaEditViewModel.RefreshAndDeactivation.cs: its declarations of ShowReportWizard, ProductApprovalStatusViewModel,
    // _resultParametersWindow and FormulaInfeasibleConstraintsDialogViewModel (declared again in FormulaEditViewModel.cs,
    // .SubViewModelProperties and .OptimizeChecks) and its OptimizeToken/OptimizeWithCostConstraintsToken/OptimizeImage of another generation (on the swing
    // results' AreSwingUseConstraintsApplied); the compiled versions of the Optimize* members are in .SaveAndGroupedButtons.
    protected abstract Task ShowReportWizard(bool isItemReport);
    public ProductApprovalStatusViewModel ProductApprovalStatusViewModel { get; set; }

    /// <summary>
    /// The three Optimize* properties below all switch on the same swing-use-constraints check, so
    /// HandleAsync raises change notifications for all three together. When the constraints are
    /// applied, the optimise action shows "with cost constraints" and its companion action becomes
    /// Clear Results.
    /// </summary>
    public NorrorelTranslateToken OptimizeToken => Entity is Recipe recipe && recipe.SwingHelper.Results.AreSwingUseConstraintsApplied()
        ? NorrorelTranslateToken.Optimize_With_Cost_Constraints_
        : NorrorelTranslateToken.Optimize;

    public NorrorelTranslateToken OptimizeWithCostConstraintsToken => Entity is Recipe recipe && recipe.SwingHelper.Results.AreSwingUseConstraintsApplied()
        ? NorrorelTranslateToken.Clear_Results
        : NorrorelTranslateToken.Optimize_With_Cost_Constraints_;

    public NorrorelImage OptimizeImage => Entity is Recipe recipe && recipe.SwingHelper.Results.AreSwingUseConstraintsApplied()
        ? NorrorelImage.Clear
        : NorrorelImage.OptimizeFormula;

    private FormulaResultParametersViewModel<TFormula> _resultParametersWindow;

    private FormulaInfeasibleConstraintsDialogViewModel FormulaInfeasibleConstraintsDialogViewModel { get; set; }

    // From FormulaEditViewModel.OpenEntityAndBackup.cs: OpenEntity of another generation, fetching through FormulaEditCommandFetcher and
    // ApiClient.FormulaEditCommandClientApi, which exist nowhere; the compiled .OpenEntityAndBackup opens through Open(entityId).
    public override async Task OpenEntity(int entityId, string entityPassword) =>
        await OpenEntityUsingFetcher(entityId, async () =>
        {
            var fetcher = new FormulaEditCommandFetcher<TFormula>(ApiClient.FormulaEditCommandClientApi);
            // Three fetch shapes: shallow when opened from another entity (carrying the sub recipe
            // it came from), recipe-specific for recipes, full hydrate otherwise.
            var cmd = IsOpenedFromOtherEntity ? fetcher.ShallowHydrateFetch(entityId, ApplicationContext.UtcNow, Context.OpenedFromSubRecipeId) :
                IsRecipe ? fetcher.RecipeHydrateFetch(entityId, ApplicationContext.UtcNow) :
                fetcher.HydrateFetch(entityId, ApplicationContext.UtcNow);

            var getFormulaResult = await ApiClient.FormulaEditCommandClientApi.FormulaHydrateFetch<TFormula>(cmd);
            // The client data result is kept before validation. OnAfterEntityOpened applies it to
            // the entity later.
            _formulaDataForClientResult = getFormulaResult.FormulaDataForClientResult;

            ValidateResult(getFormulaResult);

            return getFormulaResult.Entity;
        }
        );

    // From FormulaEditViewModel.SubViewModelProperties.cs: IsProduct/IsRecipe/IsRation read from the entity's runtime type. FormulaEditViewModel.cs's
    // constructor sets the same three flags from TFormula, so the compiled .SubViewModelProperties declares them get-only for that constructor.
        private bool IsProduct => Entity is Product;
        private bool IsRecipe => Entity is Recipe;
        private bool IsRation => Entity is Ration;
}
