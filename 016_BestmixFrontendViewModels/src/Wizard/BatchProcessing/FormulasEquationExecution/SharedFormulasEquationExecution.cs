/*
 * Mutable state shared by the equation-execution wizard pages: the configuration being processed,
 * a pending-changes flag, and the flag the processing page sets to request execution.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.FormulasEquationExecution
{
    public class SharedFormulasEquationExecution : ISharedConfiguration, ISharedPendingChanges
    {
        public Configuration Configuration { get; set; } = null!;
        public bool HasPendingChanges { get; set; }
        public bool CanStartEquationExecution { get; set; }
    }
}
