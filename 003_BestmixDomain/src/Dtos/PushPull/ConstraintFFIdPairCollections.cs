/*
 * Groups five lists pairing constraint ids with framework formula ids: three for material
 * constraints, one for nutrient constraints and one for parameter values. Each list starts empty,
 * so callers can add to it without creating it first.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.PushPull;

public class ConstraintFFIdPairCollections
{
    /// <summary>
    /// The setters accept any list, including null, so a list starts empty but need not stay that
    /// way after assignment.
    /// </summary>
    public List<MaterialConstraintFrameworkFormulaIdPair> MaterialConstraintIdsWithFFIds { get; set; } = new List<MaterialConstraintFrameworkFormulaIdPair>();

    public List<MaterialConstraintFrameworkFormulaIdPair> ConsolidatedMaterialConstraintIdsWithFFIds { get; set; } = new List<MaterialConstraintFrameworkFormulaIdPair>();

    public List<MaterialConstraintFrameworkFormulaIdPair> ExternalMaterialConstraintIdsWithFFIds { get; set; } = new List<MaterialConstraintFrameworkFormulaIdPair>();

    public List<NutrientConstraintFrameworkFormulaIdPair> NutrientConstraintIdsWithFFIds { get; set; } = new List<NutrientConstraintFrameworkFormulaIdPair>();

    public List<ParameterValueFrameworkFormulaIdPair> ParameterIdsWithFrameworkFormulaIds { get; set; } = new List<ParameterValueFrameworkFormulaIdPair>();
}
