/*
 * Imports ExESS libraries into the application for every language that is mapped in the language
 * cross-reference table and that the connector actually offers. Import reads the connector URL,
 * folder id and language table from application settings and validates them before any connector
 * call. It then lists the ExESS languages and logs any mapped language the service lacks.
 * Libraries are fetched for the remaining languages and saved through the SaveExessLibraries API
 * function. The FunctionResponse always carries an integer that distinguishes which exit was
 * taken, with missing-language messages attached as a string list.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.ExessApiClient.Adapter.Dto;
using Bestmix.Business.ExessApiClient.ServiceClient;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.FunctionArguments.Texts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Exess;

public class LibraryImporter
{
    private readonly ICanExecuteApiFunction _canExecuteApiFunction;
    private readonly ApplicationSettings _applicationSettings;
    private readonly WorkingDataSet _workingDataSet;

    public LibraryImporter(ICanExecuteApiFunction canExecuteApiFunction,
        ApplicationSettings applicationSettings,
        WorkingDataSet workingDataSet)
    {
        _canExecuteApiFunction = canExecuteApiFunction;
        _applicationSettings = applicationSettings;
        _workingDataSet = workingDataSet;
    }

    /// <summary>
    /// Exits return Ok with 1, Fail with 2, 4 or 5 for the three configuration checks, or Ok with 3
    /// when the endpoint is unreachable. Any other exception is rethrown as a NorrorelException
    /// that carries only the message.
    /// </summary>
    public async Task<FunctionResponse> Import()
    {
        var logsCollection = new List<string>();
        // The language table is fetched before the URL and folder checks run, so this API call
        // happens even when a later check fails.
        var languageCrossReferenceTable = _applicationSettings.ExessLanguageCrossReferenceId.HasValue
            ? await GetLanguageCrossReferenceTable(_applicationSettings.ExessLanguageCrossReferenceId.Value)
            : null;
        var result = FunctionResponse.Ok().WithInt(1);

        if (_applicationSettings.ExessConnectorUrl.IsNullOrEmpty() ||
           !Uri.TryCreate(_applicationSettings.ExessConnectorUrl, UriKind.Absolute, out var uri) ||
           (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            return FunctionResponse.Fail(BestmixToken.UiLabel_InvalidExessConnector).WithInt(2);

        if (_applicationSettings.ExessConnectorFolderId == null)
            return FunctionResponse.Fail(BestmixToken.UiLabel_InvalidExessConnector).WithInt(4);

        if (languageCrossReferenceTable == null)
            return FunctionResponse.Fail(BestmixToken.UiLabel_InvalidExessConnector).WithInt(5);

        try {
            // ExESS can take its sweet time stopping and restarting all the libraries that have been changed in the connector
            var requestTimeout = TimeSpan.FromMinutes(10);
            using var exessServiceClient = ExessServiceClient
                .CreateInstance(_applicationSettings.ExessConnectorUrl, requestTimeout);

            // A missing data language id becomes 0 through GetValueOrDefault.
            var exessTextFetcher = new ExessLibraryFetcher(exessServiceClient,
                    _applicationSettings.ExessConnectorFolderId.Value, _workingDataSet.DataLanguageId.GetValueOrDefault());

            var exessLanguagesCollection = exessTextFetcher.GetExessLanguage();

            // Mapped languages whose relation code has no matching ExESS identifier are only
            // logged. They are not an error and the import continues without them.
            foreach (var language in languageCrossReferenceTable.RelationMappings
                         .Where(x => exessLanguagesCollection.All(l => l.Identifier != x.RelationCode)))
            {
                logsCollection.Add(((IHasDisplayValue)language.Entity).DisplayValue + " language with code: " + language.RelationCode +
                                   " is missing in ExESS Service");
            }

            // This is the complement of the loop above. Only mappings whose relation code ExESS
            // knows are passed on to the library fetch.
            var existingLanguagesExessCollection = languageCrossReferenceTable
                .RelationMappings
                .Where(l => exessLanguagesCollection.Select(e => e.Identifier)
                    .Contains(l.RelationCode));

            if (logsCollection.Any())
            {
                result = result.WithStringList(logsCollection);
            }

            // The fetch is synchronous and can be slow given the ten-minute timeout, so it runs on
            // the thread pool.
            var libraries = await Task.Run(() =>
                exessTextFetcher.FetchLibraries(existingLanguagesExessCollection));

            await _canExecuteApiFunction.ExecuteFunction(ApiFunction.SaveExessLibraries, new Library(),
                new SaveExessLibrariesArg(libraries));

            return result;
        }
        catch (Exception exception)
        {
            // The type is compared exactly, so an exception derived from EndpointNotFoundException
            // falls through to the rethrow.
            if (exception.GetType() == typeof(EndpointNotFoundException))
            {
                return FunctionResponse.Ok().WithInt(3)
                    .WithString("ExESS service is not responding.");
            }
            throw new NorrorelException(NorrorelExceptionCode.ApiFunction, exception.Message);
        }
    }

    /// <summary>
    /// The table is requested by a single id, and the first entry of the batch result is taken.
    /// </summary>
    private async Task<CrossReferenceTable> GetLanguageCrossReferenceTable(int languageCrossReferenceId)
    {
        var functionArg = new FunctionArgument().WithIntList(new[] { languageCrossReferenceId });

        var crossReferenceTables = await _canExecuteApiFunction
            .ExecuteFunction<List<CrossReferenceTable>>(NorrorelApiFunction.BatchGetByIds,
                functionArg, BestmixDomainType.CrossReferenceTable);

        return crossReferenceTables[0];
    }
}
