/*
 * Builds the per-product report job and checks its export location. CreateProcessReport copies the
 * configured export path and layout for the report definition. It then replaces placeholders in
 * that path with user, time, product and language values. The placeholder step only runs after the
 * export info is filled, because it reads ExportFilePath. ValidateReportsToProcess later checks
 * each export path for write access. It clears the paths that fail, writes the problems to a log
 * file, and offers to open that log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public static class ReportProcessHelper
    {
        public static ProcessReport CreateProcessReport(Configuration configuration, ReportDefinition reportDefinition, Product product, string userFullname, DateTime placeHolderDateTime)
        {
            var processReport = new ProcessReport
            {
                Report = reportDefinition,
                Print = configuration.Settings.AutoPrintReport,
                Product = product
            };

            // This must run before ApplyReportPlaceHolders, which returns at once while
            // ExportFilePath is still null.
            FillExportInformation(processReport, configuration.Settings.ReportDefinitionFilePathCollection);
            ApplyReportPlaceHolders(processReport, product, userFullname, configuration.Settings.ReportLanguage?.Code, placeHolderDateTime);
            return processReport;
        }

        private static void FillExportInformation(ProcessReport report, ConfigurationReportDefinitionFilePathCollection reportDefinitionFilePathCollection)
        {
            // The first entry matching the definition Id wins. A null collection or no match
            // leaves the export fields unset.
            var reportFilePath = reportDefinitionFilePathCollection?.FirstOrDefault(x => x.ReportDefinitionId == report.Report.Id);
            if (reportFilePath != null)
            {
                report.ExportFilePath = reportFilePath.FilePath;
                report.ExportFileLayoutTypeName = reportFilePath.FileLayoutTypeName;

                // A path without an extension takes the lower-cased layout name, so
                // "C:\out\report" with layout "PDF" becomes "C:\out\report.pdf".
                if (Path.GetExtension(report.ExportFilePath).IsNullOrEmpty())
                {
                    report.ExportFilePath = Path.ChangeExtension(report.ExportFilePath, "." + reportFilePath.FileLayoutTypeName.ToLower());
                }
            }
        }

        private static void ApplyReportPlaceHolders(ProcessReport report, Product entity, string userFullname, string reportLanguageCode, DateTime placeHolderDateTime)
        {
            // Without a '%' there is no placeholder to replace, so the path is left as it is.
            if ((report.ExportFilePath == null) || !report.ExportFilePath.Contains('%'))
            {
                return;
            }

            // Each replacement works on the result of the one before, in this fixed order.
            var exportFilePath = FileHelper.ApplyPlaceholder(report.ExportFilePath, "%WindowsUser%", Environment.UserName);
            // A placeHolderDateTime of 14:05:09 turns "%Time%" into "140509". The same passed-in
            // value also fills "%Date%", so both agree.
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%Time%", placeHolderDateTime.ToString("HHmmss"));
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%Date%", placeHolderDateTime.ToString("yyyyMMdd"));
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%Name%", userFullname);
            // A CustomerId of -1 passes null instead of reading entity.Customer.
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%CustomerCode%", entity.CustomerId == -1 ? null : entity.Customer.Code);
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%SiteCode%", entity.Site.Code);
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%Code%", entity.Code);
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%Description%", entity.DescriptionText);
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%Version%", entity.Version.ToString());
            exportFilePath = FileHelper.ApplyPlaceholder(exportFilePath, "%LanguageCode%", reportLanguageCode);
            report.ExportFilePath = exportFilePath;
        }

        public static void ValidateReportsToProcess(IEnumerable<ProcessReport> reports, INorrorelViewModel owner, IDialogProvider dialogProvider)
        {
            var issues = new List<string>();
            // Reports with a null or empty export path are skipped here.
            foreach (var report in reports.Where(x => x.ExportFilePath.IsNotNullOrEmpty()))
            {
                if (!FileHelper.CanWrite(report.ExportFilePath))
                {
                    issues.Add($"Report definition '{report.Report.Code}' for product '{report.Product.Code}' cannot be saved to location '{report.ExportFilePath}'.");
                    // Clearing the path means later checks of this collection see no export target
                    // for this report.
                    report.ExportFilePath = null;
                }
            }

            if (issues.Any())
            {
                // All issues go into one log file, one issue per line, named from "ReportExport"
                // and the current local time.
                var logFilePath = LogFileHelper.GetLogFilePath("ReportExport", NorrorelDateTime.UtcNow.ToLocalTime());
                File.WriteAllText(logFilePath, string.Join("\n", issues));
                // The dialog result can be null, which counts as Cancel. Only an explicit true
                // opens the log.
                if (dialogProvider.ShowMessageBox(owner, BestmixToken.MsgBox_ReportsCouldNotBeSavedShowLog, BestmixToken.Field_SaveReport, MsgBoxButton.OkCancel, MsgBoxImage.Error) ?? false)
                {
                    NorrorelProcess.Start(logFilePath);
                }
            }
        }
    }
}
