/*
 * Builds a compressed native DevExpress report document from a label definition's stored layout
 * XML and a label data source, and returns it as a Base64 string. A single method loads the
 * layout, binds the data, saves to memory and encodes the bytes.
 */
using System;
using System.IO;
using System.Text;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Labeling;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Norrorel.Framework.Extensions;

namespace Bestmix.Reporting.Helpers
{
    public class PrnxHelper
    {
        public string? GetPrnxFromLabelDefinitionAndDataSource(LabelDefinition labelDefinition,
            LabelDataSource dataSource)
        {
            // With no stored layout, the caller gets null instead of an empty document.
            if (labelDefinition.ReportLayoutXml == null) return null;

            XtraReport report = new XtraReport();

            // The layout text passes through RemoveUTF8Header before being encoded as UTF-8 and
            // loaded from memory.
            using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(labelDefinition.ReportLayoutXml.RemoveUTF8Header())))
                report.LoadLayoutFromXml(stream,false);

            report.DataSource = dataSource;

            using (var s = new MemoryStream())
            {
                // Saving runs the report against the bound data source, so the output holds
                // filled-in labels.
                report.SaveDocument(s, new NativeFormatOptions { Compressed = true });
                s.Position = 0;
                var BASE64 = Convert.ToBase64String(s.ToArray());
                return BASE64;
            }
        }
    }
}
