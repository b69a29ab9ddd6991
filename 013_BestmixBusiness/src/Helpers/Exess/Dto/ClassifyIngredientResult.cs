/*
 * Carries an ingredient classification outcome: library id array plus classification errors.
 */
namespace Bestmix.Business.Helpers.Exess.Dto;

public class ClassifyIngredientResult
{
    public int[] GhsLibraryIds { get; set; }
        
    public Domain.Dtos.ClassifyErrors ClassifyErrors { get; set; }
}
