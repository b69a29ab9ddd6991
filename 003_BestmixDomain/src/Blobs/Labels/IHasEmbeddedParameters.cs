/*
 * Exposes a settable collection of embedded parameter setting values.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Blobs.Labels;

public interface IHasEmbeddedParameters
{
    EmbeddedParameterSettingsValueCollection EmbeddedParameterSettings { get; set; }
}
