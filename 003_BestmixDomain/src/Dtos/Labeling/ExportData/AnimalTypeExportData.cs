/*
 * Builds a label-export snapshot of an animal type. The id and code are copied as they are. The
 * two description sets become LabelLocaleValues through the print settings. They also become flat
 * per-language lists that keep only the languages those settings select.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Dtos.Labeling.ExportData;

public class AnimalTypeExportData : IMetaModelObject
{
    /// <summary>
    /// Leaves every property at its default, so Code, both descriptions and both lists are null and
    /// Id is 0 until set.
    /// </summary>
    public AnimalTypeExportData() { }

    public AnimalTypeExportData(AnimalType animaltype, LabelPrintSettings printSettings)
    {
        Id = animaltype.Id;
        Code = animaltype.Code;
        ExtendedDescription = printSettings.CreateMultiLanguage(animaltype.ExtendedDescription);
        Description = printSettings.CreateMultiLanguage(animaltype.Description);

        // An entry is kept only when its LanguageId is in printSettings.GetLanguageIds(), which is
        // called again for each entry. Every kept entry must have its Language loaded, because
        // Language.Code is read.
        Descriptions = animaltype.Description.Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId)).Select(x => new ExportDataDescription
        {
            Id = x.LanguageId,
            LanguageCode = x.Language.Code,
            Description = x.Text
        }).ToList();

        ExtendedDescriptions = animaltype.ExtendedDescription.Where(x => printSettings.GetLanguageIds().Contains(x.LanguageId)).Select(x => new ExportDataDescription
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
    public LabelLocaleValues ExtendedDescription { get; set; }
    public List<ExportDataDescription> ExtendedDescriptions { get; set; }
}
