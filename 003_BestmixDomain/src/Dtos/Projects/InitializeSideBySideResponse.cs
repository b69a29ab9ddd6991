/*
 * Returns a side-by-side comparison together with the recipes and rations opened to build it. Null
 * lists passed to the constructor become empty lists, so callers can iterate them without null
 * checks.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Projects
{
    public class InitializeSideBySideResponse
    {
        public InitializeSideBySideResponse(
            SideBySide sideBySide,
            List<Recipe>? newlyOpenedRecipes,
            List<Ration>? newlyOpenedRations
        )
        {
            SideBySide = sideBySide;
            NewlyOpenedRecipes = newlyOpenedRecipes ?? new List<Recipe>();
            NewlyOpenedRations = newlyOpenedRations ?? new List<Ration>();
        }

        public SideBySide SideBySide { get; set; }
        public List<Recipe> NewlyOpenedRecipes { get; set; }
        public List<Ration> NewlyOpenedRations { get; set; }
    }
}
