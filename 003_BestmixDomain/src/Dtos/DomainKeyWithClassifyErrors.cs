/*
 * Pairs an entity's creation logging key with the classification errors found for it; both
 * properties stay settable after construction.
 */
namespace Bestmix.Domain.Dtos
{
	public class DomainKeyWithClassifyErrors
	{
		public DomainKeyWithClassifyErrors(EntityCreationLoggingKeyData domainKeyData, ClassifyErrors classifyErrors)
		{
			DomainKeyData = domainKeyData;
			ClassifyErrors = classifyErrors;
		}

		public EntityCreationLoggingKeyData DomainKeyData { get; set;}
		public ClassifyErrors ClassifyErrors { get; set; }
	}
}
