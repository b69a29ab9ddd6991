/*
 * A required first language id, optional second and third ids, and a collection of extra language
 * ids.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs.Labels;

public interface IHasLabelLanguages
{
    int Language1Id { get; set; }
    EntityIdBlobCollection ExtraLanguageIds { get; set; }
    int? Language2Id { get; set; }
    int? Language3Id { get; set; }
}
