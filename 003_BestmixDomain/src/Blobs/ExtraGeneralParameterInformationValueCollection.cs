using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.TreeUtils;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Utils;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Holds the per-parameter settings. Uniqueness follows from each element's DomainKey.
    /// </summary>
    public class ExtraGeneralParameterInformationValueCollection : BlobValueCollection<ExtraGeneralParameterInformationValue>
    {
    }
}
