/*
 * Renders a label to a base64 string, either as a compressed native DevExpress document or as a
 * PDF. Both methods follow the same path. They load the label's stored XML layout into a fresh
 * XtraReport, bind the supplied data source, write the output to a memory stream and base64-encode
 * the bytes. A label without a layout yields null rather than an empty document.
 */
using System.Text;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Labeling;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace Bestmix.Reporting.Helpers;

public class PrnxPdfHelper
{
    public string GetPrnxFromLabelDefinitionAndDataSource(LabelDefinition labelDefinition, LabelDataSource dataSource)
    {
        if (labelDefinition.ReportLayoutXml == null) return null;

        var xr = new XtraReport();

        using (var reader = new MemoryStream(Encoding.UTF8.GetBytes(labelDefinition.ReportLayoutXml.RemoveUTF8Header())))
        {
            xr.LoadLayoutFromXml(reader);
        }

        xr.DataSource = dataSource;

        using var mem = new MemoryStream();
        // The data source is bound before this call because saving builds the report document from
        // the bound data.
        xr.SaveDocument(mem, new NativeFormatOptions() { Compressed = true });
        mem.Position = 0;
        var result = Convert.ToBase64String(mem.ToArray());
        return result;
    }

    public string GetPdfFromLabelDefinitionAndDataSource(LabelDefinition labelDefinition, LabelDataSource dataSource)
    {
        if (labelDefinition.ReportLayoutXml == null) return null;

        var xr = new XtraReport();

        using (var reader = new MemoryStream(Encoding.UTF8.GetBytes(labelDefinition.ReportLayoutXml.RemoveUTF8Header())))
        {
            xr.LoadLayoutFromXml(reader);
        }

        xr.DataSource = dataSource;

        using var mem = new MemoryStream();

        xr.ExportToPdf(mem);
        mem.Position = 0;
        var result = Convert.ToBase64String(mem.ToArray());
        return result;
    }
}
