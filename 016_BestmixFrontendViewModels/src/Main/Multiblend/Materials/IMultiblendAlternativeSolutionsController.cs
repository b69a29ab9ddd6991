/*
 * Controller contract for alternative solutions. It turns an alternative solutions result into
 * observable solution items and fills bin allocation rows for one solution index and dimension,
 * returning a dictionary of int lists. It also selects a solution by index and exposes multi-site
 * and multi-dimension flags.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Rows;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
    public interface IMultiblendAlternativeSolutionsController
    {
        Task<NorrorelObservableCollection<MultiblendAlternativeSolutionItem>> GetSolutionItems(
            RecipeMultiblendAlternativeSolutionsResult alternativeSolutionsResult);
        Task<Dictionary<int, List<int>>> BuildMaterialBinAllocationRows(
            RecipeMultiblendMaterialBinAllocationRowCollection binAllocationRows, 
            int solutionIndex,
            int selectedDimensionId);
        Task SelectSolution(int solutionIndex);
        bool IsMultiSiteType { get; }
        bool IsMultiDimensionType { get; }
    }
}
