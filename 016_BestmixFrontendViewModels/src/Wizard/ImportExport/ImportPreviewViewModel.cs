/*
 * Wizard page that shows a grid previewing the data about to be imported, and acts as the wizard's
 * finishing page. On each activation it asks the shared import state's preview helper to load
 * import data when needed, and shows any log entries from that load as a message. It rebuilds the
 * grid context if the helper asks for a default one. It then records the configuration id, so that
 * a later activation can tell whether the configuration was swapped. Finishing depends only on
 * CanFinishPreview.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.Frontend.ViewModels.Wizard.ImportExport;

/// <summary>
///     This ViewModel provides a preview grid to give an overview about what will be imported.
/// </summary>
public class ImportPreviewViewModel : WizardPageViewModelBase, IWizardFinisher, IWizardImportPreview
{
    private readonly ISharedImportExport _sharedImportExport;

    /// <summary>
    /// Configuration id recorded at the end of the last activation. It is null before the first
    /// activation, so any configuration with a non-null id counts as changed on the first visit.
    /// </summary>
    private int? _configurationId;

    public ImportPreviewViewModel(ISharedImportExport sharedImportExport, NorrorelTranslateToken goToFinishButton)
    {
        _sharedImportExport = sharedImportExport;
        GoToFinishButtonText = goToFinishButton;
    }

    public override NorrorelTranslateToken DisplayToken => _sharedImportExport.PreviewHelper.DisplayToken;

    public NorrorelTranslateToken GoToFinishButtonText
    {
        get => field;
        private set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(GoToFinishButtonText));
        }
    }
    
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Import;
    
    public NorrorelTranslateToken SubTitleToken
    {
        get => field;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(SubTitleToken));
        }
    }

    public INorrorelGridContext PreviewGridContext
    {
        get;
        set
        {
            if (Equals(field, value)) return;
            field = value;
            OnPropertyChanged(nameof(PreviewGridContext));
        }
    }

    public bool CanFinishPreview
    {
        get;
        set
        {
            if (field == value) return;
            field = value;
            OnPropertyChanged(nameof(CanFinishPreview));
        }
    } = true;
    
    public bool FinishFast => false;

    public override async Task OnActivated()
    {
        await base.OnActivated();

        if (ShouldLoadPreviewImportData())
        {
            var result = await _sharedImportExport.PreviewHelper.LoadImportData();
            // Log entries from the load are shown as a message but do not stop the activation; the
            // grid is still set up afterwards.
            if (result.Log.Any()) _sharedImportExport.PreviewHelper.GetFrontendTaskResult(this, result).ShowMessage(DialogProvider, this);
        }


        if (_sharedImportExport.PreviewHelper.CreateDefaultGridContext)
        {
            PreviewGridContext = _sharedImportExport.PreviewHelper.CreateGridContext();
        }
        // This is recorded after the load, so the next activation reloads only if the
        // configuration changed in between.
        _configurationId = _sharedImportExport.Configuration?.Id;
    }

    private bool ShouldLoadPreviewImportData()
    {
        bool configChanged = _sharedImportExport.Configuration?.Id != _configurationId;
        // If Configuration is null, WorkingCopyId lifts to null, which is not 0, so this flag is
        // true in that case.
        bool hasWorkingCopyData = _sharedImportExport.Configuration?.WorkingCopyId != 0;
        // A load happens only for a preview import with a working copy, and then only if the
        // configuration changed, a refresh was requested, or there are no temp store ids yet.
        return _sharedImportExport.IsPreviewImport && hasWorkingCopyData && (configChanged || _sharedImportExport.RefreshPreviewImport || _sharedImportExport.TempStoreIds.IsNullOrEmpty());
    }
    
    public Task<bool> OnFinish()
    {
        // Returns CanFinishPreview, which starts as true.
        return Task.FromResult(CanFinishPreview);
    }

}
