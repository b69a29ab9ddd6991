/*
 * Shared state for the ingredient analysis wizard, holding the configuration and pending-change
 * flags and exposing its helper both directly and as the equation-preview executor.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IHasEquationPreview;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;

public class SharedBatchProcessingIngredientAnalysis: ISharedEquationPreview, ISharedConfiguration, ISharedPendingChanges
{
    public SharedBatchProcessingIngredientAnalysis(BatchProcessingIngredientAnalysisHelper batchProcessingIngredientAnalysisHelper)
    {
        // Both flags start true, so a new instance counts as having unsaved, changed values before
        // anything is edited.
        HasPendingChanges = ValuesChanged = true;
        BatchProcessingIngredientAnalysisHelper = batchProcessingIngredientAnalysisHelper;
    }

    public Configuration? Configuration { get; set; }

    public bool HasPendingChanges { get; set; }

    public bool ValuesChanged { get; set; }

    public BatchProcessingIngredientAnalysisHelper BatchProcessingIngredientAnalysisHelper { get; }

    public ICanExecuteEquationPreview CanExecuteEquationPreview => BatchProcessingIngredientAnalysisHelper;

    /// <summary>
    /// Always the ingredient domain type name, whatever the configuration.
    /// </summary>
    public string ForDomainTypeName => BestmixDomainType.Ingredient.Name;
}
