/*
 * Carries the outcome of a formula classification in adapter terms: formula identifiers,
 * per-ingredient identifiers keyed by adapter code, a UFI code, and errors or warnings. Three
 * static factory methods build it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Exess.Dto;

public class ExessClassifyFormulaResult
{
    public string[] FormulaClassificationIdentifiers { get; set; }
        
    public (string ExessCode, string[] Identifiers)[] IngredientClassificationIdentifiers { get; set; }
        
    
    public string[] Errors { get; set; }
    
    public string[] Warnings { get; set; }
    
    public string UfiCode { get; set; }

    public static ExessClassifyFormulaResult CreateOkResult(IEnumerable<string> formulaClassificationIdentifiers, List<(string,string[])> ingredientClassificationIdentifiers, string ufiCode, string[] warnings)
    {
        // An OK result leaves Errors null; both identifier sequences are copied into new arrays.
        return new ExessClassifyFormulaResult
        {
            FormulaClassificationIdentifiers = formulaClassificationIdentifiers.ToArray(),
            IngredientClassificationIdentifiers = ingredientClassificationIdentifiers.ToArray(),
            UfiCode = ufiCode,
            Warnings = warnings
        };             
    }
    
    public static ExessClassifyFormulaResult CreateErrorResult(string[] errors, params string[] warnings)
    {
        return new ExessClassifyFormulaResult
        {
            Errors = errors,
            Warnings = warnings,
        };     
    }
    
    /// <summary>
    /// Leaves Warnings null, unlike the params overload, which receives an empty array when no
    /// warnings are passed.
    /// </summary>
    public static ExessClassifyFormulaResult CreateErrorResult(string singleError)
    {
        return new ExessClassifyFormulaResult
        {
            Errors = [singleError]
        };     
    }
}
