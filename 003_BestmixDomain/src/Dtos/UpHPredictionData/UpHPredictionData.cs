/*
 * Carries a connector URL, an API key and a flag marking the URL as valid.
 */
namespace Bestmix.Domain.Dtos.UpHPredictionData
{
	public sealed class UpHPredictionData
	{
		public string ConnectorUrl { get; set; }
		public string ApiKey { get; set; }
		public bool IsConnectorUrlValid { get; set; }
	}
}
