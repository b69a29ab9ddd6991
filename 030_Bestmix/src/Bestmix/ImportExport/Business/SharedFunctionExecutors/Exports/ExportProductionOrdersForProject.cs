/*
 * Exports the production orders selected from one project's shared state on the client. The
 * selected entity ids are looked up in the state's ProductionOrdersById map. The resulting list
 * goes to a ProductionOrderExporter along with the whole state and the cross-reference tables for
 * the configured settings. The result returns as an object in PassThroughObject.
 */
using System.Collections.Concurrent;
using System.Linq;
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

[ExecutesSharedFunction(nameof(ExportProductionOrdersForProject), false)]
public sealed class ExportProductionOrdersForProject : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ExportProductionOrdersForProject requires ProductionOrderProjectSharedState");
        
        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var helper = new SharedImportExportHelper(BusinessServices);
        var crossReferenceTablesById = await helper.GetCrossReferenceTables(Entity.Settings);

        // Each selected id must be a key of ProductionOrdersById, and the list keeps the
        // selection's order: ids 7 then 3 give order 7 followed by order 3.
        var exporter = new ProductionOrderExporter(sharedState, Entity.Selections.ObjectCollection1.EntityIds.Select(x => sharedState.ProductionOrdersById[x]).ToList());
        exporter.Initialize(BusinessServices, crossReferenceTablesById);

        var result = await exporter.Export(Entity);

        return FunctionResponse.Ok(new FunctionArgument
        {
            PassThroughObject = result,
        });
    }

}
