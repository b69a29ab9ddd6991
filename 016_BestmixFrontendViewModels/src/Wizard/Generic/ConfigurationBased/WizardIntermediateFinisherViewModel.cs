/*
 * An abstract wizard page that can stand in for the wizard's finisher. SwitchFinisher(false) saves
 * the current finisher, records what a later export should target, registers this page as finisher
 * and unregisters the saved page. SwitchFinisher(true) puts the saved page back. OnFinish first
 * asks the subclass through CanFinish, then queues ExportReportToFile on the task manager. That
 * export runs on the UI thread, shows its result and, for list reports, closes the configurations.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Business.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.Frontend.ViewModels.Wizard.Multiblend.Report;
using Bestmix.Frontend.ViewModels.Wizard.Report;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

public abstract class WizardIntermediateFinisherViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private ISharedConfiguration _sharedState;
    private Configuration? _defaultConfiguration;
    private bool _isMultiblend;
    private bool _finishFast;
    private RecipeItemReportPreviewViewModel? _recipeItemReportPreviewViewModel;
    /// <summary>
    /// Non-null only while this page has replaced the original finisher, so it tells SwitchFinisher
    /// which switch has already happened.
    /// </summary>
    private IWizardPageViewModel _initialFinisher;
    private IDomainObject? _reportEntity;

    protected abstract Task<bool> CanFinish();

    protected WizardIntermediateFinisherViewModel(ISharedConfiguration sharedState, Configuration? defaultConfiguration = null)
    {
        _sharedState = sharedState;
        _defaultConfiguration = defaultConfiguration;
    }

    /// <summary>
    /// Finally PreviewReport wegwerfen und den Ursprünglichen wiederherstellen
    /// </summary>
    /// <param name="useInitialFinisher"></param>
    public async Task SwitchFinisher(bool useInitialFinisher, bool enableFastFinish = false)
    {
        // The fast-finish flag is updated on every call, even when neither branch below runs.
        _finishFast = enableFastFinish;

        // Each branch acts only when the state would actually change, so a repeated call with the
        // same argument only updates the flag.
        if (useInitialFinisher && _initialFinisher is not null)
        {
            // The saved page is registered again at its recorded PageIndex before it becomes
            // finisher and the pages are synced.
            await Wizard.RegisterPage(_initialFinisher, _initialFinisher.PageIndex);
            Wizard.RegisterFinisher((IWizardFinisher)_initialFinisher);
            await Wizard.SyncPages(false);
            // Cleared so that a later SwitchFinisher(false) can capture the current finisher
            // again.
            _initialFinisher = null;
        }
        else if(!useInitialFinisher && _initialFinisher is null)
        {
            _initialFinisher = Wizard.Finisher;

            // Methoden aus dieser Klasse wollen Export/Print auf Anzeige bzw. auf die dazugehörigen Recipes anwenden.
            // Aber bei der Multiblend Rezeptur gibt es keine ReportDefinition weil die Liste sich ggf mehrfach ändern kann
            if (_initialFinisher is RecipeItemReportPreviewViewModel recipeItemReportPreviewViewModel)
            {
                // In the multiblend case the export later asks this preview for its selected ids,
                // mapped to domain objects, at export time.
                _isMultiblend = true;
                _recipeItemReportPreviewViewModel = recipeItemReportPreviewViewModel;
            }
            else if (_initialFinisher is ReportPreviewViewModel { ReportEntity: not ReportDefinition or null } reportPreviewViewModel)
            {
                // The pattern matches whenever ReportEntity is not a ReportDefinition, null
                // included, so this field can stay null.
                _reportEntity = reportPreviewViewModel.ReportEntity;
            }

            // This page becomes finisher before the original page is unregistered, and the sync
            // comes last.
            Wizard.RegisterFinisher(this);
            await Wizard.UnregisterPage(_initialFinisher);
            await Wizard.SyncPages(false);
        }
    }

    public ISharedConfiguration GetReportSharedState()
    {
        return _sharedState;    
    }

    private async Task ExportReportToFile()
    {
        // When ExportFile is null or empty, the queued task finishes without exporting.
        if (_sharedState.Configuration.Settings.ExportFile?.Length > 0)
        {
            await UiThreadInvoker.Invoke(async () =>
            {
                // Stays null when neither a multiblend preview nor a report entity was captured,
                // and is handed to ExportAsync as null.
                List<IDomainObject>? reports = null;
                if (_isMultiblend)
                {
                    reports = [
                        ..(await _recipeItemReportPreviewViewModel!.MapSelectedIdsToDomainObjects()).Cast<IDomainObject>()
                    ];
                }  
                else if (_reportEntity is not null)
                { 
                    reports = [
                        _reportEntity
                    ];
                }

                var result = await TaskDefinitionReportHelper.ExportAsync(this, _sharedState.Configuration, reports);
                // A successful result is replaced by a generic success message built from the
                // configuration type's token; a failure is passed on unchanged.
                var resultToShow = !result.IsSuccess
                    ? result
                    : FrontendTaskResult.Success(_sharedState.Configuration.ConfigurationComposedType.TranslateToken,
                        BestmixToken.MsgBox_ReportSuccessfullyGenerated.WithParams(_sharedState.Configuration.ConfigurationComposedType.TranslateToken));
                if (resultToShow.IsSuccess)
                {
                    ApplicationServices.DialogProvider.ShowHideableDialog(
                        this, resultToShow.Title, resultToShow.Message, resultToShow.Title, image: resultToShow.MsgBoxImage);
                }
                else
                {
                    resultToShow.ShowMessage(ApplicationServices.DialogProvider, this);
                }

                // Configurations are closed for list reports only, and this happens whether the
                // export succeeded or failed.
                if (_sharedState.Configuration.ConfigurationTypeName == BestmixConfigurationType.ListReport.Name)
                {
                    await CloseConfiguration();
                }
            });
        }
    }

    /// <summary>
    /// The default configuration is closed first. The shared one is closed only when its DomainKey
    /// differs, so the same configuration is not closed twice. If no default was given, the
    /// comparison is made against null, and the shared configuration is closed unless its DomainKey
    /// is null.
    /// </summary>
    private async Task CloseConfiguration()
    {
        if (_defaultConfiguration != null)
        {
            await ApiClient.Close(_defaultConfiguration);
        }

        if (_sharedState.Configuration != null)
        {
            if (_sharedState.Configuration.DomainKey != _defaultConfiguration?.DomainKey)
            {
                await ApiClient.Close(_sharedState.Configuration);
            }
        }
    }

    /// <summary>
    /// Returns true as soon as the export is queued, before it runs, so the export's outcome never
    /// changes this result.
    /// </summary>
    public async Task<bool> OnFinish()
    {
        if (!await CanFinish()) return false;
        ApplicationServices.TaskManager.EnqueueTask(_sharedState.Configuration.ConfigurationComposedType.TranslateToken, ExportReportToFile);
        return true;
    }

    /// <summary>
    /// Only after a switch that enables fast finish do both buttons show the wizard-finish text
    /// instead of the page name and Close.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => !_finishFast ? DisplayToken : NorrorelTranslateToken.Button_WizardFinish;

    public NorrorelTranslateToken FinishButtonText => !_finishFast ? NorrorelTranslateToken.Button_Close : NorrorelTranslateToken.Button_WizardFinish;

    public bool FinishFast => _finishFast;

}
