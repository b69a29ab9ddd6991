/*
 * Fetches this machine's public IP address as text from an external lookup service and returns its
 * SHA-256 hash as lowercase hexadecimal.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class RationProjectHelper
{
    public static readonly string PublicIpAddressUrl = "https://ipinfo.io/ip";
    /// <summary>
    /// One static client is shared by all calls, and pooled connections are recycled every 15
    /// minutes so that DNS changes are picked up.
    /// </summary>
    private static readonly HttpClient HttpClient = new HttpClient(new SocketsHttpHandler
    {
        PooledConnectionLifetime = TimeSpan.FromMinutes(15)
    });

    public static string GetHashedIpAddress()
    {
        // Blocks on the request with .Result, so network failures surface wrapped in an
        // AggregateException. The response is trimmed so trailing whitespace does not change the
        // hash.
        return Sha256(HttpClient.GetStringAsync(RationProjectHelper.PublicIpAddressUrl).Result!.Trim());
    }

    private static string Sha256(string value)
    {
        var builder = new StringBuilder();

        using (var sha256 = SHA256.Create())
        {
            var encoding = Encoding.UTF8;
            foreach (var @byte in sha256.ComputeHash(encoding.GetBytes(value)))
            {
                // Each byte becomes two lowercase hex digits, so the 32-byte hash yields a
                // 64-character string.
                builder.Append(@byte.ToString("x2"));
            }
        }

        return builder.ToString();
    }
}
