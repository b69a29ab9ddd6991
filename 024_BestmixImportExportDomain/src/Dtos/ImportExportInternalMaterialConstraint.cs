/*
 * Carries one ratio constraint as plain import/export data: its type names, optional bounds and
 * the materials on each side of the ratio.
 */
namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A ratio constraint between two groups of materials.
/// </summary>
public class ImportExportInternalMaterialConstraint
{
    public int? Id { get; set; }
    public string DomainSubTypeName { get; set; }
    public string ConstraintTypeName { get; set; }
    /// <summary>
    /// Both bounds are nullable, so either may be absent.
    /// </summary>
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public List<ImportExportExtraConstraint> NumeratorConstraints { get; set; }
    public List<ImportExportExtraConstraint> DenominatorConstraints { get; set; }
}
