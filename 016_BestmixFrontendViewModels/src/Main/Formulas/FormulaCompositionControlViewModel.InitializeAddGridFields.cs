/*
 * Builds the hierarchical grid context for a formula's composition rows: which columns exist,
 * which can be edited, how they are decorated, the right-click menu, and the event and settings
 * wiring. The choices depend on the formula's kind (Recipe, Ration, Product, RecipeBase), on
 * _formulaOpenedFrom, on feature permissions and on HasFunction delegates that are invoked once
 * while building. Column edits go back into this view model's Change... handlers, and cells are
 * styled by its decorator methods. Several column builders are kept in _paste... fields, and the
 * view model registers itself as the paste handler. Lookup lists are awaited from ApiClient during
 * the build, and the finished context replaces CompositionContext only as the last step.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Domain.ListObjects.Ingredients;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase,
                                                                IFormulaCompositionControlViewModel,
                                                                IHasEntity,
                                                                IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
                                                                IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>,
                                                                INorrorelGridPasteContentHandler
        where TFormula : Formula
    {
        /// <summary>
        /// Finalizes adding grid fields (internal)
        /// </summary>
        internal async Task InitializeAddGridFieldsAsync()
        {
            // When Initialized is false the method returns without building anything, and
            // CompositionContext keeps whatever it held before. The view model must therefore be
            // initialized before this call for the grid to get its columns. All of the grid
            // building sits in the else branch.
            if (!Initialized)
            {
                // Ignore
            }
            else
            {
                // A new context is created on every call instead of changing the current one.
                // Every column, menu entry and handler below is attached to this local. The rest
                // of the class sees it only after the assignment to CompositionContext at the very
                // end, so a half-built grid is never published.
                var ctx = new NorrorelGridContext<CompositionRow>();

                // indicates whether new composition is added, if false existing one is edited/copied
                bool isNewCompositionAdded = _formulaOpenedFrom == FormulaOpenedFrom.NewVersion ||
                                             _formulaOpenedFrom == FormulaOpenedFrom.CopyWizardWithoutSaving;

                // indicates whether new button holding the new material should be shown.
                bool showNewColumn = !_formulaOpenedFrom.IsNoneOf([ FormulaOpenedFrom.CreateProduct
                                                                  , FormulaOpenedFrom.Product
                                                                  , FormulaOpenedFrom.UsageInProject ]);

                // indicates whether the 'usage in project' button should be shown
                bool showUsageInProjectColumn = showNewColumn && _formulaOpenedFrom
                                                     .IsNoneOf([ FormulaOpenedFrom.Multiblend_MainRecipe,
                                                                 FormulaOpenedFrom.Multiblend_SubRecipe ]);

                // indicates whether price columns should be hidden in case that the composition of the products is edited
                bool showPriceColumns = _formulaOpenedFrom.IsNoneOf(
                    [ FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product ]);

                // These three type tests drive most of the column groups below. A formula that is
                // none of Recipe, Ration or Product gets none of the kind-specific groups. It
                // still gets the columns that depend only on the opening mode, settings and
                // permissions. The evaporation columns use a separate test against RecipeBase.
                bool isRecipe = Formula is Recipe;

                bool isRationComposition = Formula is Ration;

                bool isProductComposition = Formula is Product;

                // These are the row properties passed to the code column's decorator as its
                // binding expressions, alongside ValueDecoratingCode. The list covers the
                // not-100-percent state, extra and main constraints, the image, sub-recipe
                // changes, newly added rows and sub-optimal rows. If ValueDecoratingCode starts to
                // read another row property, add that property here so the binding includes it.
                var foreColorDecorationBindingExpresions =
                    new Expression<Func<CompositionRow, object>>[]
                    {
                        x => x.CompositionValue.Not100Percent,
                        x => x.IsConsolidatedExtraConstraintDefined,
                        x => x.IsExtraConstraintDefined,
                        x => x.Image,
                        x => x.SubRecipeIsChanged,
                        x => x.IsMainCombDefined,
                        x => x.IsNewlyAdded,
                        x => x.IsSubOptimal,
                    };

                // The builder returned for the code column is stored in _pasteFieldCode. The
                // minimum, maximum, lower limit, upper limit, weight and percentage columns are
                // stored the same way further down. Together with PasteContentHandler = this at
                // the end, these fields give the rest of the class a handle on those configured
                // columns. The column shows Material.Code through a label field and has no change
                // callback.
                _pasteFieldCode = ctx
                             .AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Code, x => x.Material.Code)
                             .WithDecorator(ValueDecoratingCode, foreColorDecorationBindingExpresions);

                // The description column gets only two bindings: the not-100-percent flag and the
                // sub-recipe-changed flag. This is a subset of the code column's list, so
                // ValueDecoratingDescription is bound only to those two properties.
                var isItalicDecorationBindingExpresions =
                    new Expression<Func<CompositionRow, object>>[]
                    {
                        x => x.CompositionValue.Not100Percent,
                        x => x.SubRecipeIsChanged
                    };

                // The description reads MaterialDescription directly on the row, while the code
                // column reaches through Material. Each column gets its own decorator and binding
                // list.
                ctx
                    .AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Descr,
                                   x => x.MaterialDescription).WithDecorator(ValueDecoratingDescription,
                                       isItalicDecorationBindingExpresions);

                // The extended description is registered as a column but starts hidden because of
                // WithIsVisible(false). It has no decorator and no edit handler.
                ctx
                    .AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.ExtDescr,
                                   x => x.Material.ExtendedDescriptionText).WithIsVisible(false);

                // Site and customer show DescriptionOrNoDescription of the linked objects as plain
                // labels. Neither has a change callback or a row-level lock.
                ctx
                    .AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Site,    x => x.Site.DescriptionOrNoDescription);
                ctx
                    .AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Customer,x => x.Customer.DescriptionOrNoDescription);
                // Version uses the integer numeric field and is given no decimal count or edit
                // handler, unlike the composition value columns that take _compositionDecimals.
                ctx
                    .AddFieldNumericInt(GridFieldKeys.FormulaCompositionGridFieldKey.Version, x => x.Version);

                // Which setting enables the status column depends on the formula kind. A Product
                // gets the column only with UseStatuses on. A Recipe or Ration gets it with either
                // UseStatuses or UseRecipeStatuses. For example, with only UseRecipeStatuses
                // enabled, a Recipe shows the status column but a Product does not. When the
                // column is added, it starts hidden.
                if ((isProductComposition && ApplicationSettings.UseStatuses) ||
                    (!isProductComposition && (ApplicationSettings.UseStatuses || ApplicationSettings.UseRecipeStatuses)))
                {
                    ctx
                        .AddFieldLabel(GridFieldKeys.FormulaCompositionGridFieldKey.Status,  x => x.Status.DescriptionOrNoDescription).WithIsVisible(false);
                }

                // The concentrate checkbox exists only when FormulateAsConcentrate and IsTmrView
                // are both true. When this test fails, _concentrateCheckBox is not assigned by
                // this method, so it keeps any earlier value.
                if (FormulateAsConcentrate &&
                    IsTmrView)
                {
                    // The mode test in the editability position makes the column editable only
                    // outside CreateProduct, Product, CreateSubRecipe and MergeSubRecipe. The same
                    // four-mode test recurs for most constraint columns below.
                    // WithDynamicIsReadonly then asks each row's IsConcentrateReadOnly, so single
                    // rows can be locked in an otherwise editable column. A change calls
                    // ChangeIsConcentrate with the row.
                    _concentrateCheckBox = ctx
                                           .AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.IsConcentrate,
                                                             x => x.IsConcentrate,
                                                             _formulaOpenedFrom.IsNoneOf([
                                                                                            FormulaOpenedFrom.CreateProduct,
                                                                                            FormulaOpenedFrom.Product,
                                                                                            FormulaOpenedFrom.CreateSubRecipe,
                                                                                            FormulaOpenedFrom
                                                                                               .MergeSubRecipe
                                                                                        ]), x => ChangeIsConcentrate(x))
                                           .WithDynamicIsReadonly<CompositionRow>(x => x.IsConcentrateReadOnly);
                }

                // The floater checkbox follows the concentrate pattern with IsFloaterReadOnly and
                // ChangeIsFloater. It also receives !_isReadOnly through WithIsEditable. That bool
                // is read once while the grid is built, so a later change to _isReadOnly takes
                // effect here only after the grid is rebuilt.
                ctx
                    .AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.IsFloater,
                                      x => x.MaterialConstraint.IsFloater,
                                      _formulaOpenedFrom.IsNoneOf([
                                                                     FormulaOpenedFrom.CreateProduct,
                                                                     FormulaOpenedFrom.Product,
                                                                     FormulaOpenedFrom.CreateSubRecipe,
                                                                     FormulaOpenedFrom.MergeSubRecipe
                                                                  ]), x => ChangeIsFloater(x))
                    .WithDynamicIsReadonly<CompositionRow>(x => x.IsFloaterReadOnly)
                    .WithIsEditable(!_isReadOnly);

                // Availability is an image column. The first selector supplies the row's image and
                // the second supplies the token for it. There is no edit callback, so this column
                // only shows the material constraint's availability state.
                ctx
                    .AddFieldImage(GridFieldKeys.FormulaCompositionGridFieldKey.Availability,
                                   x => x.MaterialConstraint.AvailableImage,
                                   x => x.MaterialConstraint.AvailableToken);
                // The Use checkbox uses the same four-mode test, the per-row IsUseReadOnly lock
                // and ChangeIsUse as its handler. Unlike the floater column, it is not passed
                // through WithIsEditable(!_isReadOnly).
                ctx
                    .AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use,
                                      x => x.MaterialConstraint.Use,
                                      _formulaOpenedFrom.IsNoneOf([
                                                                     FormulaOpenedFrom.CreateProduct,
                                                                     FormulaOpenedFrom.Product,
                                                                     FormulaOpenedFrom.CreateSubRecipe,
                                                                     FormulaOpenedFrom.MergeSubRecipe
                                                                  ]), x => ChangeIsUse(x))
                    .WithDynamicIsReadonly<CompositionRow>(x => x.IsUseReadOnly);

                // All limit-related columns share this binding list: minimum, maximum, lower and
                // upper limit, root minimum and maximum, both swing columns, production minimum,
                // capacity, step value and the on-type amount. The list mixes visual values with
                // values from material info and production parameters, plus the overwritten flag.
                // This lets a decorator that compares, for example, VisualStepValue with
                // StepValueFromMaterialInfo be bound to both.
                Expression<Func<CompositionRow, object>>[] limitsBindingExpressions =
                {
                    x => x.MaterialConstraint.VisualMinimum,
                    x => x.MaterialConstraint.VisualMaximum,
                    x => x.MaterialConstraint.VisualLowerLimit,
                    x => x.MaterialConstraint.VisualUpperLimit,
                    x => x.MaterialConstraint.VisualRootMinimum,
                    x => x.MaterialConstraint.VisualRootMaximum,
                    x => x.CompositionValue.VisualAmountOnType,
                    x => x.MaterialConstraint.IsLimitsFrameworkValueOverwritten,
                    x => x.MaterialConstraint.VisualProductionMinimum,
                    x => x.MaterialConstraint.ProductionMinimumFromMaterialInfo,
                    x => x.MaterialConstraint.CapacityFromMaterialInfo,
                    x => x.MaterialConstraint.ProductionMinimumFromProductionParameters,
                    x => x.MaterialConstraint.VisualStepValue,
                    x => x.MaterialConstraint.StepValueFromMaterialInfo,
                    x => x.MaterialConstraint.StepValueFromProductionParameters
                };

                // This is a one-element binding list used with AmountBaseDecorator on the amount
                // and percentage columns. Each of those calls also passes, by nameof, the name of
                // the value being decorated. The decorator therefore gets AmountBaseName as its
                // binding and the property name as an argument.
                Expression<Func<CompositionRow, object>>[] initialValue =
                {
                    x => x.CompositionValue.AmountBaseName,
                    };

                // The minimum column shows and edits MaterialConstraint.VisualMinimum with
                // _compositionDecimals. Edits go to ChangeMinimum, rows can be locked by
                // IsMinimumReadOnly, and ValueDecoratingMinimum gets the shared limits bindings.
                // The builder is kept in _pasteFieldMinimum.
                _pasteFieldMinimum = ctx
                                  .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min,
                                                   x => x.MaterialConstraint.VisualMinimum,
                                                   _formulaOpenedFrom.IsNoneOf([
                                                                                  FormulaOpenedFrom.CreateProduct,
                                                                                  FormulaOpenedFrom.Product,
                                                                                  FormulaOpenedFrom.CreateSubRecipe,
                                                                                  FormulaOpenedFrom.MergeSubRecipe
                                                                               ]), _compositionDecimals, x => ChangeMinimum(x))
                                 .WithDynamicIsReadonly<CompositionRow>(x => x.IsMinimumReadOnly)
                                 .WithDecorator(x => ValueDecoratingMinimum(x), limitsBindingExpressions);

                // The maximum column mirrors the minimum one setting for setting: the same
                // four-mode test, decimals and shared bindings. It uses ChangeMaximum,
                // IsMaximumReadOnly and ValueDecoratingMaximum, and is kept in _pasteFieldMaximum.
                _pasteFieldMaximum = ctx
                                 .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max,
                                                  x => x.MaterialConstraint.VisualMaximum,
                                                  _formulaOpenedFrom.IsNoneOf([
                                                                                 FormulaOpenedFrom.CreateProduct,
                                                                                 FormulaOpenedFrom.Product,
                                                                                 FormulaOpenedFrom.CreateSubRecipe,
                                                                                 FormulaOpenedFrom.MergeSubRecipe
                                                                              ]), _compositionDecimals,
                                                  x => ChangeMaximum(x))
                                .WithDynamicIsReadonly<CompositionRow>(x => x.IsMaximumReadOnly)
                                .WithDecorator(x => ValueDecoratingMaximum(x),
                                               limitsBindingExpressions);

                // The lower limit needs more than the four-mode test:
                // HasFunctionManageLowerAndUpperLimits must also return true. The delegate is
                // invoked here once, so its result at build time is fixed into the column. For
                // example, in Formula mode without that function, the column exists but is not
                // editable. The per-row IsLowerLimitReadOnly still applies on top when the column
                // is editable.
                _pasteFieldLowerLimit = ctx
                                 .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit,
                                                  x => x.MaterialConstraint.VisualLowerLimit,
                                                  _formulaOpenedFrom.IsNoneOf([
                                                                                 FormulaOpenedFrom.CreateProduct,
                                                                                 FormulaOpenedFrom.Product,
                                                                                 FormulaOpenedFrom.CreateSubRecipe,
                                                                                 FormulaOpenedFrom.MergeSubRecipe
                                                                              ]) && HasFunctionManageLowerAndUpperLimits.Invoke(),
                                                  _compositionDecimals, x => ChangeLowerLimit(x))
                                .WithDynamicIsReadonly<CompositionRow>(x => x.IsLowerLimitReadOnly).WithDecorator(
                                                                                                              x => ValueDecoratingLowerLimit(x),
                                                                                                              limitsBindingExpressions);

                // The upper limit repeats the lower limit's rules, including its own call to
                // HasFunctionManageLowerAndUpperLimits. It uses ChangeUpperLimit as the handler,
                // IsUpperLimitReadOnly per row and _pasteFieldUpperLimit as the stored builder.
                _pasteFieldUpperLimit = ctx
                                 .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit,
                                                  x => x.MaterialConstraint.VisualUpperLimit,
                                                  _formulaOpenedFrom.IsNoneOf([
                                                                                 FormulaOpenedFrom.CreateProduct,
                                                                                 FormulaOpenedFrom.Product,
                                                                                 FormulaOpenedFrom.CreateSubRecipe,
                                                                                 FormulaOpenedFrom.MergeSubRecipe
                                                                              ]) && HasFunctionManageLowerAndUpperLimits.Invoke(),
                                                  _compositionDecimals, x => ChangeUpperLimit(x))
                                .WithDynamicIsReadonly<CompositionRow>(x => x.IsUpperLimitReadOnly).WithDecorator(
                                                                                                              x => ValueDecoratingUpperLimit(x),
                                                                                                              limitsBindingExpressions);

                // Root minimum and maximum appear only for Recipe formulas, when the
                // root-optimization function is available and the mode is not UsageInProject.
                // Their editability also needs HasFunctionColumnRootMinMax. A recipe with root
                // optimization but without that second function therefore shows both columns
                // read-only.
                if (HasFunctionOptionRootOptimization.Invoke() &&
                    isRecipe && _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.UsageInProject))
                {
                    // Unlike the plain limit columns, the root columns are not kept in fields.
                    // Edits reach ChangeRootMinimum, and rows lock through IsRootMinimumReadOnly.
                    ctx
                                     .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.RootMin,
                                                      x => x.MaterialConstraint.VisualRootMinimum,
                                                      _formulaOpenedFrom.IsNoneOf([
                                                                                     FormulaOpenedFrom.CreateProduct,
                                                                                     FormulaOpenedFrom.Product,
                                                                                     FormulaOpenedFrom.CreateSubRecipe,
                                                                                     FormulaOpenedFrom.MergeSubRecipe
                                                                                  ]) && HasFunctionColumnRootMinMax.Invoke(),
                                                      _compositionDecimals, x => ChangeRootMinimum(x))
                                    .WithDynamicIsReadonly<CompositionRow>(x => x.IsRootMinimumReadOnly)
                                    .WithDecorator(x => ValueDecoratingRootMinimum(x), limitsBindingExpressions);
                    // Root maximum matches root minimum, using ChangeRootMaximum,
                    // IsRootMaximumReadOnly and ValueDecoratingRootMaximum.
                    ctx
                                     .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.RootMax,
                                                      x => x.MaterialConstraint.VisualRootMaximum,
                                                      _formulaOpenedFrom.IsNoneOf([
                                                                                     FormulaOpenedFrom.CreateProduct,
                                                                                     FormulaOpenedFrom.Product,
                                                                                     FormulaOpenedFrom.CreateSubRecipe,
                                                                                     FormulaOpenedFrom.MergeSubRecipe
                                                                                  ]) && HasFunctionColumnRootMinMax.Invoke(),
                                                      _compositionDecimals, x => ChangeRootMaximum(x))
                                    .WithDynamicIsReadonly<CompositionRow>(x => x.IsRootMaximumReadOnly)
                                    .WithDecorator(x => ValueDecoratingRootMaximum(x), limitsBindingExpressions);
                }

                // The swing columns appear only while ShowSwingConstraints is true when the grid
                // is built. They are created with isEditable false and no change handler. They
                // read VisualSwingMinimum and VisualSwingMaximum from the row itself, not from
                // MaterialConstraint, but are decorated with the shared limits bindings.
                if (ShowSwingConstraints)
                {
                    ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.SwingMin,
                                                       x => x.VisualSwingMinimum,
                                                       isEditable: false,
                                                       _compositionDecimals)
                                      .WithDecorator(x => ValueDecoratingSwingMinimum(x),
                                                     limitsBindingExpressions);

                    ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.SwingMax,
                                                       x => x.VisualSwingMaximum,
                                                       isEditable: false,
                                                       _compositionDecimals)
                                      .WithDecorator(x => ValueDecoratingSwingMaximum(x),
                                                     limitsBindingExpressions);
                }

                    // Production minimum takes its decimal count from the user setting
                    // UserSettingsRecipe_CompositionDecimals, parsed with FromJson<int>. When the
                    // setting has no value, the null-conditional call yields null and ?? falls
                    // back to _compositionDecimals. For example, a stored 3 gives three decimals,
                    // and a missing entry gives _compositionDecimals.
                    ctx.AddFieldNumeric(
                                           GridFieldKeys.FormulaCompositionGridFieldKey.ProductionMinimum,
                                           x => x.MaterialConstraint.VisualProductionMinimum,
                                           _formulaOpenedFrom.IsNoneOf([
                                                                          FormulaOpenedFrom.CreateProduct,
                                                                          FormulaOpenedFrom.Product,
                                                                          FormulaOpenedFrom.CreateSubRecipe,
                                                                          FormulaOpenedFrom.MergeSubRecipe
                                                                       ]),
                                           numberOfDecimals: UserSettingsService.Data
                                                                                    .GetValueForKey(
                                                                                         UserSettingKey
                                                                                            .UserSettingsRecipe_CompositionDecimals
                                                                                            .Name)
                                                                                    ?.FromJson<int>() ??
                                                                 _compositionDecimals, x => ChangeProductionMinimum(x))
                                       .WithDynamicIsReadonly<CompositionRow>(x => x.IsProductionMinimumReadOnly)
                                       .WithDecorator(x => ValueDecoratingProductionMinimum(x),
                                                      limitsBindingExpressions);

                // Capacity reads the same user setting again for its decimals, so production
                // minimum, capacity and step value always show the same precision. Capacity edits
                // through ChangeCapacity and locks rows through IsCapacityReadOnly.
                ctx
                                    .AddFieldNumeric(
                                         GridFieldKeys.FormulaCompositionGridFieldKey.Capacity,
                                         x => x.MaterialConstraint.VisualCapacity, _formulaOpenedFrom
                                                                                  .IsNoneOf([
                                                                                               FormulaOpenedFrom
                                                                                                  .CreateProduct,
                                                                                               FormulaOpenedFrom
                                                                                                  .Product,
                                                                                               FormulaOpenedFrom
                                                                                                  .CreateSubRecipe,
                                                                                               FormulaOpenedFrom
                                                                                                  .MergeSubRecipe
                                                                                            ]),
                                         numberOfDecimals: UserSettingsService.Data
                                                                                  .GetValueForKey(
                                                                                       UserSettingKey
                                                                                          .UserSettingsRecipe_CompositionDecimals
                                                                                          .Name)?.FromJson<int>() ??
                                                               _compositionDecimals, x => ChangeCapacity(x))
                                    .WithDynamicIsReadonly<CompositionRow>(x => x.IsCapacityReadOnly)
                                    .WithDecorator(x => ValueDecoratingCapacity(x),
                                                   limitsBindingExpressions);

                    // Step value follows the capacity pattern with ChangeStepValue and
                    // IsStepValueReadOnly. Through the shared list, its decorator is also bound to
                    // StepValueFromMaterialInfo and StepValueFromProductionParameters.
                    ctx.AddFieldNumeric(
                                           GridFieldKeys.FormulaCompositionGridFieldKey.StepValue,
                                           x => x.MaterialConstraint.VisualStepValue,
                                           _formulaOpenedFrom.IsNoneOf([
                                                                          FormulaOpenedFrom.CreateProduct,
                                                                          FormulaOpenedFrom.Product,
                                                                          FormulaOpenedFrom.CreateSubRecipe,
                                                                          FormulaOpenedFrom.MergeSubRecipe
                                                                       ]),
                                           numberOfDecimals: UserSettingsService.Data
                                                                                    .GetValueForKey(
                                                                                         UserSettingKey
                                                                                            .UserSettingsRecipe_CompositionDecimals
                                                                                            .Name)
                                                                                    ?.FromJson<int>() ??
                                                                 _compositionDecimals, x => ChangeStepValue(x))
                                       .WithDynamicIsReadonly<CompositionRow>(x => x.IsStepValueReadOnly)
                                       .WithDecorator(x => ValueDecoratingStepValue(x), limitsBindingExpressions);

                // The difference column exists only while creating a product. It is read-only and
                // shows the row's Difference with composition decimals.
                if (_formulaOpenedFrom == FormulaOpenedFrom.CreateProduct)
                {
                    ctx.AddFieldNumeric(
                        BestmixToken.Field_Difference, x => x.Difference, false, _compositionDecimals);
                }

                // For Recipe formulas outside UsageInProject, limit types are fetched from the
                // server while the grid is built; this is one reason the method is async. Only
                // list entries whose HasReadPermission is true are offered.
                if (isRecipe && _formulaOpenedFrom.IsNoneOf([ FormulaOpenedFrom.UsageInProject ]))
                {
                    var limitTypeList = (await ApiClient.GetListObjects<ListLimitType>()).Where(x => x.HasReadPermission).ToList();

                    // The lookup binds MaterialConstraint.LimitType and calls LimitTypeChanged
                    // with the row and the newly selected item. Editability uses the four-mode
                    // test, and rows lock through IsLimitTypeReadOnly. A clear button is shown,
                    // rich text styling is switched off, and the LimitType field key is attached
                    // through WithFieldKey because the header is given as a token.
                    ctx
                        .AddFieldForeignKeyLookup<CompositionRow, ListLimitType>(this,
                                                                                 BestmixToken.Field_LimitType,
                                                                                 x => x.MaterialConstraint.LimitType,
                                                                                 limitTypeList,
                                                                                 onSelectItemChanged:
                                                                                 (x, y) => LimitTypeChanged(x, y))
                        .WithIsEditable(_formulaOpenedFrom.IsNoneOf([
                                                                       FormulaOpenedFrom.CreateProduct,
                                                                       FormulaOpenedFrom.Product,
                                                                       FormulaOpenedFrom.CreateSubRecipe,
                                                                       FormulaOpenedFrom.MergeSubRecipe
                                                                    ]))
                        .WithDynamicIsReadonly<CompositionRow>(x => x.IsLimitTypeReadOnly)
                        .WithShowClearButton()
                        .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.LimitType)
                        .WithApplyRichTextStyle(NorrorelTextStyle.None);
                }

                // The field keys for the weight columns depend on the formula kind. Recipe and
                // Product compositions use the ingoing-weight key for the main column, and a
                // Ration uses the on-weight key. The reference, reference-difference and
                // previous-solution keys choose ingoing only for Recipe. For example, a Product
                // gets IngoingWeightUnitAbs for its main weight but PrevSolOnWeightUnitAbs for a
                // previous-solution column.
                var amountPropertyName = (isRecipe || isProductComposition) ?
                    GridFieldKeys.FormulaCompositionGridFieldKey.IngoingWeightUnitAbs :
                    GridFieldKeys.FormulaCompositionGridFieldKey.OnWeightUnitAbs;
                var refAmountPropertyName = isRecipe
                    ? GridFieldKeys.FormulaCompositionGridFieldKey.RefIngoingWeightUnitAbs
                    : GridFieldKeys.FormulaCompositionGridFieldKey.RefOnWeightUnitAbs;
                var refDiffAmountPropertyName = isRecipe
                    ? GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffIngoingWeightUnitAbs
                    : GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffOnWeightUnitAbs;
                var prevSolAmountPropertyName = isRecipe
                    ? GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolIngoingWeightUnitAbs
                    : GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolOnWeightUnitAbs;
                // prevSolRefAmountPropertyName holds the key for the difference column that sits
                // next to the previous-solution weight. Recipe gets the ingoing variant, and every
                // other kind gets the on-weight variant.
                var prevSolRefAmountPropertyName = isRecipe
                    ? GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffIngoingWeightUnitAbs
                    : GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffOnWeightUnitAbs;

                //  Unit for the amount in absolute or weight base
                var materialDisplayInformation = WorkingDataSet.UnitSystem;
                // The unit text comes from the unit system's composition unit. If the unit system,
                // the unit or its text is null, it falls back to an empty string, so the headers
                // are still built, just with an empty parameter. The same text goes into every
                // weight and dry-matter header below.
                var unit = materialDisplayInformation?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

                // The main weight column edits VisualAmountAbsoluteMainFE through
                // ChangeCompositionValue with code 1. It is editable outside five modes (the
                // four-mode list plus UsageInProject), only when the formula is not both
                // percentual and absolute, and only without HasEvaporationTill. The decorator
                // receives the name VisualAmountAbsoluteMain, without the FE suffix. The field key
                // is the kind-dependent amountPropertyName.
                _pasteFieldWeight = ctx
                                 .AddFieldNumeric(Controller.TranslatedEnumHelper.WeightToken.WithParams(unit),
                                                  x => x.CompositionValue.VisualAmountAbsoluteMainFE,
                                                  _formulaOpenedFrom.IsNoneOf([
                                                                                 FormulaOpenedFrom.UsageInProject,
                                                                                 FormulaOpenedFrom.CreateProduct,
                                                                                 FormulaOpenedFrom.Product,
                                                                                 FormulaOpenedFrom.CreateSubRecipe,
                                                                                 FormulaOpenedFrom.MergeSubRecipe
                                                                              ]) &&
                                                  (!Formula.IsPercentual || !Formula.HasAbsoluteComposition) && !Formula.HasEvaporationTill,
                                                  _compositionDecimals, x => ChangeCompositionValue(x, 1))
                                .WithDynamicIsReadonly<CompositionRow>(x => x.IsAmountMainReadOnly).WithIsEditable(
                                     !_isReadOnly).WithDecorator(
                                     x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountAbsoluteMain)), initialValue).
                    WithFieldKey(amountPropertyName);

                // Previous-solution columns are added only when the formula is opened from a
                // Project. They are read-only and marked with the PreviousSolution header image,
                // and the difference column is fixed at 100 pixels. The same Project-only pair is
                // repeated for each amount group further down.
                if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                {
                    ctx.AddFieldNumeric(
                        Controller.TranslatedEnumHelper.PreviousSolutionWeightToken.WithParams(unit),
                        x => x.CompositionValue.PreviousSolutionVisualAmountAbsoluteMain, false,
                        _compositionDecimals)
                                      .WithHeaderImage(BestmixImage.PreviousSolution)
                                      .WithFieldKey(prevSolAmountPropertyName);
                    // The difference column shows PreviousSolutionDiffVisualAmountAbsoluteMain and
                    // uses prevSolRefAmountPropertyName as its key.
                    ctx.AddFieldNumeric(
                        Controller.TranslatedEnumHelper.DiffWeightToken.WithParams(unit),
                        x => x.CompositionValue.PreviousSolutionDiffVisualAmountAbsoluteMain, false, _compositionDecimals)
                                      .WithHeaderImage(BestmixImage.PreviousSolution)
                                      .WithWidthInPixels(100)
                                      .WithFieldKey(prevSolRefAmountPropertyName);
                }

                // Reference columns are created for every Recipe regardless of mode. Their
                // visibility is read through a lambda over ShowReferenceFields instead of being
                // fixed at build time, so they can follow later changes of that property.
                if (isRecipe)
                {
                    ctx.AddFieldNumeric(
                                          Controller.TranslatedEnumHelper.WeightToken.WithParams(unit),
                                          x => x.CompositionValue.ReferenceVisualAmountAbsoluteMain, false,
                                          _compositionDecimals)
                                      .WithDynamicIsVisible(() => ShowReferenceFields)
                                      .WithHeaderImage(BestmixImage.Reference)
                                      .WithFieldKey(refAmountPropertyName);
                    // The reference difference column is 100 pixels wide like its
                    // previous-solution counterpart and uses refDiffAmountPropertyName as its key.
                    ctx.AddFieldNumeric(
                                          Controller.TranslatedEnumHelper.DiffWeightToken.WithParams(unit),
                                          x => x.CompositionValue.DiffVisualAmountAbsoluteMain, false, _compositionDecimals)
                                      .WithDynamicIsVisible(() => ShowReferenceFields).WithHeaderImage(
                                           BestmixImage.Reference).WithWidthInPixels(100)
                                      .WithFieldKey(refDiffAmountPropertyName);
                }

                // A Ration gets dry-matter weight columns. The main one is editable outside
                // UsageInProject, CreateSubRecipe and MergeSubRecipe, and only for non-percentual
                // formulas. It passes code 0 to ChangeCompositionValue, while the main weight
                // column passes 1, the reference-nutrient column 2 and the percentage column 3.
                // Its key is set through the Key property rather than WithFieldKey.
                if (isRationComposition)
                {
                    ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(unit),
                                                       x => x.CompositionValue.VisualAmountAbsoluteDMMainFE,
                                                       _formulaOpenedFrom.IsNoneOf([
                                                                                      FormulaOpenedFrom
                                                                                         .UsageInProject,
                                                                                      FormulaOpenedFrom
                                                                                         .CreateSubRecipe,
                                                                                      FormulaOpenedFrom
                                                                                         .MergeSubRecipe
                                                                                   ]) && !Formula.IsPercentual,
                                                       _compositionDecimals,
                                                       x => ChangeCompositionValue(x, 0))
                                      .WithDynamicIsReadonly<CompositionRow>(x => x.IsAmountMainReadOnly)
                                      .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountAbsoluteDMMain)),
                                                     initialValue)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.OnWeightUnitDm;

                    // These are the Project-mode dry-matter columns for a Ration. The difference
                    // column here is 50 pixels wide, half the width used for the main weight
                    // difference.
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(unit),
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionVisualAmountAbsoluteDMMain, false,
                                                           _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolOnWeightUnitDm;
                        ctx.AddFieldNumeric(BestmixToken.Field_Diff_UnitDM.WithParams(unit),
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionDiffVisualAmountAbsoluteDMMain,
                                                           false, _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution).WithWidthInPixels(50)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffOnWeightUnitDm;
                    }

                    if (isRecipe)
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_UnitDM.WithParams(unit),
                                                           x => x.CompositionValue.ReferenceVisualAmountAbsoluteDMMain, false, _compositionDecimals)
                                          .WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefOnWeightUnitDm;
                        ctx.AddFieldNumeric(BestmixToken.Field_Diff_UnitDM.WithParams(unit),
                                                           x => x.CompositionValue.DiffVisualAmountAbsoluteDMMain, false, _compositionDecimals)
                                          .WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference).WithWidthInPixels(50)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffOnWeightUnitDm;
                    }
                }

                // get reference nutrient, can either be the system nutrient or one which is stored in the Analysis.
                var refNutrient = Formula.ReferenceNutrientAnalysisValue;
                // Decimals for the reference-nutrient columns come from the reference nutrient's
                // display formatter. Absolute compositions use AbsoluteNumberOfDecimals, and
                // others use WeightBaseNumberOfDecimals. The result is a nullable int that is null
                // when there is no reference nutrient value or formatter, and that null is passed
                // on unchanged as the decimal count.
                var numberOfDecimals =
                    Formula.HasAbsoluteComposition
                        ? refNutrient?.NutrientDisplayFormatter?.AbsoluteNumberOfDecimals
                        : refNutrient?.NutrientDisplayFormatter?.WeightBaseNumberOfDecimals;

                // The reference-nutrient amount columns need the formula to report a valid
                // reference nutrient and value, and they are added only for a Ration.
                if (Formula.HasValidReferenceNutrientAndValue)
                {
                    if (isRationComposition)
                    {
                        // The main reference-nutrient column is editable outside UsageInProject,
                        // CreateSubRecipe and MergeSubRecipe, and only for absolute compositions.
                        // Edits reach ChangeCompositionValue with code 2. Rows lock through
                        // IsAmountMainReadOnly, the same flag the other main amount columns use.
                        ctx.AddFieldNumeric(
                                              GridFieldKeys.FormulaCompositionGridFieldKey.OnRef,
                                              x => x.CompositionValue.VisualAmountAbsoluteRefMainFE,
                                              _formulaOpenedFrom.IsNoneOf([
                                                                             FormulaOpenedFrom.UsageInProject,
                                                                             FormulaOpenedFrom.CreateSubRecipe,
                                                                             FormulaOpenedFrom.MergeSubRecipe
                                                                          ]) && Formula.HasAbsoluteComposition,
                                              numberOfDecimals, x => ChangeCompositionValue(x, 2))
                                          .WithDynamicIsReadonly<CompositionRow>(x => x.IsAmountMainReadOnly)
                                          .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountAbsoluteRefMain)), initialValue);

                        // In Project mode, the previous-solution reference-nutrient columns use
                        // the nutrient-based numberOfDecimals instead of _compositionDecimals. The
                        // value column is only 25 pixels wide.
                        if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                        {
                            ctx.AddFieldNumeric(
                                                  BestmixToken.Field_AbsoluteRef,
                                                  x => x.CompositionValue.PreviousSolutionVisualAmountAbsoluteRefMain,
                                                  false,
                                                  numberOfDecimals)
                                              .WithHeaderImage(
                                                   BestmixImage.PreviousSolution).WithWidthInPixels(25)
                                              .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolOnRef);
                            // The difference column's key is assigned through Key, while its
                            // neighbour uses WithFieldKey. Both attach a grid field key to the
                            // builder.
                            ctx.AddFieldNumeric(
                                                  BestmixToken.Field_Diff_AbsoluteRef,
                                                  x => x.CompositionValue
                                                        .PreviousSolutionDiffVisualAmountAbsoluteRefMain, false,
                                                  numberOfDecimals)
                                              .WithHeaderImage(BestmixImage.PreviousSolution)
                                              .Key = GridFieldKeys
                                                     .FormulaCompositionGridFieldKey
                                                     .PrevSolDiffOnRef;
                        }

                        if (isRecipe)
                        {
                            ctx.AddFieldNumeric(
                                                  BestmixToken.Field_AbsoluteRef,
                                                  x => x.CompositionValue.ReferenceVisualAmountAbsoluteRefMain, false,
                                                  numberOfDecimals)
                                              .WithDynamicIsVisible(() => ShowReferenceFields).WithHeaderImage(
                                                   BestmixImage.Reference)
                                              .WithWidthInPixels(25)
                                              .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.RefOnRef);
                            ctx.AddFieldNumeric(
                                                  BestmixToken.Field_Diff_AbsoluteRef,
                                                  x => x.CompositionValue.DiffVisualAmountAbsoluteRefMain, false,
                                                  numberOfDecimals)
                                              .WithDynamicIsVisible(() => ShowReferenceFields).WithHeaderImage(
                                                   BestmixImage.Reference)
                                              .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffOnRef;
                        }
                    }
                }

                // The percentage column is the counterpart of the main weight column and is
                // editable only for percentual formulas. Non-percentual formulas get an editable
                // weight and a read-only percentage. Percentual formulas with an absolute
                // composition get the reverse. Percentual formulas without one, and without
                // HasEvaporationTill, make both editable. Edits pass code 3, and the builder is
                // kept in _pasteFieldPercentage.
                _pasteFieldPercentage = ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchToken,
                                                   x => x.CompositionValue.VisualAmountPercentageMainFE, _formulaOpenedFrom.IsNoneOf(
                                                         [
                                                             FormulaOpenedFrom.UsageInProject,
                                                             FormulaOpenedFrom.CreateProduct,
                                                             FormulaOpenedFrom.Product,
                                                             FormulaOpenedFrom.CreateSubRecipe,
                                                             FormulaOpenedFrom.MergeSubRecipe
                                                         ]) && Formula.IsPercentual, _compositionDecimals,
                                                   x => ChangeCompositionValue(x, 3))
                                  .WithDynamicIsReadonly<CompositionRow>(x => x.IsAmountMainReadOnly)
                                  .WithIsEditable(!_isReadOnly)
                                  .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentageMain)), initialValue)
                                  .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey
                                                             .PercentBatch);

                // The measure, quantity unit and quantity columns exist only while ShowQuantity is
                // true. Both lookup lists are awaited from the server here, so building waits for
                // two further requests.
                if (ShowQuantity)
                {
                    //Lookup fields don't work with extra methods like WithDrecorator, so we set them localy

                    var measuresList = await ApiClient.GetListObjects<ListMeasure>();
                    // The measure combo box shows DescriptionOrCode and uses each ListMeasure
                    // object itself as the value. No second list selector is passed.
                    var measuresContext = GridContextBuilder.CreateComboBoxContext<ListMeasure>(() => measuresList,
                                                                                   null,
                                                                                   x => x.DescriptionOrCode,
                                                                                   z => z);

                    // The fixed filter keeps only measures whose Id is not null, so entries
                    // without an id are not offered.
                    measuresContext.FixedFilter =
                        new NorrorelFilter<ListMeasure>(x => x.Id, NorrorelFilterOperator.NotEqual, null);

                    // The measure lookup binds the row's Measure and passes MaterialMeasuresIds as
                    // the row-specific argument. Changes go to MeasureChanged. Measure and
                    // quantity unit share the IsQuantityUnitAndMeasureReadOnly lock, while the
                    // quantity itself uses IsQuantityReadOnly.
                    ctx
                        .AddFieldLookup<ListMeasure>(BestmixDomainType.Measure.TranslateToken,
                                                     x => x.Measure,
                                                     measuresContext,
                                                     x => x.MaterialMeasuresIds,
                                                     true,
                                                     MeasureChanged)
                        .WithShowClearButton()
                        .WithDynamicIsReadonly<CompositionRow>(cr => cr.IsQuantityUnitAndMeasureReadOnly)
                        .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.Measure);

                    // Units are filtered on the server by DomainSubTypeName matching the
                    // weight-unit sub type name, so only weight units reach this combo box.
                    var weightUnitList = await ApiClient.GetListObjects<ListUnit>(
                                             filter: ApiFilter.ForField("DomainSubTypeName",
                                                                        BestmixUnitType.WeightUnit.Name));

                    // The unit combo box shows DescriptionOrNoDescription and uses each ListUnit
                    // itself as the value.
                    var weightUnitContext = GridContextBuilder.CreateComboBoxContext<ListUnit>(() => weightUnitList,
                                                                                     null,
                                                                                     x => x.DescriptionOrNoDescription,
                                                                                     z => z);

                    // Only the quantity unit column receives column replace values, through
                    // QuantityUnitReplace. The measure column gets no such handler.
                    ctx.AddFieldLookup<ListUnit>(BestmixToken.Field_QuantityUnit,
                                                                x => x.QuantityUnit,
                                                                weightUnitContext,
                                                                true,
                                                                QuantityUnitChanged)
                                      .WithShowClearButton()
                                      .WithDynamicIsReadonly<CompositionRow>(cr =>
                                                                                 cr.IsQuantityUnitAndMeasureReadOnly)
                                      .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.QuantityUnit)
                                      .WithColumnReplaceValues(QuantityUnitReplace);

                    // Quantity is editable, uses composition decimals and reports through
                    // QuantityChanged. WithFieldKey sets the same key the column was created with.
                    ctx
                        .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Quantity,
                                         x => x.CompositionValue.VisualQuantity,
                                         true,
                                         _compositionDecimals,
                                         QuantityChanged)
                        .WithDynamicIsReadonly<CompositionRow>(x => x.IsQuantityReadOnly)
                        .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.Quantity);
                }

                // In Project mode, previous-solution percentage columns are added. The difference
                // header depends on ToBatchWeight, choosing the batch or the percentage difference
                // token. The same switch picks every difference header below.
                if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                {
                    ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchToken,
                                                       x => x.CompositionValue
                                                             .PreviousSolutionVisualAmountPercentageMain, false,
                                                       _compositionDecimals).WithHeaderImage(
                                           BestmixImage.PreviousSolution)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatch;
                    // The key PrevSolDiffPercentBatch is the same whichever of the two header
                    // tokens ToBatchWeight selects.
                    ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                           ? BestmixToken.Field_Diff_Batch
                                                           : BestmixToken.Field_Diff_Percentage,
                                                       x => x.CompositionValue
                                                             .PreviousSolutionDiffVisualAmountPercentageMain, false,
                                                       _compositionDecimals).WithHeaderImage(
                                           BestmixImage.PreviousSolution)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffPercentBatch;
                }

                // These reference percentage and difference columns exist for every Recipe and are
                // shown only while ShowReferenceFields is true.
                if (isRecipe)
                {
                    ctx
                        .AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchToken,
                                         x => x.CompositionValue.ReferenceVisualAmountPercentageMain, false,
                                         _compositionDecimals)
                        .WithDynamicIsVisible(() => ShowReferenceFields)
                        .WithHeaderImage(BestmixImage.Reference)
                        .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefPercentBatch;

                    ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                           ? BestmixToken.Field_Diff_Batch
                                                           : BestmixToken.Field_Diff_Percentage,
                                                       x => x.CompositionValue.DiffVisualAmountPercentageMain, false,
                                                       _compositionDecimals)
                                      .WithDynamicIsVisible(() =>
                                                                ShowReferenceFields)
                                      .WithHeaderImage(BestmixImage.Reference)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffPercentBatch;
                }

                // Product comparison columns appear for a Recipe, or when formulating as
                // concentrate while either IsTmrView or _isConcentrate is true. For example, a
                // Ration formulated as concentrate with _isConcentrate true qualifies. It still
                // needs the UseProducts feature below.
                if (isRecipe || (FormulateAsConcentrate && IsTmrView) || (FormulateAsConcentrate && _isConcentrate))
                {
                    // The second argument false is the one the enzyme check further down names
                    // throwExceptionIfNoPermission. A missing UseProducts feature therefore skips
                    // these columns instead of throwing.
                    if (Permissions.HasFeature(BestmixFeature.UseProducts, false))
                    {
                        // The three product columns are read-only. They show the product's
                        // percentage and the row's difference in percent and in absolute terms.
                        ctx.AddFieldNumeric(BestmixToken.Field_Product,
                                            x => x.ProductCompositionValue.VisualAmountPercentage, false,
                                            _compositionDecimals)
                           .Key = GridFieldKeys.FormulaCompositionGridFieldKey.Product;
                        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.DiffProductPercent,
                                            x => x.ProductDiffPercent, false, _compositionDecimals);
                        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.DiffProductAbs,
                                            x => x.ProductDiffAbs, false, _compositionDecimals);
                    }
                }

                // The Ration dry-matter percentage is read-only but is still decorated by
                // AmountBaseDecorator, with the name VisualAmountPercentageDMMain.
                if (isRationComposition)
                {
                    ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchDMToken,
                                        x => x.CompositionValue.VisualAmountPercentageDMMainFE, false,
                                        _compositionDecimals)
                       .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentageDMMain)), initialValue)
                       .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatchDm;

                    // In Project mode the previous-solution DM percentages are added. The
                    // difference header uses the DM batch or DM percentage token according to
                    // ToBatchWeight.
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                    {
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchDMToken,
                                            x => x.CompositionValue.PreviousSolutionVisualAmountPercentageDMMain, false,
                                            _compositionDecimals)
                           .WithHeaderImage(BestmixImage.PreviousSolution)
                           .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatchDm;
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                ? BestmixToken.Field_Diff_BatchDM
                                                : BestmixToken.Field_Diff_PercentageDM,
                                            x => x.CompositionValue.PreviousSolutionDiffVisualAmountPercentageDMMain,
                                            false, _compositionDecimals)
                           .WithHeaderImage(BestmixImage.PreviousSolution)
                           .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffPercentBatchDm;
                    }

                    if (isRecipe)
                    {
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchDMToken,
                                            x => x.CompositionValue.ReferenceVisualAmountPercentageDMMain, false,
                                            _compositionDecimals)
                           .WithDynamicIsVisible(() => ShowReferenceFields)
                           .WithHeaderImage(BestmixImage.Reference)
                           .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefPercentBatchDm;
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                ? BestmixToken.Field_Diff_BatchDM
                                                : BestmixToken.Field_Diff_PercentageDM,
                                            x => x.CompositionValue.DiffVisualAmountPercentageDMMain, false,
                                            _compositionDecimals)
                           .WithDynamicIsVisible(() => ShowReferenceFields)
                           .WithHeaderImage(BestmixImage.Reference)
                           .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffPercentBatchDm;
                    }
                }

                // The evaporated percentage column needs a RecipeBase formula and the Evaporation
                // feature, which is checked without throwing. The Evaporate checkbox further down
                // uses the same test.
                if (Formula is RecipeBase && Permissions.HasFeature(
                        BestmixFeature.Evaporation, false))
                {
                    // The column is read-only and shows VisualAmountPercentageEvaporatedMain under
                    // the PercentBatchEvaporated key.
                    ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercEvaporatedOrBatchToken,
                                                       x => x.CompositionValue.VisualAmountPercentageEvaporatedMain,
                                                       false, _compositionDecimals)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatchEvaporated;
                }

                // Weight in sub-recipe edits through ChangeDisplayedCompoAmount with true, and the
                // percentage-in-sub-recipe column passes false. This mode list leaves out
                // MergeSubRecipe, so in that mode this column stays editable while the percentage
                // column does not. IsAmountReadOnly still locks single rows.
                ctx
                    .AddFieldNumeric(BestmixToken.Field_WeightInSubRecipe,
                                     x => x.VisualAmountAbsoluteFE,
                                     _formulaOpenedFrom.IsNoneOf([
                                                                    FormulaOpenedFrom.UsageInProject,
                                                                    FormulaOpenedFrom.CreateProduct,
                                                                    FormulaOpenedFrom.Product,
                                                                    FormulaOpenedFrom.CreateSubRecipe
                                                                 ]), _compositionDecimals, x => ChangeDisplayedCompoAmount(x, true))
                    .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountAbsolute)), initialValue)
                    .WithDynamicIsReadonly<CompositionRow>(x => x.IsAmountReadOnly)
                    .Key = GridFieldKeys.FormulaCompositionGridFieldKey.WeightSubRecipe;

                // These are the Project-mode previous-solution weight and difference for the
                // sub-recipe columns. Both are read-only.
                if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                {
                    ctx
                        .AddFieldNumeric(BestmixToken.Field_WeightInSubRecipe,
                                         x => x.PreviousSolutionVisualAmountAbsolute, false,
                                         _compositionDecimals).WithHeaderImage(BestmixImage.PreviousSolution)
                        .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolWeightSubRecipe;
                    ctx
                        .AddFieldNumeric(BestmixToken.Field_Diff_WeightInSubRecipe,
                                         x => x.PreviousSolutionDiffVisualAmountAbsolute, false,
                                         _compositionDecimals).WithHeaderImage(BestmixImage.PreviousSolution)
                        .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffWeightSubRecipe;
                }

                // Reference sub-recipe weights need a Recipe outside CreateProduct, Product and
                // UsageInProject. The recipe reference columns further up are added without any
                // mode test.
                if (isRecipe &&
                    _formulaOpenedFrom.IsNoneOf([ FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product, FormulaOpenedFrom.UsageInProject ]))
                {
                    ctx.AddFieldNumeric(BestmixToken.Field_WeightInSubRecipe,
                                                       x => x.ReferenceIngoingWeightSubRecipe, false,
                                                       _compositionDecimals)
                                      .WithDynamicIsVisible(() => ShowReferenceFields)
                                      .WithHeaderImage(BestmixImage.Reference)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefIwSubRecipe;
                    ctx.AddFieldNumeric(BestmixToken.Field_Diff_WeightInSubRecipe,
                                                       x => x.ReferenceDiffIngoingWeightSubRecipe, false,
                                                       _compositionDecimals)
                                      .WithDynamicIsVisible(() => ShowReferenceFields)
                                      .WithHeaderImage(BestmixImage.Reference)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffIwSubRecipe;
                }

                // The percentage in sub-recipe uses the full five-mode exclusion,
                // ChangeDisplayedCompoAmount with false and IsAmountReadOnly per row. The
                // decorator gets the name VisualAmountPercentage.
                ctx.AddFieldNumeric(
                                      Controller.TranslatedEnumHelper.FieldPercOrBatchInSubRecipeToken,
                                      x => x.VisualAmountPercentageFE,
                                      _formulaOpenedFrom.IsNoneOf([
                                                                     FormulaOpenedFrom.UsageInProject,
                                                                     FormulaOpenedFrom.CreateProduct,
                                                                     FormulaOpenedFrom.Product,
                                                                     FormulaOpenedFrom.CreateSubRecipe,
                                                                     FormulaOpenedFrom.MergeSubRecipe
                                                                  ]), _compositionDecimals, x => ChangeDisplayedCompoAmount(x, false))
                                  .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentage)), initialValue)
                                  .WithDynamicIsReadonly<CompositionRow>(x => x.IsAmountReadOnly)
                                  .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                      .PercentBatchSubRecipe;
                // These are the Project-mode previous-solution columns for the sub-recipe
                // percentage, with the batch or percentage difference header chosen by
                // ToBatchWeight.
                if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                {
                    ctx.AddFieldNumeric(Controller.TranslatedEnumHelper
                                                                 .FieldPercOrBatchInSubRecipeToken,
                                                       x => x.PreviousSolutionVisualAmountPercentage, false,
                                                       _compositionDecimals).WithHeaderImage(
                                           BestmixImage.PreviousSolution)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatchSubRecipe;
                    // The header switches between the batch and percentage tokens for the
                    // sub-recipe difference. The key does not change.
                    ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                           ? BestmixToken.Field_Diff_BatchInSubRecipe
                                                           : BestmixToken.Field_Diff_PercentageInSubRecipe,
                                                       x => x.PreviousSolutionDiffVisualAmountPercentage, false,
                                                       _compositionDecimals).WithHeaderImage(
                                           BestmixImage.PreviousSolution)
                                      .Key =
                        GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffPercentBatchSubRecipe;
                }

                if (isRecipe)
                {
                    ctx.AddFieldNumeric(
                                          Controller.TranslatedEnumHelper.FieldPercOrBatchInSubRecipeToken,
                                          x => x.ReferenceVisualAmountPercentage, false,
                                          _compositionDecimals)
                                      .WithHeaderImage(BestmixImage.Reference).WithDynamicIsVisible(() =>
                                                                                                        ShowReferenceFields)
                                      .Key =
                        GridFieldKeys.FormulaCompositionGridFieldKey.RefPercentBatchSubRecipe;
                    ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                           ? BestmixToken.Field_Diff_BatchInSubRecipe
                                                           : BestmixToken.Field_Diff_PercentageInSubRecipe,
                                                       x => x.DiffVisualAmountPercentage, false, _compositionDecimals)
                                      .WithDynamicIsVisible(() => ShowReferenceFields)
                                      .WithHeaderImage(BestmixImage.Reference)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffPercentBatchSubRecipe;
                }

                // The Ration dry-matter percentage within the sub-recipe is read-only and
                // decorated with the name VisualAmountPercentageDM.
                if (isRationComposition)
                {
                    ctx.AddFieldNumeric(
                                          Controller.TranslatedEnumHelper.FieldPercOrBatchDMInSubRecipeToken,
                                          x => x.VisualAmountPercentageDMFE, false,
                                          _compositionDecimals)
                                      .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentageDM)),
                                                     initialValue)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatchDmSubRecipe;
                    // These are the Project-mode previous-solution DM sub-recipe percentage and
                    // its difference, read-only.
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                    {
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper
                                                                     .FieldPercOrBatchDMInSubRecipeToken,
                                                           x => x.PreviousSolutionVisualAmountPercentageDM, false,
                                                           _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .Key =
                            GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatchDmSubRecipe;
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                               ? BestmixToken.Field_Diff_BatchDMInSubRecipe
                                                               : BestmixToken.Field_Diff_PercentageDMInSubRecipe,
                                                           x => x.PreviousSolutionDiffVisualAmountPercentageDM,
                                                           false, _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .Key =
                            GridFieldKeys
                                .FormulaCompositionGridFieldKey
                                .PrevSolDiffPercentBatchDmSubRecipe;
                    }

                    if (isRecipe)
                    {
                        ctx.AddFieldNumeric(
                                              Controller.TranslatedEnumHelper.FieldPercOrBatchDMInSubRecipeToken,
                                              x => x.ReferenceVisualAmountPercentageDM, false,
                                              _compositionDecimals).WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(
                                               BestmixImage.Reference)
                                          .Key =
                                GridFieldKeys.FormulaCompositionGridFieldKey.RefPercentBatchDmSubRecipe;
                        ctx.AddFieldNumeric(
                                              Controller.TranslatedEnumHelper.ToBatchWeight
                                                  ? BestmixToken.Field_Diff_BatchDMInSubRecipe
                                                  : BestmixToken.Field_Diff_PercentageDMInSubRecipe,
                                              x => x.DiffVisualAmountPercentageDM, false,
                                              _compositionDecimals).WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                             .RefDiffPercentBatchDmSubRecipe;
                    }
                }

                // This group is gated by the view model's HasValidReferenceNutrientAndValue.
                // Inside it, Ration formulas get the read-only percentage based on the reference
                // nutrient.
                if (HasValidReferenceNutrientAndValue)
                {
                    if (isRationComposition)
                    {
                        // The reference-nutrient percentage is decorated with the name
                        // VisualAmountPercentageRefMain and uses _compositionDecimals, not the
                        // nutrient-based numberOfDecimals.
                        ctx.AddFieldNumeric(
                                              Controller.TranslatedEnumHelper.FieldPercOrBatchRefToken,
                                              x => x.CompositionValue.VisualAmountPercentageRefMainFE, false,
                                              _compositionDecimals)
                                          .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentageRefMain)), initialValue)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatchRef;
                        // In Project mode the previous-solution reference-nutrient percentage and
                        // its difference follow. Their header tokens are chosen by ToBatchWeight.
                        if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                        {
                            ctx.AddFieldNumeric(
                                    Controller.TranslatedEnumHelper.FieldPercOrBatchRefToken,
                                    x => x.CompositionValue.PreviousSolutionVisualAmountPercentageRefMain, false,
                                    _compositionDecimals).WithHeaderImage(
                                    BestmixImage.PreviousSolution)
                                .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatchRef;
                            // The second previous-solution column in this group binds
                            // PreviousSolutionDiffVisualAmountPercentageRefMain, the difference to
                            // the previous solution.
                            ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                    ? BestmixToken.Field_Diff_BatchRef
                                    : BestmixToken.Field_Diff_PercentageRef,
                                x => x.CompositionValue.PreviousSolutionDiffVisualAmountPercentageRefMain, false,
                                _compositionDecimals).WithHeaderImage(
                                    BestmixImage.PreviousSolution)
                                .Key =
                                    GridFieldKeys
                                        .FormulaCompositionGridFieldKey.PrevSolDiffPercentBatchRef;
                        }
                    }

                    // Unlike most reference columns, these do not use WithDynamicIsVisible.
                    // ShowReferenceFieldsAndHasValidReferenceNutrientAndValue is read once, so the
                    // columns are created only if reference fields were on when the grid was
                    // built. Turning them on later needs a rebuild.
                    if (ShowReferenceFieldsAndHasValidReferenceNutrientAndValue && isRecipe)
                    {
                        ctx.AddFieldNumeric(
                                              Controller.TranslatedEnumHelper.FieldPercOrBatchRefToken,
                                              x => x.CompositionValue.ReferenceVisualAmountPercentageRefMain, false,
                                              _compositionDecimals)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                 .RefPercentBatchRef;
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                               ? BestmixToken.Field_Diff_BatchRef
                                                               : BestmixToken.Field_Diff_PercentageRef,
                                                           x => x.CompositionValue.DiffVisualAmountPercentageRefMain,
                                                           false, _compositionDecimals).WithHeaderImage(
                                               BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                 .RefDiffPercentBatchRef;
                    }
                }

                // The same structure is repeated for the reference-nutrient percentages within the
                // sub-recipe, under the same view model test.
                if (HasValidReferenceNutrientAndValue)
                {
                    if (isRationComposition)
                    {
                        // The sub-recipe reference-nutrient percentage is read-only and decorated
                        // with the name VisualAmountPercentageRef.
                        ctx.AddFieldNumeric(
                                              Controller.TranslatedEnumHelper.FieldPercOrBatchRefInSubRecipeToken,
                                              x => x.VisualAmountPercentageRefFE, false,
                                              _compositionDecimals)
                                          .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentageRef)), initialValue)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PercentBatchRefSubRecipe;
                        if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                        {
                            ctx.AddFieldNumeric(
                                    Controller.TranslatedEnumHelper.FieldPercOrBatchRefInSubRecipeToken,
                                    x => x.PreviousSolutionVisualAmountPercentageRef, false,
                                    _compositionDecimals).WithHeaderImage(
                                    BestmixImage.PreviousSolution)
                                .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolPercentBatchRefSubRecipe;
                            ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                    ? BestmixToken.Field_Diff_BatchRefInSubRecipe
                                    : BestmixToken.Field_Diff_PercentageRefInSubRecipe,
                                x => x.PreviousSolutionDiffVisualAmountPercentageRef, false,
                                _compositionDecimals).WithHeaderImage(
                                    BestmixImage.PreviousSolution)
                                .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffPercentBatchRefSubRecipe;
                        }
                    }

                    // As with the main group, this flag is read once at build time, so these
                    // reference columns exist only if it was true then.
                    if (ShowReferenceFieldsAndHasValidReferenceNutrientAndValue && isRecipe)
                    {
                        ctx.AddFieldNumeric(
                                              Controller.TranslatedEnumHelper.FieldPercOrBatchRefInSubRecipeToken,
                                              x => x.ReferenceVisualAmountPercentageRef, false,
                                              _compositionDecimals)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                 .RefPercentBatchRefSubRecipe;
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper.ToBatchWeight
                                                               ? BestmixToken.Field_Diff_BatchRefInSubRecipe
                                                               : BestmixToken.Field_Diff_PercentageRefInSubRecipe,
                                                           x => x.DiffVisualAmountPercentageRef,
                                                           false, _compositionDecimals).WithHeaderImage(
                                               BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                 .RefDiffPercentBatchRefSubRecipe;
                    }
                }

                // The concentrate columns use the product-column condition without its Recipe
                // case: formulating as concentrate with IsTmrView or _isConcentrate. All columns
                // in this block are read-only.
                if ((FormulateAsConcentrate && IsTmrView) || (FormulateAsConcentrate && _isConcentrate))
                {
                    ctx.AddFieldNumeric(BestmixToken.Field_WeightConcentrate,
                                                       x => x.CompositionValue.VisualAmountAbsoluteConcentrate, false,
                                                       _compositionDecimals)
                                      .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountAbsoluteConcentrate)),
                                                     initialValue)
                                      .Key = GridFieldKeys.FormulaCompositionGridFieldKey.WeightConcentrate;
                    // In Project mode the previous-solution concentrate weight and its difference
                    // are added. The difference column is 100 pixels wide.
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_WeightConcentrate,
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionVisualAmountAbsoluteConcentrate,
                                                           false, _compositionDecimals)
                                          .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountAbsoluteConcentrate)), initialValue)
                                          .WithHeaderImage(BestmixImage.PreviousSolution).Key =
                            GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolWeightInConcentrate;
                        ctx.AddFieldNumeric(BestmixToken.Field_Diff_WeightConcentrate,
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionDiffVisualAmountAbsoluteConcentrate,
                                                           false, _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .WithWidthInPixels(100)
                                          .Key =
                            GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffWeightInConcentrate;
                    }

                    // Reference concentrate columns need a Recipe outside CreateProduct, Product
                    // and UsageInProject, and are shown while ShowReferenceFields is true.
                    if (isRecipe && _formulaOpenedFrom.IsNoneOf([
                                                                   FormulaOpenedFrom.CreateProduct,
                                                                   FormulaOpenedFrom.Product,
                                                                   FormulaOpenedFrom.UsageInProject
                                                                ]))
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_WeightConcentrate,
                                                           x => x.ReferenceIngoingWeightConcentrate, false,
                                                           _compositionDecimals)
                                          .WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefIwConcentrate;
                        ctx.AddFieldNumeric(BestmixToken.Field_Diff_WeightConcentrate,
                                                           x => x.ReferenceDiffIngoingWeightConcentrate, false,
                                                           _compositionDecimals)
                                          .WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                              .RefDiffIwConcentrate;
                    }

                    // The percentage in concentrate is read-only and decorated with the name
                    // VisualAmountPercentageConcentrate.
                    ctx
                        .AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchConcentrateToken,
                                         x => x.CompositionValue.VisualAmountPercentageConcentrate, false,
                                         _compositionDecimals)
                        .WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentageConcentrate)), initialValue)
                        .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PercentConcentrate;

                    // In Project mode both previous-solution concentrate percentage columns also
                    // get AmountBaseDecorator with the initialValue binding.
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                    {
                        ctx
                            .AddFieldNumeric(Controller.TranslatedEnumHelper.FieldPercOrBatchConcentrateToken,
                                             x => x.CompositionValue
                                                   .PreviousSolutionVisualAmountPercentageConcentrate, false,
                                             _compositionDecimals).WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentageConcentrate)), initialValue)
                            .WithHeaderImage(
                                BestmixImage.PreviousSolution)
                            .Key =
                                GridFieldKeys.FormulaCompositionGridFieldKey
                                             .PrevSolPercentInConcentrate;
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper
                                                                     .FieldDiffPercOrBatchConcentrateToken,
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionDiffVisualAmountPercentageConcentrate,
                                                           false, _compositionDecimals).WithDecorator(x => AmountBaseDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountPercentageConcentrate)), initialValue).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                              .PrevSolDiffPercentInConcentrate;
                    }

                    if (isRecipe && _formulaOpenedFrom.IsNoneOf([
                                                                   FormulaOpenedFrom.CreateProduct,
                                                                   FormulaOpenedFrom.Product,
                                                                   FormulaOpenedFrom.UsageInProject
                                                                ]))
                    {
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper
                                   .FieldPercOrBatchConcentrateToken,
                                   x => x.ReferencePercentConcentrate, false,
                                   _compositionDecimals)
                               .WithDynamicIsVisible(() => ShowReferenceFields)
                               .WithHeaderImage(BestmixImage.Reference)
                               .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefPercentConcentrate;
                        ctx.AddFieldNumeric(Controller.TranslatedEnumHelper
                                   .FieldDiffPercOrBatchConcentrateToken,
                                   x => x.ReferenceDiffPercentConcentrate, false,
                                   _compositionDecimals)
                               .WithDynamicIsVisible(() => ShowReferenceFields)
                               .WithHeaderImage(BestmixImage.Reference)
                               .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                   .RefDiffPercentConcentrate;
                    }
                }

                // The rounded weight in the main recipe is editable only while creating a product.
                // Edits go to SetVisualRoundedWeight. Rows where IsNotTopLevel is true are locked,
                // so nested rows stay read-only even in CreateProduct.
                var isCreateProduct = _formulaOpenedFrom == FormulaOpenedFrom.CreateProduct;
                ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.RoundedWeight,
                                                   x => x.VisualRoundedWeightInMainRecipe,
                                                   isCreateProduct,
                                                   _compositionDecimals,
                                                   x => SetVisualRoundedWeight(x))
                                  .WithHeaderImage(BestmixImage.Round)
                                  .WithDynamicIsReadonly<CompositionRow>(x => x.IsNotTopLevel);

                if (isRecipe)
                {
                    // The sub-recipe rounded weight is created non-editable, and its row rule
                    // returns true for every row, so no cell of this column can be edited.
                    ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey
                                                               .RoundedWeightSubRecipe,
                                                       x => x.VisualRoundedWeightInSubRecipe,
                                                       false,
                                                       _compositionDecimals).WithHeaderImage(BestmixImage.Round)
                                      .WithDynamicIsReadonly<CompositionRow>(_ => true);
                }

                // Scrap percent is added for Recipe and Product compositions outside Project mode.
                // It is editable only when the formula is not a Product, so a Product shows its
                // scrap values read-only. ScrapDecorator is attached without a binding list, and
                // IsScrapValueReadOnly locks rows.
                if ((isRecipe || isProductComposition) &&
                    _formulaOpenedFrom.IsNoneOf([ FormulaOpenedFrom.Project ]))
                {
                    ctx
                        .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.ScrapPercent,
                                         x => x.VisualScrapValue, !isProductComposition, _compositionDecimals,
                                         x => ScrapValuesChanged(x))
                        .WithDecorator(x => ScrapDecorator(x))
                        .WithDynamicIsReadonly<CompositionRow>(x => x.IsScrapValueReadOnly);
                }

                // The dosing place has three outcomes: a plain text column in Product mode, a
                // command column with an assign button for CreateProduct or for a Recipe outside
                // UsageInProject, and no column otherwise.
                if (_formulaOpenedFrom == FormulaOpenedFrom.Product)
                {
                    ctx.AddFieldText(GridFieldKeys.FormulaCompositionGridFieldKey.DosingPlace,
                                                    x => x.DosingPlace);
                }
                // Use possibility
                // Allow in special cases to assign dosing places dosing places to single ingredients. From this point,
                // before saving or finishing a Product composition, the user has the ability to change the dosing places
                // specifically for each different ingredient.
                else if (_formulaOpenedFrom == FormulaOpenedFrom.CreateProduct ||
                         (isRecipe && _formulaOpenedFrom.IsNoneOf([ FormulaOpenedFrom.UsageInProject ])))
                {
                    // The command reads ctx.SelectedItem when it runs, not when the grid is built,
                    // so it acts on the row selected at click time. It can run only when a row is
                    // selected and CanHaveDosingPlacesAssigned returns true for that row.
                    ctx.AddFieldCommandEdit(GridFieldKeys.FormulaCompositionGridFieldKey.DosingPlace
                                                                        .TranslateToken, x => x.DosingPlace,
                                                           CommandBuilder.CreateAsync(async () =>
                                                           {
                                                               await OpenAssignDosingPlaceDialog(ctx.SelectedItem);
                                                           }, () => ctx.SelectedItem != null && CanHaveDosingPlacesAssigned(ctx.SelectedItem)))
                        .WithCommandButtonTooltip(BestmixToken.Button_AssignDosingPlaces)
                        .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.DosingPlace);
                }

                // Recipe formulas get read-only feeding-rate columns. After the current value come
                // the reference and difference columns, shown while ShowReferenceFields is true,
                // then the previous-solution pair in Project mode. The same set follows for dry
                // matter.
                if (isRecipe)
                {
                    // The feeding rate is created from a grid field key and is read-only.
                    ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.FeedingRate,
                                                       x => x.CompositionValue.VisualFeedingRate, false,
                                                       _compositionDecimals);

                    if (isRecipe)
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_FeedingRate,
                                                           x => x.CompositionValue.ReferenceVisualFeedingRate, false,
                                                           _compositionDecimals)
                                          .WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefFeedingRate;
                        ctx.AddFieldNumeric(BestmixToken.Field_DiffFeedingRate,
                                                           x => x.CompositionValue.ReferenceDiffVisualFeedingRate,
                                                           false, _compositionDecimals)
                                          .WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey
                                                              .RefDiffFeedingRate;
                    }

                    // In Project mode the previous-solution feeding rate and its difference are
                    // added with the PreviousSolution header image.
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_FeedingRate,
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionVisualFeedingRate, false,
                                                           _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolFeedingRate;
                        ctx.AddFieldNumeric(BestmixToken.Field_DiffFeedingRate,
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionDiffVisualFeedingRate, false,
                                                           _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffFeedingRate;
                    }

                    //Speisung Trockenmasse
                    ctx.AddFieldNumeric(
                        GridFieldKeys.FormulaCompositionGridFieldKey.FeedingRateDM, x => x.CompositionValue.VisualFeedingRateDM, false, _compositionDecimals);

                    // Ref 
                    if (isRecipe)
                    {
                        // The reference dry-matter feeding rate and its difference are shown only
                        // while ShowReferenceFields is true.
                        ctx.AddFieldNumeric(BestmixToken.Field_FeedingRateDM,
                                                           x => x.CompositionValue.ReferenceVisualFeedingRateDM,
                                                           false, _compositionDecimals)
                                          .WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.RefFeedingRateDM;

                        // Diff
                        ctx.AddFieldNumeric(BestmixToken.Field_DiffFeedingRateDM,
                                                           x => x.CompositionValue.ReferenceDiffVisualFeedingRateDM,
                                                           false, _compositionDecimals)
                                          .WithDynamicIsVisible(() => ShowReferenceFields)
                                          .WithHeaderImage(BestmixImage.Reference).Key =
                            GridFieldKeys.FormulaCompositionGridFieldKey.RefDiffFeedingRateDM;
                    }

                    //Prev
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Project)
                    {
                        ctx.AddFieldNumeric(BestmixToken.Field_FeedingRateDM,
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionVisualFeedingRateDM, false,
                                                           _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolFeedingRateDM;
                        ctx.AddFieldNumeric(BestmixToken.Field_DiffFeedingRateDM,
                                                           x => x.CompositionValue
                                                                 .PreviousSolutionDiffVisualFeedingRateDM, false,
                                                           _compositionDecimals).WithHeaderImage(
                                               BestmixImage.PreviousSolution)
                                          .Key = GridFieldKeys.FormulaCompositionGridFieldKey.PrevSolDiffFeedingRateDM;
                    }
                }

                // Constraint types are translated using the helper's token and ordered by
                // DisplaySequence before being offered in the lookup.
                var materialConstraintTypes =
                    FormulaTranslatedEnumHelper.TranslatedEnumTracker
                       .GetTranslatedFormulaMaterialConstraintTypes(Controller.TranslatedEnumHelper.Token)
                       .OrderBy(x => x.DisplaySequence).ToList();
                // The filter applies Contains to FilterCharacters. It is handed to the lookup
                // together with each row's PossibleConstraintTypesFilterValue.
                var typePossibilitesFilter = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(
                    x => x.FilterCharacters, NorrorelFilterOperator.Contains);

                // The type column binds TranslatedConstraintType, uses the four-mode editability
                // test and calls ConstraintTypeChanged when the selection changes. The builder is
                // kept in a local so the replace handler can be attached afterwards.
                var cloumnEditHandlerBuilder = ctx
                         .AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                                         x => x.TranslatedConstraintType,
                                         materialConstraintTypes,typePossibilitesFilter,
                                         x => x.PossibleConstraintTypesFilterValue,
                                         _formulaOpenedFrom
                                             .IsNoneOf([
                                                 FormulaOpenedFrom.CreateProduct,
                                                 FormulaOpenedFrom.Product,
                                                 FormulaOpenedFrom.CreateSubRecipe,
                                                 FormulaOpenedFrom.MergeSubRecipe
                                             ]),
                                         selectedItemChanged: (x, y) => ConstraintTypeChanged(x, y))
                    .WithDynamicIsReadonly<CompositionRow>(x => x.IsTypeReadOnly);

                // Replacing types for a whole column is enabled only in the modes where the column
                // is editable. In the four excluded modes, OnColumnReplaceValues is left unset.
                if ( _formulaOpenedFrom
                    .IsNoneOf([
                        FormulaOpenedFrom.CreateProduct,
                        FormulaOpenedFrom.Product,
                        FormulaOpenedFrom.CreateSubRecipe,
                        FormulaOpenedFrom.MergeSubRecipe
                    ]))
                {
                    // The handler reads ctx.SelectedItems when the replace happens, so it works on
                    // the rows selected at that moment.
                    cloumnEditHandlerBuilder.OnColumnReplaceValues = x => ConstraintTypeReplace(x, ctx.SelectedItems);
                }

                // The on-type amount is read-only. MaterialRestrictionsDecorator gets the shared
                // limits bindings, which include VisualAmountOnType itself.
                ctx
                    .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.OnType,
                                     x => x.CompositionValue.VisualAmountOnType, false,
                                     _compositionDecimals).WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(CompositionRow.CompositionValue.VisualAmountOnType)), limitsBindingExpressions);

                // All price and cost columns depend on HasFunctionShowPrices, invoked once here.
                // Inside, the three editable price columns are skipped when the composition is
                // used in a project, while the cost columns below are not affected by that test.
                if (HasFunctionShowPrices.Invoke())
                {
                    if (!_isUsedInProject)
                    {
                        // These bindings are shared by the price decorators: the three visual
                        // prices, the overlay flag, and the site and customer ids of the
                        // ingredient price. ValueDecoratingPrice and ValueDecoratingPriceDryMatter
                        // are each bound to all six.
                        Expression<Func<CompositionRow, object>>[] bindingExpr =
                        {
                            x => x.CompositionValue.VisualPrice,
                            x => x.CompositionValue.VisualPriceOnDM,
                            x => x.CompositionValue.VisualPriceOnPercentDM,
                            x => x.CompositionValue.IsPriceOverlay,
                            x => x.CompositionValue.IngredientPriceSiteId,
                            x => x.CompositionValue.IngredientPriceCustomerId,
                        };

                        // The two dry-matter price columns are left out for CreateProduct and
                        // Product. The plain price column below is added in those modes too.
                        if (_formulaOpenedFrom
                            .IsNoneOf([
                                FormulaOpenedFrom.CreateProduct,
                                FormulaOpenedFrom.Product,
                            ]))
                        {
                            // Here the editability position takes a row lambda,
                            // IsPriceOnDryMatterReadOnly, and the decimal count is passed as null.
                            // NumberOfDecimals is then set to _priceValuesDecimals on the returned
                            // builder, so prices use their own precision instead of
                            // _compositionDecimals.
                            ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.PriceDm,
                                    x => x.CompositionValue.VisualPriceOnDM,
                                    x => x.IsPriceOnDryMatterReadOnly,
                                    null,
                                    x => PriceInDryMatterChanged(x))
                                .WithDecorator(x => ValueDecoratingPriceDryMatter(x), bindingExpr)
                                .NumberOfDecimals = _priceValuesDecimals;
                            // The price per percent dry matter follows the same pattern, with
                            // IsPriceOnPercentDryMatterReadOnly, PricePercentInDryMatterChanged
                            // and price decimals.
                            ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.PricePercentDm,
                                    x => x.CompositionValue.VisualPriceOnPercentDM,
                                    x => x.IsPriceOnPercentDryMatterReadOnly,
                                    null,
                                    x => PricePercentInDryMatterChanged(x))
                                .WithDecorator(x => ValueDecoratingPriceDryMatter(x), bindingExpr)
                                .NumberOfDecimals = _priceValuesDecimals;
                        }

                        // The plain price column follows the same pattern and also gets
                        // WithIsEditable(!_isReadOnly). It is kept in a local so its decimals and,
                        // for Product compositions, its header token can be changed after
                        // creation.
                        var priceField = ctx.AddFieldNumeric(GridFieldKeys
                                .FormulaCompositionGridFieldKey.Price,
                                x => x.CompositionValue.VisualPrice,
                                x => x.IsPriceReadOnly,
                                null,
                                x => PriceChanged(x))
                            .WithIsEditable(!_isReadOnly)
                            .WithDecorator(x => ValueDecoratingPrice(x), bindingExpr);
                        priceField.NumberOfDecimals = _priceValuesDecimals;

                        // For a Product composition, the price header is switched to the
                        // historical-price token while the field key stays Price.
                        if (isProductComposition)
                        {
                            priceField.WithToken(BestmixToken.Field_HistoricalPrice);
                        }
                    }

                    // The cost columns are left out for CreateSubRecipe, MergeSubRecipe and
                    // ManageSubRecipe, and all are created read-only. Inside the outer block,
                    // HasFunctionShowPrices is invoked a second time here.
                    if (HasFunctionShowPrices.Invoke() && _formulaOpenedFrom
                        .IsNoneOf([
                            FormulaOpenedFrom.CreateSubRecipe,
                            FormulaOpenedFrom.MergeSubRecipe,
                            FormulaOpenedFrom.ManageSubRecipe
                        ]))
                    {
                        // Cost per unit uses price decimals, while From and Till below use
                        // _compositionDecimals.
                        ctx.AddFieldNumeric(GridFieldKeys
                                .FormulaCompositionGridFieldKey.CostPerUnit,
                                x => x.MaterialConstraint.VisualCostUnit,
                                isEditable: false,
                                _priceValuesDecimals);

                        // The standard cost per unit appears only when the formula was opened from
                        // multiblend.
                        if (_isOpenedFromMultiblend)
                        {
                            ctx.AddFieldNumeric(GridFieldKeys
                                    .FormulaCompositionGridFieldKey.StdCostPerUnit,
                                    x => x.MaterialConstraint.VisualStdCostPerUnit,
                                    isEditable: false,
                                    _priceValuesDecimals);
                        }

                        // From and Till show the material constraint's VisualCostFrom and
                        // VisualCostTill, both read-only.
                        ctx.AddFieldNumeric(GridFieldKeys
                                .FormulaCompositionGridFieldKey.From,
                                x => x.MaterialConstraint.VisualCostFrom,
                                isEditable: false,
                                _compositionDecimals);
                        ctx.AddFieldNumeric(GridFieldKeys
                                .FormulaCompositionGridFieldKey.Till,
                                x => x.MaterialConstraint.VisualCostTill,
                                isEditable: false,
                                _compositionDecimals);

                        // Lower and upper price need the composition not to be used in a project
                        // and a mode other than the two multiblend ones. Both use price decimals.
                        if (!_isUsedInProject && _formulaOpenedFrom
                                .IsNoneOf([
                                              FormulaOpenedFrom.Multiblend_MainRecipe,
                                              FormulaOpenedFrom.Multiblend_SubRecipe
                                          ]))
                        {
                            ctx
                                .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerPrice,
                                                 x => x.MaterialConstraint.VisualLowerPrice,
                                                 isEditable: false,
                                                 _priceValuesDecimals);
                            ctx
                                .AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperPrice,
                                                 x => x.MaterialConstraint.VisualUpperPrice,
                                                 isEditable: false,
                                                 _priceValuesDecimals);
                        }

                        // The New column is added only when the formula is not opened as an
                        // included sub formula, is not used in a project, and is outside the
                        // product and multiblend modes. Its decimal count is fixed at 4,
                        // independent of the decimal settings.
                        if (!Formula.IsOpenedAsIncludedSubFormula &&
                            !_isUsedInProject &&
                            _formulaOpenedFrom
                                .IsNoneOf([
                                              FormulaOpenedFrom.CreateProduct,
                                              FormulaOpenedFrom.Product,
                                              FormulaOpenedFrom.Multiblend_MainRecipe,
                                              FormulaOpenedFrom.Multiblend_SubRecipe
                                          ]))
                        {
                            ctx
                                .AddFieldNumeric(Controller.TranslatedEnumHelper.FieldNewPercOrBatchToken,
                                                 x => x.MaterialConstraint.VisualFromValue, false, 4)
                                .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.New);
                        }
                    }
                }

                // Sequence edits call OnSequenceEdited. The column is editable outside the five
                // modes, with IsSequenceReadOnly per row and !_isReadOnly fixed at build time.
                ctx.AddFieldNumericInt(GridFieldKeys.FormulaCompositionGridFieldKey.Sequence,
                                                      x => x.CompositionValue.DisplaySequence,
                                                      _formulaOpenedFrom
                                                         .IsNoneOf([
                                                                      FormulaOpenedFrom.UsageInProject,
                                                                      FormulaOpenedFrom.CreateProduct,
                                                                      FormulaOpenedFrom.Product,
                                                                      FormulaOpenedFrom.CreateSubRecipe,
                                                                      FormulaOpenedFrom.MergeSubRecipe
                                                                   ]), x => OnSequenceEdited(x))
                                 .WithDynamicIsReadonly<CompositionRow>(x => x.IsSequenceReadOnly)
                                 .WithIsEditable(!_isReadOnly);
                
                // display the overlay image, overlays are similar to a flag which states if a material is used as dosing rest.
                // possible flags can be found in Bestmix.Shared.Domain.NorrorelEnums.BestmixIngredientPriceOverlay
                ctx.AddFieldImage(GridFieldKeys.FormulaCompositionGridFieldKey.Overlay,
                                                 x => x.CompositionValue.OverlayImage,
                                                 x => x.CompositionValue.OverlayToken);

                // The Evaporate checkbox is created with only its binding. No editability argument
                // or change handler is passed.
                if (Formula is RecipeBase &&
                    Permissions.HasFeature(BestmixFeature.Evaporation, false))
                {
                    ctx
                        .AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Evaporate,
                                          x => x.Evaporate);
                }

                // The Mix checkbox is left out for UsageInProject, both product modes,
                // ManageSubRecipe and both multiblend modes. When present it is editable, reports
                // through ChangeMix and locks rows with IsMixReadOnly.
                if (_formulaOpenedFrom.IsNoneOf(
                    [
                        FormulaOpenedFrom.UsageInProject,
                        FormulaOpenedFrom.CreateProduct,
                        FormulaOpenedFrom.Product,
                        FormulaOpenedFrom.ManageSubRecipe,
                        FormulaOpenedFrom.Multiblend_SubRecipe,
                        FormulaOpenedFrom.Multiblend_MainRecipe
                    ]))
                {
                    ctx
                        .AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Mix,
                                          x => x.Mix, true, x => ChangeMix(x))
                        .WithDynamicIsReadonly<CompositionRow>(x => x.IsMixReadOnly)
                        .WithIsEditable(!_isReadOnly);
                }

                if (isRecipe || isRationComposition)
                {
                    // Dry-matter material decimals come from the unit system's formatter for the
                    // system dry-matter nutrient. If the unit system or that formatter is missing,
                    // the value is null and is passed on as the decimal count.
                    var numberOfDecimalsForDryMatter = materialDisplayInformation?.GetFormatter(ApplicationSettings.SystemNutrientDryMatterId)?.WeightBaseNumberOfDecimals;

                    ctx
                        .AddFieldNumeric(BestmixToken.Field_DMMaterial,
                                         x => x.CompositionValue.VisualDMMaterial, false, numberOfDecimals: numberOfDecimalsForDryMatter)
                        .Key = GridFieldKeys.FormulaCompositionGridFieldKey.DMMaterial;
                }

                // Only a Ration gets the own-material checkbox and, under a further test, the
                // balance checkbox.
                if (isRationComposition)
                {
                    // Own material is editable, handled by OnIsOwnMaterialEdited and locked per
                    // row by IsOwnMaterialReadonly.
                    ctx
                        .AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.OwnMaterial,
                                          x => x.IsOwnMaterial, true, x => OnIsOwnMaterialEdited(x))
                        .WithDynamicIsReadonly<CompositionRow>(x => x.IsOwnMaterialReadonly);

                    // Balance is offered only for absolute rations that are not formulated as
                    // concentrate. This test reads the formula's FormulateAsConcentrate, not the
                    // view model property used earlier.
                    if (Formula.DomainSubTypeName == BestmixRationSubType.AbsoluteRation.Name &&
                        !Formula.FormulateAsConcentrate)
                    {
                        ctx
                            .AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Balance,
                                              x => x.Balance, true, x => SetBalanceValue(x))
                            .WithDynamicIsReadonly<CompositionRow>(x => x.IsBalanceReadonly);
                    }
                }

                if (!isProductComposition)
                {
                    // Print options are offered for every kind except Product and come from
                    // GetAll.
                    var printOptions = BestmixFormulaMaterialPrintOption.GetAll();

                    var filterPossibilities = new NorrorelFilter<BestmixFormulaMaterialPrintOption>(
                        x => x.FilterCharacter, NorrorelFilterOperator.Contains);

                    // Rows match print options through FilterCharacter with Contains against each
                    // row's PossiblePrintOptionsValue. allowNullInput accepts an empty value,
                    // ShowClearButton is set directly on the builder, and edits go to
                    // PrintOptionChanged.
                    ctx
                        .AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.MaterialPrintOption,
                                            x => x.PrintOptionType,
                                            printOptions, filterPossibilities,
                                            x => x.PossiblePrintOptionsValue, true,
                                            selectedItemChanged: (x, y) => PrintOptionChanged(x, y),
                                            allowNullInput: true)
                        .WithDynamicIsReadonly<CompositionRow>(x => x.IsPrintOptionReadonly)
                        .WithIsEditable(!_isReadOnly)
                        .ShowClearButton = true;
                }

                // The remark column is left out when the composition is used in a project, opened
                // from multiblend, or in Project mode. It is editable except for Product
                // compositions and reports through RemarkValueChanged.
                if (!_isUsedInProject && !_isOpenedFromMultiblend && _formulaOpenedFrom
                    .IsNoneOf([ FormulaOpenedFrom.Project ]))
                {
                    ctx
                        .AddFieldText(GridFieldKeys.FormulaCompositionGridFieldKey.Remark, x => x.Remark,
                                      !isProductComposition, x => RemarkValueChanged(x));
                }

                // The route is already fetched (FormulaOpenedFrom == Overview) or an norrorel framework setting must be checked (FormulaOpenedFrom == Formula)
                if (!isProductComposition &&
                    _formulaOpenedFrom.IsAnyOf([ FormulaOpenedFrom.Overview, FormulaOpenedFrom.Formula ]))
                {
                    // The related template is cast directly to FormulaTemplate. A template of
                    // another type throws InvalidCastException here, and a null template passes
                    // through as null.
                    var template = (FormulaTemplate)Controller.FormulaRelatedTemplate;

                    // The helper adds the nutrient selection fields to the same context, using the
                    // template, permissions and unit system.
                    NutrientSelectionValuesHelper.AddNutrientSelectionFields(ctx,
                                                                             template, Permissions,
                                                                             materialDisplayInformation);
                }

                // Dragging is allowed in the modes where composition amounts are editable. Outside
                // the five restricted modes, the grid gets ItemProperties combined with Replace as
                // flags; in those modes it gets None.
                ctx.DragDropMode = _formulaOpenedFrom
                                                 .IsNoneOf([
                                                       FormulaOpenedFrom.UsageInProject,
                                                       FormulaOpenedFrom.CreateProduct,
                                                       FormulaOpenedFrom.Product,
                                                       FormulaOpenedFrom.CreateSubRecipe,
                                                       FormulaOpenedFrom.MergeSubRecipe
                                                   ])
                                                   ? NorrorelGridDragDropMode.ItemProperties |
                                                     NorrorelGridDragDropMode.Replace
                                                   : NorrorelGridDragDropMode.None;
                // Both drop callbacks are attached in every mode. ItemsDropping receives
                // CompositionDropping and ItemsDropped receives ItemsDropped.
                ctx.ItemsDropped = ItemsDropped;
                ctx.ItemsDropping = CompositionDropping;

                // No menu collection is created in Project mode, so that grid gets no entries from
                // this method.
                if (_formulaOpenedFrom != FormulaOpenedFrom.Project)
                {
                    // Every other mode starts from an empty collection and ends with Expand and
                    // Collapse.
                    ctx.ContextMenuItems = new NorrorelMenuItemCollection();

                    // Multiblend main recipes get a reduced menu: replace by ingredient, copy and
                    // add, copy and replace sub-recipe, and remove, then a separator. Each entry
                    // appears only when its HasFunction delegate returns true at build time.
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Multiblend_MainRecipe)
                    {
                        // The execute part of replace passes every selected row. The can-execute
                        // part resolves the command parameter o to a material constraint and asks
                        // MaterialCanBeReplaceByIngredient. The access lambda requires read
                        // access.
                        if (HasFunctionReplaceByIngredient.Invoke())
                        {
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton(
                                                                      BestmixToken.Button_ReplaceByIngredient, null,
                                                                      CommandBuilder.CreateAsync(async o =>
                                                                                                 {
                                                                                                     await Replace(ctx.SelectedItems, BestmixDomainType.Ingredient.Name);
                                                                                                 },
                                                                                                 o =>
                                                                                                 {
                                                                                                     var materialConstraint =
                                                                                                         GetMaterialConstraintOfMaterialEntityId(o);

                                                                                                     return MaterialCanBeReplaceByIngredient(materialConstraint);
                                                                                                 }),
                                                                      () => HasAccessRead));
                        }

                        // Copy and add sub-recipe and copy and replace sub-recipe share
                        // CanExecuteCopyAndAddOrReplaceSubRecipe and require update access.
                        if (HasFunctionCopyAndAddSubRecipe.Invoke())
                        {
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton(
                                                                      BestmixToken.Button_CopyAndAddSubRecipe,
                                                                      NorrorelImage.Copy,
                                                                      CommandBuilder.CreateAsync(async () =>
                                                                                                 {
                                                                                                     await CopyAndAddSubRecipe();
                                                                                                 }, CanExecuteCopyAndAddOrReplaceSubRecipe),
                                                                      () => HasAccessUpdate));
                        }

                        if (HasFunctionCopyAndReplaceSubRecipe.Invoke())
                        {
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton(
                                                                      BestmixToken.Button_CopyAndReplaceSubRecipe,
                                                                      NorrorelImage.Copy,
                                                                      CommandBuilder.CreateAsync(async () =>
                                                                                                 {
                                                                                                     await CopyAndReplaceSubRecipe();
                                                                                                 }, CanExecuteCopyAndAddOrReplaceSubRecipe),
                                                                      () => HasAccessUpdate));
                        }

                        // Remove is bound to the Delete key. Like replace, it acts on
                        // ctx.SelectedItems read at execution time, with MaterialCanBeRemoved as
                        // the check.
                        if (HasFunctionRemoveMaterial.Invoke())
                        {
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton
                                                      (BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete,
                                                       CommandBuilder.CreateAsync(async o =>
                                                                                  {
                                                                                      await Remove(ctx.SelectedItems);
                                                                                  },
                                                                                  o =>
                                                                                  {
                                                                                      var materialConstraint = GetMaterialConstraintOfMaterialEntityId(o);

                                                                                      return MaterialCanBeRemoved(materialConstraint);
                                                                                  }, Key.Delete), () =>
                                                                                      HasAccessRead));
                        }

                        // This separator ends the multiblend entries before Expand and Collapse. A
                        // Multiblend_SubRecipe falls through both branches and gets only those two
                        // entries.
                        ctx.ContextMenuItems.Add(new NorrorelMenuSeparator());
                    }
                    else if (_formulaOpenedFrom != FormulaOpenedFrom.Multiblend_SubRecipe)
                    {
                        // In the remaining modes, the editing actions are built only outside
                        // UsageInProject and the four product and sub-recipe modes.
                        if (_formulaOpenedFrom.IsNoneOf([
                                                           FormulaOpenedFrom.UsageInProject,
                                                           FormulaOpenedFrom.CreateProduct,
                                                           FormulaOpenedFrom.Product,
                                                           FormulaOpenedFrom.CreateSubRecipe,
                                                           FormulaOpenedFrom.MergeSubRecipe
                                                       ]))
                        {
                            // Edit material works on the single SelectedItem. It is enabled by
                            // CanExecuteEditMaterial and gated by HasAccessEditMaterial.
                            if (HasFunctionEditMaterial.Invoke())
                            {
                                ctx.ContextMenuItems
                                                  .Add(new NorrorelMenuButton
                                                          (BestmixToken.Button_EditMaterial, NorrorelImage.Edit,
                                                           CommandBuilder.CreateAsync(async () =>
                                                                                      {
                                                                                          await EditIncludedMaterial(ctx.SelectedItem);
                                                                                      }, () => CanExecuteEditMaterial),
                                                           () => HasAccessEditMaterial));
                            }

                            // Edit ingredient overlay gets the Ctrl+L shortcut, uses the single
                            // selected row, and is gated by CanExecuteEditIngredientOverlay and
                            // HasAccessEditIngredientOverlay.
                            if (HasFunctionEditIngredientOverlay.Invoke())
                            {
                                ctx.ContextMenuItems
                                                  .Add(new NorrorelMenuButton(
                                                          BestmixToken.Button_EditIngredientOverlay, null,
                                                          CommandBuilder.CreateAsync(async () =>
                                                                                     {
                                                                                         await EditIncludedIngredientOverlay(ctx.SelectedItem);
                                                                                     }, () => CanExecuteEditIngredientOverlay, Key.L, ModifierKeys.Control),
                                                          () => HasAccessEditIngredientOverlay));
                            }

                            // Replace by ingredient is built as in the multiblend branch: selected
                            // rows for the execute part, and the command parameter's constraint
                            // for the check.
                            if (HasFunctionReplaceByIngredient.Invoke())
                            {
                                ctx.ContextMenuItems
                                                  .Add(new NorrorelMenuButton(
                                                          BestmixToken.Button_ReplaceByIngredient, null,
                                                          CommandBuilder.CreateAsync(async o =>
                                                                                     {
                                                                                         await Replace(ctx.SelectedItems, BestmixDomainType.Ingredient.Name);
                                                                                     },
                                                                                     o =>
                                                                                     {
                                                                                         var materialConstraint =
                                                                                             GetMaterialConstraintOfMaterialEntityId(o);

                                                                                         return MaterialCanBeReplaceByIngredient(materialConstraint);
                                                                                     }),
                                                          () =>
                                                              HasAccessRead));
                            }

                            // Replace by recipe passes the recipe domain type name and checks
                            // MaterialCanBeReplaceByRecipe.
                            if (HasFunctionReplaceByRecipe.Invoke())
                            {
                                ctx.ContextMenuItems
                                                  .Add(new NorrorelMenuButton(
                                                          BestmixToken.Button_ReplaceByRecipe, null,
                                                          CommandBuilder.CreateAsync(async o =>
                                                                                     {
                                                                                         await Replace(ctx.SelectedItems, BestmixDomainType.Recipe.Name);
                                                                                     },
                                                                                     o =>
                                                                                     {
                                                                                         var materialConstraint = GetMaterialConstraintOfMaterialEntityId(o);

                                                                                         return MaterialCanBeReplaceByRecipe(materialConstraint);
                                                                                     }),
                                                          () => HasAccessRead));
                            }

                            if (HasFunctionCopyAndAddSubRecipe.Invoke())
                            {
                                ctx.ContextMenuItems
                                                  .Add(new NorrorelMenuButton(
                                                          BestmixToken.Button_CopyAndAddSubRecipe,
                                                          NorrorelImage.Copy,
                                                          CommandBuilder.CreateAsync(async () =>
                                                                                     {
                                                                                         await CopyAndAddSubRecipe();
                                                                                     }, CanExecuteCopyAndAddOrReplaceSubRecipe),
                                                          () => HasAccessUpdate));
                            }

                            if (HasFunctionCopyAndReplaceSubRecipe.Invoke())
                            {
                                ctx.ContextMenuItems
                                                  .Add(new NorrorelMenuButton(
                                                          BestmixToken.Button_CopyAndReplaceSubRecipe,
                                                          NorrorelImage.Copy,
                                                          CommandBuilder.CreateAsync(async () =>
                                                                                     {
                                                                                         await CopyAndReplaceSubRecipe();
                                                                                     }, CanExecuteCopyAndAddOrReplaceSubRecipe),
                                                          () => HasAccessUpdate));
                            }

                            // Proportional add and remove run without arguments and have their own
                            // can-execute methods. Only the add entry has an image.
                            if (HasFunctionAddMaterialsProportionally.Invoke())
                            {
                                ctx.ContextMenuItems
                                    .Add(new NorrorelMenuButton(
                                            BestmixToken.Button_AddMaterialsProportionally,
                                            NorrorelImage.Plus,
                                            CommandBuilder.CreateAsync(async () =>
                                                {
                                                    await AddMaterialsProportionally();
                                                }, CanAddMaterialsProportionally),
                                            () => HasAccessRead));
                            }

                            if (HasFunctionRemoveMaterialsProportionally.Invoke())
                            {
                                ctx.ContextMenuItems
                                    .Add(new NorrorelMenuButton(
                                            BestmixToken.Button_RemoveMaterialsProportionally,
                                            null,
                                            CommandBuilder.CreateAsync(async () =>
                                                {
                                                    await RemoveMaterialsProportionally();
                                                }, CanRemoveMaterialsProportionally),
                                            () => HasAccessRead));
                            }

                            // Remove repeats the multiblend entry, including the Delete key
                            // binding.
                            if (HasFunctionRemoveMaterial.Invoke())
                            {
                                ctx.ContextMenuItems
                                                  .Add(new NorrorelMenuButton
                                                          (BestmixToken.Button_RemoveMaterials, NorrorelImage.Delete,
                                                           CommandBuilder.CreateAsync(async o =>
                                                                                      {
                                                                                          await Remove(ctx.SelectedItems);
                                                                                      },
                                                                                      o =>
                                                                                      {
                                                                                          var materialConstraint = GetMaterialConstraintOfMaterialEntityId(o);

                                                                                          return MaterialCanBeRemoved(materialConstraint);
                                                                                      }, Key.Delete),
                                                           () => HasAccessRead));
                            }
                            // The separator ends the material actions before the sub-recipe
                            // management section.
                            ctx.ContextMenuItems.Add(new NorrorelMenuSeparator());

                            // Manage sub-recipes is omitted while already in ManageSubRecipe. Both
                            // its can-execute and its visibility use _hasFunctionManageSubRecipes,
                            // and the visibility value is fixed at build time.
                            if (_formulaOpenedFrom != FormulaOpenedFrom.ManageSubRecipe)
                            {
                                ctx.ContextMenuItems
                                    .Add(new NorrorelMenuButton(BestmixToken.Button_ManageSubrecipes, null,
                                                            CommandBuilder.CreateAsync(async () =>
                                                                                     {
                                                                                         await ManageSubRecipes();
                                                                                     }, () => _hasFunctionManageSubRecipes), () => HasAccessUpdate).
                                    WithIsVisible(_hasFunctionManageSubRecipes));
                            }

                            // Change produce ontop mode
                            var formulaChangeCompositionStateHelper =
                                new FormulaChangeCompositionStateHelper<TFormula>(this, _isUsedInProject);
                            // The helper receives this view model and _isUsedInProject and appends
                            // its single-level and multilevel state-change buttons to ctx's menu.
                            // Calling it here places them in this section, before the separator.
                            formulaChangeCompositionStateHelper
                                .AddChangeIncludedCompositionStateButton(ctx);
                            formulaChangeCompositionStateHelper
                                .AddChangeIncludedCompositionStateMultilevelButton(ctx);

                            ctx.ContextMenuItems.Add(new NorrorelMenuSeparator());
                        }

                        // The availability actions use only the four-mode test, so unlike the
                        // editing actions above they also appear in UsageInProject. Their
                        // WithIsVisible values come from HasFunction delegates invoked once, so a
                        // change of function rights needs a rebuild.
                        if (_formulaOpenedFrom.IsNoneOf([
                                                           FormulaOpenedFrom.CreateProduct,
                                                           FormulaOpenedFrom.Product,
                                                           FormulaOpenedFrom.CreateSubRecipe,
                                                           FormulaOpenedFrom.MergeSubRecipe
                                                       ]))
                        {
                            // Make selected available and make selected unavailable both call
                            // SetMaterialUserAvailable with the selected rows, passing true or
                            // false.
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton(BestmixToken
                                                                              .Field_MakeSelectedMaterialsAvailable,
                                                                      null,
                                                                      CommandBuilder.CreateAsync(async () =>
                                                                                                 {
                                                                                                     await
                                                                                                             SetMaterialUserAvailable(ctx.SelectedItems, true);
                                                                                                 }, () => CanExecuteMakeMaterialAvailable),
                                                                      () =>
                                                                          HasAccessRead).WithIsVisible(
                                                                                            HasFunctionMakeMaterialAvailable.Invoke()));
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton(BestmixToken
                                                                              .Field_MakeSelectedMaterialsUnAvailable,

                                                                      null,
                                                                      CommandBuilder.CreateAsync(async () =>
                                                                                                 {
                                                                                                     await SetMaterialUserAvailable(ctx.SelectedItems, false);
                                                                                                 }, () => CanExecuteMakeMaterialUnAvailable),
                                                                      () =>
                                                                          HasAccessRead).
                                                                WithIsVisible(HasFunctionMakeMaterialUnAvailable.Invoke()));

                            // Make all available calls SetMaterialsUserAvailable(true) without a
                            // selection. Its check still looks at the constraint behind the
                            // command parameter.
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton
                                                      (BestmixToken.Field_MakeMaterialsAvailable, null,
                                                       CommandBuilder.CreateAsync(async o =>
                                                                                  {
                                                                                      await SetMaterialsUserAvailable(true);
                                                                                  },
                                                                                  o =>
                                                                                  {
                                                                                      var materialConstraint = GetMaterialConstraintOfMaterialEntityId(o);

                                                                                      // The check yields false when no constraint is
                                                                                      // found: a null constraint makes the lifted !
                                                                                      // produce null, and ?? turns that into false. A
                                                                                      // constraint with AvailableForOptimizer false gives
                                                                                      // true, and one with it true gives false. The entry
                                                                                      // is therefore enabled only for materials not yet
                                                                                      // available to the optimizer.
                                                                                      var hasAccess = !materialConstraint?.AvailableForOptimizer ?? false;

                                                                                      return hasAccess;
                                                                                  }), () => HasAccessRead).
                                                                       WithIsVisible(
                                                                                   HasFunctionMakeAllAvailable
                                                                                      .Invoke()));
                            ctx.ContextMenuItems.Add(new NorrorelMenuSeparator());
                        }

                        // Because the feature check does not throw, a missing Enzymes feature only
                        // leaves out the enzyme entry.
                        var hasContextGUIEnzymesFeature =
                            Permissions.HasFeature(BestmixFeature.Enzymes, throwExceptionIfNoPermission: false);

                        // Enzyme evaluation also needs a mode outside the six listed, which
                        // include ManageSubRecipe. It works on the single selected row and is
                        // checked by CanEnzymeEvaluation.
                        if (_formulaOpenedFrom
                           .IsNoneOf([
                                         FormulaOpenedFrom.UsageInProject,
                                         FormulaOpenedFrom.CreateProduct,
                                         FormulaOpenedFrom.Product,
                                         FormulaOpenedFrom.CreateSubRecipe,
                                         FormulaOpenedFrom.MergeSubRecipe,
                                         FormulaOpenedFrom.ManageSubRecipe
                                     ]) && hasContextGUIEnzymesFeature)
                        {
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton(
                                                      BestmixToken.Field_EnzymeEvaluation, null,
                                                      CommandBuilder.CreateAsync(async () =>
                                                                                 {
                                                                                     await EnzymeEvaluation(ctx.SelectedItem);
                                                                                 }, () => CanEnzymeEvaluation(ctx.SelectedItem)),
                                                      () => HasAccessRead).
                                                      WithIsVisible(HasFunctionEnzymeEvaluation.Invoke()));
                            ctx.ContextMenuItems.Add(new NorrorelMenuSeparator());
                        }

                        // Restore rounded weight uses the same six-mode exclusion and acts on the
                        // single selected row.
                        if (_formulaOpenedFrom.IsNoneOf([
                                                           FormulaOpenedFrom.UsageInProject,
                                                           FormulaOpenedFrom.CreateProduct,
                                                           FormulaOpenedFrom.Product,
                                                           FormulaOpenedFrom.CreateSubRecipe,
                                                           FormulaOpenedFrom.MergeSubRecipe,
                                                           FormulaOpenedFrom.ManageSubRecipe
                                                       ]))
                        {
                            ctx.ContextMenuItems
                                              .Add(new NorrorelMenuButton(
                                                      BestmixToken.Field_RestoreRoundedWeight, null,
                                                      CommandBuilder.CreateAsync(async () =>
                                                                                 {
                                                                                     await RestoreRoundedWeight(ctx.SelectedItem);
                                                                                 }, () => CanExecuteRestoreRoundedWeight),
                                                      () => HasAccessRead));
                            ctx.ContextMenuItems.Add(new NorrorelMenuSeparator());
                        }
                    }

                    // Expand and Collapse are added in every mode that has a menu, including both
                    // multiblend modes, and need only read access.
                    ctx.ContextMenuItems
                                      .Add(new NorrorelMenuButton(BestmixToken.Button_Expand,
                                                              BestmixImage.ExpandAll,
                                                              CommandBuilder.CreateAsync(async () =>
                                                                             await ExpandAll()),
                                                              () => HasAccessRead));
                    ctx.ContextMenuItems
                                      .Add(new NorrorelMenuButton(BestmixToken.Button_Collapse,
                                                              BestmixImage.CollapseAll,
                                                              CommandBuilder.CreateAsync(async () =>
                                                                             await CollapseAll()),
                                                              () => HasAccessRead));
                }

                // Items and the fixed filter are given as lambdas, so the grid gets Composition
                // and CompositionFilter as they are whenever it calls them, instead of the
                // collection and filter present now.
                ctx.DynamicItems = () => Composition;
                ctx.DynamicFixedFilter = () => CompositionFilter;
                // Row double clicks and selection changes are routed to this view model's
                // RowDoubleClicked and SelectedItemsChanged handlers.
                ctx.RowDoubleClicked += RowDoubleClicked;
                ctx.SelectedItemsChanged += SelectedItemsChanged;
                // The grid's user settings are fetched, or created, under the composition grid
                // key. The template settings are then applied to the context.
                ctx.UserSettings =
                    UserSettingsService.Controls.GetOrCreateUserSetting(GetUserSettingsKeyCompositionGrid());
                ctx.ApplyTemplateSettings(CompositionGridTemplateSettings);
                // The grid is hierarchical and uses custom row colouring, matching the nested
                // sub-recipe rows and the row-level decorators above.
                ctx.IsHierarchical = true;
                ctx.EnableCustomRowColoring = true;
                // CompositionContext still refers to the previous context here, because it is
                // replaced only at the end. When the composition is used in a project, the
                // auto-filter row state is carried over from the earlier grid. On a first build
                // CompositionContext is null and the row stays hidden, and outside project use it
                // is always off.
                ctx.ShowAutoFilterRow = _isUsedInProject && CompositionContext != null && CompositionContext.ShowAutoFilterRow;
                // Hiding and unhiding the auto-filter row is allowed only in the six listed modes.
                ctx.EnableHideUnhideAutoFilterRow = _formulaOpenedFrom.IsAnyOf(new[]
                {
                    FormulaOpenedFrom.Overview,
                    FormulaOpenedFrom.Formula,
                    FormulaOpenedFrom.Multiblend_MainRecipe,
                    FormulaOpenedFrom.Multiblend_SubRecipe,
                    FormulaOpenedFrom.Project,
                    FormulaOpenedFrom.UsageInProject,
                });
                // Empty states use the framework's default set in small size, and
                // DetermineCurrentEmptyStateCallback chooses which one applies.
                ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback,EEmptyStatesViewSize.Small));

                // In case of Products the original sorting needs to be used. This shows the enzymes in a desired position of the composition.
                ctx.CustomSortHandler = new FormulaCompositionCustomSortHandler();

                // Set this ViewModel instance as a grid paste content handler
                ctx.PasteContentHandler = this;

                // Copying a column to other columns is turned off when the composition is used in
                // a project.
                ctx.AllowCopyColumnTo = !_isUsedInProject;

                // Assigning last publishes only a fully configured context. The auto-filter line
                // above depends on reading the old value before this assignment.
                CompositionContext = ctx;
            }
        }
    }
}
