/*
 * Drives the internal-constraints tab of a formula editor, which shows four grids of material
 * constraints: sum, ratio, combination and nutrient contribution. Rows come from the
 * `FormulaGetInternalConstraints` shared function and are handed to a helper object that owns the
 * rows and builds or extends grid columns. Grid contexts and add buttons are built once per entity
 * and then reused; later loads only replace the rows, which each grid reads on demand. An entity
 * refresh swaps in a new helper and clears the built flag, so the next load rebuilds everything.
 * Adding a constraint goes through the helper, after which the affected grid property is
 * reassigned to force a rebind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;


namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    /// <summary>
    /// Generic over the edited formula type. Subclasses supply per-grid user-setting keys, tab
    /// visibility, the default tab and optional feature switches.
    /// </summary>
    public abstract class FormulaInternalConstraintsViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula>
        where TFormula : Formula, IDomainObject
    {
        /// <summary>
        /// Passed to every helper instance. Also supplies the composition decimal count and the
        /// translated-enum token sent to the shared function.
        /// </summary>
        protected readonly FormulaEditController Controller;
        private readonly FormulaOpenedFrom _formulaOpenedFrom;
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Created lazily on the first load, or replaced after an entity refresh. It holds the
        /// current constraint rows that all four grids read, so it must exist before any grid
        /// context is built.
        /// </summary>
        private FormulaInternalConstraintsViewModelHelper<TFormula> _internalConstraintViewModelHelper;

        /// <summary>
        /// Guards one-time construction of the grid contexts and buttons. It is set after the first
        /// successful load and cleared by `Reset` when the entity is refreshed.
        /// </summary>
        private bool _internalConstraintsInitialized;
        /// <summary>
        /// Starts as `Standard`. It is kept here so that a helper created later receives the latest
        /// value, not only a helper that already exists.
        /// </summary>
        private OptimizationType _solverModelOptimizationType;

        /// <summary>
        /// One grid context per sub-tab, exposed through the notifying properties below.
        /// </summary>
        private NorrorelGridContext<InternalMaterialConstraintRow> _internalMaterialConstraintsSumContext;
        private NorrorelGridContext<InternalMaterialConstraintRow> _internalMaterialConstraintsRatioContext;
        private NorrorelGridContext<InternalMaterialConstraintRow> _internalMainConstraintsCombContext;
        private NorrorelGridContext<InternalMaterialConstraintRow> _internalMaterialConstraintsNutrientContributionContext;
        /// <summary>
        /// Toolbar buttons for each grid. They stay null unless `CanEditConstraints` was true when
        /// the grids were first built.
        /// </summary>
        private NorrorelMenuItemCollection _sumButtons;
        private NorrorelMenuItemCollection _ratioButtons;
        private NorrorelMenuItemCollection _mainCombinationButtons;
        private NorrorelMenuItemCollection _nutrientContributionButtons;

        /// <summary>
        /// Fixed sub-tab positions: sum 0, ratio 1, combination 2, nutrient contribution 3.
        /// </summary>
        protected const int SumTabIndex = 0;
        protected const int RatioTabIndex = 1;
        protected const int CombinationTabIndex = 2;
        protected const int NutrientContributionTabIndex = 3;

        /// <summary>
        /// Backing field for the selected sub-tab, starting at 0.
        /// </summary>
        private int _selectedSubTabIndex;


        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_InternalConstraints;

        /// <summary>
        /// True only when the user's permissions include the integer-optimization feature.
        /// </summary>
        public bool HasIntegerOptimization => Permissions.HasFeature(BestmixFeature.IntegerOptimization);

        /// <summary>
        /// Each context setter ignores a value equal to the current one, so it raises no change
        /// notification in that case. The add methods rely on this when they swap in a throwaway
        /// context and then put back the original one.
        /// </summary>
        public NorrorelGridContext<InternalMaterialConstraintRow> InternalMaterialConstraintsSumContext
        {
            get => _internalMaterialConstraintsSumContext;
            private set
            {
                if (Equals(_internalMaterialConstraintsSumContext, value))
                {
                    return;
                }

                _internalMaterialConstraintsSumContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<InternalMaterialConstraintRow> InternalMaterialConstraintsRatioContext
        {
            get => _internalMaterialConstraintsRatioContext;
            private set
            {
                if (Equals(_internalMaterialConstraintsRatioContext, value))
                {
                    return;
                }

                _internalMaterialConstraintsRatioContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<InternalMaterialConstraintRow> InternalMainConstraintsCombContext
        {
            get => _internalMainConstraintsCombContext;
            private set
            {
                if (Equals(_internalMainConstraintsCombContext, value))
                {
                    return;
                }

                _internalMainConstraintsCombContext = value;
                OnPropertyChanged();
            }
        }

        public NorrorelGridContext<InternalMaterialConstraintRow> InternalMaterialConstraintsNutrientContributionContext
        {
            get => _internalMaterialConstraintsNutrientContributionContext;
            private set
            {
                if (Equals(_internalMaterialConstraintsNutrientContributionContext, value))
                {
                    return;
                }

                _internalMaterialConstraintsNutrientContributionContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Button collections use the same equality guard as the contexts but have public setters.
        /// </summary>
        public NorrorelMenuItemCollection SumButtons
        {
            get => _sumButtons;
            set
            {
                if (Equals(_sumButtons, value))
                {
                    return;
                }

                _sumButtons = value;
                OnPropertyChanged();
            }
        }

        public NorrorelMenuItemCollection RatioButtons
        {
            get => _ratioButtons;
            set
            {
                if (Equals(_ratioButtons, value))
                {
                    return;
                }

                _ratioButtons = value;
                OnPropertyChanged();
            }
        }

        public NorrorelMenuItemCollection MainCombinationButtons
        {
            get => _mainCombinationButtons;
            set
            {
                if (Equals(_mainCombinationButtons, value))
                {
                    return;
                }

                _mainCombinationButtons = value;
                OnPropertyChanged();
            }
        }

        public NorrorelMenuItemCollection NutrientContributionButtons
        {
            get => _nutrientContributionButtons;
            set
            {
                if (Equals(_nutrientContributionButtons, value))
                {
                    return;
                }

                _nutrientContributionButtons = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises a change notification only when the index actually changes.
        /// </summary>
        public int SelectedSubTabIndex
        {
            get => _selectedSubTabIndex;
            set
            {
                if (_selectedSubTabIndex == value)
                {
                    return;
                }

                _selectedSubTabIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stores the controller and the opening context. `ApplicationSettings` is built from the
        /// client context once and later decides whether a status column is added.
        /// </summary>
        protected FormulaInternalConstraintsViewModel(FormulaEditController controller, FormulaOpenedFrom formulaOpenedFrom)

        {
            Controller = controller;
            _formulaOpenedFrom = formulaOpenedFrom;
            _solverModelOptimizationType = OptimizationType.Standard;
            _applicationSettings = new ApplicationSettings(ClientContext);
        }


        /// <summary>
        /// Each grid persists its layout under its own key, fetched or created when that grid is
        /// built.
        /// </summary>
        public abstract NorrorelUserSettingKey SumGridSettingKey { get; }

        public abstract NorrorelUserSettingKey RatioGridSettingKey { get; }

        public abstract NorrorelUserSettingKey MainCombGridSettingKey { get; }

        public abstract NorrorelUserSettingKey NutrientContributionGridSettingKey { get; }

        /// <summary>
        /// Visibility flags for the four sub-tabs. The concrete subclass decides them.
        /// </summary>
        public abstract bool IsSumTabVisible { get; }

        public abstract bool IsRatioTabVisible { get; }

        public abstract bool IsCombinationTabVisible { get; }

        public abstract bool IsNutrientContributionTabVisible { get; }

        /// <summary>
        /// Called after initialization and after every entity refresh while initialized.
        /// </summary>
        protected abstract void ActivateDefaultTab();

        /// <summary>
        /// The default is an empty filter. Because it is AND-combined into every grid's fixed
        /// filter, an override narrows the rows in all four grids at once.
        /// </summary>
        protected virtual NorrorelFilter<InternalMaterialConstraintRow> AdditionalRowFilter()
        {
            return new NorrorelFilter<InternalMaterialConstraintRow>();
        }

        /// <summary>
        /// Editing is always allowed unless the formula was opened as a Multiblend sub-recipe. In
        /// that case the user needs `Update` data permission on the entity. The value is read once
        /// when the helper is created and once when buttons are built.
        /// </summary>
        public virtual bool CanEditConstraints =>
            _formulaOpenedFrom != FormulaOpenedFrom.Multiblend_SubRecipe ||
            Permissions.HasDataPermission(Entity, EntityPermission.Update);

        /// <summary>
        /// Feature switches forwarded to the helper. All of them are off unless a subclass
        /// overrides them.
        /// </summary>
        protected virtual bool HasFunctionManageLowerAndUpperLimits => false;

        protected virtual bool HasFunctionShowPrices => false;

        protected virtual bool HasFunctionColumnRootMinMax => false;


        /// <summary>
        /// The base initialization must finish before the default tab is chosen.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            ActivateDefaultTab();
        }

        /// <summary>
        /// Reloads the rows every time the tab becomes active. Grid contexts are built only on the
        /// first load after construction or after a refresh.
        /// </summary>
        public override async Task OnTabActivated()
        {
            await SetInternalConstraints();
        }

        /// <summary>
        /// Does nothing beyond the base refresh until the view model has been initialized.
        /// </summary>
        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            if (IsInitialized)
            {
                // Clearing the flag makes the next load rebuild contexts and columns for the
                // refreshed entity.
                Reset();
                // A new helper is needed because the old one is bound to the previous entity
                // instance and its rows. It picks up the current optimization type.
                _internalConstraintViewModelHelper = new FormulaInternalConstraintsViewModelHelper<TFormula>(Entity,
                    this, CanEditConstraints, Controller, HasFunctionManageLowerAndUpperLimits, HasFunctionShowPrices,
                    HasFunctionColumnRootMinMax,
                    _solverModelOptimizationType);
                // An inactive tab is not loaded now. `OnTabActivated` loads it later, and the
                // cleared flag then triggers the rebuild.
                if (IsActive)
                {
                    await SetInternalConstraints();
                }

                // Runs even when the tab is inactive, so the default sub-tab is reset after every
                // refresh.
                ActivateDefaultTab();
            }

        }

        private void Reset()
        {
            _internalConstraintsInitialized = false;
        }

        /// <summary>
        /// Optimization changes the constraint results, so the rows are reloaded, but only while
        /// this tab is visible.
        /// </summary>
        public override async Task OnAfterOptimize()
        {
            if (IsActive)
            {
                await SetInternalConstraints();
            }
        }

        /// <summary>
        /// Fetches constraint data from the server for the current entity and then hands the
        /// response to the synchronous overload.
        /// </summary>
        private async Task SetInternalConstraints()
        {
            // The argument list is a boolean `false` followed by the controller's translated-enum
            // token, in that order.
            SetInternalConstraints(await ExecuteSharedFunction(SharedFunction.FormulaGetInternalConstraints, Entity, new FunctionArgument().WithBool(false).WithString(Controller.TranslatedEnumHelper.Token)));
        }

        /// <summary>
        /// Rows are always replaced. Contexts and buttons are built only when
        /// `_internalConstraintsInitialized` is false, and because `DynamicItems` reads the
        /// helper's rows, later loads show up without rebuilding the grids.
        /// </summary>
        private void SetInternalConstraints(FunctionResponse response)
        {
            // Only happens on the first load before any entity refresh, because
            // `OnAfterEntityRefresh` creates the helper itself once initialized.
            if (_internalConstraintViewModelHelper == null)
            {
                _internalConstraintViewModelHelper = new FormulaInternalConstraintsViewModelHelper<TFormula>(Entity, this, CanEditConstraints, Controller, HasFunctionManageLowerAndUpperLimits, HasFunctionShowPrices, HasFunctionColumnRootMinMax, _solverModelOptimizationType);
            }
            // Must come before the contexts are created, since the column builders below read the
            // helper's state.
            _internalConstraintViewModelHelper.SetInternalConstraintRows(response);
            // Runs once per entity: the first time after construction, or the first time after
            // `Reset`.
            if (!_internalConstraintsInitialized)
            {
                // Passed as `false` to both the sum and the ratio context builders.
                var addremoveMaterial = false;
                // Sum and ratio grids are built by the helper, each with its own header,
                // remove-button token and settings key. `AdditionalRowFilter` is called once per
                // grid.
                InternalMaterialConstraintsSumContext = _internalConstraintViewModelHelper.CreateInternalConstraintsContext(BestmixInternalMaterialConstraintType.MainSum, BestmixToken.Field_Sum, BestmixToken.Button_RemoveSum, SumGridSettingKey, AdditionalRowFilter(), Controller.CompositionDecimals, _formulaOpenedFrom, addremoveMaterial);
                InternalMaterialConstraintsRatioContext = _internalConstraintViewModelHelper.CreateInternalConstraintsContext(BestmixInternalMaterialConstraintType.MainRatio, BestmixToken.Field_Ratio, BestmixToken.Button_RemoveRatio, RatioGridSettingKey, AdditionalRowFilter(), Controller.CompositionDecimals, _formulaOpenedFrom, addremoveMaterial);
                // Combination and nutrient-contribution grids are built locally because they add
                // one column per existing constraint of their type.
                InternalMainConstraintsCombContext = CreateMainCombinationGridContext();
                InternalMaterialConstraintsNutrientContributionContext = CreateNutrientContributionConstraintsGridContext();

                // Without edit rights the grids are still built, but no add buttons are created,
                // so the button properties stay null.
                if (CanEditConstraints)
                {
                    // Each add button is enabled while `HasAccessRead` is true. Its command passes
                    // the matching type, header token, context and remove token to
                    // `InternalMaterialConstraintAdd`.
                    SumButtons = new NorrorelMenuItemCollection()
                    {
                        new NorrorelMenuButton(BestmixToken.Button_AddSum, NorrorelImage.Plus, CommandBuilder.CreateAsync(async () =>
                        {
                            await InternalMaterialConstraintAdd(
                                BestmixInternalMaterialConstraintType.MainSum, BestmixToken.Field_Sum,
                                InternalMaterialConstraintsSumContext, BestmixToken.Button_RemoveSum);
                        }), () => HasAccessRead)
                    };

                    RatioButtons = new NorrorelMenuItemCollection()
                    {
                        new NorrorelMenuButton(BestmixToken.Button_AddRatio, NorrorelImage.Plus, CommandBuilder.CreateAsync(async () =>
                        {
                            await InternalMaterialConstraintAdd(
                                BestmixInternalMaterialConstraintType.MainRatio, BestmixToken.Field_Ratio,
                                InternalMaterialConstraintsRatioContext, BestmixToken.Button_RemoveRatio);
                        }), () => HasAccessRead)
                    };

                    // The combination button calls `AddMainCombination`, which numbers nothing
                    // itself and uses the plain `Field_Comb` header.
                    MainCombinationButtons = new NorrorelMenuItemCollection()
                    {
                        new NorrorelMenuButton(BestmixToken.Button_AddComb, NorrorelImage.Plus, CommandBuilder.CreateAsync(AddMainCombination), () => HasAccessRead)
                    };

                    // The selection list is loaded asynchronously and keeps only nutrients whose
                    // subtype is quantitative or sum.
                    var nutrientSelect = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(async () =>
                        (await ApiClient.GetListObjects<ListNutrient>()).Where(x =>
                            x.DomainSubTypeName == BestmixNutrientType.QuantitativeNutrient.Name ||
                            x.DomainSubTypeName == BestmixNutrientType.SumNutrient.Name));

                    // Selected entities are cast to `ListNutrient`. One constraint column is added
                    // per selected nutrient.
                    nutrientSelect.EntitiesSelected += async (_, args)
                        => await AddNutrientContributionMaterialConstraints(args.Entities.Cast<ListNutrient>());

                    // Unlike the other grids, the nutrient button opens the searchable selection
                    // flyout instead of running a command directly.
                    NutrientContributionButtons = new NorrorelMenuItemCollection
                    {
                        NorrorelPlusButtonBuilder.Create(
                            BestmixToken.Button_AddNutrientContribution,
                            nutrientSelect)
                    };
                }


                // Set only after every context and button exists, so a later load skips this
                // block.
                _internalConstraintsInitialized = true;
            }
        }

        /// <summary>
        /// Adds a sum or ratio constraint through the helper and then forces the matching grid to
        /// rebind.
        /// </summary>
        private async Task InternalMaterialConstraintAdd(BestmixInternalMaterialConstraintType extraConstraintType, NorrorelTranslateToken headerToken, NorrorelGridContext<InternalMaterialConstraintRow> ctx, NorrorelTranslateToken removeToken)
        {

            await _internalConstraintViewModelHelper.AddMaterialConstraint(extraConstraintType, headerToken, ctx, removeToken);
            // Types are compared by `Name`. Any type other than sum or ratio gets no rebind here.
            if (extraConstraintType.Name == BestmixInternalMaterialConstraintType.MainSum.Name)
            {
                // Setting a throwaway context and then the original raises two change
                // notifications. The equality guard would suppress a direct reassignment of the
                // same context, so the grid would not pick up the new column.
                InternalMaterialConstraintsSumContext = new NorrorelGridContext<InternalMaterialConstraintRow>() { ShowAutoFilterRow = false };
                InternalMaterialConstraintsSumContext = ctx;
            }
            if (extraConstraintType.Name == BestmixInternalMaterialConstraintType.MainRatio.Name)
            {
                InternalMaterialConstraintsRatioContext = new NorrorelGridContext<InternalMaterialConstraintRow>() { ShowAutoFilterRow = false };
                InternalMaterialConstraintsRatioContext = ctx;
            }
        }

        /// <summary>
        /// Stores the type for helpers created later and also forwards it to the current helper, if
        /// one already exists.
        /// </summary>
        public void SetSolverModelOptimizationType(OptimizationType solverModelOptimizationType)
        {
            _solverModelOptimizationType = solverModelOptimizationType;
            // Before the first load there is no helper, so only the stored field is updated.
            if (_internalConstraintViewModelHelper != null)
            {
                _internalConstraintViewModelHelper.SetSolverModelOptimizationType(solverModelOptimizationType);
            }
        }

        /// <summary>
        /// Builds the combination grid: fixed descriptive and amount columns, then one editable
        /// column per existing combination constraint, limited to material rows of the combination
        /// type.
        /// </summary>
        private NorrorelGridContext<InternalMaterialConstraintRow> CreateMainCombinationGridContext()
        {
            // For formulas opened as `CreateProduct` or `Product`, the dry-matter and reference
            // columns are left out.
            var showPercentDM = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product);

            var ctx = new NorrorelGridContext<InternalMaterialConstraintRow>
            {
                ShowAutoFilterRow = false,
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            // Descriptive columns come first. Extended description is added but hidden, and
            // version is display-only.
            ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.RecipeVersion).WithIsOneWayBinding();

            // The status column exists only when recipe statuses or general statuses are enabled
            // in the application settings, and it starts hidden.
            if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }

            // The concentrate checkbox column appears only when the entity is formulated as a
            // concentrate, and it cannot be sorted.
            if (Entity.FormulateAsConcentrate)
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate).WithIsSortable(false);
            }

            // Recipes and products label the absolute amount as ingoing weight, while other
            // formulas use plain weight.
            var unitToken = Entity is Recipe or Product
                ? BestmixToken.Field_IngoingWeight_Unit
                : BestmixToken.Field_Weight_Unit;
            // The unit text is the composition unit's description. It becomes empty when the unit
            // system or composition unit is missing.
            var weightSuffix = new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            ctx.AddFieldNumeric(unitToken.WithParams(weightSuffix), x => x.VisualAmountAbsolute, numberOfDecimals: Controller.CompositionDecimals);

            // Adds absolute dry-matter and reference amounts. The reference column's decimals
            // follow the reference nutrient's formatter.
            if (showPercentDM)
            {
                ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(weightSuffix), x => x.VisualAmountAbsoluteDM, numberOfDecimals: Controller.CompositionDecimals);
                var referenceValue = Entity.ReferenceNutrientAnalysisValue;
                // Absolute compositions use the formatter's absolute decimals, others use its
                // weight-base decimals. The result is null when the reference value or its
                // formatter is absent.
                int? referenceValueNumberOfDecimals = Entity.HasAbsoluteComposition
                    ? referenceValue?.NutrientDisplayFormatter?.AbsoluteNumberOfDecimals
                    : referenceValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
                // The reference column is created but hidden whenever the entity reports an
                // invalid reference nutrient and value.
                ctx.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.VisualAmountAbsoluteRef, numberOfDecimals: referenceValueNumberOfDecimals).IsHiddenColumn = Entity.HasInvalidReferenceNutrientAndValue;
            }

            // Only the header changes, batch or percentage. Both options bind to
            // `VisualAmountPercentage`.
            var batchWeightPercentage = _internalConstraintViewModelHelper.IsToBatchWeight();
            ctx.AddFieldNumeric(batchWeightPercentage ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.VisualAmountPercentage, numberOfDecimals: Controller.CompositionDecimals);

            if (showPercentDM)
            {
                ctx.AddFieldNumeric(batchWeightPercentage ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM, x => x.VisualAmountPercentageDM, numberOfDecimals: Controller.CompositionDecimals);
                ctx.AddFieldNumeric(batchWeightPercentage ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef, x => x.VisualAmountPercentageRef, numberOfDecimals: Controller.CompositionDecimals).IsHiddenColumn = Entity.HasInvalidReferenceNutrientAndValue;
            }

            // Marks every column added so far as fixed. Constraint columns are added after this
            // line, so they are not marked fixed here.
            ctx.GridFields.ForEach(x => x.IsFixed = true);

            // Numbers combination headers in the order constraints appear in the entity. For
            // example, three combination constraints get headers with the parameters 1, 2 and 3.
            var combCounter = 1;

            if (!Entity.InternalMaterialConstraints.IsNullOrEmpty())
            {
                foreach (var internalMaterialConstraint in Entity.InternalMaterialConstraints)
                {
                    // This comparison uses the type object itself, whereas the nutrient grid
                    // compares type names.
                    if (internalMaterialConstraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb)
                    {
                        _internalConstraintViewModelHelper.SetInternalConstraintColumn(
                            BestmixInternalMaterialConstraintType.MainComb, BestmixToken.Field_Comb.WithParams(combCounter++),
                            ctx, internalMaterialConstraint, BestmixToken.Button_RemoveMainComb);
                    }
                }
            }



            // Rows are kept only when they are materials and belong to the combination type. Both
            // conditions are AND-combined.
            INorrorelFilter materialFilter = new NorrorelFilter<InternalMaterialConstraintRow>(x => x.IsMaterial, NorrorelFilterOperator.Equal, true);

            INorrorelFilter ctqTypeFilter = new NorrorelFilter<InternalMaterialConstraintRow>(x => x.ExtraConstraintTypeName,
                NorrorelFilterOperator.Equal, BestmixInternalMaterialConstraintType.MainComb.Name);

            INorrorelFilter rowFilter = new NorrorelFilter<InternalMaterialConstraintRow>(NorrorelBooleanOperator.And, materialFilter, ctqTypeFilter);

            // The subclass filter is AND-combined with the material-and-type filter, so it can
            // only narrow the rows.
            ctx.FixedFilter = new NorrorelFilter<InternalMaterialConstraintRow>(NorrorelBooleanOperator.And, AdditionalRowFilter(), rowFilter);
            // Items are read from the helper on demand, so row replacements after optimization or
            // reload appear without rebuilding the context.
            ctx.DynamicItems = () => _internalConstraintViewModelHelper.InternalMaterialConstraintRows;
            ctx.EnableCustomRowColoring = true;
            // Layout settings are persisted under the subclass's combination key.
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(MainCombGridSettingKey);

            ctx.ShowFooter = false;

            return ctx;
        }

        /// <summary>
        /// Adds one combination constraint through the helper, then rebinds the combination grid.
        /// </summary>
        private async Task AddMainCombination()
        {

            await _internalConstraintViewModelHelper.AddMaterialConstraint(BestmixInternalMaterialConstraintType.MainComb, BestmixToken.Field_Comb, InternalMainConstraintsCombContext, BestmixToken.Button_RemoveMainComb);
            var ctx = InternalMainConstraintsCombContext;
            // The same swap-and-restore as for sum and ratio. Assigning the unchanged context
            // alone would be ignored by the setter's equality check.
            InternalMainConstraintsCombContext = new NorrorelGridContext<InternalMaterialConstraintRow>() { ShowAutoFilterRow = false };
            InternalMainConstraintsCombContext = ctx;

        }

        /// <summary>
        /// Builds the nutrient-contribution grid like the combination grid, with an extra
        /// concentrate amount column. Each constraint column header shows its nutrient's
        /// description.
        /// </summary>
        private NorrorelGridContext<InternalMaterialConstraintRow> CreateNutrientContributionConstraintsGridContext()
        {
            // Same rule as the combination grid: products and product creation get no dry-matter
            // or reference columns.
            var showPercentDM = _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product);

            var ctx = new NorrorelGridContext<InternalMaterialConstraintRow>
            {
                ShowAutoFilterRow = false,
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            ctx.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => x.Code, x => x.Image);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription).WithIsVisible(false);
            ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.CustomerDescription);
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.RecipeVersion).WithIsOneWayBinding();

            if (_applicationSettings.UseRecipeStatuses || _applicationSettings.UseStatuses)
            {
                ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
            }

            if (Entity.FormulateAsConcentrate)
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_Concentrate, x => x.IsConcentrate).WithIsSortable(false);
            }

            var unitToken = Entity is Recipe or Product
                ? BestmixToken.Field_IngoingWeight_Unit
                : BestmixToken.Field_Weight_Unit;
            var weightSuffix = new WorkingDataSet(ClientContext).UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? "";

            ctx.AddFieldNumeric(unitToken.WithParams(weightSuffix), x=>x.VisualAmountAbsolute, numberOfDecimals: Controller.CompositionDecimals);

            if (showPercentDM)
            {
                ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(weightSuffix), x => x.VisualAmountAbsoluteDM, numberOfDecimals: Controller.CompositionDecimals);
                var referenceValue = Entity.ReferenceNutrientAnalysisValue;
                int? referenceValueNumberOfDecimals = Entity.HasAbsoluteComposition
                    ? referenceValue?.NutrientDisplayFormatter?.AbsoluteNumberOfDecimals
                    : referenceValue?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
                ctx.AddFieldNumeric(BestmixToken.Field_AbsoluteRef, x => x.VisualAmountAbsoluteRef, numberOfDecimals: referenceValueNumberOfDecimals).IsHiddenColumn = Entity.HasInvalidReferenceNutrientAndValue;
            }

            var batchWeightPercentage = _internalConstraintViewModelHelper.IsToBatchWeight();
            ctx.AddFieldNumeric(batchWeightPercentage ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage, x => x.VisualAmountPercentage, numberOfDecimals: Controller.CompositionDecimals);

            if (showPercentDM)
            {
                ctx.AddFieldNumeric(batchWeightPercentage ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM, x => x.VisualAmountPercentageDM, numberOfDecimals: Controller.CompositionDecimals);
                ctx.AddFieldNumeric(batchWeightPercentage ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef, x => x.VisualAmountPercentageRef, numberOfDecimals: Controller.CompositionDecimals).IsHiddenColumn = Entity.HasInvalidReferenceNutrientAndValue;
            }

            // With concentrate formulation, an extra concentrate amount column follows. Its header
            // depends on the batch-weight setting.
            if (Entity.FormulateAsConcentrate)
            {
                ctx.AddFieldNumeric(batchWeightPercentage ? BestmixToken.Field_BatchConcentrate : BestmixToken.Field_AmountConcentrate, x => x.VisualAmountPercentageConcentrate, numberOfDecimals: Controller.CompositionDecimals);
            }

            // Fixes only the base columns, before the per-nutrient constraint columns are
            // appended.
            ctx.GridFields.ForEach(x => x.IsFixed = true);

            if (!Entity.InternalMaterialConstraints.IsNullOrEmpty())
            {
                // Only constraints whose type name is the nutrient-contribution type get a column.
                // Columns appear in the entity's order.
                foreach (var internalMaterialConstraint in Entity.InternalMaterialConstraints.Where(x=>x.ExtraConstraintTypeName == BestmixInternalMaterialConstraintType.MainNutrientContribution.Name))
                {

                    // Each such constraint is expected to carry a `NutrientId`; `.Value` throws
                    // `InvalidOperationException` if it is null. The nutrient is then read from
                    // the list-object cache to label the column.
                    var nutrient = ApiClient.ListObjectCache.Get<ListNutrient>(internalMaterialConstraint.NutrientId.Value);

                    _internalConstraintViewModelHelper.SetInternalConstraintColumn(
                        BestmixInternalMaterialConstraintType.MainNutrientContribution,
                        BestmixToken.Field_NutrientContribution.WithParams(nutrient.DescriptionOrNoDescription),
                        ctx, internalMaterialConstraint, BestmixToken.Button_RemoveNutrientContribution);

                }
            }

            // Reads rows lazily from the current helper, like the combination grid.
            ctx.DynamicItems = () => _internalConstraintViewModelHelper.InternalMaterialConstraintRows;

            INorrorelFilter materialFilter = new NorrorelFilter<InternalMaterialConstraintRow>(x => x.IsMaterial, NorrorelFilterOperator.Equal, true);
            INorrorelFilter ctqTypeFilter = new NorrorelFilter<InternalMaterialConstraintRow>(x => x.ExtraConstraintTypeName,
                NorrorelFilterOperator.Equal, BestmixInternalMaterialConstraintType.MainNutrientContribution.Name);
            INorrorelFilter rowFilter = new NorrorelFilter<InternalMaterialConstraintRow>(NorrorelBooleanOperator.And, materialFilter, ctqTypeFilter);


            // Limited to material rows of the nutrient-contribution type, further narrowed by any
            // subclass filter.
            ctx.FixedFilter = new NorrorelFilter<InternalMaterialConstraintRow>(NorrorelBooleanOperator.And, AdditionalRowFilter(), rowFilter);
            ctx.EnableCustomRowColoring = true;
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NutrientContributionGridSettingKey);
            ctx.ShowFooter = false;

            return ctx;
        }

        /// <summary>
        /// Adds one nutrient-contribution column per selected nutrient, passing that nutrient's id
        /// to the helper, and then rebinds the grid once.
        /// </summary>
        private async Task AddNutrientContributionMaterialConstraints(IEnumerable<ListNutrient> nutrients)
        {
            // Adds run one after another, each awaited before the next, all against the same
            // context instance. An empty selection adds nothing but still triggers the rebind
            // below.
            foreach (var nutrient in nutrients)
            {

                await _internalConstraintViewModelHelper.AddMaterialConstraint(BestmixInternalMaterialConstraintType.MainNutrientContribution,
                    BestmixToken.Field_NutrientContribution.WithParams(nutrient.DescriptionOrNoDescription),
                    InternalMaterialConstraintsNutrientContributionContext, BestmixToken.Button_RemoveNutrientContribution, nutrient.Id);

            }

            // Rebinds once after all nutrients are added, using the same throwaway-context swap as
            // the other add methods.
            var ctx = InternalMaterialConstraintsNutrientContributionContext;
            InternalMaterialConstraintsNutrientContributionContext = new NorrorelGridContext<InternalMaterialConstraintRow>() { ShowAutoFilterRow = false };
            InternalMaterialConstraintsNutrientContributionContext = ctx;
        }
    }
}
