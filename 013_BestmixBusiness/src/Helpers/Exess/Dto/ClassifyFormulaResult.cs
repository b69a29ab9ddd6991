/*
 * Holds a formula classification outcome: library ids, per-ingredient id arrays, optional UFI
 * code, errors.
 */
namespace Bestmix.Business.Helpers.Exess.Dto;

public class ClassifyFormulaResult
{
    public int[] FormulaLibraryIds { get; set; }
        
    public (int, int[])[] IngredientLibraryIds { get; set; }
        
    public string? UfiCode { get; set; }
        
    public Domain.Dtos.ClassifyErrors ClassifyErrors { get; set; }
}
