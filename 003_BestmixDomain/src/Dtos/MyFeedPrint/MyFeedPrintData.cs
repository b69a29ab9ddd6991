/*
 * Carries a connector URL and an API key as two settable strings.
 */
namespace Bestmix.Domain.Dtos.MyFeedPrint {
    public class MyFeedPrintData {
        public string ConnectorUrl { get; set; }
        public string ApiKey { get; set; }
    }
}
