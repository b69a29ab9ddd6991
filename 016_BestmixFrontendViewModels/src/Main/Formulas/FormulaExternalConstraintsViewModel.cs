/*
 * Shows and edits a formula's external material constraints in three grids, one each for sum,
 * ratio and combination constraints, all reading from Entity.ExternalMaterialConstraints and each
 * narrowed by a fixed filter on the constraint's sub type name. Each cell edit is sent to a shared
 * function, which changes the entity and recalculates it; the controller is then told that a
 * material constraint changed. Grids are built lazily and set to null after an entity refresh, so
 * they are rebuilt with columns that match the new entity. A JSON snapshot of the entity lets a
 * tab that becomes active again recalculate only when the entity changed meanwhile. Swing minimum
 * and maximum columns are filled from product, multiblend or recipe swing settings, and two recipe
 * swing events refresh them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Caliburn.Micro;
using System.Collections;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract class FormulaExternalConstraintsViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula>,
    IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
    IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
{
    /// <summary>
    /// Text of the composition unit from the working data set, put into the weight and dry matter
    /// column headers; it is empty when there is no unit system or unit.
    /// </summary>
    private readonly string _unitDescription;

    #region Fields

    protected readonly FormulaEditController Controller;
    /// <summary>
    /// Decides where swing data comes from, which extra columns are shown, and whether constraints
    /// can be edited.
    /// </summary>
    private readonly FormulaOpenedFrom _formulaOpenedFrom;
    private readonly bool _isOpenedFromMultiblend;
    private readonly ApplicationSettings _applicationSettings;
    private readonly WorkingDataSet _workingDataSet;
    private readonly RecipeSwingHelper _recipeSwingHelper;
    /// <summary>
    /// Handed to both cell decorators; it starts as Standard and changes only through
    /// SetSolverModelOptimizationType, which does not redraw any grid.
    /// </summary>
    private OptimizationType _solverModelOptimizationType;
    /// <summary>
    /// Entity JSON taken after the last recalculation; OnActivated compares it with the current
    /// entity to spot changes made while this view was inactive.
    /// </summary>
    private string _entityJson;
    protected const int SumTabIndex = 0;
    protected const int RatioTabIndex = 1;
    protected const int CombinationTabIndex = 2;
    private int _selectedSubTabIndex;
    private NorrorelGridContext<ExternalMaterialConstraint> _externalConstraintsSumContext;
    private NorrorelGridContext<ExternalMaterialConstraint> _externalConstraintsRatioContext;
    private NorrorelGridContext<ExternalMaterialConstraint> _externalConstraintsCombContext;

    #endregion Fields

    #region Constructors

    protected FormulaExternalConstraintsViewModel(FormulaEditController controller,
        FormulaOpenedFrom formulaOpenedFrom, RecipeSwingHelper recipeSwingHelper = null)
    {
        Controller = controller;
        _formulaOpenedFrom = formulaOpenedFrom;
        _isOpenedFromMultiblend = formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe,
            FormulaOpenedFrom.Multiblend_SubRecipe);
        _unitDescription = new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit
            ?.DescriptionOrNoDescription ?? string.Empty;
        _applicationSettings = new ApplicationSettings(ClientContext);
        _workingDataSet = new WorkingDataSet(ClientContext);
        _recipeSwingHelper = recipeSwingHelper;
        _solverModelOptimizationType = OptimizationType.Standard;
    }

    #endregion Constructors

    #region Properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_ConsolidatedExternalConstraints;

    /// <summary>
    /// The sum and ratio grid keys come from derived classes, while the combination grid key is
    /// always created through the controller.
    /// </summary>
    public NorrorelUserSettingKey ExternalConstraintCombGridSettingKey =>
        Controller.GetOrCreateUserTemplateKey(UserSettingKey.Formula_Edit_ExternalCombinationGrid);

    public abstract NorrorelUserSettingKey ExternalConstraintSumGridSettingKey { get; }
    public abstract NorrorelUserSettingKey ExternalConstraintRatioGridSettingKey { get; }

    public abstract bool IsSumTabVisible { get; }
    public abstract bool IsRatioTabVisible { get; }
    public abstract bool IsCombinationTabVisible { get; }

    protected string EntityJson
    {
        get => _entityJson;
        private set => SetProperty(ref _entityJson, value);
    }

    protected virtual bool ShowSensitivities => true;

    /// <summary>
    /// Editing is blocked only for a multiblend sub recipe whose entity the user may not update;
    /// every other way of opening the formula allows edits.
    /// </summary>
    protected virtual bool CanEditConstraints => _formulaOpenedFrom != FormulaOpenedFrom.Multiblend_SubRecipe
                                                 || Permissions.HasDataPermission(Entity, EntityPermission.Update);

    protected virtual bool HasFunctionManageLowerAndUpperLimits => false;
    protected virtual bool HasFunctionShowPrices => false;
    protected virtual bool HasFunctionOptionRootOptimization => false;
    protected virtual bool HasFunctionColumnRootMinMax => false;

    public int SelectedSubTabIndex
    {
        get => _selectedSubTabIndex;
        set => SetProperty(ref _selectedSubTabIndex, value);
    }

    /// <summary>
    /// Steps run in this order: calculate the constraint values, set the translation keys that the
    /// type lookup relies on, snapshot the entity, build the grids, fill the swing values and pick
    /// a tab. The swing step is not awaited, so for recipes the swing values can arrive after
    /// initialization has finished.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaCalculateExternalConstraintValues, Entity);
        SetTokenForTranslatedEnums();
        EntityJson = Entity.ToJson();
        SetExternalConstraints();
        SetSwingMinMaxExternalMaterialConstraints();
        ActivateDefaultTab();
    }

    /// <summary>
    /// Grids are created first, because a refresh while this view was inactive left them null. A
    /// second recalculation runs only if the entity JSON differs from the snapshot.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        SetExternalConstraints();
        if (EntityJson != Entity.ToJson())
        {
            await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaCalculateExternalConstraintValues, Entity);
            SetTokenForTranslatedEnums();
            EntityJson = Entity.ToJson();
            SetExternalConstraints();
        }
    }

    /// <summary>
    /// Builds each sum and ratio row's TranslatedEnumKey as the controller's enum token, an
    /// underscore and the constraint type. For sum rows this gives the key that
    /// CreateExternalConstraintsContext uses to look up the translated constraint types.
    /// </summary>
    private void SetTokenForTranslatedEnums()
    {
        Entity.ExternalMaterialConstraints.Where(ec =>
            ec.ExternalConstraint.DomainSubTypeName ==
            BestmixExternalMaterialConstraintType.Sum.Name).ToList().ForEach(ec => ec.TranslatedEnumKey = Controller.TranslatedEnumHelper.Token + "_" +
                BestmixExternalMaterialConstraintType.Sum.Name);
        Entity.ExternalMaterialConstraints.Where(ec =>
            ec.ExternalConstraint.DomainSubTypeName ==
            BestmixExternalMaterialConstraintType.Ratio.Name).ToList().ForEach(ec => ec.TranslatedEnumKey = $"{Controller.TranslatedEnumHelper.Token}_{BestmixExternalMaterialConstraintType.Ratio}");
    }

    /// <summary>
    /// Setting the three contexts to null makes SetExternalConstraints rebuild them, because column
    /// visibility, decimals and hidden reference columns are read from the entity when a grid is
    /// built. An inactive view rebuilds later, in OnActivated.
    /// </summary>
    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();
        ExternalConstraintsSumContext = null;
        ExternalConstraintsRatioContext = null;
        ExternalConstraintsCombContext = null;

        if (IsActive)
        {
            await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaCalculateExternalConstraintValues, Entity);
            SetTokenForTranslatedEnums();
            EntityJson = Entity.ToJson();
            SetExternalConstraints();
            ActivateDefaultTab();
        }
    }

    /// <summary>
    /// Refreshes the calculated values and the snapshot after optimization, so the next activation
    /// finds no difference and does not recalculate again. Translation keys and grids are left
    /// unchanged.
    /// </summary>
    public override async Task OnAfterOptimize()
    {
        if (IsActive)
        {
            await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaCalculateExternalConstraintValues, Entity);
            EntityJson = Entity.ToJson();
        }
    }

    /// <summary>
    /// Translation keys are applied again after a save while the view is active.
    /// </summary>
    public override Task OnAfterEntitySave()
    {
        if (IsActive)
        {
            SetTokenForTranslatedEnums();
        }

        return base.OnAfterEntitySave();
    }

    public void SetSolverModelOptimizationType(OptimizationType solverModelOptimizationType) => _solverModelOptimizationType = solverModelOptimizationType;

    protected abstract void ActivateDefaultTab();

    public NorrorelGridContext<ExternalMaterialConstraint> ExternalConstraintsSumContext
    {
        get => _externalConstraintsSumContext;
        private set => SetProperty(ref _externalConstraintsSumContext, value);
    }

    public NorrorelGridContext<ExternalMaterialConstraint> ExternalConstraintsRatioContext
    {
        get => _externalConstraintsRatioContext;
        private set => SetProperty(ref _externalConstraintsRatioContext, value);
    }

    public NorrorelGridContext<ExternalMaterialConstraint> ExternalConstraintsCombContext
    {
        get => _externalConstraintsCombContext;
        private set => SetProperty(ref _externalConstraintsCombContext, value);
    }

    /// <summary>
    /// Creates only the contexts that are null, so existing grids keep their state across
    /// activations.
    /// </summary>
    private void SetExternalConstraints()
    {
        if (ExternalConstraintsSumContext == null)
        {
            ExternalConstraintsSumContext = CreateExternalConstraintsContext(BestmixExternalMaterialConstraintType.Sum, ExternalConstraintSumGridSettingKey);
        }

        if (ExternalConstraintsRatioContext == null)
        {
            ExternalConstraintsRatioContext = CreateExternalConstraintsContext(BestmixExternalMaterialConstraintType.Ratio, ExternalConstraintRatioGridSettingKey);
        }
        if (ExternalConstraintsCombContext == null)
        {
            ExternalConstraintsCombContext = CreateExternalConstraintsCombinationContext();
        }
    }

    /// <summary>
    /// Combination constraints use whole-number Min, Max and root columns. Ingredients used is
    /// read-only and goes to the decorator in place of the amount-on-type value that sum and ratio
    /// rows use.
    /// </summary>
    private NorrorelGridContext<ExternalMaterialConstraint> CreateExternalConstraintsCombinationContext()
    {
        var ctx = new NorrorelGridContext<ExternalMaterialConstraint>
        {
            ShowAutoFilterRow = false
        };
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ExternalConstraint.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ExternalConstraint.DescriptionText);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExternalConstraint.ExtendedDescriptionText).WithIsVisible(false);

        // Row properties passed to WithDecorator with each decorator; they match the limit and
        // overwrite values that the decorator works with.
        var outlines = new Expression<Func<ExternalMaterialConstraint, object>>[]
        {
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualRootMinimum,
            x => x.VisualRootMaximum,
            x => x.IngredientsUsed,
            x => x.IsLimitsFrameworkValueOverwritten,
            x => x.IsMinMaxFrameworkValueOverwritten
        };

        ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, CanEditConstraints, arg => OnCombinationMinMaxEdited(arg, nameof(ExternalMaterialConstraint.VisualMinimum)))
            .WithDecorator(x => ExternalMaterialCombinationRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMinimum)), outlines);
        ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, CanEditConstraints, arg => OnCombinationMinMaxEdited(arg, nameof(ExternalMaterialConstraint.VisualMaximum)))
            .WithDecorator(x => ExternalMaterialCombinationRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMaximum)), outlines);

        if (HasFunctionOptionRootOptimization)
        {
            // Root columns are added only when root optimization is available, and they can be
            // edited only when the root min and max column function is present.
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_RootMin, x => x.VisualRootMinimum, HasFunctionColumnRootMinMax,
                    arg => OnCombinationMinMaxEdited(arg, nameof(ExternalMaterialConstraint.VisualRootMinimum)))
                .WithDecorator(x => ExternalMaterialCombinationRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualRootMinimum)), outlines);
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_RootMax, x => x.VisualRootMaximum, HasFunctionColumnRootMinMax,
                    arg => OnCombinationMinMaxEdited(arg, nameof(ExternalMaterialConstraint.VisualRootMaximum)))
                .WithDecorator(x => ExternalMaterialCombinationRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualRootMaximum)), outlines);
        }

        ctx.AddFieldNumericInt(BestmixToken.Field_IngredientsUsed, x => x.IngredientsUsed, false)
            .WithDecorator(x => ExternalMaterialCombinationRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.IngredientsUsed)), outlines);

        // Items are read through a delegate, so the grid always shows the entity's current list;
        // the fixed filter then keeps only the combination rows.
        ctx.DynamicItems = () => Entity.ExternalMaterialConstraints;
        ctx.EnableCustomRowColoring = true;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ExternalConstraintCombGridSettingKey);
        ctx.FixedFilter = new NorrorelFilter<ExternalMaterialConstraint>(x => x.ExternalConstraint.DomainSubTypeName,
            NorrorelFilterOperator.Equal, BestmixExternalMaterialConstraintType.Comb.Name);
        ctx.ShowFooter = false;
        return ctx;
    }

    /// <summary>
    /// Handles a single-cell edit in the combination grid. Rows of another type are ignored, and
    /// the value-clearing helper can cancel the edit by returning false. The restore mode follows
    /// from the edited field, but the framework data is always fetched with Min_Max mode.
    /// </summary>
    private async Task OnCombinationMinMaxEdited(RowCellValue arg, string fieldName)
    {
        if (arg.CurrentRow is not ExternalMaterialConstraint row)
        {
            return;
        }

        FormulaPushPullRestoreMode restoreMode = fieldName.DetermineRestoreMode();

        bool frameworkOverrideApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row, Entity is Recipe, restoreMode);

        if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForExternalConstraints(this, arg,
                row.IsMinMaxFrameworkValueOverwritten,
                frameworkOverrideApplicable, fieldName))
        {
            return;
        }

        var internalConstraintData =
            await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForExternalConstraints(row, Controller.FormulaPushPullFrameworkCacheHelper,
                frameworkOverrideApplicable, arg.CellValue, FormulaPushPullRestoreMode.Min_Max);

        // A null cell clears the value. Any other value is converted with Convert.ToInt32, which
        // rounds a fractional double to the nearest even number on a .5 tie, so 2.5 becomes 2 and
        // 3.5 becomes 4.
        int? cellValue = arg.CellValue == null ? null : Convert.ToInt32(arg.CellValue);

        // The integer value goes in the fifth argument and the double slot stays null, which is
        // the reverse of SetFormulaExternalConstraintValue.
        var args = new FormulaSetExternalConstraintValueArg(row.Id, fieldName, row.ExtraConstraintTypeName, null, cellValue, internalConstraintData.frameworkExternalMaterialConstraint, internalConstraintData.resetOverwrite);

        var result = await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetExternalConstraintValue, Entity, new FunctionArgument().WithJsonObject(args));
        if (result.Success)
        {
            // The controller is told about the change only when the shared function succeeds.
            Controller.OnMaterialConstraintEdited(Entity, SingleFormulaChanges.None);
        }
    }

    /// <summary>
    /// Builds the sum or ratio grid. Which columns appear depends on the constraint type, on where
    /// the formula was opened, on the entity's reference nutrient and concentrate settings, and on
    /// the functions that derived classes switch on.
    /// </summary>
    private NorrorelGridContext<ExternalMaterialConstraint> CreateExternalConstraintsContext(BestmixExternalMaterialConstraintType externalConstraintType, NorrorelUserSettingKey gridSettingKey)
    {
        // Dry matter and reference columns are left out when the formula was opened from a product
        // or from product creation.
        var showExtraButtons = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct,
            FormulaOpenedFrom.Product);
        var ctx = new NorrorelGridContext<ExternalMaterialConstraint>
        {
            ShowAutoFilterRow = false
        };
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ExternalConstraint.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ExternalConstraint.DescriptionText);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExternalConstraint.ExtendedDescriptionText).WithIsVisible(false);

        var outlines = new Expression<Func<ExternalMaterialConstraint, object>>[]
        {
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit,
            x => x.VisualRootMinimum,
            x => x.VisualRootMaximum,
            x => x.VisualAmountOnType,
            x => x.VisualSwingMinimum,
            x => x.VisualSwingMaximum,
            x => x.IsLimitsFrameworkValueOverwritten,
            x => x.IsMinMaxFrameworkValueOverwritten
        };

        ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.VisualMinimum, CanEditConstraints, Controller.CompositionDecimals,
                arg => SetFormulaExternalConstraintValue(nameof(ExternalMaterialConstraint.VisualMinimum), arg))
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMinimum)), outlines);
        ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.VisualMaximum, CanEditConstraints, Controller.CompositionDecimals,
                arg => SetFormulaExternalConstraintValue(nameof(ExternalMaterialConstraint.VisualMaximum), arg))
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMaximum)), outlines);
        // Swing columns appear only in the sum grid and are read-only, because
        // SetSwingMinMaxExternalMaterialConstraints fills them.
        if (ShowSwingConstraints && externalConstraintType.Name == BestmixExternalMaterialConstraintType.Sum.Name)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_SwingMin, x => x.VisualSwingMinimum, false, Controller.CompositionDecimals)
                .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualSwingMinimum)), outlines);
            ctx.AddFieldNumeric(BestmixToken.Field_SwingMax, x => x.VisualSwingMaximum, false, Controller.CompositionDecimals)
                .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualSwingMaximum)), outlines);
        }

        // Lower and upper limits can be edited only when a derived class turns on limit
        // management.
        ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.VisualLowerLimit, HasFunctionManageLowerAndUpperLimits, Controller.CompositionDecimals, arg => SetFormulaExternalConstraintValue(nameof(ExternalMaterialConstraint.VisualLowerLimit), arg))
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualLowerLimit)), outlines);
        ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.VisualUpperLimit, HasFunctionManageLowerAndUpperLimits, Controller.CompositionDecimals, arg => SetFormulaExternalConstraintValue(nameof(ExternalMaterialConstraint.VisualUpperLimit), arg))
            .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualUpperLimit)), outlines);

        if (HasFunctionOptionRootOptimization)
        {
            // Root min-max is only applicable to Sum or Ratio constraints.
            if (externalConstraintType.Name == BestmixExternalMaterialConstraintType.Sum.Name
                || externalConstraintType.Name == BestmixExternalMaterialConstraintType.Ratio.Name)
            {
                ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMin, x => x.VisualRootMinimum, HasFunctionColumnRootMinMax, Controller.CompositionDecimals, arg => SetFormulaExternalConstraintValue(nameof(ExternalMaterialConstraint.VisualRootMinimum), arg))
                    .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualRootMinimum)), outlines);
                ctx.AddFieldNumeric(NorrorelTranslateToken.Field_RootMax, x => x.VisualRootMaximum, HasFunctionColumnRootMinMax, Controller.CompositionDecimals, arg => SetFormulaExternalConstraintValue(nameof(ExternalMaterialConstraint.VisualRootMaximum), arg))
                    .WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualRootMaximum)), outlines);
            }
        }

        // Looks up the constraint types with the same token-and-type-name key that
        // SetTokenForTranslatedEnums writes, ordered by display sequence. The query runs again
        // each time it is enumerated.
        var constraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintTypes(Controller.TranslatedEnumHelper.Token + "_" + externalConstraintType.Name).OrderBy(x => x.DisplaySequence);
        var showRatioFields = externalConstraintType.Name == BestmixExternalMaterialConstraintType.Ratio.Name;
        // The ratio grid labels the amount column as a ratio; the sum grid labels it as a weight
        // that includes the composition unit text.
        var weightTranslateToken = showRatioFields ? Controller.TranslatedEnumHelper.RatioToken : Controller.TranslatedEnumHelper.WeightToken.WithParams(_unitDescription);
        ctx.AddFieldNumeric(weightTranslateToken, x => x.VisualAmountAbsolute, false, Controller.CompositionDecimals);
        if (showExtraButtons)
        {
            NorrorelTranslateToken dmTranslateToken;
            NorrorelTranslateToken refTranslateToken;
            if (showRatioFields)
            {
                dmTranslateToken = BestmixToken.Field_DMRatio;
                refTranslateToken = BestmixToken.Field_AbsoluteRefRatio;
            }
            else
            {
                dmTranslateToken = BestmixToken.Field_UnitDM.WithParams(_unitDescription);
                refTranslateToken = BestmixToken.Field_AbsoluteRef;
            }

            ctx.AddFieldNumeric(dmTranslateToken, x => x.VisualAmountAbsoluteDM, false, Controller.CompositionDecimals);
            // Decimals for the reference column come from the reference nutrient's formatter,
            // either its absolute or its weight-base setting depending on the composition. With no
            // reference nutrient value the result is null.
            int? roundingDecimals =
                Entity.HasAbsoluteComposition
                ? Entity.ReferenceNutrientAnalysisValue?.NutrientDisplayFormatter?.AbsoluteNumberOfDecimals
                : Entity.ReferenceNutrientAnalysisValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
            // The reference column is kept but hidden when the entity's reference nutrient or its
            // value is invalid.
            ctx.AddFieldNumeric(refTranslateToken, x => x.VisualAmountAbsoluteRef, false, roundingDecimals).IsHiddenColumn = Entity.HasInvalidReferenceNutrientAndValue;
        }

        // Percentage-of-batch columns apply only to grids other than the ratio grid.
        if (externalConstraintType != BestmixExternalMaterialConstraintType.Ratio)
        {
            ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchToken, x => x.VisualAmountPercentage, false, Controller.CompositionDecimals);
            if (showExtraButtons)
            {
                ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchDMToken, x => x.VisualAmountPercentageDM, false, Controller.CompositionDecimals);
                ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchRefToken, x => x.VisualAmountPercentageRef, false, Controller.CompositionDecimals).IsHiddenColumn = Entity.HasInvalidReferenceNutrientAndValue;
            }
        }

        if (Entity.FormulateAsConcentrate && externalConstraintType.Name == BestmixInternalMaterialConstraintType.Sum.Name)
        {
            ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchConcentrateToken, x => x.VisualAmountPercentageConcentrate, false, Controller.CompositionDecimals);
        }
        // Users who may edit get a lookup for the constraint type, with column replace; everyone
        // else gets read-only translated text.
        if (CanEditConstraints)
        {
            // Column replace passes the grid's current selection and a list copy of the lookup
            // choices to the replace dialog.
            ctx.AddFieldEnumLookup(BestmixToken.Field_ConstraintType, x => x.TranslatedConstraintType, constraintTypes, ExternalConstraintTypeChanged)
                .OnColumnReplaceValues = x => ConstraintTypeReplace(x, ctx.SelectedItems, constraintTypes.ToList());
        }
        else
        {
            ctx.AddFieldText(BestmixToken.Field_ConstraintType, x => x.TranslatedConstraintType.TranslateToken.TokenTranslatedValue);
        }
        ctx.AddFieldNumeric(BestmixToken.Field_AmountType, x => x.VisualAmountOnType, false, Controller.CompositionDecimals).WithDecorator(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualAmountOnType)), outlines);

        // Cost sensitivity columns need both the price function and ShowSensitivities; the cost
        // per unit uses price decimals and the other two use composition decimals.
        if (HasFunctionShowPrices && ShowSensitivities)
        {
            ctx.AddFieldNumeric(BestmixToken.Field_CostUnit, x => x.VisualCostUnit, false, Controller.PriceValuesDecimals);
            ctx.AddFieldNumeric(BestmixToken.Field_From, x => x.VisualCostFrom, false, Controller.CompositionDecimals);
            ctx.AddFieldNumeric(BestmixToken.Field_Till, x => x.VisualCostTill, false, Controller.CompositionDecimals);
        }

        ctx.DynamicItems = () => Entity.ExternalMaterialConstraints;
        ctx.EnableCustomRowColoring = true;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(gridSettingKey);
        ctx.FixedFilter = new NorrorelFilter<ExternalMaterialConstraint>(x => x.ExternalConstraint.DomainSubTypeName,
                NorrorelFilterOperator.Equal, externalConstraintType.Name);
        ctx.ShowFooter = false;
        // Rows that security would block stay visible in these grids.
        ctx.HideEntitiesBlockedBySecurity = false;
        return ctx;
    }

    /// <summary>
    /// Collects a combination row's limits and push-pull overwrite state and hands them to the
    /// shared restrictions decorator. Lower and upper limits are passed as null, and ingredients
    /// used fills the amount slot.
    /// </summary>
    private NorrorelGridCellDecoration ExternalMaterialCombinationRestrictionsDecorator(RowCellValue x,
        string fieldName)
    {
        var row = (ExternalMaterialConstraint)x.CurrentRow;
        double? min = row.VisualMinimum;
        double? max = row.VisualMaximum;

        double? rootMin = row.VisualRootMinimum;
        double? rootMax = row.VisualRootMaximum;

        int ingredientsUsed = row.IngredientsUsed;
        var limitsFrameworkValueOverwritten = row.IsLimitsFrameworkValueOverwritten;
        var limitsCommandId = row.LimitsCommandId;
        var minMaxFrameworkValueOverwritten = row.IsMinMaxFrameworkValueOverwritten;
        var minMaxCommandId = row.MinMaxCommandId;
        // Push-pull data counts only when the entity is a recipe that has it.
        var isRecipeWithPushPullApproachData = Entity is RecipeBase { HasPushPullData: true };
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, min, max, null, null, ingredientsUsed, row,
            hasPushPullData: isRecipeWithPushPullApproachData, isLimitsFrameworkValueOverwritten: limitsFrameworkValueOverwritten,
            limitsCommandId: limitsCommandId, isMinMaxFrameworkValueOverwritten: minMaxFrameworkValueOverwritten,
            minMaxCommandId: minMaxCommandId, rootMinimum: rootMin, rootMaximum: rootMax,
            optimizationType: _solverModelOptimizationType));
    }

    /// <summary>
    /// Same as the combination decorator, but it also passes lower and upper limits, amount on
    /// type, swing limits and the batch percentage to compare with swing.
    /// </summary>
    private NorrorelGridCellDecoration ExternalMaterialRestrictionsDecorator(RowCellValue x,
        string fieldName)
    {
        var row = (ExternalMaterialConstraint)x.CurrentRow;
        double? min = row.VisualMinimum;
        double? max = row.VisualMaximum;
        double? lowerLimit = row.VisualLowerLimit;
        double? upperLimit = row.VisualUpperLimit;
        double? rootMin = row.VisualRootMinimum;
        double? rootMax = row.VisualRootMaximum;
        double? amountOnType = row.VisualAmountOnType;
        // Swing limits go to the decorator only when the formula uses swing constraints. This is
        // read at draw time, which is why SwingUseConstraintsChanged only needs a data refresh.
        double? minSwing = !Controller.Formula.SwingUseConstraints ? null : row.VisualSwingMinimum;
        double? maxSwing = !Controller.Formula.SwingUseConstraints ? null : row.VisualSwingMaximum;
        double? amountPerc = row.VisualAmountPercentage;
        var limitsFrameworkValueOverwritten = row.IsLimitsFrameworkValueOverwritten;
        var limitsCommandId = row.LimitsCommandId;
        var minMaxFrameworkValueOverwritten = row.IsMinMaxFrameworkValueOverwritten;
        var minMaxCommandId = row.MinMaxCommandId;
        var isRecipeWithPushPullApproachData = Entity is RecipeBase { HasPushPullData: true };

        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, min, max, lowerLimit, upperLimit, amountOnType, row,
            hasPushPullData: isRecipeWithPushPullApproachData, isLimitsFrameworkValueOverwritten: limitsFrameworkValueOverwritten,
            limitsCommandId: limitsCommandId, isMinMaxFrameworkValueOverwritten: minMaxFrameworkValueOverwritten,
            minMaxCommandId: minMaxCommandId, rootMinimum: rootMin, rootMaximum: rootMax,
            swingMinimum: minSwing, swingMaximum: maxSwing, valueForSwing: amountPerc, optimizationType: _solverModelOptimizationType));
    }

    /// <summary>
    /// The new type is set on the row before the shared function runs, so the grid shows it at
    /// once. The controller is told only when the function succeeds.
    /// </summary>
    private async Task ExternalConstraintTypeChanged(ExternalMaterialConstraint row, BestmixFormulaExtraMaterialConstraintType constraintType)
    {
        row.ConstraintType = constraintType;
        var result = await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetExternalConstraintType, Entity,
            new FunctionArgument().WithInt(row.Id).WithEnum(constraintType));
        if (result.Success)
        {
            Controller.OnMaterialConstraintEdited(Entity, SingleFormulaChanges.None);
        }
    }

    /// <summary>
    /// Handles edits of one field across one or more rows, for example a pasted column. All rows
    /// first go through value clearing together, and one refusal cancels the whole edit. Each row
    /// is then sent on its own, in order, and the controller is told once at the end.
    /// </summary>
    private async Task SetFormulaExternalConstraintValue(string fieldName, List<RowCellValue> args)
    {
        // The tracked request is disposed when the method returns, so it spans every shared
        // function call below.
        using var trackRequest = StartRequest($"{GetType().Name}.SetFormulaExternalConstraintValue");

        FormulaPushPullRestoreMode restoreMode = fieldName.DetermineRestoreMode();

        var rowFrameworkOverrideInfos = new List<(RowCellValue cellValue, ExternalMaterialConstraint row, bool overrideApplicable)>();

        foreach (var arg in args)
        {
            // Cells whose row is not an external material constraint are skipped in every step
            // that follows.
            if (arg.CurrentRow is ExternalMaterialConstraint row)
            {
                var isFrameworkOverrideApplicable =
                    FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row, Entity is Recipe,
                        restoreMode);

                rowFrameworkOverrideInfos.Add((arg, row, isFrameworkOverrideApplicable));
            }
        }

        // Each row is paired with the override flag that matches the edited field's restore mode.
        // Fields outside those pairs (None) have no framework override flag, so it is always false there. Any other mode
        // throws, so a new restore mode must be added here before it can be edited.
        List<(RowCellValue, bool overrideApplied, bool overrideApplicable)> rowOverrideInfoForValueClearing = rowFrameworkOverrideInfos
            .Select(x => (x.cellValue,
                restoreMode switch
                {
                    FormulaPushPullRestoreMode.RestoreLimits => x.row.IsLimitsFrameworkValueOverwritten,
                    FormulaPushPullRestoreMode.Min_Max => x.row.IsMinMaxFrameworkValueOverwritten,
                    FormulaPushPullRestoreMode.None => false,
                    _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context")
                }, x.overrideApplicable))
            .ToList();

        if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForExternalConstraints(this, rowOverrideInfoForValueClearing, fieldName))
        {
            return;
        }

        foreach (var rowInfo in rowFrameworkOverrideInfos)
        {
            var arg = rowInfo.cellValue;
            var row = rowInfo.row;
            var frameworkOverrideApplicable = rowInfo.overrideApplicable;
            var internalConstraintData =
                await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForExternalConstraints(row, Controller.FormulaPushPullFrameworkCacheHelper,
                    frameworkOverrideApplicable, arg.CellValue, restoreMode);
            // The value is sent as a nullable double in the fourth argument, with the integer slot
            // left null. The result of each call is not checked.
            var parms = new FormulaSetExternalConstraintValueArg(row.Id, fieldName, row.ExtraConstraintTypeName, (double?)arg.CellValue,
                null, internalConstraintData.frameworkExternalMaterialConstraint, internalConstraintData.resetOverwrite);
            await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetExternalConstraintValue, Entity,
                new FunctionArgument().WithJsonObject(parms));
        }

        Controller.OnMaterialConstraintEdited(Entity, SingleFormulaChanges.None);
    }

    /// <summary>
    /// With no rows in the column, no dialog opens. Otherwise the dialog lists the constraint
    /// types, and each replacement goes through ExternalConstraintTypeChanged, so it reaches the
    /// shared function one row at a time.
    /// </summary>
    private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<ExternalMaterialConstraint> selectedRows, List<BestmixFormulaExtraMaterialConstraintType> constraintTypes)
    {
        if (rows is not { Count: > 0 })
        {
            return;
        }

        var visibleRows = rows.Cast<ExternalMaterialConstraint>();
        var vm = new ReplaceCompositionTypeDialogViewModel<BestmixFormulaExtraMaterialConstraintType>(GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken,
            x => ReplaceCompositionTypeHelper.DoReplace<ExternalMaterialConstraint, BestmixFormulaExtraMaterialConstraintType>(x, visibleRows, selectedRows, ExternalConstraintTypeChanged), constraintTypes, constraintTypes, false,
            selectedRows.Count);
        await DialogProvider.ShowDialog(vm);
    }

    #endregion Properties

    #region Swing settings

    /// <summary>
    /// A ration never shows swing. A product, or any formula opened from a multiblend, follows the
    /// working data set's swing setting. Any other formula follows the recipe swing helper's flag,
    /// which is false when no helper was passed in.
    /// </summary>
    private bool ShowSwingConstraints => Controller.Formula switch
    {
        Ration => false,
        Product => _workingDataSet.SwingEnabled(),
        _ when _isOpenedFromMultiblend => _workingDataSet.SwingEnabled(),
        _ => _recipeSwingHelper is { CalculateSwingConstraintsEnabled: true }
    };

    /// <summary>
    /// Set Swing Min and Max values on ExternalMaterialConstraint rows.
    /// </summary>
    private async void SetSwingMinMaxExternalMaterialConstraints()
    {
        // With swing hidden, any visual swing values already on the rows stay as they are.
        if (!ShowSwingConstraints)
        {
            return;
        }

        List<SwingExternalMaterialConstraint> swingExternalMaterialConstraints;

        // A product reads swing constraints from itself, a multiblend main recipe from the
        // controller's formula, and any other recipe from the helper, which is awaited. A missing
        // product or multiblend configuration counts as an empty list.
        if (Controller.Formula is Product productFormula)
        {
            swingExternalMaterialConstraints = productFormula.SwingConstraints?.ExternalMaterialConstraints ??
                                               [];
        }
        else if (_isOpenedFromMultiblend)
        {
            if (_formulaOpenedFrom == FormulaOpenedFrom.Multiblend_SubRecipe)
            {
                // A multiblend sub recipe keeps whatever swing values its rows already hold.
                return;
            }

            var formulaConfig = Controller.Formula.SwingConstraints;
            swingExternalMaterialConstraints = formulaConfig?.ExternalMaterialConstraints ??
                                               [];
        }
        else
        {
            var recipeConstraints = await _recipeSwingHelper.GetSwingConstraints();
            swingExternalMaterialConstraints = recipeConstraints.ExternalMaterialConstraints;
        }

        // Keyed by ExternalConstraintId. Two swing constraints with the same id make ToDictionary
        // throw.
        var swingExternalMaterialConstraintsDict = swingExternalMaterialConstraints.ToDictionary(x => x.ExternalConstraintId);
        var compositionDisplayFactor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(Controller.Formula, Controller.Formula);
        // Only sum rows are updated, matched to the swing constraints by row Id.
        foreach (var externalConstraint in Entity.ExternalMaterialConstraints.Where(x => x.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name))
        {
            var swingConstraints = swingExternalMaterialConstraintsDict.GetValueForKey(externalConstraint.Id);

            // A row with no matching swing constraint ends up with null values, because
            // multiplying by a null operand gives null. With a factor of 100 and a minimum of
            // 0.05, the visual minimum becomes 5.
            externalConstraint.VisualSwingMinimum = compositionDisplayFactor * swingConstraints?.Minimum;
            externalConstraint.VisualSwingMaximum = compositionDisplayFactor * swingConstraints?.Maximum;
        }
    }

    /// <summary>
    /// Views opened from a multiblend ignore this event; otherwise swing values are reloaded only
    /// when the event's recipe id matches the current recipe.
    /// </summary>
    public Task HandleAsync(RecipeSwingHelper.SwingConstraintsChanged e, CancellationToken cancellationToken)
    {
        if (_isOpenedFromMultiblend)
        {
            return Task.CompletedTask;
        }

        if (Controller.Formula is Recipe recipe && recipe.Id == e.RecipeId)
        {
            SetSwingMinMaxExternalMaterialConstraints();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The sum grid is redrawn so the decorator reads the new SwingUseConstraints flag; the swing
    /// values themselves are not reloaded. Multiblend views and other recipes are ignored.
    /// </summary>
    public Task HandleAsync(RecipeSwingHelper.SwingUseConstraintsChanged e,
        CancellationToken cancellationToken)
    {
        if (_isOpenedFromMultiblend)
        {
            return Task.CompletedTask;
        }

        if (Controller.Formula is Recipe formula && formula.Id == e.RecipeId)
        {
            ExternalConstraintsSumContext?.RefreshData();
        }

        return Task.CompletedTask;
    }

    #endregion Swing settings
}
