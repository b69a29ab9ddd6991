/*
 * Holds connection settings: auth and connector URLs, credentials and a customer id.
 */
namespace Bestmix.Domain.Dtos.Sustell
{
	public class SustellData
	{
		public string AuthUrl { get; set; }
		public string ConnectorUrl { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public string CustomerId { get; set; }
	}
}
