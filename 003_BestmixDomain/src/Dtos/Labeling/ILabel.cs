/*
 * A report that serves as a label, with optional print settings and product id.
 */
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Dtos.Labeling;

public interface ILabel : INorrorelReport
{
    LabelPrintSettings? PrintSettings { get; }
    int? ProductId { get; set; }
}
