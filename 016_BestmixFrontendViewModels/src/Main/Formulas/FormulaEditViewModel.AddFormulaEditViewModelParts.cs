/*
 * Keeps the formula editor's child view models in step with its visibility flags. One method walks
 * a fixed sequence of sections. When a section's flag is set and its field is empty, it creates
 * the child through a factory method and registers it with AddEditViewModelParts. When the flag is
 * cleared and a child exists, it unregisters the child and clears the field. Each field therefore
 * also records whether its part is registered, so the method can run again after flags change and
 * only the differences are applied. The composition child also has its MaterialCompositionChanged
 * event wired to OnMaterialCompositionChanged while it is registered.
 */
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;
using DevExpress.Mvvm.Native;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula> :
    EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel,
    IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    /// <summary>
    /// Matches the registered parts to the current Is...Visible properties. It is virtual, so a
    /// derived editor can change the set. The null checks keep repeated calls from registering a
    /// part twice: a second call with unchanged flags creates, adds and removes nothing. For
    /// example, with IsParametersVisible true the first call creates and adds the parameter part.
    /// After the flag turns false, a second call removes it and nulls the field. A third call with
    /// the flag still false finds the field null and does nothing.
    /// </summary>
    protected virtual void AddFormulaEditViewModelParts()
    {
        // The general part has no visibility flag. It is created on the first call, and nothing in
        // this method removes it or nulls its field.
        if (FormulaGeneralViewModel == null)
        {
            FormulaGeneralViewModel = GetFormulaGeneralViewModel();

            // Each call passes a single-element collection, so every section registers or
            // unregisters only its own child.
            AddEditViewModelParts([FormulaGeneralViewModel]);
        }

        if (IsParametersVisible)
        {
            if (FormulaParameterViewModel == null)
            {
                FormulaParameterViewModel = GetFormulaParameterViewModel();

                AddEditViewModelParts([FormulaParameterViewModel]);
            }
        }
        else
        {
            // Only a part that exists can be removed, so a cleared flag on a first call, with the
            // field still null, is a no-op.
            if (FormulaParameterViewModel != null)
            {
                RemoveEditViewModelParts([FormulaParameterViewModel]);

                // The field is cleared only after unregistering, so the instance removed is the
                // one that was added. The null also makes a later call with the flag set again
                // build a fresh instance instead of reusing the old one.
                FormulaParameterViewModel = null;
            }
        }

        if (IsCompositionVisible)
        {
            if (FormulaCompositionViewModel == null)
            {
                // The editor passes itself, as it implements
                // IFormulaCompositionViewModelConductor<TFormula>. The composition child thus
                // receives a reference back to this conductor, unlike the other factories, which
                // take no arguments.
                FormulaCompositionViewModel = GetFormulaCompositionViewModel(this);
                // The handler is attached only when the child is created, which the null check
                // limits to once per instance, so it is never attached twice to the same child.
                FormulaCompositionViewModel.MaterialCompositionChanged += OnMaterialCompositionChanged;
                AddEditViewModelParts([FormulaCompositionViewModel]);
            }
        }
        else
        {
            if (FormulaCompositionViewModel != null)
            {
                RemoveEditViewModelParts([FormulaCompositionViewModel]);
                // The handler is detached before the field is cleared, because afterwards no
                // reference would remain to unsubscribe with. Without this step, the discarded
                // child's event would still hold a delegate to this editor and could go on
                // invoking OnMaterialCompositionChanged.
                FormulaCompositionViewModel.MaterialCompositionChanged -= OnMaterialCompositionChanged;
                FormulaCompositionViewModel = null;
            }
        }

        // Unlike the composition section, this section and all that follow attach no event
        // handlers, so removal needs only the unregister call and the null assignment.
        if (IsConsolidatedVisible)
        {
            if (FormulaConsolidatedCompositionViewModel == null)
            {
                FormulaConsolidatedCompositionViewModel = GetFormulaConsolidatedCompositionViewModel();

                AddEditViewModelParts([FormulaConsolidatedCompositionViewModel]);
            }
        }
        else
        {
            if (FormulaConsolidatedCompositionViewModel != null)
            {
                RemoveEditViewModelParts([FormulaConsolidatedCompositionViewModel]);

                FormulaConsolidatedCompositionViewModel = null;
            }
        }

        // Internal constraints and consolidated internal constraints are governed by separate
        // flags, so either part can be registered without the other.
        if (IsInternalConstraintsVisible)
        {
            if (FormulaInternalConstraintsViewModel == null)
            {
                FormulaInternalConstraintsViewModel = GetFormulaInternalConstraintsViewModel();

                AddEditViewModelParts([FormulaInternalConstraintsViewModel]);
            }
        }
        else
        {
            if (FormulaInternalConstraintsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaInternalConstraintsViewModel]);

                FormulaInternalConstraintsViewModel = null;
            }
        }

        if (IsConsolidatedInternalConstraintsVisible)
        {
            if (FormulaConsolidatedInternalConstraintsViewModel == null)
            {
                FormulaConsolidatedInternalConstraintsViewModel = GetFormulaConsolidatedInternalConstraintsViewModel();

                AddEditViewModelParts([FormulaConsolidatedInternalConstraintsViewModel]);
            }
        }
        else
        {
            if (FormulaConsolidatedInternalConstraintsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaConsolidatedInternalConstraintsViewModel]);

                FormulaConsolidatedInternalConstraintsViewModel = null;
            }
        }

        // External constraints follow the same add-once, remove-and-clear rule, independent of the
        // internal constraint sections above.
        if (IsExternalConstraintsVisible)
        {
            if (FormulaExternalConstraintsViewModel == null)
            {
                FormulaExternalConstraintsViewModel = GetFormulaExternalConstraintsViewModel();

                AddEditViewModelParts([FormulaExternalConstraintsViewModel]);
            }
        }
        else
        {
            if (FormulaExternalConstraintsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaExternalConstraintsViewModel]);

                FormulaExternalConstraintsViewModel = null;
            }
        }

        if (IsSwingVisible)
        {
            if (FormulaSwingViewModel == null)
            {
                FormulaSwingViewModel = GetFormulaSwingViewModel();

                AddEditViewModelParts([FormulaSwingViewModel]);
            }
        }
        else
        {
            if (FormulaSwingViewModel != null)
            {
                RemoveEditViewModelParts([FormulaSwingViewModel]);

                FormulaSwingViewModel = null;
            }
        }

        if (IsCostConstraintsVisible)
        {
            if (FormulaCostConstraintsViewModel == null)
            {
                FormulaCostConstraintsViewModel = GetFormulaCostConstraintsViewModel();

                AddEditViewModelParts([FormulaCostConstraintsViewModel]);
            }
        }
        else
        {
            if (FormulaCostConstraintsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaCostConstraintsViewModel]);

                FormulaCostConstraintsViewModel = null;
            }
        }

        // No section's condition reads another section's field, so each flag decides only its own
        // part, whatever the order of the sections.
        if (IsNutrientDeviationVisible)
        {
            if (FormulaNutrientDeviationViewModel == null)
            {
                FormulaNutrientDeviationViewModel = GetFormulaNutrientDeviationViewModel();

                AddEditViewModelParts([FormulaNutrientDeviationViewModel]);
            }
        }
        else
        {
            if (FormulaNutrientDeviationViewModel != null)
            {
                RemoveEditViewModelParts([FormulaNutrientDeviationViewModel]);

                FormulaNutrientDeviationViewModel = null;
            }
        }

        if (IsGhsVisible)
        {
            if (FormulaGhsViewModel == null)
            {
                FormulaGhsViewModel = GetFormulaGhsViewModel();

                AddEditViewModelParts([FormulaGhsViewModel]);
            }
        }
        else
        {
            if (FormulaGhsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaGhsViewModel]);

                FormulaGhsViewModel = null;
            }
        }

        if (IsGeneralConstraintsVisible)
        {
            if (FormulaGeneralConstraintsViewModel == null)
            {
                FormulaGeneralConstraintsViewModel = GetFormulaGeneralConstraintsViewModel();

                AddEditViewModelParts([FormulaGeneralConstraintsViewModel]);
            }
        }
        else
        {
            if (FormulaGeneralConstraintsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaGeneralConstraintsViewModel]);

                FormulaGeneralConstraintsViewModel = null;
            }
        }

        if (IsServingsVisible)
        {
            if (FormulaServingsViewModel == null)
            {
                FormulaServingsViewModel = GetFormulaServingsViewModel();

                AddEditViewModelParts([FormulaServingsViewModel]);
            }
        }
        else
        {
            if (FormulaServingsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaServingsViewModel]);

                FormulaServingsViewModel = null;
            }
        }

        // As everywhere here, a flag set while the field already holds a child leaves that child
        // and its registration untouched, even if other state has changed.
        if (IsAllergensVisible)
        {
            if (FormulaAllergensViewModel == null)
            {
                FormulaAllergensViewModel = GetFormulaAllergensViewModel();

                AddEditViewModelParts([FormulaAllergensViewModel]);
            }
        }
        else
        {
            if (FormulaAllergensViewModel != null)
            {
                RemoveEditViewModelParts([FormulaAllergensViewModel]);

                FormulaAllergensViewModel = null;
            }
        }

        if (IsClaimsVisible)
        {
            if (FormulaClaimsViewModel == null)
            {
                FormulaClaimsViewModel = GetFormulaClaimsViewModel();

                AddEditViewModelParts([FormulaClaimsViewModel]);
            }
        }
        else
        {
            if (FormulaClaimsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaClaimsViewModel]);

                FormulaClaimsViewModel = null;
            }
        }

        if (IsProductMastersVisible)
        {
            if (FormulaProductMastersViewModel == null)
            {
                FormulaProductMastersViewModel = GetFormulaProductMastersViewModel();

                AddEditViewModelParts([FormulaProductMastersViewModel]);
            }
        }
        else
        {
            if (FormulaProductMastersViewModel != null)
            {
                RemoveEditViewModelParts([FormulaProductMastersViewModel]);

                FormulaProductMastersViewModel = null;
            }
        }

        if (IsDeclarationVisible)
        {
            if (FormulaDeclarationViewModel == null)
            {
                FormulaDeclarationViewModel = GetFormulaDeclarationViewModel();

                AddEditViewModelParts([FormulaDeclarationViewModel]);
            }
        }
        else
        {
            if (FormulaDeclarationViewModel != null)
            {
                RemoveEditViewModelParts([FormulaDeclarationViewModel]);

                FormulaDeclarationViewModel = null;
            }
        }

        if (IsPackagingSetsVisible)
        {
            if (FormulaPackagingSetsViewModel == null)
            {
                FormulaPackagingSetsViewModel = GetFormulaPackagingSetsViewModel();

                AddEditViewModelParts([FormulaPackagingSetsViewModel]);
            }
        }
        else
        {
            if (FormulaPackagingSetsViewModel != null)
            {
                RemoveEditViewModelParts([FormulaPackagingSetsViewModel]);

                FormulaPackagingSetsViewModel = null;
            }
        }

        if (IsLoadingSheetVisible)
        {
            if (FormulaLoadingSheetViewModel == null)
            {
                FormulaLoadingSheetViewModel = GetFormulaLoadingSheetViewModel();

                AddEditViewModelParts([FormulaLoadingSheetViewModel]);
            }
        }
        else
        {
            if (FormulaLoadingSheetViewModel != null)
            {
                RemoveEditViewModelParts([FormulaLoadingSheetViewModel]);

                FormulaLoadingSheetViewModel = null;
            }
        }

        if (IsFeedingSheetVisible)
        {
            if (FormulaFeedingSheetViewModel == null)
            {
                FormulaFeedingSheetViewModel = GetFormulaFeedingSheetViewModel();

                AddEditViewModelParts([FormulaFeedingSheetViewModel]);
            }
        }
        else
        {
            if (FormulaFeedingSheetViewModel != null)
            {
                RemoveEditViewModelParts([FormulaFeedingSheetViewModel]);

                FormulaFeedingSheetViewModel = null;
            }
        }

        // The flag and field names differ here: IsProductCommunicationStatusVisible controls
        // FormulaCommunicationStatusViewModel.
        if (IsProductCommunicationStatusVisible)
        {
            if (FormulaCommunicationStatusViewModel == null)
            {
                FormulaCommunicationStatusViewModel = GetFormulaCommunicationStatusViewModel();

                AddEditViewModelParts([FormulaCommunicationStatusViewModel]);
            }
        }
        else
        {
            if (FormulaCommunicationStatusViewModel != null)
            {
                RemoveEditViewModelParts([FormulaCommunicationStatusViewModel]);

                FormulaCommunicationStatusViewModel = null;
            }
        }

        // The approval-status part is created only when both the visibility flag and
        // _appSettings.UseApprovalRoles are true. For example, a true flag with UseApprovalRoles
        // false falls to the else branch, and no part is created.
        if (IsApprovalStatusVisible && _appSettings.UseApprovalRoles)
        {
            if (ProductApprovalStatusViewModel == null)
            {
                ProductApprovalStatusViewModel = GetProductApprovalStatusViewModel();

                AddEditViewModelParts([ProductApprovalStatusViewModel]);
            }
        }
        else
        {
            // Removal also requires UseApprovalRoles. With that setting false, an existing
            // approval-status part stays registered and keeps its field value even when
            // IsApprovalStatusVisible is false. With the setting true, clearing the flag removes
            // the part, as in the other sections.
            if (ProductApprovalStatusViewModel != null  && _appSettings.UseApprovalRoles)
            {
                RemoveEditViewModelParts([ProductApprovalStatusViewModel]);

                ProductApprovalStatusViewModel = null;
            }
        }

        // MeasuresViewModel lacks the Formula prefix but follows the same create-or-remove rule,
        // driven by IsMeasuresVisible alone.
        if (IsMeasuresVisible)
        {
            if (MeasuresViewModel == null)
            {
                MeasuresViewModel = GetMeasuresViewModel();

                AddEditViewModelParts([MeasuresViewModel]);
            }
        }
        else
        {
            if (MeasuresViewModel != null)
            {
                RemoveEditViewModelParts([MeasuresViewModel]);

                MeasuresViewModel = null;
            }
        }

        // Library values and link values are separate parts with separate flags, so showing one
        // does not register the other.
        if (IsLibraryVisible)
        {
            if (FormulaLibraryValuesViewModel == null)
            {
                FormulaLibraryValuesViewModel = GetFormulaLibraryValuesViewModel();

                AddEditViewModelParts([FormulaLibraryValuesViewModel]);
            }
        }
        else
        {
            if (FormulaLibraryValuesViewModel != null)
            {
                RemoveEditViewModelParts([FormulaLibraryValuesViewModel]);

                FormulaLibraryValuesViewModel = null;
            }
        }

        // This is the last section to be processed. An exception thrown by any earlier factory or
        // by AddEditViewModelParts ends the method and leaves all later sections unchanged for
        // that call.
        if (IsLinksVisible)
        {
            if (FormulaLinkValuesViewModel == null)
            {
                FormulaLinkValuesViewModel = GetFormulaLinkValuesViewModel();

                AddEditViewModelParts([FormulaLinkValuesViewModel]);
            }
        }
        else
        {
            // Here too the field is nulled only after removal, so the next call with
            // IsLinksVisible true creates and registers a new link values part.
            if (FormulaLinkValuesViewModel != null)
            {
                RemoveEditViewModelParts([FormulaLinkValuesViewModel]);

                FormulaLinkValuesViewModel = null;
            }
        }
    }
}
