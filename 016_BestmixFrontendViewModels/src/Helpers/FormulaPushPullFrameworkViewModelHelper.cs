/*
 * Static helpers that manage push-pull framework values in formula view models. They build a
 * settings form over a framework's push-pull settings, and they confirm or roll back the clearing
 * of a cell whose framework value was overwritten. They also look up the framework constraint or
 * parameter a cleared cell falls back to, and they launch a queued multi-push job. The clearing
 * and lookup methods share one test (override applicable, new cell value null, overwritten flag
 * set) and are called in that order: a Handle method confirms or rolls back first, then a
 * GetFrameworkConstraintData method fetches the framework value and the reset flag.
 * SetParameterValue chains applicability, clearing, lookup and the shared function call for
 * parameters, while StartMultiPushJob enqueues a backend function, reacts to its completion
 * notification and calls the unlock callback when the job ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Queue;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Has no fields, so calls share nothing beyond the view models, rows and cache helpers passed
    /// in.
    /// </summary>
    public static class FormulaPushPullFrameworkViewModelHelper
    {
        /// <summary>
        /// Fields appear in the order they are added, and indentation values of 25 and 50 nest the
        /// overwrite choices under their section labels. disableFields sets read-only on each
        /// checkbox, on the overwrite lookup and on the first label; the two section labels get no
        /// read-only setting. selectedItemChanged is wired only to the overwrite lookup, and
        /// infoDialogOwner is used only by that lookup's information dialog.
        /// </summary>
        public static NorrorelFormContext<PushPullFramework> CreateSettingsFormContext(Func<string, Task> selectedItemChanged, ViewModelBase infoDialogOwner, bool disableFields = false)
        {
            NorrorelFormContext<PushPullFramework> formContext = new();

            formContext.AddFieldCheckBox(BestmixToken.Field_CascadePush, x => x.FormulaPushPullSettings.CascadePush)
                .WithIsReadOnly(disableFields);

            // Every overwrite type is offered and the choice is bound to the string property
            // OverwriteTypeName. selectedItemChanged, which takes a string, is the only change
            // callback in this form.
            List<BestmixPushPullOverwriteType> overwriteValues = BestmixPushPullOverwriteType.GetAll();
            formContext.AddFieldEnumLookup(
                    BestmixToken.Field_Overwrite,
                    x => x.FormulaPushPullSettings.OverwriteTypeName,
                    overwriteValues,
                    selectedItemChanged,
                    DisplayWidth.HalfWidth)
                .WithIsReadOnly(disableFields)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.PushPullFramework,
                    BestmixToken.UiLabel_OverwriteFrameworkValues, BestmixToken.UiLabel_OverwriteFrameworkValuesText, infoDialogOwner));

            // Sits at the outer level with no indentation, unlike the value choices that follow
            // under the Field_SelectValuesToOverwrite label.
            formContext.AddFieldCheckBox(
                    BestmixToken.Field_OverwriteLocalValues,
                    x => x.FormulaPushPullSettings.OverwriteLocalValues)
                .WithIsReadOnly(disableFields);

            formContext.AddFieldLabel(BestmixToken.Field_SelectValuesToOverwrite)
                .WithIsReadOnly(disableFields);

            formContext.AddFieldCheckBox(BestmixToken.Field_AddMissingMaterials, x => x.FormulaPushPullSettings.AddMissingMaterials)
                .WithIndentation(25)
                .WithIsReadOnly(disableFields);

            // This label gets no read-only setting; at indentation 25 it lines up with
            // AddMissingMaterials, and the checkboxes at 50 below it belong to it.
            formContext.AddFieldLabel(BestmixToken.Field_CompositionConstraints)
                .WithIndentation(25);
            formContext.AddFieldCheckBox(BestmixToken.Field_MinMax, x => x.FormulaPushPullSettings.SetCompositionMinMax)
                .WithIndentation(50)
                .WithIsReadOnly(disableFields);
            formContext.AddFieldCheckBox(BestmixToken.Field_LowerUpperLimit, x => x.FormulaPushPullSettings.SetCompositionLimits)
                .WithIndentation(50)
                .WithIsReadOnly(disableFields);

            formContext.AddFieldLabel(BestmixToken.UILabel_NutrientConstraints)
                .WithIndentation(25);
            // Reuses the Field_MinMax token from the composition section, so the label text
            // repeats while the bound property is the analysis one.
            formContext.AddFieldCheckBox(BestmixToken.Field_MinMax, x => x.FormulaPushPullSettings.SetAnalysisMinMax)
                .WithIndentation(50)
                .WithIsReadOnly(disableFields);
            formContext.AddFieldCheckBox(BestmixToken.Field_LowerUpperLimit, x => x.FormulaPushPullSettings.SetAnalysisLimits)
                .WithIndentation(50)
                .WithIsReadOnly(disableFields);
            formContext.AddFieldCheckBox(BestmixToken.Field_MinMaxGuaranteed, x => x.FormulaPushPullSettings.SetAnalysisMinMaxGuaranteed)
                .WithIndentation(50)
                .WithIsReadOnly(disableFields);

            // Back at indentation 25 with no sub-label, so it reads as a sibling of the two
            // constraint sections.
            formContext.AddFieldCheckBox(BestmixToken.Field_Parameters, x => x.FormulaPushPullSettings.SetParameters)
                .WithIndentation(25)
                .WithIsReadOnly(disableFields);

            return formContext;
        }


        /// <summary>
        /// Returns true when the edit may go on and false when it was rolled back. A row counts as
        /// a clearing only when the override applies, its new cell value is null and its framework
        /// value was overwritten; with no such row, no dialog opens. Otherwise one Yes/No box
        /// covers the whole collection. On No, every row in the collection, matched or not, gets
        /// its old cell value written back to the Visual property named by fieldName.
        /// </summary>
        public static bool HandlePushPullValueClearing(ViewModelBase viewModel, string fieldName,
            IReadOnlyCollection<(RowCellValue rowCellValue, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit minMaxLowerUpperLimitRow, bool isFrameworkValueOverwritten, bool isPushPullFrameworkOverrideApplicable)> rowCellValues)
        {
            // No changes have been made
            if (rowCellValues
                    .Where(x => x.isPushPullFrameworkOverrideApplicable && x.rowCellValue.CellValue == null && x.isFrameworkValueOverwritten)
                    .ToList()
                    .Count == 0)
            {
                // Example: one row with a value of 5 and another that is null but not overwritten
                // match nothing, so true comes back without asking.
                return true;
            }

            // At least one row has changes to revert

            bool? dialogResult = viewModel.DialogProvider.ShowMessageBox(
                viewModel,
                BestmixToken.MsgBox_PushPullFrameworkDeleteLocalConstraints,
                BestmixToken.MsgBox_PushPullFrameworkValues,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question);

            // Only an explicit No rolls back; a null result falls through to true exactly like
            // Yes.
            if (dialogResult == false)
            {
                foreach ((RowCellValue rowCellValue, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit minMaxLowerUpperLimitRow, _, _) in rowCellValues)
                {
                    // fieldName is compared with plain member names such as "VisualMinimum"; any
                    // other name leaves the row untouched while the method still returns false.
                    switch (fieldName)
                    {
                        case nameof(minMaxLowerUpperLimitRow.VisualMinimum):
                            // The as cast turns an old value that is not a double into null
                            // instead of throwing.
                            minMaxLowerUpperLimitRow.VisualMinimum = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(minMaxLowerUpperLimitRow.VisualMaximum):
                            minMaxLowerUpperLimitRow.VisualMaximum = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(minMaxLowerUpperLimitRow.VisualLowerLimit):
                            minMaxLowerUpperLimitRow.VisualLowerLimit = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(minMaxLowerUpperLimitRow.VisualUpperLimit):
                            minMaxLowerUpperLimitRow.VisualUpperLimit = rowCellValue.OldCellValue as double?;
                            break;
                    }
                }

                // Tells the caller the clear was undone, so it can stop before applying the edit.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as HandlePushPullValueClearing for nutrient rows, with fieldName as the last
        /// argument and two extra Visual fields, the guaranteed minimum and maximum, that can be
        /// rolled back.
        /// </summary>
        public static bool HandlePushPullValueClearingForAnalysis(ViewModelBase viewModel,
            IReadOnlyCollection<(RowCellValue rowCellValue, IHasPushPullFrameworkVisualNutrientConstraint nutrientConstraintRow, bool isFrameworkValueOverwritten, bool isPushPullFrameworkOverrideApplicable)> rowCellValues, string fieldName)
        {
            // No changes have been made
            if (rowCellValues
                    .Where(x => x.isPushPullFrameworkOverrideApplicable && x.rowCellValue.CellValue == null && x.isFrameworkValueOverwritten)
                    .ToList()
                    .Count == 0)
            {
                return true;
            }

            // At least one row has changes to revert

            bool? dialogResult = viewModel.DialogProvider.ShowMessageBox(
                viewModel,
                BestmixToken.MsgBox_PushPullFrameworkDeleteLocalConstraints,
                BestmixToken.MsgBox_PushPullFrameworkValues,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question);

            if (dialogResult == false)
            {
                foreach ((RowCellValue rowCellValue, IHasPushPullFrameworkVisualNutrientConstraint nutrientConstraintRow, _, _) in rowCellValues)
                {
                    switch (fieldName)
                    {
                        case nameof(nutrientConstraintRow.VisualMinimum):
                            nutrientConstraintRow.VisualMinimum = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(nutrientConstraintRow.VisualMaximum):
                            nutrientConstraintRow.VisualMaximum = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(nutrientConstraintRow.VisualLowerLimit):
                            nutrientConstraintRow.VisualLowerLimit = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(nutrientConstraintRow.VisualUpperLimit):
                            nutrientConstraintRow.VisualUpperLimit = rowCellValue.OldCellValue as double?;
                            break;
                        // The guaranteed fields are handled only in this nutrient variant; the
                        // other clearing methods have no case for them.
                        case nameof(nutrientConstraintRow.VisualMinimumGuaranteed):
                            nutrientConstraintRow.VisualMinimumGuaranteed = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(nutrientConstraintRow.VisualMaximumGuaranteed):
                            nutrientConstraintRow.VisualMaximumGuaranteed = rowCellValue.OldCellValue as double?;
                            break;
                    }
                }

                return false;
            }

            return true;
        }


        /// <summary>
        /// Wraps one cell in a one-element collection so the single-cell and multi-row calls share
        /// the same check, dialog and rollback.
        /// </summary>
        public static bool HandlePushPullValueClearingForExternalConstraints(ViewModelBase viewModel,
            RowCellValue rowCellValue, bool isFrameworkValueOverwritten, bool isPushPullFrameworkOverrideApplicable, string fieldName, bool batchProcessingContext = false)
                => HandlePushPullValueClearingForExternalConstraints(viewModel, [(rowCellValue, isFrameworkValueOverwritten, isPushPullFrameworkOverrideApplicable)], fieldName, batchProcessingContext);

        /// <summary>
        /// Same flow for external constraint rows, where the row object comes from
        /// rowCellValue.CurrentRow rather than being passed in. batchProcessingContext picks how
        /// that row is read: a batch-processing row yields its ExternalMaterialConstraint,
        /// otherwise the row itself is the constraint.
        /// </summary>
        public static bool HandlePushPullValueClearingForExternalConstraints(
            ViewModelBase viewModel,
            IReadOnlyCollection<(RowCellValue rowCellValue, bool isFrameworkValueOverwritten, bool isPushPullFrameworkOverrideApplicable)> rowCellValues, string fieldName, bool batchProcessingContext = false)
        {
            // Validate rows
            foreach ((RowCellValue rowCellValue, _, _) in rowCellValues)
            {
                // Every row is checked before anything else, so an unexpected row type throws
                // before a dialog opens, even for rows that would not count as cleared.
                if (rowCellValue.CurrentRow is not (ExternalMaterialConstraint or BatchProcessingChangeExternalConstraintsRow))
                {
                    throw new NorrorelException(NorrorelExceptionCode.NoCode, "Incorrect row type passed to method");
                }
            }

            // No changes have been made
            if (rowCellValues
                    .Where(x => x.isPushPullFrameworkOverrideApplicable && x.rowCellValue.CellValue == null && x.isFrameworkValueOverwritten)
                    .ToList()
                    .Count == 0)
            {
                return true;
            }

            // At least one row has changes to revert

            bool? dialogResult = viewModel.DialogProvider.ShowMessageBox(
                viewModel,
                BestmixToken.MsgBox_PushPullFrameworkDeleteLocalConstraints,
                BestmixToken.MsgBox_PushPullFrameworkValues,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question);

            if (dialogResult == false)
            {
                foreach ((RowCellValue rowCellValue, _, _) in rowCellValues)
                {
                    // batchProcessingContext must match the row type actually held: true for a
                    // plain ExternalMaterialConstraint row or false for a batch row makes this
                    // cast throw InvalidCastException, and only after the user has answered No.
                    var externalConstraint = batchProcessingContext ? ((BatchProcessingChangeExternalConstraintsRow)rowCellValue.CurrentRow).ExternalMaterialConstraint : (ExternalMaterialConstraint)rowCellValue.CurrentRow;
                    switch (fieldName)
                    {
                        case nameof(externalConstraint.VisualMinimum):
                            externalConstraint.VisualMinimum = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(externalConstraint.VisualMaximum):
                            externalConstraint.VisualMaximum = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(externalConstraint.VisualLowerLimit):
                            externalConstraint.VisualLowerLimit = rowCellValue.OldCellValue as double?;
                            break;
                        case nameof(externalConstraint.VisualUpperLimit):
                            externalConstraint.VisualUpperLimit = rowCellValue.OldCellValue as double?;
                            break;
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Wraps one parameter cell in a one-element collection for the private overload below.
        /// </summary>
        public static bool HandlePushPullValueClearingForParameters(ViewModelBase viewModel,
            object? cellValue, object? oldCellValue, IHasPushPullFrameworkParameterValue parameterValue, bool isPushPullFrameworkOverrideApplicable, ParameterType parameterType)
            => HandlePushPullValueClearingForParameters(viewModel, [(cellValue, oldCellValue, parameterValue, isPushPullFrameworkOverrideApplicable, parameterType)]);

        /// <summary>
        /// Unlike the constraint variants, the overwritten flag is read from
        /// parameterValue.IsFrameworkValueOverwritten, and the property to restore is chosen by
        /// ParameterType rather than by a field name. Restored values stay object? with no cast to
        /// double.
        /// </summary>
        private static bool HandlePushPullValueClearingForParameters(ViewModelBase viewModel,
            IReadOnlyCollection<(object? cellValue, object? oldCellValue, IHasPushPullFrameworkParameterValue parameterValue, bool isPushPullFrameworkOverrideApplicable, ParameterType parameterType)> values)
        {
            // No changes have been made
            if (values
                    .Where(x => x.isPushPullFrameworkOverrideApplicable && x.cellValue == null && x.parameterValue.IsFrameworkValueOverwritten)
                    .ToList()
                    .Count == 0)
            {
                return true;
            }

            // At least one row has changes to revert

            bool? dialogResult = viewModel.DialogProvider.ShowMessageBox(
                viewModel,
                BestmixToken.MsgBox_PushPullFrameworkDeleteLocalConstraints,
                BestmixToken.MsgBox_PushPullFrameworkValues,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question);

            if (dialogResult == false)
            {
                foreach ((_, object? oldCellValue, IHasPushPullFrameworkParameterValue parameterValue, _, ParameterType parameterType) in values)
                {
                    // Any other ParameterType restores nothing while the method still returns
                    // false.
                    switch (parameterType)
                    {
                        case ParameterType.VisualValue:
                            parameterValue.VisualValue = oldCellValue;
                            break;
                        case ParameterType.TargetValue:
                            parameterValue.TargetVisualValue = oldCellValue;
                            break;
                        case ParameterType.MinimumValue:
                            parameterValue.MinimumVisualValue = oldCellValue;
                            break;
                        case ParameterType.MaximumValue:
                            parameterValue.MaximumVisualValue = oldCellValue;
                            break;
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides what a cleared composition cell falls back to. If the override applies, the cell
        /// is null and the flag chosen by the restore mode is set, the framework constraint is
        /// fetched and resetOverwrite stays false. If the override applies in any other case,
        /// resetOverwrite is true and no constraint comes back. Example: applicable with cellValue
        /// 3.0 gives (null, true); not applicable gives (null, false).
        /// </summary>
        public static async Task<(MaterialConstraint? frameworkMaterialConstraint, bool resetOverwrite)> GetFrameworkConstraintDataForComposition(
            Formula formula,
            IHasPushPullFrameworkMaterialConstraintValue materialConstraint,
            FormulaPushPullFrameworkCacheHelper formulaPushPullFrameworkCacheHelper,
            bool isPushPullFrameworkOverrideApplicable,
            object? cellValue,
            FormulaPushPullRestoreMode restoreMode)
        {
            // These starting values are what comes back when the override does not apply.
            MaterialConstraint? frameworkMaterialConstraint = null;
            bool resetOverwrite = false;

            bool isFrameworkValueOverwritten;
            // The restore mode decides which overwrite flag to check. RestoreLimits maps to the limits flag
            // and MinMax to the min/max flag.
            switch (restoreMode)
            {
                // Each mode reads its own flag, so a set limits flag does not make a MinMax
                // clearing fetch anything.
                case FormulaPushPullRestoreMode.RestoreLimits:
                    isFrameworkValueOverwritten = materialConstraint.IsLimitsFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.MinMax:
                    isFrameworkValueOverwritten = materialConstraint.IsMinMaxFrameworkValueOverwritten;
                    break;
                // AdditionalMaterial never counts as overwritten, so it never fetches and, when
                // the override applies, always gives resetOverwrite true.
                case FormulaPushPullRestoreMode.AdditionalMaterial:
                    isFrameworkValueOverwritten = false;
                    break;
                // MinMaxGuaranteed also lands here and throws in this composition lookup.
                case FormulaPushPullRestoreMode.None:
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }

            // The same three-part test the clearing check uses, so the cell the user confirmed
            // clearing there is the one whose framework value is fetched here.
            if (isPushPullFrameworkOverrideApplicable && cellValue == null && isFrameworkValueOverwritten)
            {
                // The cast needs formula to be a Recipe and throws otherwise; it is reached only
                // on this fetch branch, so other formulas pass when nothing is fetched.
                var recipe = (Recipe)formula;
                frameworkMaterialConstraint = await formulaPushPullFrameworkCacheHelper.GetFrameworkMaterialConstraint(recipe, materialConstraint, restoreMode);
                resetOverwrite = false;
            }
            else if (isPushPullFrameworkOverrideApplicable)
            {
                // Covers a typed value, or a null cell whose flag for this mode was not set.
                resetOverwrite = true;
            }

            return (frameworkMaterialConstraint, resetOverwrite);
        }

        /// <summary>
        /// Nutrient counterpart of the composition lookup: it also accepts MinMaxGuaranteed and
        /// takes no formula, so the cache helper receives only the row and the mode.
        /// </summary>
        public static async Task<(NutrientConstraint? frameworkNutrientConstraint, bool resetOverwrite)> GetFrameworkConstraintDataForAnalysis(
            IHasPushPullFrameworkNutrientConstraintValue nutrientConstraint,
            FormulaPushPullFrameworkCacheHelper formulaPushPullFrameworkCacheHelper,
            bool isPushPullFrameworkOverrideApplicable,
            object? cellValue,
            FormulaPushPullRestoreMode restoreMode)
        {
            NutrientConstraint? frameworkNutrientConstraint = null;
            bool resetOverwrite = false;

            bool isFrameworkValueOverwritten;
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.RestoreLimits:
                    isFrameworkValueOverwritten = nutrientConstraint.IsLimitsFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.MinMax:
                    isFrameworkValueOverwritten = nutrientConstraint.IsMinMaxFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.MinMaxGuaranteed:
                    isFrameworkValueOverwritten = nutrientConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.AdditionalMaterial:
                    isFrameworkValueOverwritten = false;
                    break;
                case FormulaPushPullRestoreMode.None:
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }

            if (isPushPullFrameworkOverrideApplicable && cellValue == null && isFrameworkValueOverwritten)
            {
                frameworkNutrientConstraint = await formulaPushPullFrameworkCacheHelper.GetFrameworkNutrientConstraint(nutrientConstraint, restoreMode);
                resetOverwrite = false;
            }
            else if (isPushPullFrameworkOverrideApplicable)
            {
                resetOverwrite = true;
            }

            return (frameworkNutrientConstraint, resetOverwrite);
        }

        /// <summary>
        /// Same decision for consolidated composition rows; the row itself goes to the cache
        /// helper, and MinMaxGuaranteed throws as in the composition lookup.
        /// </summary>
        public static async Task<(ConsolidatedMaterialConstraint? frameworkConsolidatedMaterialConstraint, bool resetOverwrite)> GetFrameworkConstraintDataForConsolidatedComposition(
            IHasPushPullFrameworkMaterialConstraintValue row,
            FormulaPushPullFrameworkCacheHelper formulaPushPullFrameworkCacheHelper,
            bool isPushPullFrameworkOverrideApplicable,
            object? cellValue,
            FormulaPushPullRestoreMode restoreMode)
        {
            ConsolidatedMaterialConstraint? frameworkConsolidatedMaterialConstraint = null;
            bool resetOverwrite = false;

            bool isFrameworkValueOverwritten;
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.RestoreLimits:
                    isFrameworkValueOverwritten = row.IsLimitsFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.MinMax:
                    isFrameworkValueOverwritten = row.IsMinMaxFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.AdditionalMaterial:
                    isFrameworkValueOverwritten = false;
                    break;
                case FormulaPushPullRestoreMode.None:
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }

            if (isPushPullFrameworkOverrideApplicable && cellValue == null && isFrameworkValueOverwritten)
            {
                frameworkConsolidatedMaterialConstraint =
                    await formulaPushPullFrameworkCacheHelper.GetFrameworkConsolidatedMaterialConstraint(row, restoreMode);
                resetOverwrite = false;
            }
            else if (isPushPullFrameworkOverrideApplicable)
            {
                resetOverwrite = true;
            }

            return (frameworkConsolidatedMaterialConstraint, resetOverwrite);
        }

        /// <summary>
        /// Same decision for external constraint rows, again without a MinMaxGuaranteed case, so
        /// that mode throws.
        /// </summary>
        public static async Task<(Bestmix.Domain.Blobs.ExternalMaterialConstraint? frameworkExternalMaterialConstraint, bool resetOverwrite)> GetFrameworkConstraintDataForExternalConstraints(
            IHasPushPullFrameworkMaterialConstraintValue row,
            FormulaPushPullFrameworkCacheHelper formulaPushPullFrameworkCacheHelper,
            bool isPushPullFrameworkOverrideApplicable,
            object? cellValue,
            FormulaPushPullRestoreMode restoreMode)
        {
            Bestmix.Domain.Blobs.ExternalMaterialConstraint? frameworkExternalMaterialConstraint = null;
            bool resetOverwrite = false;

            bool isFrameworkValueOverwritten;
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.RestoreLimits:
                    isFrameworkValueOverwritten = row.IsLimitsFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.MinMax:
                    isFrameworkValueOverwritten = row.IsMinMaxFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.AdditionalMaterial:
                    isFrameworkValueOverwritten = false;
                    break;
                case FormulaPushPullRestoreMode.None:
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }

            if (isPushPullFrameworkOverrideApplicable && cellValue == null && isFrameworkValueOverwritten)
            {
                frameworkExternalMaterialConstraint =
                    await formulaPushPullFrameworkCacheHelper.GetFrameworkExternalMaterialConstraint(row, restoreMode);
                resetOverwrite = false;
            }
            else if (isPushPullFrameworkOverrideApplicable)
            {
                resetOverwrite = true;
            }

            return (frameworkExternalMaterialConstraint, resetOverwrite);
        }

        /// <summary>
        /// Parameters have a single overwritten flag, so no restore mode is taken; the result
        /// follows the same three cases as the constraint lookups.
        /// </summary>
        public static async Task<(ParameterValue? frameworkParameterValue, bool resetOverwrite)> GetFrameworkConstraintDataForParameters(
            IHasPushPullFrameworkParameterValue parameterValue,
            FormulaPushPullFrameworkCacheHelper formulaPushPullFrameworkCacheHelper,
            bool isPushPullFrameworkOverrideApplicable,
            object? cellValue)
        {
            ParameterValue? frameworkParameterValue = null;
            bool resetOverwrite = false;
            if (isPushPullFrameworkOverrideApplicable && cellValue == null && parameterValue.IsFrameworkValueOverwritten)
            {
                frameworkParameterValue = await formulaPushPullFrameworkCacheHelper.GetFrameworkParameterValue(parameterValue);
                resetOverwrite = false;
            }
            else if (isPushPullFrameworkOverrideApplicable)
            {
                resetOverwrite = true;
            }

            return (frameworkParameterValue, resetOverwrite);
        }

        /// <summary>
        /// Only RestoreLimits and MinMax are considered here. Every other mode returns false without
        /// throwing, including MinMaxGuaranteed and AdditionalMaterial. Rows that are not top level
        /// never get the override.
        /// </summary>
        public static bool IsPushPullFrameworkOverrideApplicable(IHasPushPullFrameworkValue iHasPushPullFrameworkValue, IDomainObject entity,
            FormulaPushPullRestoreMode restoreMode, bool isTopLevel = true)
        {
            // A null entity is not a Recipe, so the result is then false for every mode.
            var isRecipe = entity is Recipe;
            if (restoreMode == FormulaPushPullRestoreMode.RestoreLimits)
            {
                // The mode passed on equals restoreMode and is one the overload handles, so its
                // throwing default is never reached from here.
                return IsPushPullFrameworkOverrideApplicable(iHasPushPullFrameworkValue, isRecipe, FormulaPushPullRestoreMode.RestoreLimits) && isTopLevel;
            }
            if (restoreMode == FormulaPushPullRestoreMode.MinMax)
            {
                return IsPushPullFrameworkOverrideApplicable(iHasPushPullFrameworkValue, isRecipe, FormulaPushPullRestoreMode.MinMax) && isTopLevel;
            }

            return false;
        }

        /// <summary>
        /// Maps the restore mode to the command id that must be present; with no id of that kind
        /// the override does not apply. This overload has no MinMaxGuaranteed case, so that mode
        /// throws here, unlike in the nutrient overload below.
        /// </summary>
        public static bool IsPushPullFrameworkOverrideApplicable(IHasPushPullFrameworkValue iHasPushPullFrameworkValue, bool isRecipe, FormulaPushPullRestoreMode restoreMode)
        {
            bool hasCommand;
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.RestoreLimits:
                    hasCommand = iHasPushPullFrameworkValue.LimitsCommandId.HasValue;
                    break;
                case FormulaPushPullRestoreMode.MinMax:
                    hasCommand = iHasPushPullFrameworkValue.MinMaxCommandId.HasValue;
                    break;
                case FormulaPushPullRestoreMode.AdditionalMaterial:
                    {
                        hasCommand = false;
                    }
                    break;
                case FormulaPushPullRestoreMode.None:
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }

            return IsOverrideApplicable(isRecipe, hasCommand);
        }

        /// <summary>
        /// Nutrient overload that also reads MinMaxGuaranteedCommandId; the compiler picks it by
        /// the static type of the row argument.
        /// </summary>
        public static bool IsPushPullFrameworkOverrideApplicable(IHasPushPullFrameworkNutrientValue iHasPushPullFrameworkValue, bool isRecipe, FormulaPushPullRestoreMode restoreMode)
        {
            bool hasCommand;
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.RestoreLimits:
                    hasCommand = iHasPushPullFrameworkValue.LimitsCommandId.HasValue;
                    break;
                case FormulaPushPullRestoreMode.MinMax:
                    hasCommand = iHasPushPullFrameworkValue.MinMaxCommandId.HasValue;
                    break;
                case FormulaPushPullRestoreMode.MinMaxGuaranteed:
                    hasCommand = iHasPushPullFrameworkValue.MinMaxGuaranteedCommandId.HasValue;
                    break;
                case FormulaPushPullRestoreMode.AdditionalMaterial:
                    {
                        hasCommand = false;
                    }
                    break;
                case FormulaPushPullRestoreMode.None:
                default:
                    throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
            }
            return IsOverrideApplicable(isRecipe, hasCommand);
        }

        /// <summary>
        /// Parameters carry a single PushPullCommandId, so no restore mode is needed.
        /// </summary>
        public static bool IsPushPullFrameworkOverrideApplicable(IHasPushPullFrameworkParameterValue ihasPushPullFrameworkParameterValue, bool isRecipe)
        {
            return IsOverrideApplicable(isRecipe, ihasPushPullFrameworkParameterValue.PushPullCommandId.HasValue);
        }

        /// <summary>
        /// Both must hold: a row with a command id on a non-recipe entity gives false, and so does
        /// a recipe row with no command id.
        /// </summary>
        private static bool IsOverrideApplicable(bool isRecipe, bool hasCommand)
        {
            return isRecipe && hasCommand;
        }

        /// <summary>
        /// Applies an edited parameter cell. Applicability is judged first, then the clearing check
        /// may ask the user and roll back. Only if that check returns true is the framework value
        /// looked up and SetParameterValueFromVisualValue run on the entity, with the value
        /// serialized to JSON together with the data type name and parameter type.
        /// </summary>
        public static async Task SetParameterValue(ViewModelBase viewModel, ParameterValue parameterValue,
            FormulaPushPullFrameworkCacheHelper formulaPushPullFrameworkCacheHelper, ParameterType parameterType, object? value, object? oldCellValue, IDomainObject entity)
        {
            var isPushPullFrameworkOverrideApplicable = IsPushPullFrameworkOverrideApplicable(parameterValue, entity is Recipe);
            if (!HandlePushPullValueClearingForParameters(viewModel, value, oldCellValue, parameterValue, isPushPullFrameworkOverrideApplicable, parameterType))
            {
                // On a rollback nothing reaches the backend; the clearing check has already
                // written the old visual value back.
                return;
            }

            (ParameterValue? frameworkParameterValue, bool resetOverwrite) = await GetFrameworkConstraintDataForParameters(parameterValue, formulaPushPullFrameworkCacheHelper, isPushPullFrameworkOverrideApplicable, value);
            // resetOverwrite travels as isFrameworkValueOverwritten: an applicable edit with a
            // value sends true, while a confirmed clear sends the fetched framework value with
            // false.
            var arg = new ParameterSetValueArg(parameterValue.ParameterId, value.ToJson(), parameterValue.DataType.Name,
                parameterType, true, frameworkParameterValue: frameworkParameterValue, isFrameworkValueOverwritten: resetOverwrite);

            await viewModel.ExecuteSharedFunction(SharedFunction.SetParameterValueFromVisualValue, entity, arg);
        }

        /// <summary>
        /// Runs the multi-push as a queued backend function. unlockEntityGroup is called at most
        /// once on each path: right away if enqueueing throws, otherwise as a continuation of the
        /// job task. The completion notification, not the returned task, decides which dialog the
        /// user sees.
        /// </summary>
        public static async Task StartMultiPushJob(ViewModelBase viewModelBase, ViewModelBase wizardOwner, FormulaExecuteMultiPushArg multiPushArg, Dictionary<int, ListRecipe> frameworkRecipesById,
            Func<Task> unlockEntityGroup)
        {
            Norrorel.Framework.ApiInterfaces.IQueuedFunctionJob job;
            try
            {
                // The call is enqueued as a Recipe domain function, and any exception from it
                // reaches the catch below.
                job = await viewModelBase.QueuedBackendClient
                    .EnqueueFunction(BestmixDomainType.Recipe, ApiFunction.FormulaExecuteMultiPush, multiPushArg);
            }
            catch
            {
                // Nothing was queued, so the locks taken for the push are released here.
                await unlockEntityGroup();
                // Rethrows after unlocking, so the caller still sees the original failure.
                throw;
            }

            // The handler object is not kept; its delegate reads a JSON QueuedFunctionResult from
            // the notification message.
            _ = new QueuedFunctionProgressNotificationHandler(viewModelBase.QueuedBackendClient, job.Id,
                progressHandleDelegate: completedNotification =>
                {

                    QueuedFunctionResult queuedFunctionResult = completedNotification.Message.FromJson<QueuedFunctionResult>();
                    // A faulted result gets an empty list and the fault branch below handles it;
                    // otherwise the response JSON is read as the IDs of top-level frameworks whose
                    // push failed.
                    var failedTopLevelFrameworkIds = queuedFunctionResult.IsFaulted
                        ? new List<int>()
                        : queuedFunctionResult.FunctionResponse.Result.Json.FromJson<List<int>>();
                    if (queuedFunctionResult.IsFaulted)
                    {
                        var ex = new NorrorelException(NorrorelExceptionCode.Queue,
                            $"Queued function failed. Job id: {job.Id}. Exception message: {queuedFunctionResult.ExceptionMessage}")
                        {
                            ServerStackTrace = queuedFunctionResult.ExceptionStackTrace
                        };

                        // The exception carries the job id, the server message and the server
                        // stack trace.
                        ExceptionHandler.Handle(ex);
                    }
                    else if (failedTopLevelFrameworkIds.Count != 0)
                    {
                        // Any failed ID leads to the log prompt instead of the success dialog.
                        ShowLogs(failedTopLevelFrameworkIds, wizardOwner, frameworkRecipesById);
                    }
                    else
                    {
                        // Reached only when the job did not fault and the failed list is empty.
                        wizardOwner.DialogProvider.ShowHideableDialog(wizardOwner, BestmixToken.UiLabel_PushFramework,
                            BestmixToken.UiLabel_PushFrameworkValuesSucceeded, BestmixToken.UiLabel_PushFrameworkValuesTitle);
                    }

                    // All work above is synchronous, so a finished task is returned.
                    return Task.CompletedTask;
                });

            // ContinueWith runs the unlock once the job task completes in any state, faulted or
            // cancelled included. The continuation's own task is discarded, so an exception from
            // unlockEntityGroup is not observed here.
            _ = job.Task?.ContinueWith(_ => unlockEntityGroup());

            // The caller waits for the whole push; if the job task faults, its exception surfaces
            // here as well as through the notification path.
            await job.Task;
        }

        /// <summary>
        /// The log is written before the question, so the file exists whatever the answer.
        /// </summary>
        private static void ShowLogs(List<int> failedTopLevelFrameworkIds, ViewModelBase wizardOwner,
            Dictionary<int, ListRecipe> frameworkRecipesById)
        {
            string logPath = CreateLog(failedTopLevelFrameworkIds, frameworkRecipesById);
            var openLog = wizardOwner.DialogProvider.ShowMessageBox(wizardOwner, BestmixToken.MsgBox_DoYouWantToOpenTheLogFile,
                BestmixToken.UiLabel_PushFrameworkValuesSucceededWithCommentsTitle, MsgBoxButton.YesNoCancel,
                MsgBoxImage.Question);
            // Only Yes opens the log; No, Cancel or a null result leave the file unopened.
            if (openLog == true)
            {
                NorrorelProcess.Start(logPath);
            }
        }

        /// <summary>
        /// Builds one line per failed ID found in frameworkRecipesById; IDs missing from the
        /// dictionary are left out without notice. Example: failed IDs 5 and 9 with only 5 in the
        /// dictionary give the header plus one line.
        /// </summary>
        private static string CreateLog(List<int> failedTopLevelFrameworkIds, Dictionary<int, ListRecipe> frameworkRecipesById)
        {
            // The path comes from a fixed prefix and the current local time.
            string logPath = LogFileHelper.GetLogFilePath("PushFrameworkValues", DateTime.Now);
            var logLines = new List<string>();
            foreach (var failed in failedTopLevelFrameworkIds)
            {
                if (frameworkRecipesById.TryGetValue(failed, out var recipe))
                {
                    logLines.Add(BestmixToken.ErrMsg_CascadePush_PushTargetSubRecipeLogLine.WithParams(recipe.LoggingDisplayValue));
                }
            }

            // AppendAllText creates the file if it is missing and adds no line break, so the first
            // log line follows the header directly unless the header text ends in one. An existing
            // file keeps its content and is appended to.
            File.AppendAllText(logPath, BestmixToken.ErrMsg_PushFrameworkNotSucceeded);
            // An empty logLines list appends nothing, leaving a file with only the header.
            File.AppendAllLines(logPath, logLines);
            return logPath;
        }
    }
}
