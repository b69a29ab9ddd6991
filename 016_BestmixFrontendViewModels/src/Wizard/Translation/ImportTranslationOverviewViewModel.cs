/*
 * Shows the last page of the translation import wizard: a grid with one row per translation file
 * found among the shared file list, marked importable or not, and on finish passes only the
 * importable files to the wizard helper. OnInitialized first fills the file list and then builds
 * the grid, whose rows are read live from that list. OnActivated rebuilds the list only when an
 * earlier page has set the shared pending-changes flag. Whether the wizard can finish is worked
 * out from the same list, so the grid, the finish check and the import always agree.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Translations;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;

namespace Bestmix.Frontend.ViewModels.Wizard.Translation;

public class ImportTranslationOverviewViewModel : WizardPageViewModelBase, IWizardFinisher {
    private readonly ISharedImportExport _sharedState;
    private readonly ImportExportWizardHelper _wizardHelper;

    private INorrorelGridContext _resultContext;
    public INorrorelGridContext ResultContext {
        get => _resultContext;
        private set {
            if (Equals(_resultContext, value)) return;
            _resultContext = value;
            this.OnPropertyChanged(nameof(ResultContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Overview;

    /// <summary>
    /// True as soon as one file is importable, and false for an empty list, e.g. 3 files with 1
    /// importable gives true.
    /// </summary>
    public bool CanFinish => _traFiles.Any(file => file.CanImport);

    /// <summary>
    /// The same collection instance is kept and only its contents are replaced, so the grid's
    /// DynamicItems delegate keeps seeing current rows.
    /// </summary>
    private readonly NorrorelObservableCollection<TranslationMetaFileInfo> _traFiles = new ();
   
    public ImportTranslationOverviewViewModel(ISharedImportExport sharedState, ImportExportWizardHelper wizardHelper) {
        _sharedState = sharedState;
        _wizardHelper = wizardHelper;
        Header = BestmixToken.UiLabel_ImportOverview;
    }

    public override async Task OnInitialized() {
        await base.OnInitialized();
        await UpdateTranslationFiles();
        CreateContext();
    }

    public override async Task OnActivated() {
        await base.OnActivated();
        // The list is reloaded only after an earlier page flagged a change, such as a new import
        // folder, so plain back-and-forth navigation keeps the current list.
        if (_sharedState.HasPendingChanges) await UpdateTranslationFiles();
    }

    private async Task UpdateTranslationFiles() {
        // The languages are loaded from the API first so each file can be matched against them by
        // the helper.
        var languages = (await ApiClient.GetListObjects<ListDataLanguage>()).ToList();  // to list is necessary, match language of file with entity is not translatable.
        _traFiles.ReplaceAll(TranslationFileSystemHelper.GetTranslationFiles(_sharedState.Files, languages));
        // The flag is cleared after the rebuild so the next activation without changes skips the
        // reload.
        _sharedState.HasPendingChanges = false;
    }

    private void CreateContext() {
        var ctx = new NorrorelGridContext<TranslationMetaFileInfo>();

        // A delegate instead of a copy, so rows added by ReplaceAll after this point still show.
        ctx.DynamicItems = () => _traFiles;
        // The status column hands the whole row object to GetResultImage and GetTooltip, which
        // cast it back, and its width is fixed at 60 pixels.
        ctx.AddFieldImage(BestmixToken.Field_Status, x => x, GetResultImage, GetTooltip, id => string.Empty, 0).WithWidthInPixels(60);
        ctx.AddFieldLabel(BestmixToken.Field_FileName, file => file.FileName);

        // helpers for code maintainability, these 2 fields are objects whose toString methode doesn't translate to what is needed.
        ctx.AddFieldLabel(BestmixToken.Field_Item, file => file.EntityType.Name);
        ctx.AddFieldLabel(BestmixToken.Field_Field, file => file.FieldToken.TokenTranslatedValue);

        ctx.AddFieldLabel(BestmixToken.Field_LanguageParenth, file => file.Language);

        ResultContext = ctx;
    }

    public NorrorelImage GetResultImage(object x) {
        // A null row or one that cannot be imported gets the Cancel image, and every other row
        // gets Ok.
        if (!(((TranslationMetaFileInfo)x)?.CanImport ?? false)) return NorrorelImage.Cancel;
        return NorrorelImage.Ok;
    }

    private static string GetTooltip(object x) {
        return (string)(((TranslationMetaFileInfo)x)?.CanImport ?? false ? NorrorelTranslateToken.Errors_CanBeImported : NorrorelTranslateToken.Errors_CannotBeImported);
    }

    /// <summary>
    /// Returns CanFinish to the wizard, so when nothing is importable a message is shown and false
    /// is returned. Otherwise only the importable rows go to ImportTranslations, e.g. 4 files with
    /// 3 importable passes 3.
    /// </summary>
    public Task<bool> OnFinish() {
        if (CanFinish)
            _wizardHelper.ImportTranslations(_traFiles.Where(x => x.CanImport).ToList(), Wizard.CurrentPage);
        else
            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_NoFilesThatCanBeImported, BestmixToken.UiLabel_ImportTranslations, MsgBoxButton.Ok, MsgBoxImage.Information);

        return Task.FromResult(CanFinish);
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UiLabel_Import;
    public NorrorelTranslateToken FinishButtonText => BestmixToken.UiLabel_Import;
    /// <summary>
    /// Always false, so this page does not take part in fast finishing.
    /// </summary>
    public bool FinishFast => false;
}
