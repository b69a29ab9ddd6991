/*
 * Holds mutable state that other code reads and writes through the shared-state interfaces it
 * implements, with no logic of its own beyond setup. The constructor only creates every collection
 * empty and stores the given configuration. All other members are plain settable properties, so no
 * order of calls is enforced. The derived class adds a map from sub-entity ids to lists of
 * main-entity ids and a flag.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;

public class RecipeChangeCompositionSharedState : IFormulaChangeCompositionSharedState, ISharedPendingChanges, ISharedConfiguration
{

    /// <summary>
    /// Collections start empty rather than null, so callers can enumerate or add to them at once;
    /// strings, the ingredient, the nullable id and both helpers stay null, and every bool stays
    /// false until set.
    /// </summary>
    public RecipeChangeCompositionSharedState(Configuration configuration)
    {
        CustomerIdsFromSelectedFormula = [];
        CompositionRows = [];
        ConsolidatedCompositionRows = [];
        MaterialTypedIds = [];
        ProductMasterIdByActiveProductId = [];
        Configuration = configuration;
    }


    public List<int> CustomerIdsFromSelectedFormula { get; set; }
    public string ChangeConstraintsFor { get; set; }

    public ListIngredient UseConstraintsOfIngredient { get; set; }
    /// <summary>
    /// Nothing here keeps this id in step with UseConstraintsOfIngredient, so whoever sets one must
    /// set the other.
    /// </summary>
    public int? UseConstraintsOfIngredientId { get; set; }
    public NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> CompositionRows { get; set; }
    public NorrorelObservableCollection<BatchProcessingChangeConsolidatedCompositionMaterialRow> ConsolidatedCompositionRows { get; set; }
    public List<NorrorelTypedId> MaterialTypedIds { get; set; }

    public Dictionary<int, int> ProductMasterIdByActiveProductId { get; set; }

    public bool HasPendingChanges { get; set; }
    public Configuration Configuration { get; set; }

    public bool TakeOverAmountGeneral { get; set; }
    public string ActionName { get; set; }
    public bool ReplaceDeclaration { get; set; }
    public bool ReplaceToNewVersion { get; set; }

    public FormulaTranslatedEnumHelper FormulaTranslatedEnumHelper { get; set; }
    public FormulaTranslatedEnumHelper FormulaTranslatedInPercentEnumHelper { get; set; }
}

public class RecipeChangeSubEntityCompositionSharedState : RecipeChangeCompositionSharedState, ISharedSubEntitySharedState
{
    /// <summary>
    /// The base constructor runs first, so all inherited collections already exist when this
    /// dictionary is created.
    /// </summary>
    public RecipeChangeSubEntityCompositionSharedState(Configuration configuration) : base(configuration)
    {
        MainEntityIdsBySubEntityId = [];
    }

    public bool HasExecutedEntitiesFunction { get; set; }
    /// <summary>
    /// Only the outer dictionary is created; each inner list must be added by the caller before
    /// values are appended to it.
    /// </summary>
    public Dictionary<int, List<int>> MainEntityIdsBySubEntityId { get; set; }
}
