// Versions of members of another generation of this dialog (CreateGeneralFormContext, CreateBaseUnitsFormContext,
// RelationTableChanged, CreateImportSamplesFormContext, CreateCalveTixFormContext, CreateSustellFormContext from
// the pieces .MaintenanceAndCodeSettings and .CalveTixFields, AddCrossReferenceTableLookups from .GeneralAndDefaultUnits,
// and the earlier CreateInputContext of .CreateInputContext at the end), in the
// first commit's text. Nothing calls them, so this file is left out of the build.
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
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Attributes;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Builds the large general settings form. Besides adding fields, it has side effects on
    /// WorkingCopy: it sets the current dispatch method, loads the unit purposes and their current
    /// units, and adds field errors for missing units or invalid purposes. It awaits two catalog
    /// requests for units and one for cooling methods.
    /// </summary>
    private async Task<NorrorelFormContext<ApplicationSettings>> CreateGeneralFormContext(Expression<Func<bool>> areDetailsScreenOpen)
    {
        // Fields are registered on this context in the order of the Add calls below. The context
        // gets its entity only at the very end, after the awaited catalog reads in the middle and
        // near the end. The owner passed in is this view model, which every info dialog command
        // below also receives as its last argument.
        NorrorelFormContext<ApplicationSettings> formContext = new(this);
        // Folder paths are shown read-only at indentation 10. The info command passes an empty
        // string as its third argument, where several later fields pass a UiLabel token with extra
        // text.
        formContext.AddFieldText(BestmixToken.Field_ReportingDocumentsFolder, x => x.DocumentsFolder, viewOnly: true).WithIndentation(10)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ReportingDocumentsFolder, "", this));

        // Same read-only pattern as the documents folder above, for the insert images folder.
        formContext.AddFieldText(BestmixToken.Field_InsertImagesFolder, x => x.InsertImagesFolder, viewOnly: true).WithIndentation(10)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_InsertImagesFolder, "", this));
        // From and Till are two separate decimal fields bound to separate properties. This method
        // adds no rule that ties one bound to the other.
        formContext.AddFieldDecimal(BestmixToken.Field_MarketSinCorrectionFrom, x => x.MarketSinCorrectionFrom, DisplayWidth.SingleNumberField).WithIndentation(10)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_MarketSinCorrectionFrom, "", this));
        // The upper bound mirrors the lower one: same width, indentation and info dialog pattern.
        formContext.AddFieldDecimal(BestmixToken.Field_MarketSinCorrectionTill, x => x.MarketSinCorrectionTill, DisplayWidth.SingleNumberField).WithIndentation(10)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_MarketSinCorrectionTill, "", this));
        // Sits at indentation 10 with the two correction bounds, so it reads as part of that
        // group.
        formContext.AddFieldCheckBox(BestmixToken.Field_SaveMarketCorrections, x => x.SaveMarketCorrections).WithIndentation(10).WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_SaveMarketCorrections, "", this));
        // The field shows the Present label while binding TimeSinceGeneral. Its info dialog passes
        // a UiLabel token as extra text instead of an empty string.
        formContext.AddFieldDateTime(BestmixToken.Label_Present, x => x.TimeSinceGeneral).WithIndentation(10)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand
            (NorrorelImage.General, BestmixToken.Label_Present, BestmixToken.UiLabel_DateIsOnlyCalculatedIfClickingInControlAndStartingEditing, this));
        // No display width and no info command are given, so this decimal field takes whatever
        // defaults AddFieldDecimal applies.
        formContext.AddFieldDecimal(BestmixToken.Field_YearsBack, x => x.YearsBackForGeneralUse).WithIndentation(10);
        // The title and the date field under it pass the same token pair to CreateDialogCommand,
        // so both info buttons open the same dialog content.
        formContext.AddFieldTitle(BestmixToken.Field_LastSyncDate)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand
            (NorrorelImage.General, BestmixToken.Field_LastSyncDate, BestmixToken.UiLabel_LastSyncDateComment, this));
        // Reads LastSyncDate through the null-forgiving operator.
        formContext.AddFieldDateTime(BestmixToken.Field_LastSynchronizationDate, x => x.LastSyncDate!.Value)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand
            (NorrorelImage.General, BestmixToken.Field_LastSyncDate, BestmixToken.UiLabel_LastSyncDateComment, this));
        // MaxRowTextLength is edited through a text field of single-number width, and it has no
        // WithIndentation call, unlike the fields around it.
        formContext.AddFieldText(BestmixToken.Field_MaxRowTextLength, settings => settings.MaxRowTextLength, DisplayWidth.SingleNumberField);

        // Starts the view block. The grid layout label sits at 15 and the fields under it at 35,
        // so the indentation alone shows which fields belong under the label.
        formContext.AddFieldTitle(BestmixToken.Field_ViewSettings);
        formContext.AddFieldLabel(BestmixToken.Field_GridLayout).WithIndentation(15);
        // Page size and the temporary flag below form a pair bound to DataPageSize and
        // UsePagingValueTemporary. The nutrition section further down repeats this pair with its
        // own properties.
        formContext.AddFieldDecimal(BestmixToken.Field_DataPageSize, settings => settings.DataPageSize, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand
                (NorrorelImage.General, BestmixToken.Field_DataPageSize, BestmixToken.UiLabel_NumberOfRowsLoadedAtOnceInGridsUsingPaging, this));
        // Indented to 35 like the page size, so the two read as one setting with its modifier.
        formContext.AddFieldCheckBox(BestmixToken.Field_DataPageTemporary, settings => settings.UsePagingValueTemporary).WithIndentation(35)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand
                (NorrorelImage.General, BestmixToken.Field_DataPageTemporary, BestmixToken.UiLabel_ValueOfPageSizeTemporaryUntilTheSessionIsClosed, this));

        // This and the next three display checkboxes carry no info command and share indentation
        // 35 with the paging fields.
        formContext.AddFieldCheckBox(BestmixToken.Field_VisualEntityTree, settings => settings.VisualEntityTree)
            .WithIndentation(35);

        // Bound to ShowFullNamesInTrees. It has no label token of its own beyond the field token.
        formContext.AddFieldCheckBox(BestmixToken.Field_ShowFullNamesInTrees, x => x.ShowFullNamesInTrees)
            .WithIndentation(35);

        // The organization and profile name flags below are independent booleans. Setting one does
        // not change the other.
        formContext.AddFieldCheckBox(BestmixToken.Field_ShowFullOrganizationNameWithCode, x => x.ShowFullOrganizationNameWithCode)
            .WithIndentation(35);

        formContext.AddFieldCheckBox(BestmixToken.Field_ShowFullProfileNameWithCode, x => x.ShowFullProfileNameWithCode)
            .WithIndentation(35);

        // The property grid section holds only the extra properties checkbox that follows.
        formContext.AddFieldTitle(BestmixToken.Field_PropertyGridSettings);

        // Indented to 35 directly under a title, with no label in between.
        formContext.AddFieldCheckBox(BestmixToken.Field_ShowBestmixExtraProperties, settings => settings.ShowBestmixExtraProperties).WithIndentation(35);

        // Turns "details screen open" into its negation. The expression is compiled on every
        // evaluation, so it always reflects the state at that moment.
        Expression<Func<bool>> areDetailsScreenClosedExpression = () => !areDetailsScreenOpen.Compile()();
        // Read-only while the details screen is closed, so this option can only be changed while
        // details are open.
        formContext.AddFieldCheckBox(BestmixToken.Field_AutoCloseOldTabs_InputGridAndDetail, settings => settings.AutoCloseOldDetailTabWhenInputGridClosed)
            .WithIndentation(35)
            .WithDynamicIsReadonly(areDetailsScreenClosedExpression);

        // This second auto-close option has no dynamic read-only rule. It stays editable whether
        // or not the details screen is open, unlike the option just above.
        formContext.AddFieldCheckBox(BestmixToken.Field_AutoCloseOldTabs_InputGridWithoutDetail,
                settings => settings.AutoCloseOldDetailTabWhenInputGridWithoutDetailClosed)
            .WithIndentation(35);

        // The same technical settings title token is added again further down, before the additive
        // amount fields, so the form shows two sections under one heading.
        formContext.AddFieldTitle(BestmixToken.Field_TechnicalSettings);

        // The lambda declares its parameter type explicitly. It binds DefaultDomainViewTypeName at
        // general text box width.
        formContext.AddFieldText(BestmixToken.Field_DefaultDomainViewTypeName, (ApplicationSettings settings) => settings.DefaultDomainViewTypeName, DisplayWidth.GeneralTextBox)
            .WithIndentation(35);

        // ClientCulture is free text of single-number width. This method does not check it against
        // any list of culture names.
        formContext.AddFieldText(BestmixToken.Field_SetCulture, (ApplicationSettings settings) => settings.ClientCulture, DisplayWidth.SingleNumberField)
            .WithIndentation(35);

        // Both e-mail fields bind to ValueText of a nested Settings entry rather than to a direct
        // property of ApplicationSettings. Both open the notifications info dialog with the same
        // comma-separation text.
        formContext.AddFieldTitle(BestmixToken.Label_Notifications);
        // The CC field is 100 pixels high, which leaves room for several comma-separated
        // addresses.
        formContext.AddFieldText(BestmixToken.Field_NotificationTask_EmailCC, r => r.Settings.NotificationTask_EmailCC.ValueText)
            .WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Label_Notifications,
                BestmixToken.UiLabel_SeperateMultipleEmailsByComma, this))
            .WithDisplayHeightInPixels(100);
        // BCC mirrors the CC field above: same indentation, same info dialog and same 100-pixel
        // height, but bound to the BCC entry.
        formContext.AddFieldText(BestmixToken.Field_NotificationTask_EmailBCC, r => r.Settings.NotificationTask_EmailBCC.ValueText)
            .WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Label_Notifications,
                BestmixToken.UiLabel_SeperateMultipleEmailsByComma, this))
            .WithDisplayHeightInPixels(100);

        // Resolves the stored dispatch method name to its entry among the available methods. This
        // gives null when no entry matches.
        WorkingCopy.CurrentMessageDispatchMethod = WorkingCopy.AvailableMessageDispatchMethods.FirstOrDefault(x => x.DispatchMethod == WorkingCopy.MessageDispatchMethod);

        // The lookup and the details text are added only when a matching method exists, because
        // the details field dereferences CurrentMessageDispatchMethod.
        if (WorkingCopy.CurrentMessageDispatchMethod != null)
        {
            // The lookup stores the chosen name in MessageDispatchMethodName and offers every
            // value of the dispatch method enum at triple width. The trailing false is passed
            // through to AddFieldEnumLookup unchanged.
            formContext.AddFieldEnumLookup<ApplicationSettings, BestmixMessageDispatchMethod>(BestmixToken.Field_MessageDispatchMethod, (ApplicationSettings settings) => settings.MessageDispatchMethodName, BestmixMessageDispatchMethod.GetAll(), li =>
                {
                    // Re-resolves the current method on every selection, so the details field
                    // shows the entry for the newly chosen method. A name with no entry makes it
                    // null.
                    WorkingCopy.CurrentMessageDispatchMethod = WorkingCopy.AvailableMessageDispatchMethods.FirstOrDefault(x => x.DispatchMethod == li);

                    // The handler does no asynchronous work, so it returns an already completed
                    // task.
                    return Task.CompletedTask;
                }, DisplayWidth.TripleWidthField, false).WithIndentation(35);
            // The text comes from the resolved method entry, so it follows whatever entry the
            // handler above last stored in CurrentMessageDispatchMethod. The field is 100 pixels
            // high for multi-line details.
            formContext.AddFieldText(BestmixToken.Label_DispatchMethodDetails, r => r.CurrentMessageDispatchMethod!.MessageDispatchMethodDetails).WithIndentation(35)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Label_DispatchMethodDetails, BestmixToken.UiLabel_ValuesAreDeterminedByDispatchMethod, this))
                .WithDisplayHeightInPixels(100);
        }

        // Loads the unit purposes and all units before the purpose grid is built. The grid shows
        // these same Items instances, so setting CurrentUnit below is visible in the grid.
        ListUnitPurpose.GetAllResult allResult = await ClientApplication.RequestHandlerService.CatalogData.ListUnitPurposes.GetAll;
        // The two catalog reads run one after the other. The unit list is requested only after the
        // purpose result has arrived.
        IList<ListUnit> allListUnit = await ClientApplication.RequestHandlerService.CatalogData.ListUnits.GetAll;
        // AllListUnitPurposes and the purpose grid's Items refer to the same list object. A
        // CurrentUnit set on a row here or through the grid is therefore seen through this
        // property too.
        WorkingCopy.AllListUnitPurposes = allResult.Items;

        // The stored mass purpose value is matched twice: first against each purpose's UnitPurpose
        // to find the row, then against each unit's Id to choose that row's unit. When no purpose
        // matches, no row's CurrentUnit is changed.
        ListUnitPurpose? purpose = allResult.Items.FirstOrDefault(p => p.UnitPurpose == WorkingCopy.MassUnitPurpose);
        if (purpose != null)
        {
            // Uses the unit whose Id equals the stored purpose value. If no unit has that Id, it
            // falls back to the first unit of type "Mass".
            purpose.CurrentUnit = allListUnit.FirstOrDefault(x => x.Id == WorkingCopy.MassUnitPurpose) ?? allListUnit.First(u => u.DomainSubTypeName == "Mass");
        }

        // The local purpose variable is reused for volume. The mass result is already stored on
        // its row, so overwriting the local loses nothing.
        purpose = allResult.Items.FirstOrDefault(p => p.UnitPurpose == WorkingCopy.VolumeUnitPurpose);
        if (purpose != null)
        {
            // Same resolution for the volume purpose, falling back to the first unit of type
            // "Volume".
            purpose.CurrentUnit = allListUnit.FirstOrDefault(x => x.Id == WorkingCopy.VolumeUnitPurpose) ?? allListUnit.First(u => u.DomainSubTypeName == "Volume");
        }

        // Flags the mass purpose field when the catalog has no unit of type "Mass" at all.
        if (!IsAnyUnitOfTypeAvailable(allListUnit, "Mass"))
        {
            // The error is keyed by the property name MassUnitPurpose, so it attaches to that
            // field. The message is translated for the current session.
            WorkingCopy.FieldErrors.AddError(nameof(WorkingCopy.MassUnitPurpose), TranslateTokenIcu.Translate(TranslateTokenIcu.Create(BestmixToken.Validation_UnitNotAvailable), Sessions.Session));
        }

        // Volume counterpart of the mass availability check above.
        if (!IsAnyUnitOfTypeAvailable(allListUnit, "Volume"))
        {
            // Keyed by VolumeUnitPurpose. Both errors can be present at once when the catalog has
            // neither unit type.
            WorkingCopy.FieldErrors.AddError(nameof(WorkingCopy.VolumeUnitPurpose), TranslateTokenIcu.Translate(TranslateTokenIcu.Create(BestmixToken.Validation_UnitNotAvailable), Sessions.Session));
        }

        // The purpose error is raised only when purposes are defined but not valid. Undefined
        // purposes give no error here.
        if (WorkingCopy.AreUnitPurposesDefined && !WorkingCopy.AreUnitPurposesValid)
        {
            // Keyed by UnitPurposeLookupNames, so the message shows against the purpose names
            // rather than against a single unit field.
            WorkingCopy.FieldErrors.AddError(nameof(WorkingCopy.UnitPurposeLookupNames), TranslateTokenIcu.Translate(TranslateTokenIcu.Create(BestmixToken.Validation_InvalidUnitPurposes), Sessions.Session));
        }

        // A compact grid with no paginator, filter footer, search panel or filter panel, showing
        // every purpose at once.
        NorrorelGridContext<ListUnitPurpose> unitPurposeGridContext = new NorrorelGridContext<ListUnitPurpose>
        {
            IsPaginatorVisible = false,
            ClientFilterFooterType = NorrorelClientFilterFooterType.None,
            IsSearchPanelVisible = false,
            IsFilterPanelVisible = false,
            Items = allResult.Items
        };

        // First grid column: the purpose itself, chosen from every value of the unit purpose enum.
        unitPurposeGridContext.AddFieldEnumLookup(BestmixToken.Field_UnitPurpose, x => x.UnitPurpose, BestmixUnitPurpose.GetAll(), false);
        // The unit lookup and its change handler read the settings from Dialog.Content rather than
        // from WorkingCopy.
        unitPurposeGridContext.AddFieldLookup(BestmixToken.Field_Unit, x => x.CurrentUnit!.Name, () =>
        {
            // Offers units of the current mass purpose's sub-type, or "Mass" when no current mass
            // purpose is set.
            NorrorelGridContext<ListUnit> unitLookupCtx = CreateUnitLookupCtx(allListUnit, ((ApplicationSettings)Dialog!.Content).CurrentMassUnitPurpose?.DomainSubTypeName ?? "Mass");

            // The lookup context is built synchronously and handed back as a finished task. The
            // type argument widens it to the nullable base type that the lookup builder returns.
            return Task.FromResult<NorrorelGridContext?>(unitLookupCtx);
        }, async li =>
        {
            // The picked item li is not read here. The handler works on the dialog content cast to
            // ApplicationSettings, so Dialog must be set and must hold that type, or the cast
            // throws.
            ApplicationSettings workingCopy = (ApplicationSettings)Dialog!.Content;

            // After a unit is picked, the dependent values are corrected in this order: mass, then
            // volume, then the purpose lookup names.
            await workingCopy.CorrectValueForDependingFieldsAsync(x => x.MassUnitPurpose);
            await workingCopy.CorrectValueForDependingFieldsAsync(x => x.VolumeUnitPurpose);
            await workingCopy.CorrectValueForDependingFieldsAsync(x => x.UnitPurposeLookupNames);
        }, false).With(x => x.ColumnWidthType = NorrorelGridColumnWidthType.SizeToHeaderText);
        unitPurposeGridContext.SetFilterLayout(new[] { 33.3, 33.3 });
        // The purpose grid becomes one field of the form, indented to 35. The trailing false is
        // passed straight to AddFieldGrid.
        formContext.AddFieldGrid(unitPurposeGridContext, BestmixToken.Field_Units, false).WithIndentation(35);

        // Development settings are two flags followed by two text fields. The colour and the
        // timeout are edited as text, not as numbers.
        formContext.AddFieldTitle(BestmixToken.Field_DevelopmentSettings);
        formContext.AddFieldCheckBox(BestmixToken.Field_DeveloperWarnings, settings => settings.ShowDeveloperWarnings).WithIndentation(35);
        formContext.AddFieldCheckBox(BestmixToken.Field_DevelopmentModus, settings => settings.DevelopmentModus).WithIndentation(35);
        // MissingTranslationColor is free text of single-number width. No colour format is checked
        // here.
        formContext.AddFieldText(BestmixToken.Field_MissingTranslationColor, settings => settings.MissingTranslationColor, DisplayWidth.SingleNumberField).WithIndentation(35);
        // The timeout is entered as text even though its property name says seconds. This method
        // does no conversion.
        formContext.AddFieldText(BestmixToken.Field_AssortmentCreationTimeout, settings => settings.AssortmentCreationTimeoutInSeconds, DisplayWidth.SingleNumberField).WithIndentation(35);

        // Picking a compute solver replaces the option string with its preset. The default branch
        // clears the string, unlike the single-blend lookups, which leave it untouched.
        formContext.AddFieldEnumLookup(BestmixToken.Field_ComputeSolverName, x => x.ComputeSolverName, BestmixComputeSolver.GetAll(), li =>
        {
            // Names are compared by exact, case-sensitive string matching, as a C# switch on
            // string does. For example, "Grass roots" picks its preset, while "grass roots" lands
            // in default and clears the options.
            switch (li) {
                case "Shadow price":
                    // Only "Shadow price" uses mode=s and winitial=1; every other preset uses
                    // mode=o.
                    WorkingCopy.OptimizationSolverOptions = "alg=z mode=s adds=l tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 bmpfactor=2000 winitial=1 verbose=1 time=900";
                    break;
                // Each preset is a single line of space-separated key=value pairs stored as is.
                // Nothing in this handler parses or checks it.
                case "Optimized shadow price":
                    WorkingCopy.OptimizationSolverOptions = "alg=z mode=o tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 hstruct=5 bmpfactor=0 verbose=1 time=900";
                    break;
                case "Shadow price tree search":
                    WorkingCopy.OptimizationSolverOptions = "alg=y mode=o tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 verbose=1 time=900";
                    break;
                case "Local optimum search":
                    WorkingCopy.OptimizationSolverOptions = "alg=l mode=o adds=l tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 bmpfactor=2000 verbose=1 time=900";
                    break;
                case "Optimized local optimum search":
                    WorkingCopy.OptimizationSolverOptions = "alg=l mode=o tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 hstruct=5 bmpfactor=0 verbose=1 time=900";
                    break;
                case "Local optimum tree search":
                    WorkingCopy.OptimizationSolverOptions = "alg=l mode=o adds=r tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 bmpfactor=200 verbose=1 time=900";
                    break;
                case "Grass roots":
                    WorkingCopy.OptimizationSolverOptions = "alg=m mode=o adds=l tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 bmpfactor=2000 verbose=1 time=900";
                    break;
                case "Optimized tabu search":
                    WorkingCopy.OptimizationSolverOptions = "alg=o mode=o tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 hstruct=5 bmpfactor=0 verbose=1 time=900";
                    break;
                case "Active set":
                    WorkingCopy.OptimizationSolverOptions = "alg=a mode=o adds=l tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 bmpfactor=2000 verbose=1 time=900";
                    break;
                default:
                    // Any name outside the nine listed cases clears the options, so the options
                    // field below then shows an empty string.
                    WorkingCopy.OptimizationSolverOptions = "";

                    break;
            }

            // The handler only assigns one property, so it returns a completed task directly.
            return Task.CompletedTask;
        }, DisplayWidth.TripleWidthField, false).WithIndentation(35);
        // This text field binds the same property the solver handler writes. A hand edit stays
        // until the next solver pick replaces it with a preset or clears it.
        formContext.AddFieldText(BestmixToken.Field_ComputeSolverOptions, x => x.OptimizationSolverOptions, DisplayWidth.GeneralTextBox).WithIndentation(35)
            .WithDisplayHeightInPixels(100);
        // The Options title sits at 35 and its checkboxes at 50, one level deeper than the solver
        // fields.
        formContext.AddFieldTitle(BestmixToken.Label_Options).WithIndentation(35);
        // Bound to ShowOptionsInsteadOfComputeSolver. It has its own property, separate from the
        // setup optimizer flag further down.
        formContext.AddFieldCheckBox(BestmixToken.Field_ShowOptionsInsteadOfComputeSolver, settings => settings.ShowOptionsInsteadOfComputeSolver).WithIndentation(50);
        // A second flag under the same Options title, with no info dialog.
        formContext.AddFieldCheckBox(BestmixToken.Field_ShowRunOptimizerCalculationWithTimestamp, settings => settings.ShowRunOptimizerCalculationWithTimestamp).WithIndentation(50);

        // The setup optimizer offers the same solver list as the compute solver and writes its
        // preset into a separate options string. An unknown name also clears the string.
        formContext.AddFieldEnumLookup(BestmixToken.Field_SetupOptimizerName, x => x.SetupOptimizerName, BestmixComputeSolver.GetAll(), li =>
                 {
                     // Uses the same nine case labels as the compute solver switch, but every
                     // branch writes SetupOptimizationSolverOptions, so the two option strings are
                     // kept apart.
                     switch (li) {
                         case "Shadow price":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=z mode=s adds=l tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 bmpfactor=2000 winitial=1 verbose=1 time=900";
                             break;
                         case "Optimized shadow price":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=z mode=o tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 hstruct=5 bmpfactor=0 verbose=1";
                             break;
                         case "Shadow price tree search":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=y mode=o tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 verbose=1 time=900";
                             break;
                         case "Local optimum search":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=l mode=o adds=l tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 bmpfactor=2000 verbose=1 time=900";
                             break;
                         case "Optimized local optimum search":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=l mode=o tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 hstruct=5 bmpfactor=0 verbose=1 time=900";
                             break;
                         case "Local optimum tree search":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=l mode=o adds=r tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 bmpfactor=200 verbose=1 time=900";
                             break;
                         case "Grass roots":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=m mode=o adds=l tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 bmpfactor=2000 verbose=1 time=900";
                             break;
                         case "Optimized tabu search":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=o mode=o tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 hstruct=5 bmpfactor=0 verbose=1 time=900";
                             break;
                         case "Active set":
                             WorkingCopy.SetupOptimizationSolverOptions = "alg=a mode=o adds=l tol=1e-10 prjitermax=300 otoler=1e-12 otpoint=2e5 otprice=-1 bmpfactor=2000 verbose=1 time=900";
                             break;
                         default:
                             // Unknown names clear the setup options, the same way the compute
                             // solver default does.
                             WorkingCopy.SetupOptimizationSolverOptions = "";
                             break;
                     }

                     // Again no awaited work, so the handler returns a completed task.
                     return Task.CompletedTask;
                 }, DisplayWidth.TripleWidthField, false)
            .WithIndentation(35);
        // Editable like the compute options field. The next setup optimizer pick overwrites
        // whatever is typed here.
        formContext.AddFieldText(BestmixToken.Field_SetupOptimizerOptions, x => x.SetupOptimizationSolverOptions, DisplayWidth.GeneralTextBox).WithIndentation(35)
            .WithDisplayHeightInPixels(100);
        // A second Options title with the same token as the compute solver's, heading the setup
        // optimizer flag.
        formContext.AddFieldTitle(BestmixToken.Label_Options).WithIndentation(35);
        formContext.AddFieldCheckBox(BestmixToken.Field_ShowOptionsInsteadOfSetupOptimizer, settings => settings.ShowOptionsInsteadOfSetupOptimizer).WithIndentation(50);

        // Cache time and the setting below are text fields with no indentation and no info dialog.
        formContext.AddFieldText(BestmixToken.Field_AssortmentPropertiesCacheTime, (ApplicationSettings settings) => settings.AssortmentPropertiesCacheTimeInSeconds, DisplayWidth.SingleNumberField);
        formContext.AddFieldText(BestmixToken.Field_AssortmentCamembert, (ApplicationSettings settings) => settings.AssortmentCamembert, DisplayWidth.SingleNumberField);

        // The nutrition block repeats the page size pair from the view settings, bound to
        // properties of its own.
        formContext.AddFieldTitle(BestmixToken.Field_NutritionSettings);
        // Decimal page size for nutrition grids, with its own info text token.
        formContext.AddFieldDecimal(BestmixToken.Field_NutritionDataPageSize, settings => settings.NutritionDataPageSize, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand
                (NorrorelImage.General, BestmixToken.Field_NutritionDataPageSize, BestmixToken.UiLabel_NumberOfNutritionsLoadedAtOnceInGridsUsingPaging, this));
        // The temporary flag for the nutrition page size, the counterpart of
        // UsePagingValueTemporary above.
        formContext.AddFieldCheckBox(BestmixToken.Field_NutritionDataPageTemporary, settings => settings.UseNutritionPagingValueTemporary).WithIndentation(35)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand
                (NorrorelImage.General, BestmixToken.Field_NutritionDataPageTemporary, BestmixToken.UiLabel_ValueOfNutritionPageSizeTemporaryUntilTheSessionIsClosed, this));
        formContext.AddFieldText(BestmixToken.Field_MaxNutritionRowTextLength, settings => settings.MaxNutritionRowTextLength, DisplayWidth.SingleNumberField).WithIndentation(35);
        // Both default calculation lookups draw from the same nutrition calculation method list.
        // They offer the same choices but store separate names.
        formContext.AddFieldEnumLookup(BestmixToken.Field_NutritionDefaultCalculationMethodName, x => x.NutritionDefaultCalculationMethodName,
            ListNutritionCalculationMethod.GetAll(), DisplayWidth.GeneralTextBox).WithIndentation(35)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand
                (NorrorelImage.General, BestmixToken.Field_NutritionDefaultCalculationMethodName, BestmixToken.UiLabel_NutritionDefaultCalculationMethodComment, this));
        // The digestibility lookup's info dialog passes an empty string as its text, unlike the
        // nutrition lookup above it.
        formContext.AddFieldEnumLookup(BestmixToken.Field_DigestibilityDefaultCalculationMethodName, x => x.DigestibilityDefaultCalculationMethodName,
            ListNutritionCalculationMethod.GetAll(), DisplayWidth.GeneralTextBox).WithIndentation(35)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_DigestibilityDefaultCalculationMethodName, "", this));
        // Max decimals is a text field of single-number width. No range is set here.
        formContext.AddFieldText(BestmixToken.Field_MaxNutritionDecimals, settings => settings.MaxNutritionDecimals, DisplayWidth.SingleNumberField).WithIndentation(35);

        // A label at 15 that heads the mail dispatch environment field below it.
        formContext.AddFieldLabel(BestmixToken.Label_Data).WithIndentation(15);

        // Free text at indentation 35, with no info dialog.
        formContext.AddFieldText(BestmixToken.Field_MailDispatchEnvironment, x => x.MailDispatchEnvironment, DisplayWidth.SingleNumberField).WithIndentation(35);

        formContext.AddFieldTitle(BestmixToken.Int_InputClassifications);
        // Unlike the other info commands, this one passes string.Empty as the title and a literal
        // token name string, not a token member, as the text.
        formContext.AddFieldText(BestmixToken.Field_InputClassKinds, x => x.AllowedInputClassKinds, DisplayWidth.GeneralTextBox).WithIndentation(20).WithDisplayHeightInPixels(50).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, string.Empty, "UiLabel_ClassificationKindsChangingComment", this));

        // Second section under the technical settings title. It gathers the additive amount and
        // iteration fields.
        formContext.AddFieldTitle(BestmixToken.Field_TechnicalSettings);
        // The maximum and minimum amount fields below are separate decimals, each with its own
        // info token.
        formContext.AddFieldDecimal(BestmixToken.Field_AdditiveDetailsMaxAmountCalculation, settings => settings.AdditiveDetailsMaxAmountCalculation, DisplayWidth.SingleNumberField).WithIndentation(20)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand
                (NorrorelImage.General, BestmixToken.Field_AdditiveDetailsMaxAmountCalculation, BestmixToken.UiLabel_AdditiveDetailsMaxAmountCalculation, this));
        formContext.AddFieldDecimal(BestmixToken.Field_AdditiveDetailsMinAmountCalculation, settings => settings.AdditiveDetailsMinAmountCalculation, DisplayWidth.SingleNumberField).WithIndentation(20)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand
                (NorrorelImage.General, BestmixToken.Field_AdditiveDetailsMinAmountCalculation, BestmixToken.UiLabel_AdditiveDetailsMinAmountCalculation, this));
        // The iteration count's info dialog is titled with the legend token. It shares its text
        // with the three iteration fields under the legend below.
        formContext.AddFieldDecimal(BestmixToken.Field_IterationCountForAdditiveIndicationAmount, settings => settings.IterationCountForAdditiveIndicationAmount, DisplayWidth.SingleNumberField).WithIndentation(20)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Label_AdditiveIndicatorAmountCalculationLegend,
                BestmixToken.UiLabel_AdditiveDetailsCalcComment, this));

        // The legend label at 15 heads the Begin, Middle and End iteration counts at 40, deeper
        // than the fields above at 20.
        formContext.AddFieldLabel(BestmixToken.Label_AdditiveIndicatorAmountCalculationLegend).WithIndentation(15);
        formContext.AddFieldDecimal(BestmixToken.Field_IterationCountForAdditiveIndicationAmountBegin, settings => settings.IterationCountForAdditiveIndicationAmountBegin, DisplayWidth.SingleNumberField).WithIndentation(40)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Label_AdditiveIndicatorAmountCalculationLegend,
                BestmixToken.UiLabel_AdditiveDetailsCalcComment, this));
        formContext.AddFieldDecimal(BestmixToken.Field_IterationCountForAdditiveIndicationAmountMiddle, settings => settings.IterationCountForAdditiveIndicationAmountMiddle, DisplayWidth.SingleNumberField).WithIndentation(40)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Label_AdditiveIndicatorAmountCalculationLegend,
                BestmixToken.UiLabel_AdditiveDetailsCalcComment, this));
        formContext.AddFieldDecimal(BestmixToken.Field_IterationCountForAdditiveIndicationAmountEnd, settings => settings.IterationCountForAdditiveIndicationAmountEnd, DisplayWidth.SingleNumberField).WithIndentation(40)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Label_AdditiveIndicatorAmountCalculationLegend,
                BestmixToken.UiLabel_AdditiveDetailsCalcComment, this));

        // Bound to RefreshConstituentImportDetailAfterExceptionHandling, at indentation 20 with no
        // info dialog.
        formContext.AddFieldCheckBox(BestmixToken.Field_RefreshConstituentImportDetailAfterExceptionHandling, settings => settings.RefreshConstituentImportDetailAfterExceptionHandling)
            .WithIndentation(20);

        // Stage codes are kept as one text value. This method does not split or check the codes.
        formContext.AddFieldText(BestmixToken.Field_ValidStageCodes, settings => settings.ValidStageCodes, DisplayWidth.SingleNumberField).WithIndentation(35);

        // A title followed by a single checkbox, the same shape as the solver support section
        // below it.
        formContext.AddFieldTitle(BestmixToken.Label_Architecture);
        formContext.AddFieldCheckBox(BestmixToken.Field_UseNewDomainService, settings => settings.UseNewDomainService).WithIndentation(20);

        // Title for the classic formulation type solver flag, which follows at 20.
        formContext.AddFieldTitle(BestmixToken.Field_ClassicFormulationTypeSolver);
        formContext.AddFieldCheckBox(BestmixToken.Field_EnableClassicFormulationTypeSolverSupport, settings => settings.EnableClassicFormulationTypeSolverSupport).WithIndentation(20);

        // Title for the three letter-type text fields that follow.
        formContext.AddFieldTitle(BestmixToken.Field_ContentOfLetterTypes);
        // The three letter-type title fields each pass an empty title and the same token comment
        // to their info dialogs, and use triple width.
        formContext.AddFieldText(BestmixToken.Label_LetterType_FirstOptimizationAssortment, (ApplicationSettings settings) => settings.TitleLetterType_FirstOptimizationAssortment, DisplayWidth.TripleWidthField).WithIndentation(20).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, "", BestmixToken.UiLabel_TitleLetterTypeTokenComment, this));
        formContext.AddFieldText(BestmixToken.Label_LetterType_CalculateAssortment, (ApplicationSettings settings) => settings.TitleLetterType_CalculateAssortment, DisplayWidth.TripleWidthField).WithIndentation(20).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, "", BestmixToken.UiLabel_TitleLetterTypeTokenComment, this));
        formContext.AddFieldText(BestmixToken.Label_LetterType_DefineAssortment, (ApplicationSettings settings) => settings.TitleLetterType_DefineAssortment, DisplayWidth.TripleWidthField).WithIndentation(20).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, "", BestmixToken.UiLabel_TitleLetterTypeTokenComment, this));

        // Title for the five cost text fields below.
        formContext.AddFieldTitle(BestmixToken.Label_AdditionalCosts);
        // Five cost text fields, each 50 pixels high and bound to its own AdditionalCosts
        // property.
        formContext.AddFieldText(BestmixToken.Label_AdditionalCosts_EnergyCosts, (ApplicationSettings settings) => settings.AdditionalCosts_EnergyCosts, DisplayWidth.TripleWidthField).WithIndentation(20).WithDisplayHeightInPixels(50);
        formContext.AddFieldText(BestmixToken.Label_AdditionalCosts_BuildingCosts, (ApplicationSettings settings) => settings.AdditionalCosts_BuildingCosts, DisplayWidth.TripleWidthField).WithIndentation(20).WithDisplayHeightInPixels(50);
        formContext.AddFieldText(BestmixToken.Label_AdditionalCosts_MaterialCosts, (ApplicationSettings settings) => settings.AdditionalCosts_MaterialCosts, DisplayWidth.TripleWidthField).WithIndentation(20).WithDisplayHeightInPixels(50);
        formContext.AddFieldText(BestmixToken.Label_AdditionalCosts_HygieneCosts, (ApplicationSettings settings) => settings.AdditionalCosts_HygieneCosts, DisplayWidth.TripleWidthField).WithIndentation(20).WithDisplayHeightInPixels(50);
        formContext.AddFieldText(BestmixToken.Label_AdditionalCosts_Eal, (ApplicationSettings settings) => settings.AdditionalCosts_Eal, DisplayWidth.TripleWidthField).WithIndentation(20).WithDisplayHeightInPixels(50);

        // Title for the online order defaults, which hold one checkbox.
        formContext.AddFieldTitle(BestmixToken.Int_OnlineOrderDefaults);
        formContext.AddFieldCheckBox(BestmixToken.Field_IsOnlinealculationDefault, settings => settings.IsOnlineCalculationDefault).WithIndentation(20);

        // Awaited only after every field above is registered. The list serves only to build the
        // cooling code info text, which is fixed at this point; later catalog changes show only
        // after the form is built again.
        List<ListCoolingMethod> coolMetRrow = await ClientApplication.RequestHandlerService.CatalogData.ListCoolingMethods.GetAll;

        // The info text lists every cooling method as "code: name", joined by commas and prefixed
        // with the translated DefineValue label. For example, two methods A and B give "<label>:
        // A: Name1, B: Name2".
        formContext.AddFieldText(BestmixToken.Field_CoolingMethodCode, settings => settings.CoolingMethodCode, DisplayWidth.TripleWidthField).WithDisplayHeightInPixels(60).WithIndentation(15)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_CoolingMethodCode,
                string.Join(", ", coolMetRrow.Select(c => $"{c.CoolingMethodCode}: {c.Name}")).With(c => $"{TranslateToken.Create(BestmixToken.Comment_DefineValue).Translate()}: {c}"), this));

        // Uses the same width, height and indentation as the cooling code field, but a fixed token
        // as its info text.
        formContext.AddFieldText(BestmixToken.Field_SegreationCode, settings => settings.SegregationCode, DisplayWidth.TripleWidthField).WithDisplayHeightInPixels(60).WithIndentation(15)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_SegreationCode,
                BestmixToken.UiLabel_SegreationCodeTokenComment, this));

        // Ten equipment name fields follow. Each has triple width, indentation 15, and an info
        // dialog titled with its own label and an empty text.
        formContext.AddFieldText(BestmixToken.Field_GrinderName, settings => settings.Grinder, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_GrinderName, "", this));
        formContext.AddFieldText(BestmixToken.Field_SluiceName, settings => settings.Sluice, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_SluiceName, "", this));
        formContext.AddFieldText(BestmixToken.Field_PelletizerName, settings => settings.Pelletizer, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_PelletizerName, "", this));
        formContext.AddFieldText(BestmixToken.Field_MixturePumpName, settings => settings.MixturePump, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_MixturePumpName, "", this));
        formContext.AddFieldText(BestmixToken.Field_MixerName, settings => settings.Mixer, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_MixerName, "", this));
        // The three Excel variants below bind their own properties, separate from the grinder,
        // pelletizer and mixer names above.
        formContext.AddFieldText(BestmixToken.Field_GrinderExcelName, settings => settings.GrinderExcel, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_GrinderExcelName, "", this));
        formContext.AddFieldText(BestmixToken.Field_PelletizerExcelName, settings => settings.PelletizerExcel, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_PelletizerExcelName, "", this));
        formContext.AddFieldText(BestmixToken.Field_PmaxPumpName, settings => settings.PmaxPump, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_PmaxPumpName, "", this));
        formContext.AddFieldText(BestmixToken.Field_MixerPumpName, settings => settings.MixerPump, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_MixerPumpName, "", this));
        formContext.AddFieldText(BestmixToken.Field_MixerExcelName, settings => settings.MixerExcel, DisplayWidth.TripleWidthField).WithIndentation(15).WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_MixerExcelName, "", this));

        // Screen input defaults: nine decimal fields at indentation 35. Each info dialog has its
        // own label as title and an empty text.
        formContext.AddFieldTitle(BestmixToken.Int_ScreenInput);
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_NucleusPassScreensDefaultVerstuwing, settings => settings.ScreenInputNucleusPassScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_NucleusPassScreensDefaultVerstuwing, "", this));
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_PreMillScreensDefaultVerstuwing, settings => settings.ScreenInputPreMillScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_PreMillScreensDefaultVerstuwing, "", this));
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_NucleusMillingScreensDefaultVerstuwing, settings => settings.ScreenInputNucleusMillScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_NucleusMillingScreensDefaultVerstuwing, "", this));
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_NucleusCoolingScreensDefaultVerstuwing, settings => settings.ScreenInputNucleusCoolerScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_NucleusCoolingScreensDefaultVerstuwing, "", this));
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_NucleusMixingScreensDefaultVerstuwing, settings => settings.ScreenInputNucleusMixerScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_NucleusMixingScreensDefaultVerstuwing, "", this));
        // The bulk group starts here and the micro group follows. The properties keep the same
        // FeederName_Default suffix as the nucleus group.
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_BulkCooligScreensDefaultVerstuwing, settings => settings.ScreenInputBulkCoolerScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_BulkCooligScreensDefaultVerstuwing, "", this));
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_BulkGrindingScreensDefaultVerstuwing, settings => settings.ScreenInputBulkGrinderScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_BulkGrindingScreensDefaultVerstuwing, "", this));
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_BulkMixingScreensDefaultVerstuwing, settings => settings.ScreenInputBulkMixerScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_BulkMixingScreensDefaultVerstuwing, "", this));
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_MicroPreMixScreensDefaultVerstuwing, settings => settings.ScreenInputMicroPreMixScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_MicroPreMixScreensDefaultVerstuwing, "", this));
        formContext.AddFieldDecimal(BestmixToken.Field_ScreenInput_MicroMixingScreensDefaultVerstuwing, settings => settings.ScreenInputMicroMixScreens_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_MicroMixingScreensDefaultVerstuwing, "", this));

        // Closes the screen input group. It has no info dialog.
        formContext.AddFieldCheckBox(BestmixToken.Field_ScreenInput_EnableTopScreens, settings => settings.ScreenInputEnableTopScreens).WithIndentation(35);

        // The label is a UiLabel token rather than a Field token, and it binds PageVisibilityDelta
        // with default width.
        formContext.AddFieldDecimal(BestmixToken.UiLabel_PageVisibilityDelta, a => a.PageVisibilityDelta).WithIndentation(20);
        // The two enabled flags below are separate booleans at indentation 20.
        formContext.AddFieldCheckBox(BestmixToken.Field_BestmixMobileViewEnabled, settings => settings.BestmixMobileViewEnabled).WithIndentation(20);
        formContext.AddFieldCheckBox(BestmixToken.Field_BestmixWebEnabled, settings => settings.BestmixWebEnabled).WithIndentation(20);

        // Three checkboxes bound to the OrderDeliverReport properties. Each can be set
        // independently of the others.
        formContext.AddFieldCheckBox(BestmixToken.Field_OrderDeliverReportSerialDevicePrint, settings => settings.OrderDeliverReportSerialDevicePrint).WithIndentation(20);
        formContext.AddFieldCheckBox(BestmixToken.Field_OrderDeliverReportEmail, settings => settings.OrderDeliverReportEmail).WithIndentation(20);
        formContext.AddFieldCheckBox(BestmixToken.Field_OrderDeliverReportPrintPreview, settings => settings.OrderDeliverReportPrintPreview).WithIndentation(20);

        formContext.AddFieldCheckBox(BestmixToken.Field_Apple_Test_SkipIOS, settings => settings.Apple_Test_SkipIOS).WithIndentation(20);
        formContext.AddFieldCheckBox(BestmixToken.Field_Apple_Test_SkipMacOS, settings => settings.Apple_Test_SkipMacOS).WithIndentation(20);

        // Bound to DisableAutoMergeRemainingContent, at 20 with no info dialog.
        formContext.AddFieldCheckBox(BestmixToken.Field_DisableAutoMergeRemainingContent, settings => settings.DisableAutoMergeRemainingContent).WithIndentation(20);

        formContext.AddFieldCheckBox(BestmixToken.Field_ValidateBlendOptimizationRecipeOnUniqueId, settings => settings.ValidateBlendOptimizationRecipeOnUniqueId).WithIndentation(20);
        // The bound expression ends in ToString(), so the field works on the interval's text form
        // rather than on a plain property access. It also has no indentation, unlike its
        // neighbours.
        formContext.AddFieldText(BestmixToken.Field_MonitorNorrorelMinIntervalTimeInMinutes, settings => settings.MonitorNorrorelMinIntervalTimeInMinutes.ToString(), DisplayWidth.TripleWidthField);
        formContext.AddFieldCheckBox(BestmixToken.Field_MonitorNorrorelEnabled, settings => settings.MonitorNorrorelEnabled).WithIndentation(20);
        // The label is a UiLabel token while the property is RequestMustBeUserOptionally.
        formContext.AddFieldCheckBox(BestmixToken.UiLabel_MustBeUserOptionally, settings => settings.RequestMustBeUserOptionally).WithIndentation(20);

        // The default feeder name for intermediates input is edited as text, with an info dialog
        // that has no extra text.
        formContext.AddFieldText(BestmixToken.Field_IntermediatesInputDefaultVerstuwing, settings => settings.IntermediatesInputFeeders_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(20)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_IntermediatesInputDefaultVerstuwing, "", this));

        // Bound to AddIntermediatesToCaliDependency, at 20 with no info dialog.
        formContext.AddFieldCheckBox(BestmixToken.Field_AddIntermediatesToCaliDependency, settings => settings.AddIntermediatesToCaliDependency).WithIndentation(20);

        // The pelletizer screens label at 20 heads one field at 35. That field reuses the pre-mill
        // screens label token while binding ScreenInputIntermediatesInput_FeederName_Default.
        formContext.AddFieldLabel(BestmixToken.Field_IntermediatesInputPelletizerScreens).WithIndentation(20);
        formContext.AddFieldText(BestmixToken.Field_ScreenInput_PreMillScreensDefaultVerstuwing, settings => settings.ScreenInputIntermediatesInput_FeederName_Default, DisplayWidth.SingleNumberField).WithIndentation(35)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_ScreenInput_PreMillScreensDefaultVerstuwing, "", this));

        formContext.AddFieldCheckBox(BestmixToken.Field_ReportFtrFormulaAlsoProductionFtr, settings => settings.ReportFtrFormulaAlsoProductionFtr).WithIndentation(20);
        // A decimal field with no display width and no info dialog.
        formContext.AddFieldDecimal(BestmixToken.Field_MinDaysNeededForTheoreticalFtr, settings => settings.MinDaysNeededForTheoreticalFtr).WithIndentation(20);

        // The label token names compute solver actions while the bound property is
        // OptimizationSolverActionsEnabled. Its info dialog uses the recipe support tools token as
        // text.
        formContext.AddFieldCheckBox(BestmixToken.Field_EnableComputeSolverActions, settings => settings.OptimizationSolverActionsEnabled)
            .WithIndentation(20)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand
                (NorrorelImage.General, BestmixToken.Field_EnableComputeSolverActions, BestmixToken.UiLabel_EnabledInRecipeSupportTools, this));

        // Title for the two support tool checkboxes at 35.
        formContext.AddFieldTitle(BestmixToken.Field_EnableSupportTools);
        // The label token is the blend ingredient information visibility token, while the bound
        // property is EnableIngredientSupportTools.
        formContext.AddFieldCheckBox(BestmixToken.Field_BlendIngredientInformation_Visibility, settings => settings.EnableIngredientSupportTools).WithIndentation(35);
        formContext.AddFieldCheckBox(BestmixToken.Field_EnableRecipeSupportTools, settings => settings.EnableRecipeSupportTools).WithIndentation(35);

        // The information text is three translated lines separated by CR/LF.
        formContext.AddFieldText(BestmixToken.Field_UnboundPropertyMargin, settings => settings.UnboundPropertyMargin, DisplayWidth.GeneralTextBox)
            .WithIndentation(15)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand
            (NorrorelImage.General, BestmixToken.Field_NutritionMarginDiameter,
                $"{BestmixToken.UiLabel_DefineValWithDelta1}\r\n{BestmixToken.UiLabel_DefineValWithDelta2}\r\n{BestmixToken.UiLabel_DefineValWithDelta3}", this))
            .WithDisplayHeightInPixels(110);

        // The blend screen creation section has a margin text field and a decimal limit, both at
        // 25.
        formContext.AddFieldTitle(BestmixToken.Int_BlendScreenCreation);
        // The label token and the info dialog title token differ: the label uses the unconstrained
        // margin token and the dialog title uses the margin token.
        formContext.AddFieldText(BestmixToken.Field_UnconstraintedMarginForBlendScreenCreation, x => x.MarginForBlendScreenCreation, DisplayWidth.SingleNumberField).WithIndentation(25)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_MarginForBlendScreenCreation, BestmixToken.UiLabel_MarginForBlendScreenCreationComment, this));
        // The maximum number of optimizations is a decimal field with its own comment token.
        formContext.AddFieldDecimal(BestmixToken.Field_MaxNrOfOptimizationsForBlendScreenCreation, x => x.MaxNrOfOptimizationsForBlendScreenCreation, DisplayWidth.SingleNumberField).WithIndentation(25)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_MaxNrOfOptimizationsForBlendScreenCreation,
                BestmixToken.UiLabel_MaxNumberOfOptimizationsForBlendScreenCreationComment, this));

        // Menu visibility holds one checkbox. Its info text is the company range management label.
        formContext.AddFieldTitle(BestmixToken.Int_MenuVisibility);
        formContext.AddFieldCheckBox(BestmixToken.Field_AdvisHistoryVisible, settings => settings.AdvisHistoryVisible).WithIndentation(25)
            .WithInformationTokenDialogCommand
            (FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General, BestmixToken.Field_AdvisHistoryVisible, BestmixToken.UiLabel_NeedCompanyRangeManagement, this));

        // Attaching WorkingCopy last binds every field registered above to the same object that
        // the handlers in this method change.
        formContext.Entity = WorkingCopy;
        return formContext;
    }

    /// <summary>
    /// Builds the base-unit block. The gram, kilo and inverse-kilo lookups appear only when the
    /// catalog and the working copy hold the units each one needs.
    /// </summary>
    public async Task<NorrorelFormContext<ApplicationSettings>> CreateBaseUnitsFormContext()
    {
        // Only the branches below whose conditions hold add lookups. The block can therefore range
        // from just the title and checkbox up to four lookups and a text field.
        NorrorelFormContext<ApplicationSettings> formContext = new(this);

        formContext.AddFieldTitle(BestmixToken.Field_BaseUnits);

        // Added in every case. Each lookup handler below raises a change notification for this
        // property after a pick.
        formContext.AddFieldCheckBox(BestmixToken.Field_PreferBaseUnitForGramKilo, settings => settings.PreferBaseUnitForGramKilo).WithIndentation(35);

        // One awaited catalog read feeds every lookup. The builder lambdas capture listUnits and
        // run later, when a lookup opens, against this same list.
        List<ListUnit> listUnits = await ClientApplication.RequestHandlerService.CatalogData.ListUnits.GetAll;
        // A base unit is found by its factor with no cubic or inverse cubic power: gram has factor
        // 1 and kilo has factor 1000. FirstOrDefault means the first match wins, and the result is
        // null when none matches.
        ListUnit? baseUnitGram = listUnits.FirstOrDefault(u => u.BaseFactor == 1 && u.CubicPower == 0 && u.InverseCubicPower == 0);
        // For example, a unit with factor 1000 and CubicPower 1 is not taken as kilo. Only a unit
        // with factor 1000 and both powers zero qualifies.
        ListUnit? baseUnitKilo = listUnits.FirstOrDefault(u => u.BaseFactor == 1000 && u.CubicPower == 0 && u.InverseCubicPower == 0);

        // The mass-form gram lookup is used only when both base units exist and UnitGram is not a
        // volume unit. The volume case is handled by the next block.
        if (baseUnitGram != null && baseUnitKilo != null && WorkingCopy.UnitGram != null && WorkingCopy.UnitKilo != null && WorkingCopy.UnitGram.DomainSubTypeName != "Volume")
        {
            // The lookup offers units of type "Mass" plus, through OR filters, the gram and kilo
            // base units, marked with HasBaseFactor false.
            formContext.AddFieldLookup(BestmixToken.Field_UnitGram, settings => settings.UnitGram!.Name, () =>
            {
                // The casts require FixedFilter to be a NorrorelFilter of ListUnit, or
                // InvalidCastException is thrown. With sets HasBaseFactor to false on the item
                // found in Items, and that same item is then passed to AddOrFilter.
                NorrorelGridContext<ListUnit> unitLookupCtx = CreateUnitLookupCtx(listUnits, "Mass");
                ((NorrorelFilter<ListUnit>)unitLookupCtx.FixedFilter).AddOrFilter(unitLookupCtx.Items.FirstOrDefault(l => l.Id == baseUnitGram.Id)!.With(u => u.HasBaseFactor = false));
                ((NorrorelFilter<ListUnit>)unitLookupCtx.FixedFilter).AddOrFilter(unitLookupCtx.Items.FirstOrDefault(l => l.Id == baseUnitKilo.Id)!.With(u => u.HasBaseFactor = false));

                // The prepared lookup is returned as a finished task.
                return Task.FromResult<NorrorelGridContext?>(unitLookupCtx);
            }, e =>
            {
                // After a pick, raises a change notification for PreferBaseUnitForGramKilo so
                // anything bound to it is refreshed.
                WorkingCopy.NotifyPropertyChanged(r => r.PreferBaseUnitForGramKilo);
                // No await is needed, so the handler returns a completed task after the
                // notification.
                return Task.CompletedTask;
            }, viewOnly: true, asEntityRequest: false)
                .WithIndentation(25)
                .WithAdditionalGridLink(canEdit: false)
                .WithEntityRequestOptions<ListUnit>(EntityRequestOptions.DefaultShowMultipleLinkedEntitiesDialog!
                    .With(Options.NavigateOptions!.With(_ => true).WithResetGridFilter(false).WithNavigateAlways()));
        }

        // When UnitGram is a volume unit, the gram lookup offers volume units instead. Its label
        // fills "{0}" with the translated sub-type name.
        if (baseUnitGram != null && WorkingCopy.UnitGram != null && WorkingCopy.UnitGram.DomainSubTypeName == "Volume")
        {
            // This lookup edits the same UnitGram as the mass variant above. The two conditions
            // differ only on the Volume sub-type test, so at most one gram lookup is added. Its
            // labelText is computed once here: the translated template has {0} replaced by the
            // translated sub-type, so the label changes only when the context is built again.
            formContext.AddFieldLookup(BestmixToken.LabelWithParameter_AsUnit, settings => settings.UnitGram!.Name, () =>
            {
                // Same builder as the mass gram lookup except that it offers Volume units, plus
                // the gram and kilo base units as OR filters.
                NorrorelGridContext<ListUnit> unitLookupCtx = CreateUnitLookupCtx(listUnits, "Volume");
                ((NorrorelFilter<ListUnit>)unitLookupCtx.FixedFilter).AddOrFilter(unitLookupCtx.Items.FirstOrDefault(l => l.Id == baseUnitGram.Id)!.With(u => u.HasBaseFactor = false));
                ((NorrorelFilter<ListUnit>)unitLookupCtx.FixedFilter).AddOrFilter(unitLookupCtx.Items.FirstOrDefault(l => l.Id == baseUnitKilo!.Id)!.With(u => u.HasBaseFactor = false));
                // Finished task, as in the other builders.
                return Task.FromResult<NorrorelGridContext?>(unitLookupCtx);
            }, e =>
            {
                // The same notification as the mass gram lookup, raised after every pick.
                WorkingCopy.NotifyPropertyChanged(r => r.PreferBaseUnitForGramKilo);

                return Task.CompletedTask;
            }, viewOnly: true, containerText: "Gram", labelText: TranslateToken.CreateDynamic(BestmixToken.LabelWithParameter_AsUnit).Translate().Replace("{0}", TranslateToken.CreateIcuByClient(() => WorkingCopy.UnitGram.DomainSubTypeName).Translate()), asEntityRequest: false)
                .WithIndentation(25)
                .WithAdditionalGridLink(canEdit: false)
                .WithEntityRequestOptions<ListUnit>(EntityRequestOptions.DefaultShowMultipleLinkedEntitiesDialog!
                    .With(Options.NavigateOptions!.With(_ => true).WithResetGridFilter(false).WithNavigateAlways()));
        }

        // Unlike the gram lookups, this one depends only on the catalog's kilo base unit, not on
        // WorkingCopy.UnitKilo being set. For example, with both base units present, a Mass
        // UnitGram and a non-inverse UnitKilo, the form gets the mass gram lookup and this kilo
        // lookup but no inverse lookup.
        if (baseUnitKilo != null)
        {
            // The displayed value reads UnitKilo through the null-forgiving operator.
            formContext.AddFieldLookup(BestmixToken.Field_UnitKilo, settings => settings.UnitKilo!.Name, () =>
            {
                // Same filter set as the mass gram lookup: Mass units plus both base units as OR
                // filters.
                NorrorelGridContext<ListUnit> unitLookupCtx = CreateUnitLookupCtx(listUnits, "Mass");
                ((NorrorelFilter<ListUnit>)unitLookupCtx.FixedFilter).AddOrFilter(unitLookupCtx.Items.FirstOrDefault(l => l.Id == baseUnitGram.Id)!.With(u => u.HasBaseFactor = false));
                ((NorrorelFilter<ListUnit>)unitLookupCtx.FixedFilter).AddOrFilter(unitLookupCtx.Items.FirstOrDefault(l => l.Id == baseUnitKilo.Id)!.With(u => u.HasBaseFactor = false));

                return Task.FromResult<NorrorelGridContext?>(unitLookupCtx);
            }, e =>
            {
                // The notification is raised first, then the IsInverse correction runs on the
                // newly chosen kilo unit.
                WorkingCopy.NotifyPropertyChanged(r => r.PreferBaseUnitForGramKilo);
                // Changing the kilo unit also corrects the fields that depend on IsInverse, which
                // decides whether the inverse-kilo lookup below applies.
                WorkingCopy.UnitKilo!.CorrectValueForDependingFields(r => r.IsInverse);

                return Task.CompletedTask;
            }, viewOnly: true, asEntityRequest: false)
                .WithIndentation(25)
                .WithAdditionalGridLink(canEdit: false)
                .WithEntityRequestOptions<ListUnit>(EntityRequestOptions.DefaultShowMultipleLinkedEntitiesDialog!
                    .With(Options.NavigateOptions!.With(_ => true).WithResetGridFilter(false).WithNavigateAlways()));
        }

        // The inverse-kilo lookup is shown only when the chosen kilo unit is inverse.
        if (baseUnitKilo != null && WorkingCopy.UnitKilo is { IsInverse: true })
        {
            // InverseUnitKilo uses the same Mass filter and OR filters as the kilo lookup. Among
            // the lookups here, only this one passes remainingRightField false.
            formContext.AddFieldLookup(BestmixToken.Field_InverseUnitKilo, settings => settings.InverseUnitKilo!.Name, () =>
            {
                NorrorelGridContext<ListUnit> unitLookupCtx = CreateUnitLookupCtx(listUnits, "Mass");
                ((NorrorelFilter<ListUnit>)unitLookupCtx.FixedFilter).AddOrFilter(unitLookupCtx.Items.FirstOrDefault(l => l.Id == baseUnitGram.Id)!.With(u => u.HasBaseFactor = false));
                ((NorrorelFilter<ListUnit>)unitLookupCtx.FixedFilter).AddOrFilter(unitLookupCtx.Items.FirstOrDefault(l => l.Id == baseUnitKilo.Id)!.With(u => u.HasBaseFactor = false));

                return Task.FromResult<NorrorelGridContext?>(unitLookupCtx);
            }, e =>
            {
                // Only the notification is raised. No dependent fields are corrected after an
                // inverse-kilo pick.
                WorkingCopy.NotifyPropertyChanged(r => r.PreferBaseUnitForGramKilo);

                return Task.CompletedTask;
            }, viewOnly: true, remainingRightField: false, asEntityRequest: false)
                .WithIndentation(25)
                .WithAdditionalGridLink(canEdit: false)
                .WithEntityRequestOptions<ListUnit>(EntityRequestOptions.DefaultShowMultipleLinkedEntitiesDialog!
                    .With(Options.NavigateOptions!.With(_ => true).WithResetGridFilter(false).WithNavigateAlways()));
        }

        // Depends on the catalog's kilo base unit being inverse, not on WorkingCopy.UnitKilo.
        if (baseUnitKilo is { IsInverse: true })
        {
            // Shows the kilo unit name read-only under the container text Kilo. Unlike the volume
            // gram lookup, no label text is filled in.
            formContext.AddFieldText(BestmixToken.LabelWithParameter_AsUnit, settings => settings.UnitKilo!.Name, viewOnly: true, containerText: "Kilo").WithIndentation(25);
        }

        // WorkingCopy is set after all branches, so every lookup added above binds to it.
        formContext.Entity = WorkingCopy;

        return formContext;
    }

    /// <summary>
    /// Runs when a cross-reference table is picked. It looks up the single connector of subtype
    /// connectorTypeName and writes its Id into the property named propertyName.
    /// </summary>
    private async Task RelationTableChanged(ListObject? listObject, string propertyName, string connectorTypeName)
    {
        // Choosing the empty item does not clear the linked property. The last connector Id
        // written stays on WorkingCopy.
        if (listObject == null)
        {
            //Do Nothing
            return;
        }

        // Matches connectors whose DomainSubTypeName equals the type name passed in.
        ApiFilter apiFilter = ApiFilter.ForField("DomainSubTypeName", connectorTypeName);
        // ToList materialises the result once, so the count checks and the index below all work on
        // one snapshot. For example, a count of 0 gives the not-found error, 2 gives the too-often
        // error, and 1 writes the Id.
        var connectors = (await ApiClient.GetListObjects<ListColumnsLookupTable>(apiFilter)).ToList();
        TranslationHelper.ValidatePropertyExists(propertyName, WorkingCopy, connectorTypeName);

        // Empty connector names and TEXT_PARAMETER… subtypes leave the property unchanged. This
        // check comes after the API query and the property validation, so both still run for these
        // names.
        if (string.IsNullOrEmpty(connectorTypeName) || connectorTypeName.StartsWith("TEXT_PARAMETER", StringComparison.OrdinalIgnoreCase))
        {
            //Do Nothing
            return;
        }

        // Exactly one connector must match the subtype. The message box is shown before the throw,
        // so the user sees the reason even if the caller swallows the exception.
        if (connectors.Count == 0)
        {
            // The message carries the connector type name that found no match.
            string errorMessage = BestmixToken.Validation_SubTypeNameConnectorNotFound.WithParams(connectorTypeName).Translate();
            // The caption is localised separately from the message, and the last argument is null.
            DialogHelpers.ShowInformationMessageBox(DialogHelpers.LocalizeCaption(NorrorelCaption.Instance.ErrorOccurredCaption), errorMessage, null);
            // Throwing stops the method before SetPropertyValue, so the linked property keeps its
            // previous value.
            throw new NorrorelValidationFailedException(errorMessage);
        }

        // More than one match is ambiguous. Nothing is written, and the existing value stays as it
        // was.
        if (connectors.Count > 1)
        {
            // Same show-then-throw pattern as the empty case. The message parameter comes from
            // GetLengthWithH on the connector list.
            string errorMessage = BestmixToken.Validation_SubTypeNameConnectorFoundTooOften.WithParams(connectors.GetLengthWithH()).Translate();
            DialogHelpers.ShowInformationMessageBox(DialogHelpers.LocalizeCaption(NorrorelCaption.Instance.ErrorOccurredCaption), errorMessage, null);
            throw new NorrorelValidationFailedException(errorMessage);
        }

        // The property is set by name, so propertyName must name a settable property of
        // ApplicationSettings whose type accepts the connector Id.
        WorkingCopy.SetPropertyValue(propertyName, connectors[0].Id);
    }

    /// <summary>
    /// Builds the import samples section from the builder's context, then adds visibility, required
    /// and change rules to its fields. Four lists are awaited first. The change handlers and
    /// lookups capture them, so later picks work against the lists as they were when the section
    /// was built.
    /// </summary>
    public async Task<NorrorelFormContext<ApplicationSettings>> CreateImportSamplesFormContext()
    {
        // The builder supplies the fields. The calls below reach them through GetField and chain
        // rules onto them.
        var ctx = EditApplicationSettingsContextBuilder.CreateImportSamplesContext(WorkingCopy);

        // Custom tables are selected by their DomainType value.
        ApiFilter filter = ApiFilter.ForField("DomainType", BestmixTableType.CustomTable);
        // Functional domains are the structure tables owned by the application's security account.
        // Custom tables are fetched separately below.
        ApiFilter filterAuthenticated = ApiFilter.ForField("AuthenticationAccountId", Bestmix.Frontend.ViewModels.Constants.ApplicationConstants.SecurityAccountId);
        // The list requests run in sequence, and each await finishes before the next request
        // starts.
        var allFunctionalDomains = await ApiClient.GetListObjects<ListStructureTable>(filterAuthenticated);
        var allStructureTables = await ApiClient.GetListObjects<ListStructureTable>(filter);
        // Lookup tables are fetched with no filter at all.
        var allLookupTables = await ApiClient.GetListReferenceObjects<ListLookupTable>();
        // Only label-information cross-reference tables flagged for samples are fetched. Every
        // lookup below filters this single list.
        var filterRelationTables = ApiFilter.ForField("DomainSubTypeName", BestmixCrossReferenceTableType.XLabelInformationCrossReferenceTable).And("DomainSamples", 1);
        // For example, a label information table with DomainSamples 0 is left out of this list, so
        // no lookup below can offer it.
        var allRelationTables = await ApiClient.GetListObjects<ListCrossReferenceTable>(filterRelationTables);
        // SampleProcessId gates most of the sample fields. IngredientXLabelProcessId gates the
        // quality, supplier and last-modified fields.
        Expression<Func<ApplicationSettings, bool>> sampleProcessIsVisible = settings => settings.SampleProcessId != null;
        // With SampleProcessId set and IngredientXLabelProcessId still empty, the sample fields
        // show while the quality profile, supplier label and last-modified field stay hidden.
        Expression<Func<ApplicationSettings, bool>> ingredientXLabelProcessIsVisible = settings => settings.IngredientXLabelProcessId != null;
        // Its item list is rebuilt when either process Id is set, because the candidate relations
        // depend on both processes.
        ctx.GetField(x => x.SampleToIngredientXLabelRelation)
                .WithVisibilityExpression(sampleProcessIsVisible)
                .WithValueItemsInvalidator(x => x.SampleProcessId != null)
                .WithValueItemsInvalidator(x => x.IngredientProcessId != null);

        // SampleProcessId is required and is the switch that shows most fields. Its change handler
        // runs the relation table process update for the samples domain and targets
        // SampleToIngredientXLabelRelation.
        ctx.GetField(x => x.SampleProcessId)
            .MakeRequired()
            .WithOnChangedFunction(id => RelationTableProcessChanged(id, DataStructureDomainsHelper.SamplesDomain, nameof(WorkingCopy.SampleToIngredientXLabelRelation), allFunctionalDomains, allStructureTables, allLookupTables));

        // Targets the same relation property as the sample process handler, but with the
        // ingredient process label domain.
        ctx.GetField(x => x.IngredientXLabelProcessId)
           .WithVisibilityExpression(sampleProcessIsVisible)
           .WithOnChangedFunction(id => RelationTableProcessChanged(id, DataStructureDomainsHelper.IngredientProcessXLabelDomain, nameof(WorkingCopy.SampleToIngredientXLabelRelation), allFunctionalDomains, allStructureTables, allLookupTables));

        // This relation is made required here, after its visibility rules. It is required only
        // while its process fields are visible.
        ctx.GetField(x => x.SampleToIngredientXLabelRelation)
            .MakeRequired();

        // Picking the sample relation table writes the samples connector Id into SampleProcessId,
        // not into the relation field itself.
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.SampleToIngredientXLabelRelation, BestmixToken.SysTable_SampleXIngredients, x => x.SampleToIngredientXLabelRelation, nameof(WorkingCopy.SampleProcessId), StructureFieldPapiTradeNames.SAMPLES_TRADENAME);

        // The visualisation, formula, supplier, bag weight and bulk density fields that follow
        // stay hidden until SampleProcessId has a value.
        ctx.GetField(x => x.IngredientXLabelVisualisationProfile)
           .WithVisibilityExpression(sampleProcessIsVisible);

        // The quality profile is the first field tied to the label process rather than to the
        // sample process.
        ctx.GetField(x => x.IngredientXLabelQualityCalculationProfile)
            .WithVisibilityExpression(ingredientXLabelProcessIsVisible);

        ctx.GetField(x => x.IngredientXLabelFormulaProfile)
            .WithVisibilityExpression(sampleProcessIsVisible);

        ctx.GetField(x => x.IngredientXLabelSupplierParameter)
            .WithVisibilityExpression(sampleProcessIsVisible);

        // Bag weight and the two bulk density defaults share the sample process rule.
        ctx.GetField(x => x.BagWeight)
            .WithVisibilityExpression(sampleProcessIsVisible);

        ctx.GetField(x => x.DefaultMinBulkDensity)
            .WithVisibilityExpression(sampleProcessIsVisible);

        ctx.GetField(x => x.DefaultMaxBulkDensity)
            .WithVisibilityExpression(sampleProcessIsVisible);

        // Indented deeper than the cross-reference lookups (40 vs 25) to show it sits under the
        // sample process.
        ctx.GetField(x => x.IngredientXLabelProcess)
            .WithVisibilityExpression(sampleProcessIsVisible)
            .WithIndentation(40)
            .WithValueItemsInvalidator(x => x.SampleProcessId != null);

        // All four label lookups write their connector Id into IngredientXLabelProcessId, so the
        // last one picked wins.
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.LabelInformationParameterLayoutCrossReference, BestmixToken.SysTable_IngredientXLabelXLayout, x => x.IngredientXLabelVisualisationProfile, nameof(WorkingCopy.IngredientXLabelProcessId), StructureFieldPapiTradeNames.IXL_LAYOUT_TRADENAME, dialogInfoToken: BestmixToken.Tooltip_ParameterLayoutInformation);
        // These three lookups use other cross-reference types and trade names, but all write into
        // IngredientXLabelProcessId, like the visualisation lookup before them.
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.SampleQualityCalculationProfileCrossReference, BestmixToken.SysTable_IngredientXLabelXQSpec, x => x.IngredientXLabelQualityCalculationProfile, nameof(WorkingCopy.IngredientXLabelProcessId), StructureFieldPapiTradeNames.IXL_QSPEC_TRADENAME);
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.ProductFormulaProfileCrossReference, BestmixToken.SysTable_IngredientXLabelXFormulaSpec, x => x.IngredientXLabelFormulaProfile, nameof(WorkingCopy.IngredientXLabelProcessId), StructureFieldPapiTradeNames.IXL_FSPEC_TRADENAME);
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.SupplierParameterLayoutCrossReference, BestmixToken.SysTable_IngredientXLabelXSLayout, x => x.IngredientXLabelSupplierParameter, nameof(WorkingCopy.IngredientXLabelProcessId), StructureFieldPapiTradeNames.IXL_SLAYOUT_TRADENAME);

        // The empty item lets the user clear these optional profiles, which the change handler
        // then leaves linked as described there.
        ctx.GetField(x => x.IngredientXLabelVisualisationProfile)
           .WithHasEmptyItem();

        // Each of the four profiles gets an empty item. Picking it reaches the change handler with
        // a null list object.
        ctx.GetField(x => x.IngredientXLabelQualityCalculationProfile)
           .WithHasEmptyItem();

        ctx.GetField(x => x.IngredientXLabelFormulaProfile)
           .WithHasEmptyItem();

        ctx.GetField(x => x.IngredientXLabelSupplierParameter)
           .WithHasEmptyItem();

        // The supplier label shows with the label process, not with the sample process.
        ctx.AddFieldLabel(BestmixToken.Field_SupplierInformation)
            .WithVisibilityExpression(ingredientXLabelProcessIsVisible);

        // FormulaProfile visibility is set a second time, here bound to IngredientXLabelProcessId
        // instead of SampleProcessId.
        ctx.GetField(x => x.IngredientXLabelFormulaProfile)
            .WithVisibilityExpression(ingredientXLabelProcessIsVisible);
        // The last-modified field follows the label process, like the supplier label.
        ctx.GetField(x => x.IngredientXLabelLastModifiedParameter)
            .WithVisibilityExpression(ingredientXLabelProcessIsVisible);

        // Returns the builder's context, now carrying the rules added above.
        return ctx;
    }

    /// <summary>
    /// Builds the CalveTix section. The builder creates the context, then two helpers add the base
    /// fields and the LCIA fields, each awaited in turn.
    /// </summary>
    public async Task<NorrorelFormContext<ApplicationSettings>> CreateCalveTixFormContext()
    {
        var ctx = EditApplicationSettingsContextBuilder.CreateCalveTixContext(WorkingCopy);
        // Base fields go first so the environment selector sits above the fields it locks. Both
        // sections must be added before the environment can change.
        await AddCalveTixBaseFields(ctx);
        // Starts only after the base fields are in place.
        await AddCalveTixLciaFields(ctx);

        return ctx;
    }

    /// <summary>
    /// The Sustell section needs no data from the API. Everything comes from the context builder.
    /// </summary>
    public async Task<NorrorelFormContext<ApplicationSettings>> CreateSustellFormContext()
    {
        // The method contains no await, so it completes synchronously and returns the builder's
        // context in an already completed task.
        var ctx = EditApplicationSettingsContextBuilder.CreateSustellContext(WorkingCopy);

        return ctx;
    }

    #region CrossReferenceTableLookups

    /// <summary>
    /// Adds four cross-reference lookups, one per table type. Each is bound to a property of
    /// ExessConnectorCrossReferenceTables and writes into the Id property named by its string
    /// argument.
    /// </summary>
    private void AddCrossReferenceTableLookups(NorrorelFormContext<ApplicationSettings> ctx)
    {
        // If _listCrossReferenceTables is null, the ?. passes null on to
        // AddCrossReferenceTableLookup instead of an empty sequence. The filter is deferred, so it
        // runs against the list as it is when the lookup enumerates it, not as it is here.
        var ingredientCrossReferenceTables = _listCrossReferenceTables?
            .Where(x => x.TableType.IdAsEnum == BestmixCrossReferenceTableType.IngredientCrossReferenceTable);
        // Each lookup is restricted to tables of one type, so a field can only be bound to a table
        // of the matching kind. The string argument must match the name used for this reference by
        // the ExESS connector lookup, and a typo is not caught at compile time.
        AddCrossReferenceTableLookup(ctx, ingredientCrossReferenceTables, BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name, BestmixToken.Field_Ingredient, x => x.ExessConnectorCrossReferenceTables.IngredientCrossReference, "IngredientCrossReferenceId", BestmixConnectorType.ExESS.Name);

        // Recipe tables, filtered in the same deferred way as the ingredient tables.
        var recipeCrossReferenceTables = _listCrossReferenceTables?
            .Where(x => x.TableType.IdAsEnum == BestmixCrossReferenceTableType.RecipeCrossReferenceTable);
        AddCrossReferenceTableLookup(ctx, recipeCrossReferenceTables, BestmixCrossReferenceTableType.RecipeCrossReferenceTable.Name, BestmixToken.Field_Recipe, x => x.ExessConnectorCrossReferenceTables.RecipeCrossReference, "RecipeCrossReferenceId", BestmixConnectorType.ExESS.Name);

        // Product master tables for the product lookup.
        var productMasterCrossReferenceTables = _listCrossReferenceTables?
            .Where(x => x.TableType.IdAsEnum == BestmixCrossReferenceTableType.ProductMasterCrossReferenceTable);
        AddCrossReferenceTableLookup(ctx, productMasterCrossReferenceTables, BestmixCrossReferenceTableType.ProductMasterCrossReferenceTable.Name, BestmixToken.Field_Product, x => x.ExessConnectorCrossReferenceTables.ProductMasterCrossReference, "ProductMasterCrossReferenceId", BestmixConnectorType.ExESS.Name);

        // Data language tables. The lookup that follows uses a framework label token rather than
        // an application token.
        var dataLanguageCrossReferenceTables = _listCrossReferenceTables?
            .Where(x => x.TableType.IdAsEnum == BestmixCrossReferenceTableType.DataLanguageCrossReferenceTable);
        AddCrossReferenceTableLookup(ctx, dataLanguageCrossReferenceTables, BestmixCrossReferenceTableType.DataLanguageCrossReferenceTable.Name, NorrorelTranslateToken.Field_Language, x => x.ExessConnectorCrossReferenceTables.LanguageCrossReference, "LanguageCrossReferenceId", BestmixConnectorType.ExESS.Name);
    }

    #endregion

    /// <summary>
    /// Builds the connector input section. When it is visible, the method adds the environment and
    /// key fields, then starts one list request per mapping entry. Each entry's fields are added
    /// when its request finishes, so the returned context may still be filling.
    /// </summary>
    public async Task<NorrorelFormContext<ApplicationSettings>> CreateInputContext()
    {
        NorrorelFormContext<ApplicationSettings> ctx = new NorrorelFormContext<ApplicationSettings>(this);

        #region LC connector

        // When the section is hidden, none of these fields are added and no lists are fetched. The
        // context still gets WorkingCopy below.
        if (MyFeedPrintIsVisible)
        {
            // The title is added only inside the visibility check, so a hidden section leaves no
            // heading.
            ctx.AddFieldTitle(BestmixToken.Navigation_MyFeedPrint);
            // Any environment change calls RefreshForm and discards the picked value m. The
            // rebuilt form reads the new environment.
            ctx.AddFieldEnumLookup(BestmixApplicationSettingKey.MyFeedPrintEnvironment.TranslateToken, x => x.MyFeedPrintEnvironment, BestmixMyFeedPrintEnvironment.GetAll(), m => RefreshForm());

            // The key stays read-only while no environment is chosen. The environment lookup calls
            // RefreshForm on change, so this flag is read again when the form is rebuilt.
            ctx
                .AddFieldText(BestmixToken.Field_ApiKey, x => x.MyFeedPrintConnectorApiKey, 600)
                .WithMaxLength(256)
                .WithIsReadOnly(WorkingCopy.MyFeedPrintEnvironment.IsNullOrEmpty())
                ;

            // A single request serves all cross-reference tables, which are then split by Token.
            // The Where queries are deferred, but they run over this list already fetched, so
            // there is no further request.
            var crossReferenceTable = await ApiClient.GetListObjects<ListCrossReferenceTable>(null);

            // Each Where selects tables by exact Token match against the name of one token.
            var ingredientCrossReferenceTables = crossReferenceTable.Where(x => x.Token == NorrorelToken.Ingredient.Name);
            var originCrossReferenceTables = crossReferenceTable.Where(x => x.Token == NorrorelToken.Origin.Name);
            var siteCrossReferenceTables = crossReferenceTable.Where(x => x.Token == BestmixToken.Site.Name);
            // This holds both nutrient kinds. Each nutrient mapping below narrows it to its own
            // token.
            var inputNutrientCrossReferenceTables = crossReferenceTable.Where(x => x.Token == BestmixToken.Field_InputNutrient.Name || x.Token == BestmixToken.Field_ResultNutrient.Name);


            // Keys listed here are held out of the first pass over valueMethodMap and run only
            // after the calculation label. A new nutrient-style entry must be added here too, or
            // it will show among the earlier mappings.
            string[] LCIAFields =
            [
                BestmixToken.Field_InputNutrient.Name,
                BestmixToken.Field_ResultNutrient.Name
            ];

            // Set up your mapping dictionary
            Dictionary<string, Action> valueMethodMap = new Dictionary<string, Action>
            {
                { BestmixToken.Field_Ingredient.Name, () => ApiClient.GetListObjects<ListIngredient>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Reference.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintIngredientCrossReferenceFeedNameMapping,
                                    ingredientCrossReferenceTables,
                                    j.Result.Select(x => new ListLookup(x.Reference, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_Ingredient.Name,() => ctx.AddFieldCheckbox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    // The order of this list sets the order of the fields: the mapping comes
                    // first, then the checkbox. Null names are dropped, and a key with no entry in
                    // methodMap is skipped by TryGetValue.
                    var keys = new[] { BestmixToken.Field_Reference.Name, BestmixToken.Field_Ingredient.Name }
                    .Where(key => key != null)
                    .ToList();

                    // ForEach runs the actions in key order: the feed name mapping first, then the
                    // checkbox.
                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            // The mapping action reads j.Result. The request has finished when the
                            // continuation runs, so Result returns at once, or throws an
                            // AggregateException if the request failed.
                            method();
                        }
                    });
                })},
                {
                BestmixToken.Field_Origin.Name, () => ApiClient.GetListObjects<ListOrigin>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Reference.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintOriginCrossReferenceFeedNameMapping,
                                    originCrossReferenceTables,
                                    j.Result.Select(x => new ListLookup(x.Reference, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_Ingredient.Name,() => ctx.AddFieldCheckbox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    // Same construction as the ingredient entry, using origins and the origin
                    // cross-reference tables.
                    var

                    keys = new[] { BestmixToken.Field_Reference.Name, BestmixToken.Field_Ingredient.Name }
                    .Where(key => key != null)
                    .ToList();

                    // Same order as the ingredient entry: the mapping first, then the checkbox.
                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })},
                {
                BestmixToken.Field_Site.Name, () => ApiClient.GetListObjects<ListSite>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Reference.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintSiteCrossReferenceFeedNameMapping,
                                    siteCrossReferenceTables,
                                    j.Result.Select(x => new ListLookup(x.Reference, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_Ingredient.Name,() => ctx.AddFieldCheckbox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    // Site entry, built the same way with sites and the site cross-reference
                    // tables.
                    var keys
                    =
                    new[] { BestmixToken.Field_Reference.Name, BestmixToken.Field_Ingredient.Name }
                    .Where(key => key != null)
                    .ToList();

                    // The actions run in key order, mapping before checkbox.
                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })},
                {
                BestmixToken.Field_InputNutrient.Name, () => ApiClient.GetListObjects<ListIngredient>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Token.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintInputNutrientCrossReferenceFeedNameMapping,
                                    inputNutrientCrossReferenceTables.Where(x => x.Token == BestmixToken.Field_InputNutrient.Name),
                                    j.Result.Select(x => new ListLookup(x.Token, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_MyFeedPrint.Name,() => ctx.AddFieldCheckbox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    // Nutrient entries are keyed by Token rather than Reference, so their lookups
                    // are built from each item's Token.
                    var keys
                    = new[] { BestmixToken.Field_Token.Name, BestmixToken.Field_MyFeedPrint.Name }
                    .Where(key => key !=
                    null)
                    .ToList();

                    // Here the mapping comes first under the Token key and the checkbox second
                    // under the MyFeedPrint key.
                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })},
                {
                BestmixToken.Field_ResultNutrient.Name, () => ApiClient.GetListObjects<ListIngredient>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Token.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintResultNutrientCrossReferenceFeedNameMapping,
                                    inputNutrientCrossReferenceTables.Where(x => x.Token == BestmixToken.Field_ResultNutrient.Name),
                                    j.Result.Select(x => new ListLookup(x.Token, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_MyFeedPrint.Name,() => ctx.AddFieldCheckbox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    // Same as the input nutrient entry, but narrowed to the result nutrient token
                    // and bound to its own mapping property.
                    var keys
                    = new[] { BestmixToken.Field_Token.Name, BestmixToken.Field_MyFeedPrint.Name }
                    .Where(key => key !=
                    null)
                    .ToList();

                    // Runs the result nutrient mapping, then the checkbox.
                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })
                },
            };


            // The entries outside the impact-calculation set run here, before the unit system
            // field, and those in LCIAFields run after the calculation label further down. Each
            // entry only starts its list request and returns at once. Its fields are added to ctx
            // later, in the continuation, once the list has arrived, so they do not wait for the
            // awaits that follow.
            valueMethodMap
                .Where(x => !LCIAFields.Contains(x.Key))
                .Select(x => x.Value)
                .ForEach(x => x());

            // This is awaited, so the unit system field is added after the first pass has started
            // its requests. It is not necessarily added after the fields those requests add.
            var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>(null);

            // A lookup grid over the fetched unit systems, built with the three optional arguments
            // left null.
            var unitSystemsGridCtx = GridContextBuilder.CreateLookupEditContext<ListUnitSystem>(unitSystems, null, null, null);

            // Unit system lookup at width 300. Its info dialog is titled by the field-information
            // tooltip filled with this field's label.
            ctx.AddFieldLookupedit(BestmixToken.Field_MyFeedPrint_UnitSystem, x => x.MyFeedPrintUnitSystem, unitSystemsGridCtx, 300)
            .WithInformationTokenDialogCommand(
            FieldInformationDialogViewModel.CreateDialogCommand(
            BestmixImage.Connectors,
            BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_MyFeedPrint_UnitSystem),
            BestmixToken.UILabel_MyFeedPrint_UnitSystemInformation,
            this));

            // The LCIA label is added before the nutrient requests start, so their fields can only
            // arrive after it.
            ctx.AddFieldLabel(BestmixToken.Field_LCIACalculation);

            // These are the nutrient entries held back from the first pass so that their mappings
            // follow the impact-calculation label. Their fields also land in ctx only when their
            // own request completes.
            valueMethodMap
                .Where(x => LCIAFields.Contains(x.Key))
                .Select(x => x.Value)
                .ForEach(x => x());


            #endregion
        }

        // The entity is set last, after every field has been registered or scheduled. The
        // continuations add fields to this same ctx instance.
        ctx.Entity = WorkingCopy;

        // Returned while the continuations may still be running, so the caller can see ctx gain
        // fields after it already holds the context.
        return ctx;
    }
}
