/*
 * Holds state shared by the evaluation wizard pages on top of the shared configuration: the chosen
 * parametrics, a template, a formula-project flag and a refresh flag that starts as true.
 */
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation;

public class SharedEvaluationParametrics:SharedConfiguration, ISharedEvaluationParametrics
{
    public Parametrics Parametrics { get; set; }
    public IHasExtraInformationValues Template { get; set; }
    public bool IsFormulaProject { get; set; }
    public bool ParametricsNeedsRefresh { get; set; } = true;
}
