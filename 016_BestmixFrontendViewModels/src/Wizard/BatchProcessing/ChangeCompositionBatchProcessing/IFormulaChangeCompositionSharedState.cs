/*
 * Shared state for the formula change composition batch wizard. It holds the composition and
 * consolidated composition rows as observable collections, and the ingredient whose constraints
 * are reused, both as an object and as a nullable id. It also holds the selected material typed
 * ids, enum helpers, and the choices for taking over amounts and for replacing declarations or
 * versions.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

public interface IFormulaChangeCompositionSharedState : ISharedPendingChanges, ISharedConfiguration
{
    List<int> CustomerIdsFromSelectedFormula { get; set; }
    NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> CompositionRows { get; set; }
    NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow> ConsolidatedCompositionRows { get; set; }
    ListIngredient UseConstraintsOfIngredient { get; set; }
    int? UseConstraintsOfIngredientId { get; set; }
    List<NorrorelTypedId> MaterialTypedIds { get; set; }
    bool TakeOverAmountGeneral { get; set; }
    FormulaTranslatedEnumHelper FormulaTranslatedEnumHelper { get; set; }
    FormulaTranslatedEnumHelper FormulaTranslatedInPercentEnumHelper { get; set; }
    string ChangeConstraintsFor { get; set; }
    string ActionName { get; set; }
    bool ReplaceDeclaration { get; set; }
    bool ReplaceToNewVersion { get; set; }

    /// <summary>
    /// Maps an active product id to its product master id.
    /// </summary>
    Dictionary<int, int> ProductMasterIdByActiveProductId { get; set; }
}
