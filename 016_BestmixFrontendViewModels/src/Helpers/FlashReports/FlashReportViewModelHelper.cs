/*
 * Builds one composite report with a cloned flash report definition for each recipe row the server
 * returns, plus a timing log. Definitions are fetched by the ids in the first selection
 * collection. For each definition, the entity ids in the second collection are sent in chunks, and
 * the recipe rows from all chunks are gathered into one list. Each row then becomes its own
 * report, with a data source that also carries the working dataset, the user, the remark and the
 * report parameters. The recipe list is reused for every definition.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.FlashReport;
using Bestmix.Domain.FunctionArguments.FlashReport;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.FlashReports;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers.FlashReports
{
    public static class FlashReportViewModelHelper
    {
        /// <summary>
        /// Awaits one batch call for the definitions, then one call per chunk per definition, in
        /// sequence, and returns the reports together with the accumulated log text.
        /// </summary>
        public static async Task<CreateReportsResult> CreateFlashReport(INorrorelApiClient apiClient, INorrorelClientContext clientContext, Domain.DomainObjects.Configuration configuration, StopWatchTimer stopWatchTimer)
        {
            var log = string.Empty;
            log = $"\n[Frontend] GetFlashReportData started {stopWatchTimer.ElapsedMilliseconds} ms";

            var reports = new NorrorelCompositeReport();

            var flashReportDefinitions = (await apiClient.ExecuteFunction(NorrorelApiFunction.BatchGetByIds,
                new FlashReportDefinition(), new FunctionArgument().WithIntList(configuration.Selections.ObjectCollection1.EntityIds))).Result.Json.FromJson<List<FlashReportDefinition>>();

            var allFlashReportRecipeDtos = new List<FlashReportRecipeDto>();
            var reportParameters = new List<FlashReportParameterDto>();
            var user = apiClient.ListObjectCache.Get<ListUser>(clientContext.Session.LoggedInUserId);
            var wds = new WorkingDataSet(clientContext);

            foreach (var flashReportDefinition in flashReportDefinitions)
            {
                // Without this clear, the rows gathered for the previous definition would be
                // turned into reports again under the current one.
                allFlashReportRecipeDtos.Clear();
                // With 2500 selected ids this gives three calls, of 1000, 1000 and 500 ids, so no
                // single request carries the whole selection.
                var chunks = configuration.Selections.ObjectCollection2.EntityIds.Chunk(1000);
                var i = 0;
                foreach (var chunkIds in chunks)
                {
                    i++;
                    // The excluded categories are cast to HashSet<string>, so the definition's
                    // collection must be one at runtime or the cast throws.
                    var arg = new GetFlashReportDataArg
                    {
                        EntityIds = [.. chunkIds],
                        ExcludedDataCategories = (HashSet<string>)flashReportDefinition.ExcludedDataSourceCategories,
                        Settings = configuration.Settings,
                        FlashReportDefinitionTypeName = flashReportDefinition.DomainSubTypeName,
                        DimensionId = wds.DimensionId
                    };

                    var response = await apiClient.ExecuteFunction(ApiFunction.GetFlashReportData, flashReportDefinition, arg);
                    // This timestamp is taken before deserialization, so it marks when the call
                    // returned; the next log line marks when unpacking finished.
                    var timerLog = $"[Frontend] GetFlashReportData executed {stopWatchTimer.ElapsedMilliseconds} ms (Chunk {i} of {chunks.Count()})";
                    var result = response.Result.Json.FromJson<GetFlashReportDataResult>(FlashReportSettings.SerializerSettings);
                    log += "\n" + result.ResultLog;

                    allFlashReportRecipeDtos.AddRange(result.EntityReportData.Cast<FlashReportRecipeDto>());
                    // Each chunk overwrites this, so every report of this definition gets the
                    // parameters from the last chunk only.
                    reportParameters = result.ReportParameters;
                    log += timerLog;
                    log += $"\n[Frontend] Report data unserialized from response {stopWatchTimer.ElapsedMilliseconds} ms (Chunk {i} of {chunks.Count()})";
                }

                foreach (var flashReportRecipeDto in allFlashReportRecipeDtos)
                {
                    // Each recipe row gets its own clone, so its data source can be set without
                    // touching the shared definition.
                    var report = flashReportDefinition.Clone();
                    report.DataSource = new NorrorelReportDataSource(BestmixDomainType.ReportDefinition.Name, NorrorelApplication.CurrentApplication.GetListObjectCache());
                    report.DataSource.Add(BestmixDomainType.Recipe.TranslateToken, typeof(FlashReportRecipeDto), flashReportRecipeDto);
                    report.DataSource.Add("Working dataset", wds);
                    report.DataSource.Add("User info", user);
                    report.DataSource.Add("Remark", configuration.Settings?.Remark);
                    report.DataSource.Add("Report parameters", reportParameters);
                    // Uses the settings' report language when settings exist and set one;
                    // otherwise the working dataset's language, which must then have a value or
                    // .Value throws.
                    report.DataSource.LanguageId = configuration.Settings?.ReportLanguageId ?? wds.DataLanguageId!.Value;
                    reports.Add(report);
                }
            }

            return new CreateReportsResult(reports, log);
        }
    }
}
