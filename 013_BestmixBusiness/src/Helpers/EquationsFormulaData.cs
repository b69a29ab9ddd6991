using Bestmix.Business.Equations;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Represents the data class for the equations.
/// </summary>
public class EquationsFormulaData
{
    /// <summary>
    /// Represents the objects to be calculated based on the equation. 0 element must be the base formula.
    /// </summary>
    public Formula Formula { get; set; } = null!;

    /// <summary>
    /// True if changes was made to the formula.
    /// </summary>
    public bool Changes { get; set; }

    /// <summary>
    /// True if needs to clear sensitivity.
    /// </summary>
    public bool ClearSensitivity { get; set; }

    /// <summary>
    /// List of analysis change. With this it is possible to perform the "MixAnalysisChange" action only for the modified analysis.
    /// The tuple first value is formula id, second value is analysis guid.
    /// </summary>
    public HashSet<Tuple<int, string>> AnalysisChanges { get; set; } = null!;

    /// <summary>
    /// Represent the equation model helper.
    /// </summary>
    public FormulaEquationHelper FormulaEquationHelper { get; set; } = null!;

    /// <summary>
    /// Represent the script composition for formulas.
    /// </summary>
    public ScriptFormulaComposition ScriptComposition { get; set; } = null!;

    /// <summary>
    /// Represent the script composition for feeding sheets.
    /// </summary>
    public ScriptFormulaFeedingSheetComposition ScriptFeedingSheetComposition { get; set; } = null!;
}
