/*
 * Keeps the recipe multiblend editor's child view models in line with its visibility flags. For
 * each optional section it builds the view model when the flag is true and none exists, and tears
 * it down when the flag is false and one exists. Building wires the section's controller events to
 * handlers on this view model and registers it through AddEditViewModelParts. Tearing down
 * detaches handlers, calls RemoveEditViewModelParts and clears the property. Both branches check
 * the current property, so the method can run again after any flag change and only sections whose
 * state differs are touched.
 */
using System.Windows;

using Norrorel.Framework;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Parameters;
using Bestmix.Reporting;
using NorrorelEnums = Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
    {
        #region Private methods

        /// <summary>
        /// Reconciles the sections in a fixed order, and the extra-information view model must
        /// exist before the constructors that take it, so its block comes first. Example: with
        /// IsMaterialsVisible true and no materials view model, one call builds and wires a new
        /// one. A second call with the flag still true does nothing, so handlers are not attached
        /// twice. Once the flag turns false, the next call detaches them and sets the property to
        /// null.
        /// </summary>
        private void AddFormulaMultiblendEditViewModelParts()
        {
            // Built on the first call and never cleared by this method. Unlike the other sections
            // it is not passed to AddEditViewModelParts and no flag removes it, so the sections
            // below that take it share one instance.
            if (FormulaMultiblendExtraInformationViewModel == null)
            {
                FormulaMultiblendExtraInformationViewModel =
                    new RecipeMultiblendExtraInformationViewModel(_viewModelHelper, this);
            }

            // The general section has no visibility flag: it is built and registered once and this
            // method never removes it.
            if (FormulaMultiblendGeneralViewModel == null)
            {
                FormulaMultiblendGeneralViewModel = new RecipeMultiblendGeneralViewModel(_viewModelHelper);
                // The collection expression hands AddEditViewModelParts a single-element
                // collection, the same form used for every section here.
                AddEditViewModelParts([FormulaMultiblendGeneralViewModel]);
            }

            // Parameters section: it is built when visible and dropped when hidden. When the flag
            // already matches the current state, neither branch runs.
            if (IsParametersVisible && FormulaMultiblendParametersViewModel == null)
            {
                FormulaMultiblendParametersViewModel = new RecipeMultiblendParametersViewModel(_viewModelHelper);
                // Dimension edits made in the parameters' dimensions control reach this view model
                // through OnDimensionsInProjectEdited.
                FormulaMultiblendParametersViewModel.ParametersDimensionsControl.DimensionsInProjectEdited += OnDimensionsInProjectEdited;
                AddEditViewModelParts([FormulaMultiblendParametersViewModel]);
            }
            else if (!IsParametersVisible && FormulaMultiblendParametersViewModel != null)
            {
                // Here the part is unregistered before its handler is detached. The
                // null-conditional check lets the code run even when the dimensions control is
                // missing.
                RemoveEditViewModelParts([FormulaMultiblendParametersViewModel]);
                if (FormulaMultiblendParametersViewModel?.ParametersDimensionsControl != null)
                {
                    FormulaMultiblendParametersViewModel.ParametersDimensionsControl.DimensionsInProjectEdited -= OnDimensionsInProjectEdited;
                }
                // Clearing the property lets a later call, with the flag back on, build a fresh
                // instance with fresh subscriptions.
                FormulaMultiblendParametersViewModel = null;
            }

            // Formulas section: most of its handlers hang off objects nested under
            // SelectedFormulaControl rather than a single controller.
            if (IsFormulasVisible && FormulaMultiblendFormulasViewModel == null)
            {
                // The formulas section receives the lock helper, the shared extra-information view
                // model and the three HasFunction flags as they stand at build time.
                FormulaMultiblendFormulasViewModel = new RecipeMultiblendFormulasViewModel(_viewModelHelper,  _lockViewModelHelper, FormulaMultiblendExtraInformationViewModel, HasFunctionTakeSnapshot, HasFunctionOptionRootOptimization, HasFunctionColumnRootMinMax);
                FormulaMultiblendFormulasViewModel.MainFormulaValueEdited +=
                    OnMainFormulaValueEdited;
                // Handlers bind to whatever instances SelectedFormulaControl exposes at this
                // moment. The detach code reaches them through the same path, so those instances
                // must still be there for the removal to hit the same objects.
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaSnapshotViewModel.SnapshotComparisonController.SnapshotRestored += OnSnapshotRestored;
                // The material constraint type, value and swing-active handlers are also
                // subscribed from the materials controller. The type and value ones are shared
                // with the consolidated materials controller too, so one handler serves edits from
                // several sections.
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.MaterialConstraintTypeEdited += 
                    OnLocalMaterialConstraintTypeEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.MaterialConstraintValueEdited += 
                    OnLocalMaterialConstraintValueEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.MaterialSwingActiveValueEdited += 
                    OnMaterialSwingActiveValueEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.ConsolidatedCompositionConstraintValueEdited += 
                    OnLocalConsolidatedCompositionConstraintValueEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.ConsolidatedCompositionConstraintTypeEdited += 
                    OnLocalConsolidatedCompositionConstraintTypeEdited;
                // These three nutrient handlers are the same ones the nutrients section subscribes
                // further down.
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.NutrientSelectionTableSelected +=
                    OnNutrientSelectionTableSelected;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.NutrientConstraintValueEdited +=
                    OnNutrientConstraintValueEdited;
                FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController.NutrientSwingActiveValueEdited +=
                    OnNutrientSwingAciveValueEdited;
                // The part is registered only after all of its handlers are attached.
                AddEditViewModelParts([FormulaMultiblendFormulasViewModel]);
            }
            else if (!IsFormulasVisible && FormulaMultiblendFormulasViewModel != null)
            {
                // The main formula handler is detached first, with no null check. The detail
                // controller handlers are detached only when the whole chain down to
                // DetailController is non-null.
                FormulaMultiblendFormulasViewModel.MainFormulaValueEdited -=
                    OnMainFormulaValueEdited;
                if (FormulaMultiblendFormulasViewModel?.SelectedFormulaControl?.FormulaDetailViewModel?.DetailController
                    !=
                    null)
                {
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController
                            .MaterialConstraintTypeEdited -=
                        OnLocalMaterialConstraintTypeEdited;
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController
                            .MaterialConstraintValueEdited -=
                        OnLocalMaterialConstraintValueEdited;
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController
                            .MaterialSwingActiveValueEdited -=
                        OnMaterialSwingActiveValueEdited;
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController
                            .ConsolidatedCompositionConstraintValueEdited -=
                        OnLocalConsolidatedCompositionConstraintValueEdited;
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController
                            .ConsolidatedCompositionConstraintTypeEdited -=
                        OnLocalConsolidatedCompositionConstraintTypeEdited;
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController
                            .NutrientSelectionTableSelected -= OnNutrientSelectionTableSelected;
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController
                            .NutrientConstraintValueEdited -= OnNutrientConstraintValueEdited;
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaDetailViewModel.DetailController
                            .NutrientSwingActiveValueEdited -= OnNutrientSwingAciveValueEdited;
                }

                // The snapshot restore handler is detached on its own, guarded on the snapshot
                // view model and its comparison controller.
                if (FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaSnapshotViewModel?.SnapshotComparisonController != null)
                {
                    FormulaMultiblendFormulasViewModel.SelectedFormulaControl.FormulaSnapshotViewModel.SnapshotComparisonController.SnapshotRestored -= OnSnapshotRestored;
                }

                // Handlers are detached before the part is unregistered and the reference cleared.
                RemoveEditViewModelParts([FormulaMultiblendFormulasViewModel]);
                FormulaMultiblendFormulasViewModel = null;
            }

            // Materials section: its controller raises global edits (consumption, market, stock,
            // contract stock, internal material, contracts) and local material edits, and each is
            // routed to its own handler here.
            if (IsMaterialsVisible && FormulaMultiblendMaterialsViewModel == null)
            {
                // Like the consolidated materials, external constraints and nutrients sections, it
                // takes the shared extra-information view model, HasFunctionOptionRootOptimization
                // and HasFunctionColumnRootMinMax.
                FormulaMultiblendMaterialsViewModel = new RecipeMultiblendMaterialsViewModel(_viewModelHelper, FormulaMultiblendExtraInformationViewModel, HasFunctionOptionRootOptimization, HasFunctionColumnRootMinMax);
                FormulaMultiblendMaterialsViewModel.MaterialsController
                    .GlobalMaterialConsumptionConstraintValueEdited +=
                    OnGlobalMaterialConsumptionConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController
                        .GlobalMaterialConsumptionTransferConstraintValueEdited +=
                    OnGlobalMaterialConsumptionTransferConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialMarketConstraintValueEdited +=
                    OnGlobalMaterialMarketConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController
                        .GlobalMaterialMarketTransferConstraintValueEdited +=
                    OnGlobalMaterialMarketTransferConstraintValueEdited;
                // OnGlobalMaterialMarketPriceValueEdited also receives market price edits from the
                // consolidated materials controller.
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialMarketPriceValueEdited +=
                    OnGlobalMaterialMarketPriceValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialStockConstraintValueEdited +=
                    OnGlobalMaterialStockConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialStockTransferConstraintValueEdited +=
                    OnGlobalMaterialStockTransferConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController
                        .GlobalMaterialContractStockConstraintValueEdited +=
                    OnGlobalMaterialContractStockConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController
                        .GlobalMaterialContractStockTransferConstraintValueEdited +=
                    OnGlobalMaterialContractStockTransferConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalInternalMaterialConstraintValueEdited +=
                    OnGlobalInternalMaterialConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialStockPriceValueEdited +=
                    OnGlobalMaterialStockPriceValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController
                        .GlobalMaterialContractStockPriceValueEdited +=
                    OnGlobalMaterialContractStockPriceValueEdited;
                // Contract added and removed events have their own handlers, separate from
                // contract constraint value edits.
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialContractAdded +=
                    OnGlobalMaterialContractAdded;
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialContractRemoved +=
                    OnGlobalMaterialContractRemoved;
                FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialContractConstraintValueEdited +=
                    OnGlobalMaterialContractConstraintValueEdited;
                // The last four subscriptions carry local material edits. Constraint type, value
                // and swing active share handlers with the formula detail controller.
                FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialConstraintTypeEdited +=
                    OnLocalMaterialConstraintTypeEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialConstraintValueEdited +=
                    OnLocalMaterialConstraintValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialSwingActiveValueEdited +=
                    OnMaterialSwingActiveValueEdited;
                FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialAvailabilityOverlayValueEdited +=
                    OnMaterialAvailabilityOverlayValueEdited;
                AddEditViewModelParts([FormulaMultiblendMaterialsViewModel]);
            }
            else if (!IsMaterialsVisible && FormulaMultiblendMaterialsViewModel != null)
            {
                // Detaching is guarded on MaterialsController being non-null. The part is
                // unregistered and the property cleared either way.
                if (FormulaMultiblendMaterialsViewModel?.MaterialsController != null)
                {
                    FormulaMultiblendMaterialsViewModel.MaterialsController
                            .GlobalMaterialConsumptionConstraintValueEdited -=
                        OnGlobalMaterialConsumptionConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController
                            .GlobalMaterialConsumptionTransferConstraintValueEdited -=
                        OnGlobalMaterialConsumptionTransferConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialMarketConstraintValueEdited -=
                        OnGlobalMaterialMarketConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController
                            .GlobalMaterialMarketTransferConstraintValueEdited -=
                        OnGlobalMaterialMarketTransferConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialMarketPriceValueEdited -=
                        OnGlobalMaterialMarketPriceValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialStockConstraintValueEdited -=
                        OnGlobalMaterialStockConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController
                            .GlobalMaterialStockTransferConstraintValueEdited -=
                        OnGlobalMaterialStockTransferConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController
                            .GlobalMaterialContractStockConstraintValueEdited -=
                        OnGlobalMaterialContractStockConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController
                            .GlobalMaterialContractStockTransferConstraintValueEdited -=
                        OnGlobalMaterialContractStockTransferConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController
                            .GlobalInternalMaterialConstraintValueEdited -= OnGlobalInternalMaterialConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController.GlobalMaterialStockPriceValueEdited -=
                        OnGlobalMaterialStockPriceValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialConstraintTypeEdited -=
                        OnLocalMaterialConstraintTypeEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialConstraintValueEdited -=
                        OnLocalMaterialConstraintValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialSwingActiveValueEdited -=
                        OnMaterialSwingActiveValueEdited;
                    FormulaMultiblendMaterialsViewModel.MaterialsController.MaterialAvailabilityOverlayValueEdited -=
                        OnMaterialAvailabilityOverlayValueEdited;
                }

                RemoveEditViewModelParts([FormulaMultiblendMaterialsViewModel]);
                // Setting the property to null lets the next call with the flag on rebuild the
                // section with fresh subscriptions.
                FormulaMultiblendMaterialsViewModel = null;
            }

            // Consolidated materials section: besides its controller events, it reports tab
            // activation and deactivation to this view model.
            if (IsConsolidatedMaterialsVisible && FormulaMultiblendConsolidatedMaterialsViewModel == null)
            {
                FormulaMultiblendConsolidatedMaterialsViewModel =
                    new RecipeMultiblendConsolidatedMaterialsViewModel(_viewModelHelper, FormulaMultiblendExtraInformationViewModel, HasFunctionOptionRootOptimization, HasFunctionColumnRootMinMax);
                FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController
                        .ConsolidatedMaterialConstraintValueEdited +=
                    OnConsolidatedMaterialConstraintValueEdited;
                // Market price edits from consolidated materials reuse the materials section's
                // global market price handler, so both tabs feed the same code.
                FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController
                        .ConsolidatedMaterialMarketPriceValueEdited +=
                    OnGlobalMaterialMarketPriceValueEdited;
                // Local material constraint type and value edits from this tab share handlers with
                // the materials tab and the formula detail.
                FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController
                        .MaterialConstraintTypeEdited +=
                    OnLocalMaterialConstraintTypeEdited;
                FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController
                        .MaterialConstraintValueEdited +=
                    OnLocalMaterialConstraintValueEdited;
                // Activated and Deactivated are hooked to the consolidated materials tab handlers.
                FormulaMultiblendConsolidatedMaterialsViewModel.Activated +=
                    OnConsolidatedMaterialsTabActivated;
                FormulaMultiblendConsolidatedMaterialsViewModel.Deactivated +=
                    OnConsolidatedMaterialsTabDeactivated;
                AddEditViewModelParts([FormulaMultiblendConsolidatedMaterialsViewModel]);
            }
            else if (!IsConsolidatedMaterialsVisible && FormulaMultiblendConsolidatedMaterialsViewModel != null)
            {
                // The tab activation handlers are detached inside the same controller null check
                // as the controller events.
                if (FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController != null)
                {
                    FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.ConsolidatedMaterialConstraintValueEdited -=
                        OnConsolidatedMaterialConstraintValueEdited;
                    FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.ConsolidatedMaterialMarketPriceValueEdited -=
                        OnGlobalMaterialMarketPriceValueEdited;
                    FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.MaterialConstraintTypeEdited -=
                        OnLocalMaterialConstraintTypeEdited;
                    FormulaMultiblendConsolidatedMaterialsViewModel.ConsolidatedMaterialsController.MaterialConstraintValueEdited -=
                        OnLocalMaterialConstraintValueEdited;
                    FormulaMultiblendConsolidatedMaterialsViewModel.Activated -=
                        OnConsolidatedMaterialsTabActivated;
                    FormulaMultiblendConsolidatedMaterialsViewModel.Deactivated -=
                        OnConsolidatedMaterialsTabDeactivated;
                }

                RemoveEditViewModelParts([FormulaMultiblendConsolidatedMaterialsViewModel]);
                FormulaMultiblendConsolidatedMaterialsViewModel = null;
            }

            // External constraints section, controlled by IsExtraConstraintsVisible.
            if (IsExtraConstraintsVisible && FormulaMultiblendExternalConstraintsViewModel == null)
            {
                FormulaMultiblendExternalConstraintsViewModel =
                    new RecipeMultiblendExternalConstraintsViewModel(_viewModelHelper, FormulaMultiblendExtraInformationViewModel, HasFunctionOptionRootOptimization, HasFunctionColumnRootMinMax);
                FormulaMultiblendExternalConstraintsViewModel.ExternalConstraintsController
                        .GlobalExternalSumConstraintValueEdited +=
                    OnGlobalExternalSumConstraintValueEdited;
                // Formula external constraint type and value edits go to the local external
                // material handlers.
                FormulaMultiblendExternalConstraintsViewModel.ExternalConstraintsController
                        .FormulaExternalConstraintTypeEdited +=
                    OnLocalExternalMaterialConstraintTypeEdited;
                FormulaMultiblendExternalConstraintsViewModel.ExternalConstraintsController
                        .FormulaExternalConstraintValueEdited +=
                    OnLocalExternalMaterialConstraintValueEdited;
                FormulaMultiblendExternalConstraintsViewModel.ExternalConstraintsController
                        .ExternalMaterialSwingActiveValueEdited +=
                    OnExternalMaterialSwingActiveValueEdited;
                // This tab's Activated and Deactivated events use the consolidated materials tab
                // handlers, so both tabs run the same activation code.
                FormulaMultiblendExternalConstraintsViewModel.Activated +=
                    OnConsolidatedMaterialsTabActivated;
                FormulaMultiblendExternalConstraintsViewModel.Deactivated +=
                    OnConsolidatedMaterialsTabDeactivated;
                AddEditViewModelParts([FormulaMultiblendExternalConstraintsViewModel]);
            }
            else if (!IsExtraConstraintsVisible && FormulaMultiblendExternalConstraintsViewModel != null)
            {
                // All six detaches, including the two tab activation ones, sit inside this
                // controller check.
                if (FormulaMultiblendExternalConstraintsViewModel?.ExternalConstraintsController != null)
                {
                    FormulaMultiblendExternalConstraintsViewModel
                        .ExternalConstraintsController.GlobalExternalSumConstraintValueEdited -=
                        OnGlobalExternalSumConstraintValueEdited;
                    FormulaMultiblendExternalConstraintsViewModel
                        .ExternalConstraintsController.FormulaExternalConstraintTypeEdited -=
                        OnLocalExternalMaterialConstraintTypeEdited;
                    FormulaMultiblendExternalConstraintsViewModel
                        .ExternalConstraintsController.FormulaExternalConstraintValueEdited -=
                        OnLocalExternalMaterialConstraintValueEdited;
                    FormulaMultiblendExternalConstraintsViewModel
                        .ExternalConstraintsController.ExternalMaterialSwingActiveValueEdited -=
                        OnExternalMaterialSwingActiveValueEdited;
                    FormulaMultiblendExternalConstraintsViewModel.Activated -=
                        OnConsolidatedMaterialsTabActivated;
                    FormulaMultiblendExternalConstraintsViewModel.Deactivated -=
                        OnConsolidatedMaterialsTabDeactivated;
                }

                RemoveEditViewModelParts([FormulaMultiblendExternalConstraintsViewModel]);
                // Clearing the reference lets a later visible call rebuild the section and its
                // subscriptions.
                FormulaMultiblendExternalConstraintsViewModel = null;
            }

            // Nutrients section: the flags for its constructor are worked out from the swing
            // setting and the project template first.
            if (IsNutrientsVisible && FormulaMultiblendNutrientsViewModel == null)
            {
                // Swing constraints apply only when Wds.SwingEnabled() is true and
                // ApplySwingConstraints accepts the template's setting name. Because of &&, the
                // setting is not consulted when SwingEnabled is false. Example: SwingEnabled false
                // makes both applySwingConstraints and showSwing false.
                var applySwingConstraints = Wds.SwingEnabled()
                                            && NorrorelEnums.BestmixApplySwingConstraintsSetting.ApplySwingConstraints(
                                                _viewModelHelper.ProjectTemplate.ApplySwingConstraintsSettingName);
                // The swing column shows exactly when swing constraints apply. The constructor
                // gets two separate arguments that carry the same value.
                var showSwing = applySwingConstraints;
                // CompareWithPreviousSolution is nullable, and null counts as false, so the
                // last-formula delta column stays hidden.
                var showLastFormulaDeltaColumn =
                    _viewModelHelper.ProjectTemplate.CompareWithPreviousSolution ?? false;
                // CompareAnalysis is passed straight through as the flag for the compare analysis
                // columns.
                var showCompareAnalysisColumns = _viewModelHelper.ProjectTemplate.CompareAnalysis;
                // Argument order matters: delta column, compare analysis, apply swing and show
                // swing, then the two HasFunction flags.
                FormulaMultiblendNutrientsViewModel =
                    new RecipeMultiblendNutrientsViewModel(_viewModelHelper, FormulaMultiblendExtraInformationViewModel, showLastFormulaDeltaColumn, showCompareAnalysisColumns, applySwingConstraints, showSwing, HasFunctionOptionRootOptimization, HasFunctionColumnRootMinMax);
                // These are the same three nutrient handlers the formula detail controller uses,
                // so nutrient edits from either section follow one path.
                FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientSelectionTableSelected +=
                    OnNutrientSelectionTableSelected;
                FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientConstraintValueEdited +=
                    OnNutrientConstraintValueEdited;
                FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientSwingActiveValueEdited +=
                    OnNutrientSwingAciveValueEdited;
                AddEditViewModelParts([FormulaMultiblendNutrientsViewModel]);
            }
            else if (!IsNutrientsVisible && FormulaMultiblendNutrientsViewModel != null)
            {
                // Handlers are detached under the controller null check, then the part is
                // unregistered and the reference cleared.
                if (FormulaMultiblendNutrientsViewModel?.NutrientsController != null)
                {
                    FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientSelectionTableSelected -=
                        OnNutrientSelectionTableSelected;
                    FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientConstraintValueEdited -=
                        OnNutrientConstraintValueEdited;
                    FormulaMultiblendNutrientsViewModel.NutrientsController.NutrientSwingActiveValueEdited -=
                        OnNutrientSwingAciveValueEdited;
                }

                RemoveEditViewModelParts([FormulaMultiblendNutrientsViewModel]);
                FormulaMultiblendNutrientsViewModel = null;
            }
            
            // The parameters overview section has no event wiring, only registration and removal.
            if (IsParametersOverviewVisible && FormulaMultiblendParametersOverviewViewModel == null)
            {
                FormulaMultiblendParametersOverviewViewModel =
                    new RecipeMultiblendParametersOverviewViewModel(_viewModelHelper);
                AddEditViewModelParts([FormulaMultiblendParametersOverviewViewModel]);
            }
            else if (!IsParametersOverviewVisible && FormulaMultiblendParametersOverviewViewModel != null)
            {
                RemoveEditViewModelParts([FormulaMultiblendParametersOverviewViewModel]);
                FormulaMultiblendParametersOverviewViewModel = null;
            }
        }

        #endregion
    }
}
