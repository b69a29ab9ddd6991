using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using System.IO;

namespace Bestmix.Frontend.ViewModels.Wizard.Translation;

/// <summary>
/// Page where the user picks the folder holding translation files; the file paths go into the
/// shared state for the overview page.
/// </summary>
public class SelectImportFilesTranslationViewModel : WizardPageViewModelBase {
    private readonly ISharedImportExport _sharedState;

    private INorrorelFormContext _resultContext;
    public INorrorelFormContext ResultContext {
        get => _resultContext;
        private set {
            if (Equals(_resultContext, value))
                return;
            _resultContext = value;
            this.OnPropertyChanged(nameof(ResultContext));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Settings;

    private string _importFolder;
    public string ImportFolder {
        get => _importFolder;
        // An unchanged value is ignored; any change marks the shared state as pending so the
        // overview reloads its files.
        set {
            if (string.Equals(_importFolder, value, StringComparison.Ordinal)) return;

            _sharedState.HasPendingChanges = true;
            _importFolder = value;
            this.OnPropertyChanged(nameof(ImportFolder));

            // An unreadable or missing folder leaves Files null, which validation reports as no
            // import file existing.
            try {
                _sharedState.Files = Directory.GetFiles(value);
            } catch (Exception) {
                _sharedState.Files = null;
            }
        }
    }

    public SelectImportFilesTranslationViewModel(ISharedImportExport sharedState) {
        _sharedState = sharedState;
        Header = BestmixToken.UILabel_SetTheImportSettings;
    }

    public override async Task OnInitialized() {
        await base.OnInitialized();
        CreateContext();
    }

    /// <summary>
    /// Unlike the other pages, base.EvaluatePage is not called here; only the folder and its files
    /// are checked.
    /// </summary>
    public override Task<bool> EvaluatePage() {
        Errors.Clear();
        validateImportFiles();

        return Task.FromResult(!Errors.Any());
    }

    private void validateImportFiles() {
        if (ImportFolder.IsNullOrEmpty()) {
            Errors.Add(BestmixToken.UILabel_NoImportFolderSelected);
            return;
        }

        // Files are checked again here because they may have been removed after the folder was
        // read.
        if (_sharedState.Files == null || _sharedState.Files.Any(file => !File.Exists(file))) Errors.Add(BestmixToken.UiLabel_NoImportFileExists);
    }

    private void CreateContext() {
        var ctx = new NorrorelFormContext<SelectImportFilesTranslationViewModel>(this);

        ctx.Entity = this;
        ctx.AddFieldFolderEdit(BestmixToken.UiLabel_ImportFolder, BestmixToken.Select_Folder, x => x.ImportFolder, Norrorel.Framework.Enums.DisplayWidth.Large).WithIsRequired();

        ResultContext = ctx;
    }
}
