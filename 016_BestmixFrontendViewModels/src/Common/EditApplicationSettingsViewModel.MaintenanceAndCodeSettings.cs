/*
 * Builds the form and grid contexts for the maintenance time slot, the single-blend solver choices
 * and the per-type code-creation settings, all bound to WorkingCopy, so edits land on that copy
 * and nothing else. The two time fields share one change handler that clears errors on both fields
 * once the slot is long enough. Choosing a solver in a lookup overwrites the matching options text
 * field with a preset string, which the user can then edit. The code-settings grid first gets one
 * row per supported domain type. Changing a row's creation type clears its API fields, and a
 * validity property checks the rows that still need them.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Returns a new context on each call; the entity is assigned only after all fields are added.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateMaintenanceFormContext() {
        NorrorelFormContext<ApplicationSettings> formContext = new(this);

        formContext.AddFieldTitle(BestmixToken.Field_Maintenance)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand
            (NorrorelImage.General, BestmixToken.Field_TimeslotMaintenance, BestmixToken.UiLabel_TimeslotWillBeUsedToExecuteBackgroundTasks, this));

        formContext.AddFieldLabel(BestmixToken.Field_TimeslotForMaintenance);

        // Both time fields run the same handler, so an edit to either end re-checks the whole slot
        // rather than only the field that changed.
        formContext.AddFieldTime(BestmixToken.Field_From,
                x => x.TimeslotForMaintenanceFromLocalTime,
                DisplayWidth.General,
                isRequired: true,
                _ =>
                {
                    RemoveMaintenanceTimeslotValidator();
                    return Task.CompletedTask;
                })
            .WithIndentation(25)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand
            (NorrorelImage.General, BestmixToken.Field_TimeslotMaintenance, BestmixToken.UiLabel_TimeslotWillBeUsedToExecuteBackgroundTasks, this));

        formContext.AddFieldTime(BestmixToken.Field_Till,
                x => x.TimeslotForMaintenanceTillLocalTime,
                DisplayWidth.General,
                isRequired: true,
                _ =>
                {
                    RemoveMaintenanceTimeslotValidator();
                    return Task.CompletedTask;
                })
            .WithIndentation(25);

        formContext.Entity = WorkingCopy;
        return formContext;
    }

    /// <summary>
    /// Clears errors on both maintenance fields only when the slot spans at least six hours; it
    /// never adds errors. Both times must be set, since .Value is read without a check. Only the
    /// time of day is compared: from 22:00 till 04:00 gives -18h, which counts as a six-hour slot
    /// across midnight and clears the errors. From 23:00 till 04:00 gives -19h and keeps them. From
    /// 09:00 till 15:00 gives +6h and clears them. Equal times match neither branch, so the errors
    /// stay.
    /// </summary>
    private void RemoveMaintenanceTimeslotValidator()
    {
        TimeSpan timeInterval = WorkingCopy.TimeslotForMaintenanceTillLocalTime.Value.TimeOfDay - WorkingCopy.TimeslotForMaintenanceFromLocalTime.Value.TimeOfDay;

        if (WorkingCopy.TimeslotForMaintenanceFromLocalTime.Value.TimeOfDay > WorkingCopy.TimeslotForMaintenanceTillLocalTime.Value.TimeOfDay && timeInterval >= TimeSpan.FromHours(-18) ||
            WorkingCopy.TimeslotForMaintenanceFromLocalTime.Value.TimeOfDay < WorkingCopy.TimeslotForMaintenanceTillLocalTime.Value.TimeOfDay && timeInterval >= TimeSpan.FromHours(6))
        {
            // Errors are removed by property-name string, so renaming either property without
            // updating these strings leaves stale errors in place.
            WorkingCopy.FieldErrors.RemoveError("TimeslotForMaintenanceTillLocalTime");
            WorkingCopy.FieldErrors.RemoveError("TimeslotForMaintenanceFromLocalTime");
        }
    }

    /// <summary>
    /// The areDetailsScreenOpen argument is not read in this method.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateGeneralSingleblendSolverFormContext(Expression<Func<bool>> areDetailsScreenOpen)
    {
        NorrorelFormContext<ApplicationSettings> formContext = new(this);
        formContext.AddFieldTitle(BestmixToken.Field_EnableSingleblendSolverOptions);

        // Choosing a linear solver replaces the whole options text with that solver's preset,
        // discarding any manual edits. A name with no case leaves the text unchanged.
        formContext.AddFieldEnumLookup(BestmixToken.Field_SingleblendLinearSolver, x => x.SingleblendLinearSolverName, BestmixSingleblendLinearSolver.GetAll(), li =>
        {
            switch (li) {
                case "Simplex":
                    WorkingCopy.SingleblendLinearOptimizationSolverOptions = "cplexalg=s algorithm=s threads=24 timelimit=120";
                    break;
                case "Barrier":
                    WorkingCopy.SingleblendLinearOptimizationSolverOptions = "cplexalg=b lpmethod=2 threads=24 timelimit=120";
                    break;
                case "Dual":
                    WorkingCopy.SingleblendLinearOptimizationSolverOptions = "cplexalg=d version=2 threads=24 timelimit=120";
                    break;
                case "Capacitated":
                    WorkingCopy.SingleblendLinearOptimizationSolverOptions = "cplexalg=g version=2 threads=24 timelimit=120";
                    break;
                case "Integer":
                    WorkingCopy.SingleblendLinearOptimizationSolverOptions = "cplexalg=i presolve=3 threads=24 timelimit=120";
                    break;
                case "Direct":
                    WorkingCopy.SingleblendLinearOptimizationSolverOptions = "cplexalg=d advind=1 fixopt threads=24 timelimit=120";
                    break;
            }

            return Task.CompletedTask;
        }, DisplayWidth.TripleWidthField);

        // This free-text field is bound to the same property the lookup handler overwrites, so it
        // shows the preset right away and allows further tuning.
        formContext.AddFieldText(BestmixApplicationSettingKey.SingleblendOptimizationSolverOptions.TranslateToken, x => x.SingleblendLinearOptimizationSolverOptions, DisplayWidth.GeneralTextBox)
            .WithIndentation(25)
            .WithDisplayHeightInPixels(100);

        // Same pattern for the non-linear solver: each known name writes a preset that differs
        // only in its method value. Unknown names leave the existing options as they are.
        formContext.AddFieldEnumLookup(BestmixToken.Field_SingleblendNonLinearSolver, x => x.SingleblendNonLinearSolverName, BestmixNonLinearSolver.GetAll(), li =>
        {
            switch (li) {
                case "BFGS":
                    WorkingCopy.SingleblendNonLinearOptimizationSolverOptions = "method=0 linDepFactorEps=1E-15 shadowPriceH=1 rounds=10 timeLimit=120";
                    break;
                case "Conjugate Gradient":
                    WorkingCopy.SingleblendNonLinearOptimizationSolverOptions = "method=1 linDepFactorEps=1E-15 shadowPriceH=1 rounds=10 timeLimit=120";
                    break;
                case "PSG":
                    WorkingCopy.SingleblendNonLinearOptimizationSolverOptions = "method=2 linDepFactorEps=1E-15 shadowPriceH=1 rounds=10 timeLimit=120";
                    break;
                case "Brent":
                    WorkingCopy.SingleblendNonLinearOptimizationSolverOptions = "method=3 linDepFactorEps=1E-15 shadowPriceH=1 rounds=10 timeLimit=120";
                    break;
                case "Nelder Mead":
                    WorkingCopy.SingleblendNonLinearOptimizationSolverOptions = "method=4 linDepFactorEps=1E-15 shadowPriceH=1 rounds=10 timeLimit=120";
                    break;
                case "Augmented Lagrangian":
                    WorkingCopy.SingleblendNonLinearOptimizationSolverOptions = "method=5 linDepFactorEps=1E-15 shadowPriceH=1 rounds=10 timeLimit=120";
                    break;
            }

            return Task.CompletedTask;
        }, DisplayWidth.TripleWidthField);

        formContext.AddFieldText(BestmixApplicationSettingKey.SingleblendNonLinearOptimizationSolverOptions.TranslateToken, x => x.SingleblendNonLinearOptimizationSolverOptions, DisplayWidth.GeneralTextBox)
            .WithIndentation(25)
            .WithDisplayHeightInPixels(100);

        formContext.Entity = WorkingCopy;
        return formContext;
    }

    /// <summary>
    /// True if at least one unit has exactly this subtype name; an empty list gives false.
    /// </summary>
    private bool IsAnyUnitOfTypeAvailable(IList<ListUnit> allUnits, string unitTypeName)
    {
        return allUnits.Any(u => u.DomainSubTypeName == unitTypeName);
    }

    /// <summary>
    /// One filter instance drives both the filtered collection and the grid's FixedFilter, so the
    /// rows shown and the fixed filter applied to the grid stay the same. The filter is built from
    /// the unit subtype name and HasBaseFactor set to true.
    /// </summary>
    private NorrorelGridContext<ListUnit> CreateUnitLookupCtx(IList<ListUnit> allUnits, string unitTypeName)
    {
        NorrorelFilter<ListUnit> fixedFilter = new(x => x.DomainSubTypeName, unitTypeName, x => x.HasBaseFactor, true);

        NorrorelObservableFilteredCollection<ListUnit> obsVoltAdjUpFil = new(fixedFilter, allUnits);
        NorrorelGridContext<ListUnit> unitLookupCtx =
            GridContextBuilder.CreateLookupEditContext(obsVoltAdjUpFil);
        unitLookupCtx.FixedFilter = fixedFilter;

        return unitLookupCtx;
    }

    /// <summary>
    /// Rows are added before the grid is built, so every supported domain type already has an entry
    /// when the grid first reads its items.
    /// </summary>
    public NorrorelGridContext<CodeSettingsValue> CreateCodeSettingsGridContext() {
        InitializeCodeSettingsGridContextRows();

        var gridCtx = new NorrorelGridContext<CodeSettingsValue>();

        gridCtx.AddFieldText(BestmixToken.Field_Item, x => x.DomainTypeTranslation, isEditable: true);
        // Changing the creation type runs CodeSettingsCreationTypeChanged, which may clear the API
        // fields of that row.
        gridCtx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.CreationType, CodeCreationType.GetAll(), CodeSettingsCreationTypeChanged, isReadonly: false);
        // URL, flow code and API key become read-only when the row's type needs no API details.
        // The required-input decorator is applied only when details are required; returning null
        // leaves the cell undecorated.
        gridCtx.AddFieldText(BestmixToken.Field_URL, x => x.Url, true)
            .WithDynamicIsReadonly<CodeSettingsValue>(x => x.AreApiDetailsNotRequired)
            .WithDecorator<CodeSettingsValue>(cell => {
                if (!cell.CurrentRow.AreApiDetailsRequired)
                    return null;
                return CommonGridCellDecorators.InputResultValueRequired(cell);
            }, x => x.Url);
        gridCtx.AddFieldText(BestmixToken.Field_FlowCode, x => x.FlowCode, true)
            .WithDynamicIsReadonly<CodeSettingsValue>(x => x.AreApiDetailsNotRequired)
            .WithDecorator<CodeSettingsValue>(cell => {
                if (!cell.CurrentRow.AreApiDetailsRequired)
                    return null;
                return CommonGridCellDecorators.InputResultValueRequired(cell);
            }, x => x.Url);
        // The API key column exists only for users with admin permissions, and the clearing and
        // validity logic uses the same check.
        if(HasAdminPermissions)
            gridCtx.AddFieldText(BestmixToken.Field_ApiKey, x => x.ApiKey, true)
                .WithDynamicIsReadonly<CodeSettingsValue>(x => x.AreApiDetailsNotRequired)
                .WithDecorator<CodeSettingsValue>(cell => {
                    if (!cell.CurrentRow.AreApiDetailsRequired)
                        return null;
                    return CommonGridCellDecorators.InputResultValueRequired(cell);
                }, x => x.Url);

        // A delegate rather than a fixed list, so the grid reads the current SettingValues each
        // time, including rows added later.
        gridCtx.DynamicItems = () => WorkingCopy.CodeSettingsDetails.SettingValues;
        gridCtx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditAppSettings_CodeSettings_GridLayout);

        return gridCtx;
    }

    /// <summary>
    /// Adds a Manual row for each domain type whose object type implements
    /// ISupportsAutogeneratedCode and has no row yet. Existing rows are kept, and repeated calls
    /// add no duplicates, since the match is by DomainTypeName.
    /// </summary>
    private void InitializeCodeSettingsGridContextRows() {
        foreach (var domainType in NorrorelDomainType.GetAll().Where(x => x.DomainObjectType.Is<ISupportsAutogeneratedCode>())) {
            if (WorkingCopy.CodeSettingsDetails.SettingValues.FirstOrDefault(x => x.DomainTypeName == domainType.Name) == null) {
                var setting = new CodeSettingsValue() {
                    DomainTypeName = domainType.Name,
                    CreationTypeName = CodeCreationType.Manual.Name
                };
                WorkingCopy.CodeSettingsDetails.SettingValues.Add(setting);
            }
        }
    }

    /// <summary>
    /// When the row no longer needs API details, it drops the stale URL and flow code. The API key
    /// is cleared only for admins, matching the column's visibility. Nothing is cleared when
    /// details are still required.
    /// </summary>
    private Task CodeSettingsCreationTypeChanged(CodeSettingsValue settingsValue, CodeCreationType creationType) {
        if (settingsValue.AreApiDetailsNotRequired) {
            settingsValue.Url = null;
            settingsValue.FlowCode = null;
            if (HasAdminPermissions)
                settingsValue.ApiKey = null;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// True when every row that needs API details has a non-blank URL and flow code, and also a
    /// non-blank API key for admins. Rows that need no details are ignored, and an empty list
    /// counts as valid.
    /// </summary>
    private bool IsValidCodeSettingsGridContext => !WorkingCopy.CodeSettingsDetails.SettingValues.Where(x => x.AreApiDetailsRequired).Any(x => string.IsNullOrWhiteSpace(x.Url) || string.IsNullOrWhiteSpace(x.FlowCode) || (HasAdminPermissions && string.IsNullOrWhiteSpace(x.ApiKey)));
}
