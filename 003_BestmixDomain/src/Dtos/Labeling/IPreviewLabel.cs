/*
 * Preview of a label: its id, code, cached definition, raw data, optional PRNX and XML payloads,
 * product links, language and extra languages, plus a domain key and a display value.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Labeling.RawData;

namespace Bestmix.Domain.Dtos.Labeling;

public interface IPreviewLabel : IHasDomainKey, IHasDisplayValue
{
    int Id { get; set; }
    string Code { get; set; }
    string DisplayLabelDetails { get; }
    LabelDefinition? CachedLabelDefinition { get; set; }
    RawLabelData RawData { get; set; }
    /// <summary>
    /// Nullable base64 text of the PRNX data; XmlData below is a separate nullable payload.
    /// </summary>
    string? PrnxDataBase64 { get; set; }
    string? XmlData { get; set; }
    public int? TentativeProductVersion { get; set; }
    public int LabelDefinitionId { get; }
    public int ProductMasterId { get; }
    int LanguageId { get; set; }
    EntityIdBlobCollection? ExtraLanguages { get; set; }
}
