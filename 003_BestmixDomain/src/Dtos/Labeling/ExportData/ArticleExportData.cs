/*
 * Builds a label-export snapshot of an article: id, code, a LabelLocaleValues description from the
 * print settings, and a per-language description list limited to the print settings' languages.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Blobs.Labels;

namespace Bestmix.Domain.Dtos.Labeling.ExportData;

public class ArticleExportData : IMetaModelObject
{
    public ArticleExportData() { }

    public ArticleExportData(Article article, LabelPrintSettings printSettings)
    {
        // A null article is accepted. Id becomes 0 and Code becomes an empty string. Descriptions
        // stays null because the ?. chain short-circuits before ToList. Description is whatever
        // CreateMultiLanguage returns for null.
        Id = article?.Id ?? 0;
        Code = article?.Code ?? string.Empty;
        Description = printSettings.CreateMultiLanguage(article?.Description);

        Descriptions = article?.Description.Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId)).Select(x => new ExportDataDescription
        {
            Id = x.LanguageId,
            LanguageCode = x.Language.Code,
            Description = x.Text
        }).ToList();
    }

    public int Id { get; set; }
    public string Code { get; set; }
    public LabelLocaleValues Description { get; set; }
    public List<ExportDataDescription> Descriptions { get; set; }
}
