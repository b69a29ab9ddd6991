/*
 * Gets an access token from an authorization endpoint using Basic credentials, then posts JSON
 * query payloads to a connector URL with that token as a Bearer header. Authorize must be called
 * first: it sets the connector URL and token fields that CallAPI reads on the same instance. One
 * static HttpClient is shared by all instances.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Norrorel.Framework;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.Sustell;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Helpers.Sustell;

public class SustellHelper : ISustellHelper
{
	/// <summary>
	/// Static so every instance reuses one connection pool; the 15-minute pooled connection
	/// lifetime makes old connections get replaced over time.
	/// </summary>
	private static readonly HttpClient HttpClient = new(new SocketsHttpHandler
		{ PooledConnectionLifetime = TimeSpan.FromMinutes(15) });

	private string _authToken;
	private string _connectorUrl;

	public bool Authorize(SustellData sustellData)
	{
		if (sustellData == null)
		{
			throw new Exception("A valid sustel data object is needed!");
		}
		if (sustellData.AuthUrl == null)
		{
			throw new Exception("A valid authorization url is needed!");
		}
		if (sustellData.ConnectorUrl == null)
		{
			throw new Exception("A valid connection url is needed!");
		}
		if (sustellData.Username == null)
		{
			throw new Exception("A valid user name is needed!");
		}
		if (sustellData.Password == null)
		{
			throw new Exception("A valid password is needed!");
		}
		if (sustellData.CustomerId == null)
		{
			throw new Exception("A valid customer id is needed!");
		}

		_connectorUrl = sustellData.ConnectorUrl;
		try
		{
			// The Basic scheme value is the base64 of the ASCII bytes of "username:password".
			var credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{sustellData.Username}:{sustellData.Password}"));
			var request = new HttpRequestMessage(HttpMethod.Post, sustellData.AuthUrl);
			request.Headers.Add("Authorization", "Basic " + credentials);
			// The content is spelled exactly this way.
			request.Content = new StringContent($"grant_type=client_credentials&client_id={sustellData.Username}", Encoding.UTF8, "application/x-www-form-urlencoded");
			var response = HttpClient.Send(request);
			response.EnsureSuccessStatusCode();
			using var sr = new StreamReader(response.Content.ReadAsStream());
			var result = sr.ReadToEnd();
			var parsedResult = JObject.Parse(result);
			_authToken = parsedResult["access_token"]?.ToString();
			return true;
		}
		catch (Exception)
		{
			// Any failure here, such as a non-success status from EnsureSuccessStatusCode or a
			// body that is not JSON, yields false instead of an exception.
			return false;
		}
	}

	public (string Result, string Errors) CallAPI(string query)
	{
		if (_authToken == null)
		{
			throw new Exception("First a successfull call to Authorize is needed!");
		}

		var payload = new
		{
			query,
		};

		var jsonPayload = payload.ToJson();

		var request = new HttpRequestMessage(HttpMethod.Post, _connectorUrl);
		request.Headers.Add("Authorization", "Bearer " + _authToken);
		request.Headers.Add("Accept", "application/json");
		request.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
		// Blocks on the async send; unlike Authorize, a non-success status throws out of CallAPI.
		var str = AsyncHelpers.RunSync(async () =>
		{
			var response = await HttpClient.SendAsync(request);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStringAsync();
		});

		// Both values are returned as JSON text, and either is null when the response has no such
		// property.
		var parsedResult = JObject.Parse(str);
		var data = parsedResult["data"]?.ToString();
		var errors = parsedResult["errors"]?.ToString();
		return (data, errors);
	}
}
