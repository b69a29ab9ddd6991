/*
 * Dialog that offers a set of wizard-launching buttons for either import or export, chosen by the
 * isImport flag. The constructor picks the window setting key, icon, title and subtitle for that
 * direction. It builds the buttons through ImportExportWizardHelper, which receives a callback
 * that closes this dialog.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Wizard.ImportExport;

public class SelectImportExportViewModel : ButtonBarDialogViewModelBase
{
    public override NorrorelTranslateToken DisplayToken { get; }
    
    public NorrorelTranslateToken SubTitleToken
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(SubTitleToken));
        }
    }

    public SelectImportExportViewModel(ViewModelBase wizardOwner, bool isImport, ITabManager tabManager)
    {
        // Window settings are stored under separate keys for import and export.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
            isImport ? UserSettingKey.SelectImport : UserSettingKey.SelectExport, 400, 200);

        Icon = isImport ? NorrorelImage.Import : NorrorelImage.Export;

        // The helper gets TryCloseAsync as its close callback, so it can close this dialog.
        var helper = new ImportExportWizardHelper(wizardOwner, null, async () => await TryCloseAsync(), tabManager);

        DisplayToken = isImport ? BestmixToken.Button_ImportData : BestmixToken.Button_ExportData;
        SubTitleToken = isImport ? BestmixToken.UiLabel_WhichDataDoYouWantToImport : BestmixToken.UiLabel_WhichDataDoYouWantToExport;
        // Buttons are sorted by their translate tokens before they are shown.
        Buttons = isImport
            ? helper.GetImportButtons().OrderByToken()
            : helper.GetExportButtons().OrderByToken();
    }
}
