namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A constraint on an external (ingredient) constraint group.
/// </summary>
public class ImportExportExternalMaterialConstraint
{
    public string ExternalConstraintCode { get; set; }
    public string DomainSubTypeName { get; set; }
    public string ConstraintTypeName { get; set; }
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
}
