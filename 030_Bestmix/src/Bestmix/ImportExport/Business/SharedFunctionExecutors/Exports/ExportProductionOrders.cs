/*
 * Exports a list of production orders on the client. The per-order shared states come in as an
 * in-process list and go to a ProductionOrderExporter with the cross-reference tables for the
 * configured settings. The exporter's result returns as an object in the response's
 * PassThroughObject. No JSON payload is read here.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.ImportExport.Business.Exporters;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.ImportExport.Business.SharedFunctionExecutors.Exports;

[ExecutesSharedFunction(nameof(ExportProductionOrders), false)]
public sealed class ExportProductionOrders : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ExportProductionOrders requires List");
        
        // An object of any type other than this list fails at the cast with an exception.
        var sharedStates = (List<ProductionOrderSharedState>)args.PassThroughObject;
        
        var helper = new SharedImportExportHelper(BusinessServices);
        
        var crossReferenceTablesById = await helper.GetCrossReferenceTables(Entity.Settings);

        var exporter = new ProductionOrderExporter(sharedStates);
        // Initialize is called before Export so the exporter has the services and tables before it
        // runs.
        exporter.Initialize(BusinessServices, crossReferenceTablesById);

        var result = await exporter.Export(Entity);

        return FunctionResponse.Ok(new FunctionArgument
        {
            PassThroughObject = result,
        });
    }
}
