// Other-generation versions of three FormulaCompositionControlViewModel members, moved here unchanged from
// FormulaCompositionControlViewModel.CompositionGridContext.cs; this file is left out of the build. BuildCompositionGridContext built the grid
// through a fluent column builder (ContextBuilder, AnnotatedIf, Column, TL, ColumnAllowEditing, CompositionRow.RowID ...) and
// published it as FormulaCompositionViewModel.CompositionGridContext, all of which exist nowhere; the compiled
// BuildCompositionGridContext builds the grid with InitializeAddGridFieldsAsync (.InitializeAddGridFields), which publishes CompositionContext.
// LimitTypeChanged called BestmixRecipeSetLimitType with FunctionArgument.WithEnumerable, and ScrapValuesChanged called
// IFormulaCompositionController.CompositionRowScrapValuesChanged, none of which exist; the compiled versions use the shared
// functions FormulaSetMaterialLimitType (through ResetOrSetLimitType) and FormulaSetMaterialScrapValue.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.DynamicQueries;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Jaldatia.Shared;
using Caliburn.Micro;
using Newtonsoft.Json;
using NorrorelTranslateToken = Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Formula
    {
        /// <summary>
        /// Publishes the composition grid on FormulaCompositionViewModel in three steps: it sets
        /// the context menu handler, applies the composition filters, and then assigns the context
        /// built by the fluent chain below. Each AnnotatedIf or WhenTrue opens a group of columns
        /// and post-processing that only takes effect when its condition holds, and EndIf closes
        /// the chain before Build. The conditions are plain bool arguments, so they are read once,
        /// when this method runs. A later change to access rights or to _isUsedInProject reshapes
        /// the grid only after this method runs again.
        /// </summary>
        public async Task BuildCompositionGridContext()
        {
            // The request lives until the method returns, because this is a using declaration. Its
            // name joins the runtime type name and the method name. For this generic class that
            // gives "FormulaCompositionControlViewModel`1.BuildCompositionGridContext".
            using var request = StartRequest($"{GetType().Name}.{nameof(BuildCompositionGridContext)}");
            // The menu handler is assigned before the context is built and published, so a grid
            // built from that context already finds it.
            FormulaCompositionViewModel.NorrorelHierarchicalGridMenuHandler = BuildCompositionContextMenuItemsAsync;
            ApplyCompositionFilters();

            // Builds the context for the FormulaCompositionViewModel instance and replaces any
            // context that was assigned earlier.
            FormulaCompositionViewModel.CompositionGridContext = ContextBuilder<CompositionRow>.Create(FormulaCompositionViewModel)
                .Advanced(advanced =>
                {
                    // Without the BestmixRecipeSetRoundWhole right, the SetValue grid function is
                    // left out of the default options for every column. With the right, the
                    // defaults stay untouched.
                    if (!HasFunctionRight(ApiFunction.BestmixRecipeSetRoundWhole))
                        advanced.DefaultOptions.OmitFunctions([NorrorelGridFunction.SetValue]);
                    // Asking for the current row's progress triggers a formula swing on the
                    // composition view model. The handler ignores the ctx it receives.
                    advanced.ContextMenus.GetCurrentRowProgressHandler = async (ctx) => { await FormulaCompositionViewModel.TriggerFormulaSwing(); };
                })
                .Behavior(tracking: true,
                    editMode: EditMode.Standard,
                    additionalEditMode: AdditionalEditMode.Row,
                    requireKeyboardFocus: HasAccessUpdate)
                .Filter(grouping: HierarchicalRowFilter.TopLevel, filter: AlwaysOnFilter)
                .Search(labelResult: ViewLabelResult,
                    customSearchFunction: null)
                .Events(beforeInitialized: delegate(INorrorelHierarchicalGridContext ctx)
                    {
                        // Adds the top-level rows to the grid and takes its rows from the
                        // composition view model's loader. This runs before the grid context is
                        // initialized, so the host is in place when loading starts.
                        ctx.CompositionHost = new HierarchicalHostDescription(addTopLevelToGrid: true, rowsLoader: FormulaCompositionViewModel.CompositionRowsLoader);
                        // The delegate must return a Task but does no asynchronous work, so it
                        // returns a task that has already completed.
                        return Task.CompletedTask;
                    },
                    presenterLoaded: async ctx => { await FormulaCompositionViewModel.UpdateAndSendViewState().ConfigureAwait(false); })
                .AnnotatedIf(HasAccessRead)
                    .Column(nameof(CompositionRow.RowID), x => x.Index).ReadOnly().VisibleIndex(31).Header(TL.CommonS01("Sequence"))
                    .Column(nameof(CompositionRow.MaterialPropertyValue), x => x.MaterialPropertyValueOrEmpty).Button(true).Record("MaterialPropertyValue").HeaderImage(b => (BitmapSource)b.FindResource(IconNames.Information)).Width(20).MinWidth(20).MaxWidth(20).ReadOnly().VisibleIndex(10).Header(string.Empty)
                    .Column(nameof(CompositionRow.Percentage), x => x.Percentage).ReadOnly().VisibleIndex(20).Header(TL.CommonS55("% (Fixed)"))
                    .Column(nameof(CompositionRow.PercentageMinMax), x => x.PercentageMinMax).ReadOnly().VisibleIndex(30).Header(TL.CommonS56("% (Material)"))
                    .Column(nameof(CompositionRow.MinKg), x => x.MinKg).ReadOnly().VisibleIndex(50).Header(TL.CommonS50("Min Kg"))
                    .Column(nameof(CompositionRow.MaxKg), x => x.MaxKg).ReadOnly().VisibleIndex(60).Header(TL.CommonS49("Max Kg"))
                    .Column(nameof(CompositionRow.DefaultKg), x => x.DefaultKg).ReadOnly().VisibleIndex(100).Header(TL.CommonS53("Default Kg"))
                    .Column(nameof(CompositionRow.FixedProductionKgValue), x => x.FixedProductionKgValue).ReadOnly().VisibleIndex(110).Header(TL.CommonS133("Fixed"))
                    .Column(nameof(CompositionRow.MakeProductionKgValue), x => x.MakeProductionKgValue).ReadOnly().VisibleIndex(120).Header(TL.CommonS132("Assigned"))
                    .Column(nameof(CompositionRow.Balance), x => x.Balance).ReadOnly().VisibleIndex(140).Header(TL.CommonS10("Balance"))
                    .Column(nameof(CompositionRow.CalculatedMinKg), x => x.CalculatedMinKg).ReadOnly().VisibleIndex(150).Header(TL.CommonS136("CalculatedMinKg"))
                    .Column(nameof(CompositionRow.CalculatedMaxKg), x => x.CalculatedMaxKg).ReadOnly().VisibleIndex(160).Header(TL.CommonS135("CalculatedMaxKg"))
                    .Column(nameof(CompositionRow.CalculatedPercentage), x => x.CalculatedPercentage).ReadOnly().VisibleIndex(170).Header(TL.CommonS134("CalculatedPercentage"))
                .AnnotatedIf(HasAccessUpdate)
                    .Column(nameof(CompositionRow.Sequence), x => x.Sequence).Spin((int)MinMaxConstraintGlobals.DefaultMinSequence, (int)MinMaxConstraintGlobals.DefaultMaxSequence).Expanded().MinWidth(180).VisibleIndex(32).HeaderImage(StyleNames.Material32).Header(ColumnTextBuilder.Create(header: TL.CommonS01("Sequence")))
                    .Column(nameof(CompositionRow.CompositionValue.Remark), x => x.CompositionValue.Remark).Edit(ColumnAllowEditing.EditFormCellOnly).Width(80).Header(TL.CommonS36("Remark"))
                .WhenTrue(!_isUsedInProject)
                    .Column(nameof(CompositionRow.LimitTypeName), x => x.LimitTypeName).Combo(LimitTypesSource).VisibleIndex(54)
                    .Column(nameof(CompositionRow.CompositionValue.TargetMinKg), x => x.CompositionValue.TargetMinKg).Edit(ColumnAllowEditing.EditFormCellOnly).VisibleIndex(51).Header(TL.CommonS52("Target Min Kg"))
                    .Column(nameof(CompositionRow.CompositionValue.TargetMaxKg), x => x.CompositionValue.TargetMaxKg).Edit(ColumnAllowEditing.EditFormCellOnly).VisibleIndex(61).Header(TL.CommonS51("Target Max Kg"))
                    .Column(nameof(CompositionRow.CompositionValue.TargetKg), x => x.CompositionValue.TargetKg).Edit(ColumnAllowEditing.EditFormCellOnly).VisibleIndex(110).Header(TL.CommonS54("Target Kg"))
                    .PostProcess(annotationBuilder: annotationBuilder =>
                    {
                        // Both toggle columns below bind the same CompositionValueProductionType
                        // property. The first switches it between Fixed and None, and the second
                        // between Make and None through ProductionTypeConverter. Because there is
                        // one value, a row cannot be Fixed and Make at once. For example, turning
                        // Fixed on for a Make row stores Fixed, so Assigned no longer reads Make.
                        // Holding the PreventToggleFixedAccessReason access reason removes both
                        // columns.
                        if (!HasAccessReason(AccessReasonType.PreventToggleFixedAccessReason))
                        {
                            annotationBuilder.Column(nameof(CompositionRow.CompositionValue.CompositionValueProductionType), x => x.CompositionValue.CompositionValueProductionType).Toggle(ColumnAllowEditing.EditFormCellOnly, ConcentrateProductionTypes.Fixed, ConcentrateProductionTypes.None).Width(80).Header(TL.CommonS133("Fixed"));
                            annotationBuilder.Column(nameof(CompositionRow.CompositionValue.CompositionValueProductionType), x => x.CompositionValue.CompositionValueProductionType).ToggleWithValueConverter(ColumnAllowEditing.EditFormCellOnly, ConcentrateProductionTypes.Make, ConcentrateProductionTypes.None, ProductionTypeConverter.Instance).VisibleIndex(121).Header(TL.CommonS132("Assigned"));
                        }

                        // One context menu annotation is fetched here and shared by both blocks
                        // below. The production type toggles, when present, therefore come before
                        // the separator and the balance entry.
                        var contextMenu = annotationBuilder.CurrentContextMenuAnnotation();
                        // The menu toggles need more than the grid columns above: update access
                        // and the OrderCreate right as well. Each toggle sends the changed row to
                        // ProductionTypeChanged instead of writing the cell directly.
                        if (HasAccessUpdate && !HasAccessReason(AccessReasonType.PreventToggleFixedAccessReason) && HasFunctionRight(ApiFunction.OrderCreate))
                        {
                            contextMenu.ColumnToggle(nameof(CompositionRow.CompositionValue.CompositionValueProductionType), x => x.CompositionValue.CompositionValueProductionType, ConcentrateProductionTypes.Fixed, ConcentrateProductionTypes.None).ProcessRowValueChange(ProductionTypeChanged);
                            contextMenu.ColumnToggle(nameof(CompositionRow.CompositionValue.CompositionValueProductionType), x => x.CompositionValue.CompositionValueProductionType, ConcentrateProductionTypes.Make, ConcentrateProductionTypes.None).ProcessRowValueChange(ProductionTypeChanged);
                        }
                        // Needs update access only. The separator sets the entry apart from the
                        // toggles, and the entry runs SetBalanceValue for the chosen row under the
                        // FormulaSetBalance server function.
                        if (HasAccessUpdate)
                        {
                            contextMenu.AddHeaderSeparator();
                            contextMenu.ColumnFunction(
                                value: TL.CommonF68("Set balance to ingredient"),
                                processRowValueUpdate: SetBalanceValue,
                                serverFunction: ApiFunction.FormulaSetBalance);
                        }
                    })
                .AnnotatedIf(HasAccessUpdate && !_isUsedInProject)
                .AnnotatedIf(_isConcentrate && !FormulateAsConcentrate)
                    .Column(nameof(CompositionRow.CompositionValue.ConditionMinKg), x => x.CompositionValue.ConditionMinKg).Edit(ColumnAllowEditing.EditFormCellOnly).VisibleIndex(52).Header(TL.CommonS50("Min Kg"))
                    .Column(nameof(CompositionRow.CompositionValue.ConditionMaxKg), x => x.CompositionValue.ConditionMaxKg).Edit(ColumnAllowEditing.EditFormCellOnly).VisibleIndex(62).Header(TL.CommonS49("Max Kg"))
                .AnnotatedIf(HasAccessUpdate && HasHistoricalRationCompositionRights())
                    .PostProcess(annotationBuilder: annotationBuilder =>
                    {
                        // This group applies only with update access and historical ration
                        // composition rights. Inside it, the overrule entry also needs the
                        // BestmixHistoricalRationCompositionCorrection right, and it opens
                        // OpenOverruleDataCompositionRowEditForm for the row.
                        var contextMenu = annotationBuilder.CurrentContextMenuAnnotation();
                        if (HasFunctionRight(ApiFunction.BestmixHistoricalRationCompositionCorrection))
                        {
                            contextMenu.AddHeaderSeparator();
                            contextMenu.ColumnFunction(
                                value: TL.CommonF67("Overrule data"),
                                processRowValueUpdate: OpenOverruleDataCompositionRowEditForm,
                                serverFunction: ApiFunction.BestmixHistoricalRationCompositionCorrection);
                        }
                    })
                .AnnotatedIf(HasAccessEditIngredientOverlay)
                    .Column(nameof(CompositionRow.OwnMaterialValue), x => x.OwnMaterialValue.OwnMaterial).Toggle(ColumnAllowEditing.EditFormCellOnly).VisibleIndexAlways(9).HeaderImage(StyleNames.OwnMaterial).Header(string.Empty)
                    .PostProcess(annotationBuilder: annotationBuilder => { annotationBuilder.CustomData<OwnMaterialsHelper>(_ownMaterialsHelper); })
                .AnnotatedIf(HasAccessEditMaterial)
                    .Column(nameof(CompositionRow.ProductAllergenValues), nameof(CompositionRow.ProductAllergenValuesId)).MultiSelect(via: ids => ids.ResolveListObjectsViaIdFilter<ListAllergen>()).Button(hasMultiSelect: true).MinWidth(100).VisibleIndex(28).HeaderImage(StyleNames.ProductAllergen, FontIcon.Exclamation).Header(string.Empty)
                    .Column(nameof(CompositionRow.IngredientValuesWithoutTranslation), nameof(CompositionRow.IngredientValuesId)).MultiSelect(via: ids => ids.ResolveListObjectsViaIdFilter<ListIngredient>()).Button(hasMultiSelect: true).MinWidth(100).VisibleIndex(39).HeaderImage(StyleNames.Material32, FontIcon.Leaf).Header(string.Empty)
                    .Column(nameof(CompositionRow.MaterialAdditiveValues), nameof(CompositionRow.MaterialAdditiveValuesId)).MultiSelect(via: ids => ids.ResolveListObjectsViaIdFilter<ListMaterialAdditive>()).Button(hasMultiSelect: true).MinWidth(100).VisibleIndex(40).HeaderImage(StyleNames.QFMaterialAdditive32, FontIcon.Capsules).Header(string.Empty)
                .AnnotatedIf(!_isUsedInProject)
                    .Column(nameof(CompositionRow.Description), x => x.MaterialDescriptionOrMaterialDescriptionFromProductMaterial).Edit(ColumnAllowEditing.Off).VisibleIndexAlways(40).Tooltip(x => x.Description).Header(TL.CommonS60("Description"))
                .EndIf()
                    .WithSerializationHint(5)
                .Build();
        }

        /// <summary>
        /// Sends the new limit type of one composition row. Both branches build the same argument:
        /// a one-element list with the row's ParentFormulaTypedId, the composition value's
        /// DomainKey, and the chosen ListLimitType id as a foreign key. For example, a row under
        /// parent id 7 with limit type 3 sends [7], its key, and 3. The grid's limit type column is
        /// only built when _isUsedInProject is false.
        /// </summary>
        private async Task LimitTypeChanged(CompositionRow row, ListLimitType type)
        {
            // When the formula is used in a project, the change goes straight to the server
            // through ApiClient. Otherwise it runs as a shared function on the local Formula.
            if (_isUsedInProject)
            {
                await ApiClient.ExecuteFunction(ApiFunction.BestmixRecipeSetLimitType, Formula, new FunctionArgument().WithEnumerable([row.ParentFormulaTypedId]).WithString(row.CompositionValue.DomainKey).WithForeignKey(nameof(ListLimitType), type.Id));
            }
            else
            {
                await ExecuteSharedFunction(SharedFunction.BestmixRecipeSetLimitType, Formula, new FunctionArgument().WithEnumerable([row.ParentFormulaTypedId]).WithString(row.CompositionValue.DomainKey).WithForeignKey(nameof(ListLimitType), type.Id));
            }
        }

        /// <summary>
        /// Forwards the changed scrap cell values to the controller as one list, unchanged, and
        /// finishes when the controller's call finishes.
        /// </summary>
        private async Task ScrapValuesChanged(List<RowCellValue> args)
        {
            await Controller.CompositionRowScrapValuesChanged(args);
        }

        // From FormulaCompositionControlViewModel.CompositionGridContext.cs: OpenAssignDosingPlaceDialog of another generation, through
        // IOC/AppViewModelFactory, DosingPlaceAssignmentViewData/-ViewModel and GetParentRecipeAsRecipeBase, which exist nowhere;
        // the compiled version (.GridCellHandlers) shows AssignDosingPlaceDialogViewModel.
        private async Task OpenAssignDosingPlaceDialog(CompositionRow compositionRow)
        {
            // Rows that cannot have dosing places assigned are ignored, so no dialog opens and
            // nothing is refreshed.
            if (CanHaveDosingPlacesAssigned(compositionRow))
            {
                // The recipe base is resolved from the row before the dispatcher call, and the
                // dialog's view data is built from it.
                var recipeBase = GetParentRecipeAsRecipeBase(compositionRow);
                // Dispatcher.CurrentDispatcher is the dispatcher of the calling thread, so the
                // dialog is created and shown on that thread.
                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    var vmFactory = IOC.Get<AppViewModelFactory>();
                    var viewData = DosingPlaceAssignmentViewData.Create(recipeBase);
                    var result = await vmFactory.DialogFromFactory<DosingPlaceAssignmentViewModel>(viewData);
                    // The analysis is refreshed only when the dialog reports success. A cancelled
                    // or failed dialog leaves it as it was.
                    if (result.Success)
                    {
                        await AnalysisChanged();
                    }
                });
            }
        }
    }
}
