/*
 * Uses only the base preview fields; the type itself identifies this preview kind.
 */
namespace Bestmix.Domain.Blobs.Labels;

public class PreviewSettingsPackaging : PreviewSettingsBase
{
}
