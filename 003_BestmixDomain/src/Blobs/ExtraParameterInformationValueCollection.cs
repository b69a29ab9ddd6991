using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Holds the extra parameter information of a template. Uniqueness follows from each element's
    /// DomainKey.
    /// </summary>
    public class ExtraParameterInformationValueCollection : BlobValueCollection<ExtraParameterInformationValue>
    {
    }
}
