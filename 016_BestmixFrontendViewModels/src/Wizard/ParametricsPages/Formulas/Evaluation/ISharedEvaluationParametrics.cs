/*
 * Shared state for parametric evaluation pages: the Parametrics object, a template with extra
 * information values, and a flag asking for a refresh.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Formulas.Evaluation
{
    public interface ISharedEvaluationParametrics : ISharedConfiguration
    {
        Parametrics Parametrics { get; set; }
        IHasExtraInformationValues Template { get; set; }
        bool ParametricsNeedsRefresh { get; set; }
    }
}
