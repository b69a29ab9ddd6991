/*
 * Label print settings built on label languages: a separator and missing-translation flag,
 * optional decimal, thousand and date formats, and serving ids.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs.Labels;

public interface ILabelPrintSettings : IHasLabelLanguages
{
    //languages
    string LanguageSeparator { get; set; }
    bool MarkMissingTranslations { get; set; }
    //defaults
    string? DecimalSign { get; set; }
    string? ThousandSeparator { get; set; }
    string? DateFormat { get; set; }
    BlockingEntityIdBlobCollection ServingIds { get; set; }
}
