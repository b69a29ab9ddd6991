/*
 * Runs a formula equation over the entities selected in a configuration as a queued backend job,
 * then turns the per-formula errors into readable log lines. StartExecutingEquation derives the
 * formula type from the configuration's composed type, enqueues the function and waits for its
 * result. It then releases the entity locks through the lock helper before building the log. An
 * empty list means the job reported no errors or did not report success.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ApiFunctions;
using System.Linq;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.FormulasEquationExecution
{
    public class FormulasEquationWizardHelper
    {
        private readonly Configuration _configuration;
        private readonly EntityLockHelper _entityLockHelper;
        private readonly IQueuedBackendClient _queuedBackendClient;

        private IQueuedFunctionJob _executeRationsEquationJob = null!;
        private ExecuteFormulasEquationResult _result = null!;

        public FormulasEquationWizardHelper(Configuration configuration, IQueuedBackendClient queuedBackendClient,
            EntityLockHelper entityLockHelper)
        {
            _configuration = configuration;
            _queuedBackendClient = queuedBackendClient;
            _entityLockHelper = entityLockHelper;
        }

        public async Task<List<string>> StartExecutingEquation()
        {
            List<string> logLines = new();

            // Recipe-equation configurations map to the Recipe type name and ration-equation ones
            // to Ration. Any other composed type passes an empty type name on.
            var type =
                _configuration.ConfigurationComposedType.Name == BestmixConfigurationComposedType.BatchProcessingRecipesEquations.Name
                    ? BestmixDomainType.Recipe.Name
                    : _configuration.ConfigurationComposedType.Name == BestmixConfigurationComposedType.BatchProcessingRationsEquations.Name
                        ? BestmixDomainType.Ration.Name
                        : string.Empty;

            var executeFormulasEquationArg = new ExecuteFormulasEquationArg(_configuration.Selections.ObjectCollection1.EntityIds.ToList(),
                _configuration.Settings.EvaluationEquationId, type);

            _executeRationsEquationJob = await _queuedBackendClient.EnqueueFunction(BestmixDomainType.Configuration,
                ApiFunction.ExecuteFormulasEquation, executeFormulasEquationArg);

            _result = await _executeRationsEquationJob.GetResult<ExecuteFormulasEquationResult>();

            // Locks are released after the result arrives and before logging, whether or not the
            // job returned errors.
            await _entityLockHelper.UnlockEntityGroup();
            // Lines are built only when the job succeeded and still returned error entries;
            // otherwise the empty list created above is returned.
            if (_result.JobSuccessed && _result.ErrorInfo.Any())
            {
                logLines = CreateLogLines(_result.ErrorInfo);
            }

            return logLines;
        }

        private List<string> CreateLogLines(List<BatchProcessingEquationsErrorInfo> errorInfo)
        {
            // The first entry is a fixed header, so a non-empty result always has one more line
            // than there are errors.
            List<string> logLines = new() { "Batch processing of equations not succeeded: \n\n" };
            foreach (var info in errorInfo)
            {
                string line;
                // The customer segment is inserted after the site only when a customer description
                // is present. Each line ends with a newline.
                if (string.IsNullOrEmpty(info.FormulaCustomerDescription))
                {
                    line = $"{info.FormulaCode} - {info.FormulaDescription} - {info.FormulaVersion} - Site {info.FormulaSiteDescription}: {info.EquationCode} - {info.EquationError} \n";
                }
                else
                {
                    line = $"{info.FormulaCode} - {info.FormulaDescription} - {info.FormulaVersion} - Site {info.FormulaSiteDescription} - Customer {info.FormulaCustomerDescription}: {info.EquationCode} - {info.EquationError} \n";
                }
                logLines.Add(line);
            }
            return logLines;
        }
    }
}
