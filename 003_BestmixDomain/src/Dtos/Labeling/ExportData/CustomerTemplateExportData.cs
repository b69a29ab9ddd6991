/*
 * Builds label export data for a customer template. The id and code are copied, and each
 * description becomes LabelLocaleValues through the print settings. The same texts are also listed
 * per language, keeping only languages whose ids appear in printSettings.GetLanguageIds(), in the
 * template's own order.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Labeling.ExportData;

public class CustomerTemplateExportData
{
    public CustomerTemplateExportData() {}

    public CustomerTemplateExportData(CustomerTemplate customerTemplate, LabelPrintSettings printSettings)
    {
        Id = customerTemplate.Id;
        Code = customerTemplate.Code;
        ExtendedDescription = printSettings.CreateMultiLanguage(customerTemplate.ExtendedDescription);
        Description = printSettings.CreateMultiLanguage(customerTemplate.Description);
        // Example: texts in languages 1, 2 and 3 with print languages 1 and 3 give two entries,
        // one with Id 1 and one with Id 3. Each kept entry needs its Language loaded to read the
        // code.
        Descriptions = customerTemplate.Description
            .Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId))
            .Select(x => new ExportDataDescription
            {
                Id = x.LanguageId,
                LanguageCode = x.Language.Code,
                Description = x.Text
            })
            .ToList();
        ExtendedDescriptions = customerTemplate.ExtendedDescription
            .Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId))
            .Select(x => new ExportDataDescription
            {
                Id = x.LanguageId,
                LanguageCode = x.Language.Code,
                Description = x.Text
            })
            .ToList();
    }
        
    public int Id { get; set; }
    public string Code { get; set; }
    public LabelLocaleValues Description { get; set; }
    public List<ExportDataDescription> Descriptions { get; set; }
    public LabelLocaleValues ExtendedDescription { get; set; }
    public List<ExportDataDescription> ExtendedDescriptions { get; set; }
}

public class ExportDataDescription
{
    /// <summary>
    /// Holds the language id, not a description id.
    /// </summary>
    public int Id { get; set; }
    public string LanguageCode { get; set; }
    public string Description { get; set; }
}
