/*
 * Maps a main formula's typed id to a list of compare formula analyses. The map starts empty, and
 * since it is a public field, callers can replace it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Multiblend.CompareAnalysis;

namespace Bestmix.Domain.Dtos.Multiblend;

public class RecipeMultiblendLinkedProductRecalculatedAnalysis
{
    public Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>> AnalysisValuesByMainFormulaTypedId;
    
    public RecipeMultiblendLinkedProductRecalculatedAnalysis()
    {
        AnalysisValuesByMainFormulaTypedId = new Dictionary<NorrorelTypedId, List<CompareFormulaAnalysis>>();
    }
}
