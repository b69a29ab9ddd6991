/*
 * Pairs an ID and temp-store settings with a domain object serialized as JSON.
 */
namespace Bestmix.Domain.Dtos
{
    using Bestmix.Domain.Blobs;

    public class TempStoreDto
    {
        public int Id { get; set; }

        public TempStoreSettings Settings { get; set; }

        public string DomainObjectJson { get; set; }
    }
}
