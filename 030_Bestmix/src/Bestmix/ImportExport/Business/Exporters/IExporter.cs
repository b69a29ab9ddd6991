using System.Collections.Concurrent;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.ImportExport.Business.Exporters;

/// <summary>
/// Initialize supplies the business services and the cross reference tables by id, before Export is
/// called.
/// </summary>
public interface IExporter
{
    Task <ExportResult> Export(Configuration entity);

    void Initialize(IBestmixSharedBusinessServices businessServices, ConcurrentDictionary<int, CrossReferenceTable> crossReferenceTablesById);
}

/// <summary>
/// An exporter named by the kind of list object it exports; ExporterBase declares itself one.
/// </summary>
public interface IExporter<T> : IExporter
{
}
