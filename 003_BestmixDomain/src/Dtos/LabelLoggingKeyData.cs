/*
 * Label variant of the logging key: adds an optional label definition id to the code, version,
 * site and customer passed to the base.
 */
namespace Bestmix.Domain.Dtos
{
    public class LabelLoggingKeyData : EntityCreationLoggingKeyData
    {
        public int? LabelDefinitionId { get; set; }

        public LabelLoggingKeyData(string code, int? version = null, int? siteId = null, int? customerId = null, int? labelDefinitionId = null)
            : base(code, version, siteId, customerId)
        {
            LabelDefinitionId = labelDefinitionId;
        }
    }
}
