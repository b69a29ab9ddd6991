/*
 * Lookup data gathered when a formula is opened: a dimension, production properties stored in
 * nested dictionaries, customer overlay descriptions, the active product typed id for each product
 * master id, and the ingredient ids assigned to the site.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using System.Collections.Generic;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.DomainInterfaces;

public interface IOpenFormulaContextualData
{
    Dimension Dimension { get; }
    /// <summary>
    /// Each map has two levels, keyed as its type shows, so a lookup needs both keys; the
    /// Dictionary indexer throws if either key is missing, which TryGetValue avoids.
    /// </summary>
    Dictionary<string, Dictionary<int, ProductionProperties>> IngredientProductionPropertiesPerIngIdPerFormula { get; }
    /// <summary>
    /// Apart from IngredientIdsAssignedToSite, this is the only settable map, and it may be null,
    /// so check it before reading.
    /// </summary>
    Dictionary<int, Dictionary<int, ProductionProperties>>? RecipeProductionPropertiesPerRecipePerSite { get; set; }
    Dictionary<string, Dictionary<string, ProductionProperties>> CustomerProductionPropertiesPerDomainKeyPerRecipe { get; }
    Dictionary<int, string> CustomerOverlayDescriptions { get; }

    Dictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; }

    List<int> IngredientIdsAssignedToSite { get; set; }
}
