/*
 * Exports an INorrorelReport to a file path as PDF, TIFF, DOCX or XLSX, with one method for each
 * format.
 */
using Norrorel.Framework.Reporting;

namespace Norrorel.Framework.Helpers;

public interface IReportCreatePrintExportHelper
{
  void ExportToPdf(INorrorelReport report, string filePath);
  void ExportToTiff(INorrorelReport report, string filePath);
  void ExportToDocx(INorrorelReport report, string filePath);
  void ExportToXlsx(INorrorelReport report, string filePath);
}
