/*
 * Exports one recipe multiblend on the client. The recipe arrives as JSON and its shared state as
 * an in-process object. Both go to a RecipeMultiblendExporter together with the cross-reference
 * tables loaded for the configured settings. The exporter's output comes back as an object in the
 * response's PassThroughObject, not as serialized data.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.ImportExport.Business.Exporters;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.ImportExport.Business.SharedFunctionExecutors.Exports;

[ExecutesSharedFunction(nameof(ExportMultiblend), false)]
public class ExportMultiblend : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Runs only under a client context, since the shared state is passed only as an in-memory
        // reference.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ExportMultiblend requires RecipeMultiblendSharedState");
        Ensure.NotNull(args.Json, "SharedFunction ExportMultiblend requires RecipeMultiblend");
        
        // A PassThroughObject of any other type fails here with a cast exception.
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        var recipeMultiblend = args.Json.FromJson<RecipeMultiblend>();
        
        Ensure.NotNull(sharedState, "SharedFunction ExportMultiblend requires RecipeMultiblendSharedState");
        // Checked again after conversion, so a JSON payload that yields no recipe is rejected
        // before any tables are loaded.
        Ensure.NotNull(recipeMultiblend, "SharedFunction ExportMultiblend requires RecipeMultiblend");
        
        var helper = new SharedImportExportHelper(BusinessServices);
        var crossReferenceTablesById = await helper.GetCrossReferenceTables(Entity.Settings);

        var exporter = new RecipeMultiblendExporter(recipeMultiblend, sharedState);
        // Initialize is called before Export and hands over the services and the tables loaded
        // above.
        exporter.Initialize(BusinessServices, crossReferenceTablesById);

        var result = await exporter.Export(Entity);

        return FunctionResponse.Ok(new FunctionArgument
        {
            PassThroughObject = result,
        });
    }

}
