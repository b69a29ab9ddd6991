/*
 * Product name in one language; entries without a language identifier are skipped when sending.
 */
namespace Bestmix.Business.ExessApiClient.Adapter.Dto
{
    public class ExessDescription
    {
        public string LanguageIdentifier { get; set; }
        public string Name { get; set; }
    }
}
