/*
 * Bundles id lists and lookup dictionaries about composition components, label layouts and
 * declaration sets into one object that can be passed around as a whole. The constructor fills
 * every property, and each property can also be replaced later through its public setter.
 */
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
  public class ListOfIngredientSettingsData
  {
    /// <summary>
    /// Stores each argument as given, with no null checks and no copying, so the caller and this
    /// object share the same list and dictionary instances.
    /// </summary>
    public ListOfIngredientSettingsData(List<int> compositionComponentIds, Dictionary<int, List<int>> compositionComponentIdByCombinationId, Dictionary<int, List<int>> layoutComponentIdsByLabelDefinitionId, Dictionary<int, List<DeclarationIngredient>> declarationIngredientsByDeclarationSetId, Dictionary<int, List<DeclarationCategory>> declarationCategoriesByDeclarationSetId, Dictionary<int, LayoutComponent> layoutComponentsById)
    {
      CompositionComponentIds = compositionComponentIds;
      CompositionComponentIdByCombinationId = compositionComponentIdByCombinationId;
      LayoutComponentIdsByLabelDefinitionId = layoutComponentIdsByLabelDefinitionId;
      DeclarationIngredientsByDeclarationSetId = declarationIngredientsByDeclarationSetId;
      DeclarationCategoriesByDeclarationSetId = declarationCategoriesByDeclarationSetId;
      LayoutComponentsById = layoutComponentsById;
    }

    public List<int> CompositionComponentIds { get; set; }
    /// <summary>
    /// Despite the singular name, each combination id maps to a list of component ids, which may
    /// hold several entries.
    /// </summary>
    public Dictionary<int, List<int>> CompositionComponentIdByCombinationId { get; set; }
    public Dictionary<int, List<int>> LayoutComponentIdsByLabelDefinitionId { get; set; }
    public Dictionary<int,List<DeclarationIngredient>> DeclarationIngredientsByDeclarationSetId { get; set; }
    public Dictionary<int,List<DeclarationCategory>> DeclarationCategoriesByDeclarationSetId { get; set; }
    public Dictionary<int,LayoutComponent> LayoutComponentsById { get; set; }
  }

}
