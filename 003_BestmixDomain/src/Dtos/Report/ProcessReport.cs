/*
 * Carries the inputs for one report run: the report definition, an export file path and layout
 * type name, a print flag and a product.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Report;

public class ProcessReport{
    public ReportDefinition Report { get; set; }

    public string ExportFilePath { get; set; }

    public string ExportFileLayoutTypeName { get; set; }

    public bool Print { get; set; }

    public Product Product { get; set; }
}
