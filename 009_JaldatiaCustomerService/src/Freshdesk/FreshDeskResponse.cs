/*
 * Holds the result of one ticket request: the HTTP status code, a readable message and a success
 * flag.
 */
namespace Jaldatia.CustomerService.Freshdesk
{
    public class FreshDeskResponse
    {
        public int? StatusCode { get; set; }
        public string Message { get; set; }
        public bool Successful { get; set; }
    }
}
