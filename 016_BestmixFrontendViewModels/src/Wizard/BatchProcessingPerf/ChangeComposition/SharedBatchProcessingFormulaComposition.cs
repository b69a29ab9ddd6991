/*
 * Holds the state that wizard steps read and write through one shared instance, exposed under
 * three interfaces so code that only needs configuration or pending-change tracking can take a
 * narrower view. The constructor stores the caller's configuration and creates empty row and
 * customer id lists; the other properties stay unset until assigned.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition;

/// <summary>
/// Gemeinsame State für alle Schritte des Formel-Mischungsassistenten.
/// </summary>
public class SharedBatchProcessingFormulaComposition : IFormulaChangeCompositionSharedState, ISharedPendingChanges, ISharedConfiguration
{
    public SharedBatchProcessingFormulaComposition(Configuration configuration)
    {
        // Starts true, so a new instance reports pending changes before anything has been edited.
        HasPendingChanges = true;
        CompositionRows = [];
        CustomerIdsFromSelectedFormula = [];
        Configuration = configuration;
    }

    public Configuration Configuration { get; set; }

    public bool HasPendingChanges { get; set; }

    public ListIngredient? UseConstraintsOfIngredient { get; set; }

    public int? UseConstraintsOfIngredientId { get; set; }

    public string? ConcentrateRationCompositionType { get; set; }

    public NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> CompositionRows { get; set; }

    public List<NorrorelTypedId> MaterialTypedIds { get; set; } = [];

    public Dictionary<int, int> ProductMasterIdByActiveProductId { get; set; } = [];

    public List<int> CustomerIdsFromSelectedFormula { get; set; }

    public bool TakeOverAmountGeneral { get; set; }

    public bool ReplaceDeclaration { get; set; }
    public bool ReplaceToNewVersion { get; set; }

    /// <summary>
    /// Not set by the constructor, so this and the percent helper are null until assigned despite
    /// their non-nullable types.
    /// </summary>
    public FormulaTranslatedEnumHelper FormulaTranslatedEnumHelper { get; set; }

    public FormulaTranslatedEnumHelper FormulaTranslatedInPercentEnumHelper { get; set; }

    /// <summary>
    /// An explicit interface member, reachable only through an IFormulaChangeCompositionSharedState
    /// reference; it is null until assigned.
    /// </summary>
    NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow> IFormulaChangeCompositionSharedState.ConsolidatedCompositionRows { get; set; }
    public string ChangeConstraintsFor { get; set; }

    public string? ActionName { get; set; }
}
