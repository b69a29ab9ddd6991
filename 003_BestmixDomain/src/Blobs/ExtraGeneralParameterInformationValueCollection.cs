/*
 * Typed blob collection of ExtraGeneralParameterInformationValue entries that adds no members to
 * its base.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Blobs
{
    public class ExtraGeneralParameterInformationValueCollection : BlobValueCollection<ExtraGeneralParameterInformationValue>
    {
    }
}
