/*
 * An edit screen for a Claim with a general header form and a separate declaration form for the
 * multilingual FixedText. The declaration part is shown only to users with the declaration
 * feature. The declaration form context is built once base initialization has finished. Tab
 * validation maps bound fields only for the general tab.
 */
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using CommonDialogs = Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

namespace Bestmix.Frontend.ViewModels.Management;

public class ClaimEditViewModel : EditViewModelBase<Claim>, IHasTabIndexValidation
{
    private const int TabIndexGeneral = 0;

    private const short FixedTextMaxLength = 800;

    /// <summary>
    /// Ten error flags, indexed by tab; index 0 is the general tab.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    public int SelectedTabIndex
    {
        get { return field; }
        set
        {
            if (field == value)
                return;

            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedTabIndex)));
        }
    }

    /// <summary>
    /// The permission check returns false instead of throwing when the feature is missing.
    /// </summary>
    public bool IsDeclarationVisible => Permissions.HasFeature(BestmixFeature.ManageDeclaration, throwExceptionIfNoPermission: false);

    public NorrorelFormContext<Claim> DeclarationFormContext
    {
        get { return field; }
        private set
        {
            if (Equals(field, value))
                return;

            field = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeclarationFormContext)));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // This is created only after the base initialization has completed.
        DeclarationFormContext = CreateDeclarationFormContext();
    }

    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == TabIndexGeneral)
            return TabValidator.GetBoundFields(
                HeaderFormContext);

        // Any other tab index returns an empty list, so no fields map to it.
        return [];
    }

    private NorrorelFormContext<Claim> CreateDeclarationFormContext()
    {
        NorrorelFormContext<Claim> formContext = new();

        // FixedText accepts rich text up to 800 characters, and one token serves as both the
        // footer and the information dialog text.
        formContext.AddFieldMultiLanguage(BestmixToken.Field_FixedText, x => x.FixedText)
            .WithInformationTokenDialogCommand(
                CommonDialogs.FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.Claim,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_FixedText), BestmixToken.UiLabel_FixedText_Info, this))
            .WithFooterText(BestmixToken.UiLabel_FixedText_Info)
            .WithAllowRichTextFormat(true)
            .WithMaxLength(FixedTextMaxLength);

        // The delegate reads Entity lazily, so the form always binds to the current entity.
        formContext.DynamicEntity = () => Entity;

        return formContext;
    }
}
