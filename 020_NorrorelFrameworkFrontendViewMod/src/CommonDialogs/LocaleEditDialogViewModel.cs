/*
 * Edits a multi-language text in a grid with one row per language entry, showing its code and its
 * text, and reports the outcome through Result. The constructor only sets up the grid.
 * OnInitialized must run before the grid reads its rows or SetAll and HasPendingChanges are used,
 * because it creates the working clone in ModifiedMultiLanguageText. Confirming, or accepting
 * pending changes, sets Result to the clone, and declining keeps the original. isEditable controls
 * the text column, CanConfirm and the Set All button.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

public class LocaleEditDialogViewModel : DialogViewModelBase, ICanCancel, ICanConfirm
{
    private readonly MultiLanguageText _originalMultiLanguageText;
    private readonly NorrorelGridField _textField;
    /// <summary>
    /// Set by Confirm so that closing afterwards no longer counts the edits as pending.
    /// </summary>
    private bool _confirmed;

    public NorrorelGridContext<LocaleValue> LocaleContext { get; }

    public override NorrorelTranslateToken DisplayToken { get; }

    public override NorrorelImage Image => NorrorelImage.Language;

    public bool AllowRichTextFormat { get; }

    public MultiLanguageText? ModifiedMultiLanguageText
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged(nameof(ModifiedMultiLanguageText));
        }
    }

    public MultiLanguageText? Result
    {
        get;
        private set
        {
            field = value;
            OnPropertyChanged(nameof(Result));
        }
    }


    public LocaleEditDialogViewModel(NorrorelTranslateToken fieldtoken, MultiLanguageText? multiLanguageText, int? maxLength, string footerText, bool allowRichTextFormat, bool isEditable)
    {
        AllowRichTextFormat = allowRichTextFormat;

        // A null input becomes an empty MultiLanguageText, so cloning and the ToJson comparison
        // always have an object to work on.
        _originalMultiLanguageText = multiLanguageText ?? new MultiLanguageText();


        LocaleContext = new NorrorelGridContext<LocaleValue>();
        LocaleContext.AddFieldLabel(NorrorelTranslateToken.Field_Language, x => x.Language!.Code);

        _textField = LocaleContext
            .AddFieldText(fieldtoken, x => x.Text, true);

        if (maxLength.HasValue)
        {
            _textField.MaxLength = maxLength;
        }

        _textField.WithAllowRichTextFormat(AllowRichTextFormat)
            .WithIsEditable(isEditable);

        _textField.WidthInStars = 1;

        LocaleContext.ShowAutoFilterRow = false;
        LocaleContext.ImmediateUpdateRowPosition = false;
        LocaleContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.LocaleEdit_GridLayout);
        // The lambda is read lazily, so the grid gets null until OnInitialized assigns the clone.
        LocaleContext.DynamicItems = () => ModifiedMultiLanguageText;


        // The dialog title is fixed; fieldtoken serves only as the text column header and as the
        // field name in the keep-changes message.
        DisplayToken = NorrorelTranslateToken.MsgBox_SetTranslationsTitle;
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.LocaleEdit_Dialog, 800, 300);
        CanConfirm = isEditable;

        if (isEditable)
        {
            CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Button_SetAll, CommandBuilder.Create(SetAll)));
        }

        UseModernStyle = false;
        FooterText = footerText;
        HideFooterBusySpinner = true;
    }

    public override bool CanConfirm { get; }

    public override Task OnInitialized()
    {
        ModifiedMultiLanguageText = _originalMultiLanguageText.Clone();
        // Result starts as the original, so a dialog closed without confirming yields the
        // unchanged text.
        Result = _originalMultiLanguageText;

        LocaleContext.SelectedColumn = _textField;
        // Selects the row for the current data language, or no row if no entry has that language
        // id.
        LocaleContext.SelectedItem = ModifiedMultiLanguageText.FirstOrDefault(x => x.LanguageId == ClientContext.CurrentDataLanguageId);
        return Task.CompletedTask;
    }

    private void SetAll()
    {
        var item = LocaleContext.SelectedItem;

        if (item is null)
        {
            return;
        }

        // Copies the selected row's text into every language; with no row selected, nothing
        // changes.
        ModifiedMultiLanguageText!.SetTextAll(item.Text);
    }

    public override Task<bool> HasPendingChanges()
    {
        var curtext = ModifiedMultiLanguageText!.ToJson();
        var orgtext = _originalMultiLanguageText?.ToJson();

        // Changes are pending only while the dialog is unconfirmed and the clone's JSON differs
        // from the original's: editing one language and closing gives true, but after Confirm it
        // gives false.
        return Task.FromResult(!_confirmed && curtext != orgtext);
    }

    public override Task<bool> HandlePendingChanges(Func<Task>? confirmAction = null, Func<Task>? denyAction = null)
    {
        // Wraps the caller's callbacks so Result is set before they run: accepting publishes the
        // clone and declining restores the original.
        return base.HandlePendingChanges(() =>
        {
            Result = ModifiedMultiLanguageText;
            confirmAction?.Invoke();
            return Task.CompletedTask;
        }, () =>
        {
            Result = _originalMultiLanguageText;
            denyAction?.Invoke();
            return Task.CompletedTask;
        });
    }


    public override Task<bool> Confirm()
    {
        _confirmed = true;
        Result = ModifiedMultiLanguageText;
        return Task.FromResult(true);
    }

    protected override bool? ShowKeepPendingChangesMessage()
    {
        // The question names the edited field and defaults to No.
        return DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_KeepPendingChanges_WithArgumentProperty.WithParams(_textField.Token.TokenTranslatedValue), NorrorelTranslateToken.MsgBox_KeepPendingChangesTitle, MsgBoxButton.YesNo, MsgBoxImage.Question, defaultButton: MsgBoxResult.No);
    }
}
