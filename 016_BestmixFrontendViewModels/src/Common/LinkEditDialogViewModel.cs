/*
 * Holds a link string and a multi-language description for one link being added or edited, and
 * binds both to a form that is built in the constructor. Confirm checks the entered link before
 * the dialog is accepted. A blank link, or one that matches another known link regardless of case,
 * shows a warning and returns false. Otherwise Confirm returns true.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;

/// <summary>
/// Simple dialog for editing a link (URL + description).
/// Checks that a link is entered and that it is not a duplicate.
/// </summary>
public class LinkEditDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    private NorrorelFormContext<LinkEditDialogViewModel> _formContext;
    private string _link;
    private MultiLanguageText _description;
    private readonly HashSet<string> _existingLinks;
    /// <summary>
    /// Null when adding, so no entered link is exempt from the duplicate check.
    /// </summary>
    private readonly string _originalLink;
    private readonly NorrorelTranslateToken _entityToken;

    public NorrorelFormContext<LinkEditDialogViewModel> FormContext
    {
        get => _formContext;
        set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    public string Link
    {
        get => _link;
        set
        {
            // Ordinal comparison here means a change that only alters case still raises a
            // notification, even though duplicate checking ignores case.
            if (string.Equals(_link, value, StringComparison.Ordinal)) return;
            _link = value;
            OnPropertyChanged(nameof(Link));
        }
    }

    public MultiLanguageText Description
    {
        get => _description;
        set
        {
            if (_description == value) return;
            _description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    /// <summary>
    /// Creates a new LinkEditDialogViewModel.
    /// </summary>
    /// <param name="existingLink">Existing link to edit, or null for add.</param>
    /// <param name="existingLinks">Collection of existing links for duplicate checking.</param>
    /// <param name="entityToken">Token representing the entity type for error messages. Falls back to Field_Link.</param>
    public LinkEditDialogViewModel(LinkValue existingLink = null, IEnumerable<string> existingLinks = null, NorrorelTranslateToken entityToken = null)
    {
        // Adding starts with an empty link and an empty description, while _originalLink stays
        // null.
        Link = existingLink?.Link ?? string.Empty;
        Description = existingLink?.Description ?? new MultiLanguageText();
        _originalLink = existingLink?.Link;
        _entityToken = entityToken;
        // A null collection yields an empty set, so Confirm then never reports a duplicate.
        _existingLinks = existingLinks != null
            ? new HashSet<string>(existingLinks, StringComparer.OrdinalIgnoreCase)
            : new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        DialogTitle = BestmixToken.Navigation_Links;
        ConfirmOverrideToken = NorrorelTranslateToken.Button_Save;
        UseModernStyle = false;
        Width = 800;
        Height = 400;
        IsResizable = true;

        // Runs last, after Link and Description already hold their starting values.
        BuildFormContext();
    }

    private void BuildFormContext()
    {
        FormContext = new NorrorelFormContext<LinkEditDialogViewModel>(this)
        {
            Entity = this
        };
        FormContext.AddFieldFileEdit(
            BestmixToken.Field_Link,
            BestmixToken.UiLabel_AddLink,
            x => x.Link,
            DisplayWidth.Medium300).WithIsRequired(true).WithIsTextEditable(true).TriggersOnPropertyChanged = true;
        FormContext.AddFieldMultiLanguage(
            NorrorelTranslateToken.Field_Description,
            x => x.Description,
            DisplayWidth.Medium300);
    }

    /// <summary>
    /// Both checks run synchronously, and their result is wrapped in a completed task.
    /// </summary>
    public override Task<bool> Confirm()
    {
        // Check for empty link
        if (string.IsNullOrWhiteSpace(Link))
        {
            // Whitespace-only input such as "   " is treated as empty.
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.ErrMsg_LinkRequired,
                null,
                MsgBoxButton.OK,
                MsgBoxImage.Warning);
            return Task.FromResult(false);
        }


        // Check for duplicate (excluding current link if editing)
        if (!string.Equals(Link, _originalLink, StringComparison.OrdinalIgnoreCase)
            && _existingLinks.Contains(Link))
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.ErrMsg_LinkAlreadyExists.WithParams(_entityToken ?? BestmixToken.Field_Link),
                null,
                MsgBoxButton.OK,
                MsgBoxImage.Warning);
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }
}
