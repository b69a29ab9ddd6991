using Bestmix.Domain.FunctionArguments.ImportExport;

namespace Bestmix.Business.Helpers;

/// <summary>
/// The export codes found for one list item, with the log entries written while looking them up.
/// </summary>
public class CodeInfo
{
    public string Code { get; set; }

    public string CustomerCode { get; set; }

    public string SiteCode { get; set; }

    public int? Version { get; set; }

    public List<ImportExportLog> Log { get; } = [];
}
