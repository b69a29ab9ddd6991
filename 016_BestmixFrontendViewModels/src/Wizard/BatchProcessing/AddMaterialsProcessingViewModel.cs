/*
 * Lets the user add materials to many recipes in one batch operation and choose how each recipe's
 * composition is adjusted afterwards. ExecuteCalculateBatchProcessingRows loads the per-recipe
 * rows from the server and records a snapshot of each. The action lookup built in
 * CreateCustomFieldViewContext feeds ActionChanged, which updates ActionName and
 * CompositionAdjustmentAction, sets which composition rows are read-only and refreshes the result.
 * Save sends the changed rows to the server in groups of up to 100 recipes, together with the
 * chosen action name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class AddMaterialsProcessingViewModel : ChangeCompositionProcessingViewModel
{
    /// <summary>
    /// Holds the name of the selected action, and Save sends it to the server. OnInitialized sets
    /// it to the no-adjustment action before base initialization runs.
    /// </summary>
    private string _actionName;

    /// <summary>
    /// Typed form of the selected action, kept in step with _actionName by ActionChanged. The
    /// column-visibility and refresh properties below depend on it.
    /// </summary>
    private BestmixBatchProcessingAddMaterialsActions _compositionAdjustmentAction = BestmixBatchProcessingAddMaterialsActions.NoCompositionAdjustment;

    public AddMaterialsProcessingViewModel(ConfigurationObjectIndex objectIndex, IFormulaChangeCompositionSharedState sharedState, NorrorelUserSettingKey processingUserSettingKey)
        : base(objectIndex, sharedState, processingUserSettingKey, true, false)
    {
    }

    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingChangeCompositionPerRecipeRows;

    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingAddMaterials;

    protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetCompositionValueChangeCompositionBatchProcessing;

    public string ActionName
    {
        get => _actionName;
        set
        {
            // Uses an ordinal comparison, so the property-changed event is raised only for a real
            // text change.
            if (string.Equals(_actionName, value, StringComparison.Ordinal))
            {
                return;
            }

            _actionName = value;
            OnPropertyChanged(nameof(ActionName));
        }
    }

    public virtual bool IsActionVisible => true;

    public bool OnlyAbsoluteRecipeToBeProcessed
    {
        get
        {
            // Enumerable.All returns true for an empty selection, so no selected recipes counts as
            // all absolute.
            return Configuration.Selections.ObjectCollection1.ListObjects.Cast<ListRecipe>().All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name);
        }
    }

    public bool OnlyIngredientsAsMaterials
    {
        get
        {
            return ChangeCompositionSharedState.CompositionRows.All(x => x.IsIngredient);
        }
    }

    /// <summary>
    /// Offers three sets of actions. When every composition row is an ingredient and every selected
    /// recipe is absolute, all actions are offered. When the rows are all ingredients but the
    /// recipes are not all absolute, every action except total-weight-adjusted is offered. In any
    /// other case, only no-adjustment is offered.
    /// </summary>
    public List<BestmixBatchProcessingAddMaterialsActions> ActionList
    {
        get
        {
            if (OnlyIngredientsAsMaterials)
            {
                return OnlyAbsoluteRecipeToBeProcessed
                    ? BestmixBatchProcessingAddMaterialsActions.GetAll()
                    : BestmixBatchProcessingAddMaterialsActions.GetAllWithoutTotalWeightIsAdjusted();
            }

            return BestmixBatchProcessingAddMaterialsActions.GetOnlyNoCompositionAdjustment();
        }
    }

    /// <summary>
    /// A result refresh is needed only for the floater-adjusted action, where the floater
    /// material's amount changes with the added materials.
    /// </summary>
    protected override bool NeedRefreshResult => CompositionAdjustmentAction == BestmixBatchProcessingAddMaterialsActions.AddAsPartFloaterMaterialIsAdjusted;

    public BestmixBatchProcessingAddMaterialsActions CompositionAdjustmentAction
    {
        get => _compositionAdjustmentAction;
        set
        {
            if (Equals(_compositionAdjustmentAction, value))
            {
                return;
            }

            _compositionAdjustmentAction = value;
            // The visibility and refresh properties are computed from this value. Raising their
            // change events here lets bound views re-read them.
            OnPropertyChanged(nameof(NeedRefreshResult));
            OnPropertyChanged(nameof(AreCompositionColumnsVisible));
            OnPropertyChanged(nameof(AreNonPercentualColumnsVisible));
            OnPropertyChanged(nameof(CompositionAdjustmentAction));
        }
    }

    public override bool AreCompositionColumnsVisible => CompositionAdjustmentAction != BestmixBatchProcessingAddMaterialsActions.NoCompositionAdjustment;

    /// <summary>
    /// Non-percentage columns stay hidden both for no-adjustment and for the add-on-top action that
    /// adjusts batch weight.
    /// </summary>
    public override bool AreNonPercentualColumnsVisible => AreCompositionColumnsVisible && CompositionAdjustmentAction != BestmixBatchProcessingAddMaterialsActions.AddOnTopBatchWeightIsAdjusted;

    public override async Task ExecuteCalculateBatchProcessingRows()
    {
        // Each default constraint type comes from user settings. If no setting is stored, it falls
        // back to Absolute for absolute recipes and Amount for percentual ones.
        var defaultAbsoluteConstraintTypeName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name) ??
                                                BestmixFormulaMaterialConstraintType.Absolute.Name;
        var defaultPercentualConstraintTypeName =
            UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name) ??
            BestmixFormulaMaterialConstraintType.Amount.Name;

        List<(NorrorelTypedId RecipeTypedId, Guid FormulaMasterGuid)> recipeTypedIdsWithFormulaMasterGuid = null;

        // With recipe versions, recipe-type composition rows also send their formula master GUID.
        // Calling .Value throws if any such row has no GUID.
        if (_applicationSettings.UseRecipeVersions)
        {
            recipeTypedIdsWithFormulaMasterGuid = ChangeCompositionSharedState.CompositionRows.Where(x => x.MaterialTypeName == BestmixDomainType.Recipe.Name)
                .Select(x => (x.MaterialTypedId, x.FormulaMasterGuid.Value)).ToList();
        }

        var arg = new CalculateBatchProcessingChangeCompositionPerRecipeRowArg(ObjectIndex, ChangeCompositionSharedState.CompositionRows.Select(x => x.MaterialTypedId).ToList(),
            ChangeCompositionSharedState.UseConstraintsOfIngredientId, defaultAbsoluteConstraintTypeName, defaultPercentualConstraintTypeName,
            ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token, recipeTypedIdsWithFormulaMasterGuid,
            ((RecipeChangeCompositionSharedState)(object)_sharedState).ProductMasterIdByActiveProductId);

        // Constraint types are loaded only the first time, and later calls reuse the cached list.
        ConstraintTypes ??= await GetTranslatedFormulaMaterialConstraintTypes();

        var result = await ExecuteFunction(CalculateBatchProcessingRows,
            _sharedState.Configuration,
            arg);

        BaseProcessingRows = result.Result.Json.FromJson<List<BatchProcessingChangeCompositionPerRecipeRow>>();

        // Each loaded row records its snapshot before any edit is made, so Save's HasChanges
        // filter has a baseline to compare against.
        BaseProcessingRows.ForEach(x => x.SetSnapshot());

        SetChangeCompositionResultNameBefore();

        // When the floater action is already selected, for example after the rows are
        // recalculated, the result is computed again for the new rows.
        if (NeedRefreshResult)
        {
            RefreshResult(true);
        }
    }

    public override async Task OnInitialized()
    {
        ViewOptionName = BatchProcessingRecipeChangeCompositionViewOptions.ViewPerMaterials.Name;
        ActionName = BestmixBatchProcessingAddMaterialsActions.NoCompositionAdjustment.Name;

        await base.OnInitialized();
    }

    /// <summary>
    /// The form context is rebuilt on every activation, so ActionList and the enabled state reflect
    /// the current composition rows.
    /// </summary>
    public override async Task OnActivated()
    {
        CustomFieldViewContext = CreateCustomFieldViewContext();

        await base.OnActivated();
    }

    public override async Task<bool> Save()
    {
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            // For example, 250 distinct recipe IDs produce three server calls, covering 100, 100
            // and 50 recipes.
            const int batchSize = 100;

            var chunks = BaseProcessingRows.Select(x => x.RecipeId).Distinct().ChunkList(batchSize);

            var success = true;

            foreach (var processingRecipeIdsChunk in chunks)
            {
                // Only rows in this chunk that have edits and whose result is not NoAction are
                // sent. A chunk with no such rows makes no server call.
                var recipesWithChanges = BaseProcessingRows
                    .Where(x => processingRecipeIdsChunk.Contains(x.RecipeId) && x.HasChanges && x.ChangeCompositionResultName != BestmixChangeCompositionResult.NoAction.Name)
                    .ToList();

                if (recipesWithChanges.Any())
                {
                    var arg = new ExecuteBatchProcessingChangeMaterialsArg(recipesWithChanges.ToList(), ReasonForChange?.ReasonForChange, ActionName);

                    var result = await ExecuteFunction(ExecuteBatchProcessing, _sharedState.Configuration, arg);

                    // A failed chunk does not stop the chunks after it. The method returns false
                    // if any call fails.
                    success = success && result.Success;
                }
            }

            return success;
        }
    }

    /// <summary>
    /// Weight and batch-percentage columns are always editable. Quantity and its unit become
    /// editable only when every selected recipe is absolute.
    /// </summary>
    protected override HashSet<FormulaCompositionGridFieldKey> GetEditableGridColumns(HashSet<FormulaCompositionGridFieldKey> columns)
    {
        columns = base.GetEditableGridColumns(columns);

        columns.Add(FormulaCompositionGridFieldKey.IngoingWeightUnitAbs);
        columns.Add(FormulaCompositionGridFieldKey.PercentBatch);

        if (Configuration.Selections.ObjectCollection1.ListObjects.Cast<ListRecipe>().All(x => x.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name))
        {
            columns.Add(FormulaCompositionGridFieldKey.Quantity);
            columns.Add(FormulaCompositionGridFieldKey.QuantityUnit);
        }

        return columns;
    }

    public override INorrorelFormContext CreateCustomFieldViewContext()
    {
        var formContext = new NorrorelFormContext<AddMaterialsProcessingViewModel>();

        // The action field is enabled only while all composition rows are ingredients. This
        // matches ActionList, which otherwise offers only no-adjustment.
        formContext.AddFieldEnumLookup(BestmixToken.UiLabel_Action, x => x.ActionName, ActionList, ActionChanged, Norrorel.Framework.Enums.DisplayWidth.Large)
            .WithDynamicIsEnabled(() => OnlyIngredientsAsMaterials)
            .WithIsVisible(IsActionVisible);

        // When the rows are not all ingredients, the selection is forced back to no-adjustment, so
        // a previously chosen adjustment cannot stay active while the field is disabled.
        if (!OnlyIngredientsAsMaterials)
        {
            ActionChanged(BestmixBatchProcessingAddMaterialsActions.NoCompositionAdjustment.Name);
        }

        formContext.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer, x => x.ViewOptionName, BatchProcessingRecipeChangeCompositionViewOptions.GetAll(), ViewChanged, Norrorel.Framework.Enums.DisplayWidth.Small);

        formContext.Entity = this;
        formContext.ShowLabels = true;
        formContext.LabelWidth = 100;

        return formContext;
    }

    private Task ActionChanged(string action)
    {
        ActionName = action;

        CompositionAdjustmentAction = BestmixBatchProcessingAddMaterialsActions.GetByName(action);

        // Composition cells become read-only for the no-adjustment action and for invalid
        // materials. This is applied to each of the three row collections that have been created.
        MaterialProcessingRows?.ForEach(x => x.IsReadOnlyComposition = action == BestmixBatchProcessingAddMaterialsActions.NoCompositionAdjustment.Name || x.IsMaterialInvalid);

        RecipeAndMaterialProcessingRows?.ForEach(x => x.IsReadOnlyComposition = action == BestmixBatchProcessingAddMaterialsActions.NoCompositionAdjustment.Name ||
                                                                                x.IsMaterialInvalid);

        Materials?.ForEach(x => x.IsReadOnlyComposition = action == BestmixBatchProcessingAddMaterialsActions.NoCompositionAdjustment.Name || x.IsMaterialInvalid);

        // The result is refreshed with true only for the floater-adjusted action, matching
        // NeedRefreshResult.
        RefreshResult(action == BestmixBatchProcessingAddMaterialsActions.AddAsPartFloaterMaterialIsAdjusted.Name);

        // All work here is synchronous, so callers that do not await it still see the updated
        // state.
        return Task.CompletedTask;
    }
}
