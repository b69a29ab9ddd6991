/*
 * Carries an ingredient classification outcome: identifiers with warnings on success, or errors
 * with optional warnings on failure, each built by a static factory.
 */
namespace Bestmix.Business.Helpers.Exess.Dto;

public class ExessClassifyIngredientResult
{
    public string[] ClassificationIdentifiers { get; set; }
    
    public string[] Errors { get; set; }
    
    public string[] Warnings { get; set; }

    public static ExessClassifyIngredientResult CreateOkResult(string[] classificationIdentifiers, string[] warnings)
    {
        // Arrays are stored as given, not copied, and Errors stays null.
        return new ExessClassifyIngredientResult
        {
            ClassificationIdentifiers = classificationIdentifiers,
            Warnings = warnings
        };     
    }
    
    public static ExessClassifyIngredientResult CreateErrorResult(string[] errors, params string[] warnings)
    {
        return new ExessClassifyIngredientResult
        {
            Errors = errors,
            Warnings = warnings,
        };     
    }
    
    /// <summary>
    /// Warnings stays null here, while the params overload yields an empty array when none are
    /// given.
    /// </summary>
    public static ExessClassifyIngredientResult CreateErrorResult(string singleError)
    {
        return new ExessClassifyIngredientResult
        {
            Errors = [singleError]
        };     
    }
}
