/*
 * Exposes read-only preview settings, so implementers own and supply the instance.
 */
namespace Bestmix.Domain.Blobs.Labels;

public interface IHasPreviewSettings
{
    IPreviewSettings PreviewSettings { get; }
}
