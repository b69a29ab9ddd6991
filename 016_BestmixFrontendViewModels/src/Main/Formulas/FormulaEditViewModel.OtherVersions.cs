// ApplyTemplateSettings(formContext) of another generation of FormulaEditViewModel: it keys the header form's code,
// description, extended description and folder fields and applies the template settings to them, and calls
// ApplyRevisionCodeSettingsAsync, which exists nowhere. Nothing calls ApplyTemplateSettings (the header form is built by
// EditViewModelBase.CreateHeaderFormContext and FormulaGeneralViewModel applies the template settings to its own form),
// so it was moved here unchanged from FormulaEditViewModel.19.cs and this file is left out of the build.
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Events;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using Constants = Norrorel.Framework.Constants;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public abstract partial class FormulaEditViewModel<TFormula>
    : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel,
        IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
    where TFormula : Formula
{
    public async Task ApplyTemplateSettings(Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<TFormula> formContext)
    {
        // Opening from a multiblend main or sub recipe locks the code, description and extended
        // description fields below.
        var isCopiedFromSingleFormula =
            FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);

        var codeField = formContext.GetField(x => x.Code);
        codeField.Key = FormulaFormFieldKey.Code;

        // A new formula gets its code elsewhere, so the user may not type or edit it here; the
        // same applies to copies from a multiblend.
        if (IsNewlyCreatedEntity || isCopiedFromSingleFormula)
        {
            codeField.IsReadOnly = true;
            codeField.EditButtonIsEnabled = false; // PBI 565 Disable a number of functions
        }

        await ApplyRevisionCodeSettingsAsync(formContext);

        var descField = (NorrorelFormField<MultiLanguageText>)formContext.GetField(x => x.Description);
        descField.Key = FormulaFormFieldKey.Descr;
        descField.IsReadOnly = isCopiedFromSingleFormula;
        // Editing the description marks the formula as having changed properties, so the change
        // tracker reports it dirty even when no other tracked property changed.
        descField.OnFieldUserEdited = (x) =>
        {
            ((ChangesTrackerBase<SingleFormulaChanges, SingleFormulaChangedEventArgs>)Entity.ChangeManagement.FormulaChanges).MakeDirty(
                SingleFormulaChanges.General);
            return Task.CompletedTask;
        };

        var extDescrField = (NorrorelFormField<MultiLanguageText>)formContext.GetField(x => x.ExtendedDescription);
        extDescrField.Key = FormulaFormFieldKey.ExtDescr;
        extDescrField.IsReadOnly = isCopiedFromSingleFormula;
        // Same dirty marking as for the description, so an edited extended description is also
        // seen as an unsaved change.
        extDescrField.OnFieldUserEdited = (x) =>
        {
            ((ChangesTrackerBase<SingleFormulaChanges, SingleFormulaChangedEventArgs>)Entity.ChangeManagement.FormulaChanges).MakeDirty(
                SingleFormulaChanges.General);
            return Task.CompletedTask;
        };

        // A new formula binds the Folder object itself, while an existing one binds its display
        // value; both use the same form key so template settings find the field either way.
        if (IsNewlyCreatedEntity)
        {
            var folderField = formContext.GetField(m => m.Folder);
            folderField.Key = FormulaFormFieldKey.Folder;
        }
        else
        {
            // The null-forgiving operator assumes an existing formula always has a folder when
            // this binding is evaluated.
            var folderField = formContext.GetField(m => m.Folder!.DisplayValue);
            folderField.Key = FormulaFormFieldKey.Folder;
        }

        // Template settings are applied last so they act on the keys set on the fields above.
        var formSettings = GetPropertySettings();
        formContext.ApplyTemplateSettings(formSettings!);
    }
}
