/*
 * Key made of a code and an optional version, site id and customer id, all set only through the
 * constructor and read-only afterwards.
 */
namespace Bestmix.Domain.Dtos
{
	public class EntityCreationLoggingKeyData
	{
		public string Code { get; }
		public int? Version { get; }
		public int? SiteId { get; }
		public int? CustomerId { get; }

		public EntityCreationLoggingKeyData(string code, int? version = null, int? siteId = null, int? customerId = null)
		{
			Code = code;
			Version = version;
			SiteId = siteId;
			CustomerId = customerId;
		}
	}
}
