/*
 * Shows a material evaluation report as a wizard page and lets the wizard close from it. On
 * activation, and only while the shared state reports pending changes, it first recalculates the
 * material evaluation rows if they are stale. It then fetches the report definition named in the
 * configuration settings and builds a composite report for the main formula, which it publishes
 * through Reports. The flags on the shared state gate all of this, so coming back to the page
 * without changes keeps the report already shown.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.ApproveProductionOrder;
using Norrorel.Framework.Frontend.Classes.Wizard;

namespace Bestmix.Frontend.ViewModels.Wizard.MaterialEvaluation;

[UseViewFrom(typeof(ReportPreviewViewModel))]
public class MaterialEvaluationReportPreviewViewModel<TFormula> : WizardPageViewModelBase, IWizardFinisher where TFormula : Formula
{
    private readonly ISharedMaterialEvaluation _sharedState;
    private readonly TFormula _formula;
    private NorrorelCompositeReport _reports;
    public NorrorelCompositeReport Reports 
    { 
        get => _reports;
        set
        {
            if (Equals(_reports, value)) return;
            _reports = value;
            OnPropertyChanged();
        }
    }
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ReportPreview;

    public MaterialEvaluationReportPreviewViewModel(ISharedMaterialEvaluation sharedState, TFormula formula)
    {
        _sharedState = sharedState;
        _formula = formula;
    }

    public override async Task OnActivated()
    {
        // Nothing is recalculated or reloaded unless an earlier step set this flag, so repeated
        // activations without edits are cheap.
        if (_sharedState.HasPendingChanges)
        {
            if (_sharedState.HasMaterialEvaluationPendingChanges)
            {
                // The row calculation also receives the ingredients-step flag, so it knows whether
                // that step changed as well.
                await ExecuteSharedFunction<Configuration>(SharedFunction.RationMaterialEvaluationCalculateWizardRows, _sharedState.Configuration,
                       new FormulaCalculateMaterialEvaluationRowsArg<TFormula>(_formula, true, _sharedState.HasIngredientsStepPendingChanges));

                // This flag is cleared only after the awaited calculation returns, so a
                // calculation that throws leaves it set and the next activation retries.
                _sharedState.HasMaterialEvaluationPendingChanges = false;
            }

            // The report starts empty, so when no report definition id is configured the page
            // shows an empty report instead of the previous one.
            var selectedReports = new NorrorelCompositeReport();
            var configuration = _sharedState.Configuration;
            var formulaId = _sharedState.MainFormula.Id;
            if (configuration.Settings.MaterialEvaluationReportDefinitionId.HasValue)
            {
                // The cast is safe here because HasValue was checked just above.
                var reportDefinition = await ApiClient.Get<ReportDefinition>((int)configuration.Settings.MaterialEvaluationReportDefinitionId);
                selectedReports = await new FrontEndReportHelper(this).AddReportDefinitionForMaterialEvaluation(this, configuration, reportDefinition, formulaId, _sharedState);
            }
            Reports = selectedReports;
            // This is cleared last, after Reports is assigned, so an exception while loading the
            // report leaves the page marked for reload.
            _sharedState.HasPendingChanges = false;
        }
    }

    public Task<bool> OnFinish()
    {
        // Finishing needs no extra work, so returning true lets the wizard close at once.
        return Task.FromResult(true);
    }

    public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Close;
    public bool FinishFast => false;
}
