/*
 * Carries lookup tables for building ingredient declarations. Six of them are passed to the
 * ListOfIngredientSettingsData base class. Three more are held here: composition layout
 * components, declaration sets and label-definition tree-view rows, each keyed by id. The tables
 * are plain mutable dictionaries. They are stored as given, not copied.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class DeclarationDataArg : ListOfIngredientSettingsData
    {
        /// <summary>
        /// Empty constructor that gives the base class six new empty collections. The three
        /// properties declared here stay null until they are set.
        /// </summary>
        public DeclarationDataArg()
            : base(
                new List<int>(),
                new Dictionary<int, List<int>>(),
                new Dictionary<int, List<int>>(),
                new Dictionary<int, List<DeclarationIngredient>>(),
                new Dictionary<int, List<DeclarationCategory>>(),
                new Dictionary<int, LayoutComponent>()
            )
        {
        }

        /// <summary>
        /// Nine tables come in, and six go to the base class in its own order. layoutComponentsById
        /// goes to the base class, while layoutComponentsCompositionById is kept on this class.
        /// Mixing up the two, which have the same type, would not be caught by the compiler.
        /// </summary>
        public DeclarationDataArg(List<int> compositionComponentIds,
            Dictionary<int, List<int>> compositionComponentIdByCombinationId,
            Dictionary<int, List<int>> layoutComponentIdsByLabelDefinitionId,
            Dictionary<int, List<DeclarationIngredient>> declarationIngredientsByDeclarationSetId,
            Dictionary<int, List<DeclarationCategory>> declarationCategoriesByDeclarationSetId,
            Dictionary<int, LayoutComponent> layoutComponentsCompositionById,
            Dictionary<int, DeclarationSet> declarationSetsById,
            Dictionary<int, List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> treeViewRowsByFormulaId,
            Dictionary<int, LayoutComponent> layoutComponentsById)
            : base(
                compositionComponentIds, compositionComponentIdByCombinationId, layoutComponentIdsByLabelDefinitionId,
                declarationIngredientsByDeclarationSetId, declarationCategoriesByDeclarationSetId,
                layoutComponentsById)
        {
            LayoutComponentsCompositionById = layoutComponentsCompositionById;
            DeclarationSetsById = declarationSetsById;
            TreeViewRowsByFormulaId = treeViewRowsByFormulaId;
        }

        public Dictionary<int, LayoutComponent> LayoutComponentsCompositionById { get; set; }
        public Dictionary<int, DeclarationSet> DeclarationSetsById { get; set; }
        public Dictionary<int, List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> TreeViewRowsByFormulaId { get; set; }
    }
}
