/*
 * Equation preview support for batch wizards. The shared state exposes an
 * ICanExecuteEquationPreview that previews and saves for an origin view model and a configuration,
 * along with a values-changed flag and a domain type name.
 */
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IHasEquationPreview;

public interface ICanExecuteEquationPreview
{
    /// <summary>
    /// The tuple's two lists are unnamed, so callers tell them apart by position.
    /// </summary>
    Task<(List<EquationPreviewDto>, List<EquationPreviewDto>)> EquationPreview(ViewModelBase origin, Configuration configuration);
    Task<bool> SaveChanges(ViewModelBase origin, Configuration configuration);
}

public interface ISharedEquationPreview : ISharedConfiguration, ISharedPendingChanges
{
    bool ValuesChanged { get; set; }
    ICanExecuteEquationPreview CanExecuteEquationPreview { get; }
    string ForDomainTypeName { get; }
}
