using Norrorel.Framework.Core;

using Bestmix.Domain.DomainObjects.Formulas;

using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// Contains all data needed to process ration compositions in a batch context.
/// </summary>
/// <param name="Rations">List of rations to process</param>
/// <param name="SelectedMaterialsByCustomerLookup">Lookup of material IDs by customer ID</param>
/// <param name="ProductMasterIdsByConcentrateRecipeId">Lookup of product master IDs by concentrate recipe ID</param>
public record RationChangeCompositionData(
    List<Ration> Rations,
    ILookup<int, NorrorelTypedId> SelectedMaterialsByCustomerLookup,
    Dictionary<int, List<int>> ProductMasterIdsByConcentrateRecipeId);
