/*
 * Exercises the support-ticket facade and the static ticket caller against a local TLS server that
 * records each raw request. xUnit builds a new instance per test. The constructor therefore points
 * the caller's static domain at the server and accepts any certificate, and Dispose restores both
 * and clears the API key. The tests cover several cases: the JSON body of a plain ticket, the
 * multipart form when a file is attached, and accented text in multipart fields. They also cover
 * type and priority normalisation, the message built from a refused answer, and the refusal to
 * send without a key.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Jaldatia.CustomerService.Freshdesk;
using Xunit;

namespace Bestmix.Tests.CustomerService;

/// <summary>
/// FreshdeskCaller keeps its settings in statics, so these tests run one after another in this class.
/// The ticket URL is https://{DomainName}.freshdesk.com/api/v2/tickets: DomainName points it at the
/// TLS server on 127.0.0.1, whose self-signed certificate the process trusts for the test.
/// </summary>
public sealed class FreshdeskFacadeTests : IDisposable
{
    const string TicketPath = "/norrorel.freshdesk.com/api/v2/tickets";
    /// <summary>
    /// Basic authentication with the API key as user name and X as password, base64-encoded as
    /// key:X.
    /// </summary>
    static readonly string ExpectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("fd-key:X"));

    readonly LoopbackServer _server;
    readonly FreshdeskFacade _facade = new("fd-key", "keyuser@x.test", 1000001735, "BESTMIX 4 for Feed and Ration", "4.2");

    /// <summary>
    /// Default reply: 201 with an id body and two extra headers. A test may replace this field to
    /// change what the server answers.
    /// </summary>
    Answer _answer = new(201, """{"id":42}""", new() { ["Location"] = "/api/v2/tickets/42", ["X-Request-Id"] = "req-7" });

    public FreshdeskFacadeTests()
    {
        // The lambda reads _answer when each request arrives, not when the server is made, so a
        // later change to the field takes effect.
        _server = new LoopbackServer(_ => _answer, tls: true);
        FreshdeskCaller.DomainName = $"127.0.0.1:{_server.Port}/norrorel";
#pragma warning disable SYSLIB0014
        ServicePointManager.ServerCertificateValidationCallback = (_, _, _, _) => true;
    }

    public void Dispose()
    {
        ServicePointManager.ServerCertificateValidationCallback = null;
#pragma warning restore SYSLIB0014
        // Resets the statics shared across instances so the next test starts from the same
        // settings.
        FreshdeskCaller.DomainName = "norrorel";
        FreshdeskCaller.APIKey = string.Empty;
        _server.Dispose();
    }

    [Fact]
    public void A_ticket_is_posted_as_json_with_priority_type_product_and_version()
    {
        var response = _facade.CreateTicket(TicketPriority.High, TicketType.ToBeDecided, "Crash", "It fell over");

        var request = Assert.Single(_server.Requests);
        Assert.Equal(("POST", TicketPath, ExpectedAuthorization), (request.Method, request.PathAndQuery, request.Headers["Authorization"]));
        Assert.Equal("application/json", request.Headers["Content-Type"]);
        var ticket = JsonDocument.Parse(request.Text).RootElement;
        Assert.Equal(("Crash", "It fell over", "keyuser@x.test", "To be Decided"),
            (ticket.GetProperty("subject").GetString(), ticket.GetProperty("description").GetString(), ticket.GetProperty("email").GetString(), ticket.GetProperty("type").GetString()));
        // High is expected as priority 3, and the product id is expected as a JSON number.
        Assert.Equal((3, 1000001735), (ticket.GetProperty("priority").GetInt32(), ticket.GetProperty("product_id").GetInt32()));
        Assert.Equal(("BESTMIX 4 for Feed and Ration", "4.2"),
            (ticket.GetProperty("custom_fields").GetProperty("cf_product").GetString(), ticket.GetProperty("custom_fields").GetProperty("area").GetString()));
        Assert.True(response.Successful);
        Assert.Equal(201, response.StatusCode);
        // The response message is expected to list the answer's headers and to end with its body.
        Assert.Contains("Location: /api/v2/tickets/42", response.Message);
        Assert.EndsWith("""{"id":42}""", response.Message);
    }

    [Fact]
    public void An_attachment_sends_the_ticket_as_multipart_with_the_file()
    {
        var file = Path.Combine(Path.GetTempPath(), $"support-{Guid.NewGuid():N}.txt");
        File.WriteAllText(file, "log line 1\nlog line 2");
        try
        {
            var response = _facade.CreateTicket(TicketPriority.Urgent, TicketType.Bug, "Crash", "See log", file);

            var request = Assert.Single(_server.Requests);
            Assert.Equal(("POST", TicketPath, ExpectedAuthorization), (request.Method, request.PathAndQuery, request.Headers["Authorization"]));
            // The boundary is read from the Content-Type header and the body split on it. The last
            // piece is the -- that closes the final boundary.
            var boundary = request.Headers["Content-Type"].Split("boundary=")[1];
            Assert.StartsWith("multipart/form-data", request.Headers["Content-Type"]);
            var parts = request.Text.Split("--" + boundary);
            Assert.Equal("--", parts[^1]);
            Assert.Contains(parts, p => p == "\r\nContent-Disposition: form-data; name=\"priority\"\r\n\r\n4\r\n");
            Assert.Contains(parts, p => p == "\r\nContent-Disposition: form-data; name=\"type\"\r\n\r\nBug\r\n");
            Assert.Contains(parts, p => p == "\r\nContent-Disposition: form-data; name=\"product_id\"\r\n\r\n1000001735\r\n");
            Assert.Contains(parts, p => p == "\r\nContent-Disposition: form-data; name=\"custom_fields[area]\"\r\n\r\n4.2\r\n");
            // The file part carries its file name and a text/plain type, and its content arrives
            // byte for byte, bare newline included.
            Assert.Contains(parts, p => p == $"\r\nContent-Disposition: form-data; name=\"attachments[]\"; filename=\"{Path.GetFileName(file)}\"\r\nContent-Type: text/plain\r\n\r\nlog line 1\nlog line 2\r\n");
            Assert.True(response.Successful);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void Accented_text_in_a_multipart_ticket_arrives_unchanged()
    {
        var file = Path.Combine(Path.GetTempPath(), $"support-{Guid.NewGuid():N}.txt");
        File.WriteAllText(file, "log");
        try
        {
            _facade.CreateTicket(TicketPriority.Low, TicketType.Bug, "Crème", "Qualité réduite", file);

            // Text decodes the body as UTF-8, so matching accents here means the multipart fields
            // were sent as UTF-8.
            var text = Assert.Single(_server.Requests).Text;
            Assert.Contains("name=\"subject\"\r\n\r\nCrème\r\n", text);
            Assert.Contains("name=\"description\"\r\n\r\nQualité réduite\r\n", text);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void Unknown_types_go_as_Bug_and_priorities_are_clamped_to_1_to_4()
    {
        // The static caller is used directly here, so the key must be set by the test; Dispose
        // clears it again.
        FreshdeskCaller.APIKey = "fd-key";

        FreshdeskCaller.CreateTicket("s", "d", "e@x.test", priority: 7, type: "Complaint");
        FreshdeskCaller.CreateTicket("s", "d", "e@x.test", priority: -3, type: "Lead");

        var tickets = _server.Requests.Select(r => JsonDocument.Parse(r.Text).RootElement).ToArray();
        // Priority 7 is clamped to 4 and -3 to 1. The unknown Complaint becomes Bug, while Lead is
        // kept as given.
        Assert.Equal(new[] { "Bug:4", "Lead:1" }, tickets.Select(t => $"{t.GetProperty("type").GetString()}:{t.GetProperty("priority").GetInt32()}"));
        // A direct call gives no product or version, so custom_fields goes out as JSON null.
        Assert.All(tickets, t => Assert.Equal(JsonValueKind.Null, t.GetProperty("custom_fields").ValueKind));
    }

    [Fact]
    public void A_refused_ticket_comes_back_unsuccessful_with_status_request_id_and_body()
    {
        // The with expression copies the record and keeps its headers, so the request id can still
        // be checked in the message.
        _answer = _answer with { Status = 400, Body = """{"description":"Validation failed"}""" };

        var response = _facade.CreateTicket(TicketPriority.Low, TicketType.Bug, "Crash", "It fell over");

        Assert.False(response.Successful);
        Assert.Equal(400, response.StatusCode);
        Assert.Contains("X-Request-Id: req-7", response.Message);
        // On refusal the body is expected after an Error Response label at the end of the message.
        Assert.EndsWith("""Error Response: {"description":"Validation failed"}""", response.Message);
    }

    [Fact]
    public void Without_an_api_key_nothing_is_sent()
    {
        FreshdeskCaller.APIKey = "";

        Assert.Equal("Freshdesk APIKey is not configured (check APIKey property).",
            Assert.Throws<Exception>(() => FreshdeskCaller.CreateTicket("s", "d", "e@x.test")).Message);
        Assert.Empty(_server.Requests);
    }
}
