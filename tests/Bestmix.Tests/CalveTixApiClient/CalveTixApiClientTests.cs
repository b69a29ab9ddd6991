/*
 * Drives the case-study API client against a local listener that records every request. The tests
 * check the HTTP method, path, query, key header and JSON body the client sends, and how it reads
 * the answers. User, role, magic-link and location calls are awaited. Case-study creation,
 * calculation and results are called synchronously. Error statuses, an unreachable server and a
 * burst past the rate limit must each surface as the client's own exceptions. Each test makes and
 * disposes its own listener and client.
 */
using System.Net;
using System.Text.Json;
using CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies;
using CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Broiler;
using CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.FeedOnly;
using CalveTix.ApiClient.Contracts.V1.Requests.Users;
using CalveTix.ApiClient.Exceptions;
using RestSharp;
using Xunit;
using Client = CalveTix.ApiClient.CalveTixApiClient;

namespace Bestmix.Tests.CalveTixApiClient;

public class CalveTixApiClientTests
{
    /// <summary>
    /// Expected to arrive as the bare Authorization header value, with no scheme in front, as the
    /// first test checks.
    /// </summary>
    const string ApiKey = "key-123";
    static readonly Guid Org = Guid.Parse("11111111-1111-1111-1111-111111111111");
    static readonly Guid User = Guid.Parse("22222222-2222-2222-2222-222222222222");
    static readonly Guid Study = Guid.Parse("33333333-3333-3333-3333-333333333333");

    /// <summary>
    /// One user as the service returns it, in snake_case with organisations spelt with an s. The
    /// tests expect this mapped onto Organizations and OrganizationId.
    /// </summary>
    const string UserJson = """{"id":"22222222-2222-2222-2222-222222222222","name":"Ann","email":"ann@x.test","active":true,"organisations":[{"organisation_id":"11111111-1111-1111-1111-111111111111","roles":["PIG","BROILER"]}],"created_at":"2026-01-02T03:04:05Z","updated_at":"2026-02-03T04:05:06Z"}""";

    /// <summary>
    /// Parses a recorded request body so a test can read single JSON properties from it.
    /// </summary>
    static JsonElement Json(SeenRequest request) => JsonDocument.Parse(request.Body).RootElement;

    [Fact]
    public async Task Users_are_listed_with_the_api_key_as_header_and_the_flag_in_lower_case()
    {
        using var api = new LoopbackApi(200, $"[{UserJson}]");
        using var client = new Client(api.BaseUrl, ApiKey);

        var users = await client.GetUsers(includeInactive: true);

        var request = Assert.Single(api.Requests);
        // The flag must reach the query as lower-case true, not as the True that bool.ToString
        // gives.
        Assert.Equal(("GET", "/v1/users?includeInactive=true", ApiKey), (request.Method, request.PathAndQuery, request.Authorization));
        var user = Assert.Single(users);
        // CreatedAt is compared after ToUniversalTime, so the check holds whatever DateTime kind
        // the client gives the parsed timestamp.
        Assert.Equal(("Ann", true, new DateTime(2026, 1, 2, 3, 4, 5)), (user.Name, user.Active, user.CreatedAt.ToUniversalTime()));
        Assert.Equal(Org, user.Organizations[0].OrganizationId);
        Assert.Equal(new[] { "PIG", "BROILER" }, user.Organizations[0].Roles);
    }

    [Fact]
    public async Task Organisation_users_and_one_user_are_read_from_their_paths()
    {
        // One listener answers both calls: a JSON array for paths under /v1/organizations and a
        // single user for anything else.
        using var api = new LoopbackApi(r => (200, r.PathAndQuery.StartsWith("/v1/organizations") ? $"[{UserJson}]" : UserJson));
        using var client = new Client(api.BaseUrl, ApiKey);

        var users = await client.GetUsersForOrganization(Org, includeInactive: false);
        var user = await client.GetUser(User, includeInactive: false);

        // The two calls are awaited in turn, so the recorded order is fixed and can be compared as
        // a sequence.
        Assert.Equal(new[] { $"GET /v1/organizations/{Org}/users?includeInactive=false", $"GET /v1/users/{User}?includeInactive=false" },
            api.Requests.Select(r => $"{r.Method} {r.PathAndQuery}"));
        Assert.Equal(User, Assert.Single(users).Id);
        Assert.Equal("ann@x.test", user.Email);
    }

    [Fact]
    public async Task A_user_is_created_by_posting_name_and_email()
    {
        using var api = new LoopbackApi(201, UserJson);
        using var client = new Client(api.BaseUrl, ApiKey);

        var created = await client.CreateUser(new CreateUserRequest("Ann", "ann@x.test"));

        var request = Assert.Single(api.Requests);
        Assert.Equal(("POST", "/v1/users", ApiKey), (request.Method, request.PathAndQuery, request.Authorization));
        Assert.StartsWith("application/json", request.ContentType);
        Assert.Equal(("Ann", "ann@x.test"), (Json(request).GetProperty("name").GetString(), Json(request).GetProperty("email").GetString()));
        Assert.Equal(User, created.Id);
    }

    [Fact]
    public async Task Activation_posts_and_deactivation_deletes_the_user_resource()
    {
        using var api = new LoopbackApi(200, UserJson);
        using var client = new Client(api.BaseUrl, ApiKey);

        var activated = await client.ActivateUser(User);
        // Deactivation returns nothing to check; only activation's parsed user is asserted on.
        await client.DeactivateUser(User);

        Assert.Equal(new[] { $"POST /v1/users/{User}", $"DELETE /v1/users/{User}" }, api.Requests.Select(r => $"{r.Method} {r.PathAndQuery}"));
        Assert.True(activated.Active);
    }

    [Fact]
    public async Task Assigning_and_setting_roles_post_the_roles_to_the_organisation_user()
    {
        using var api = new LoopbackApi(200, UserJson);
        using var client = new Client(api.BaseUrl, ApiKey);

        await client.AssignUser(Org, User, new AssignUserRequest(["PIG"]));
        await client.SetRoles(Org, User, new SetRolesRequest(["FEEDONLY", "READONLY"]));

        var requests = api.Requests.ToArray();
        Assert.Equal(new[] { $"POST /v1/organizations/{Org}/users/{User}/assignments", $"POST /v1/organizations/{Org}/users/{User}/roles" },
            requests.Select(r => $"{r.Method} {r.PathAndQuery}"));
        // Bodies are compared as exact strings, so the property name, the order and the absence of
        // whitespace are all part of the expected contract.
        Assert.Equal("""{"roles":["PIG"]}""", requests[0].Body);
        Assert.Equal("""{"roles":["FEEDONLY","READONLY"]}""", requests[1].Body);
    }

    [Fact]
    public async Task A_magic_link_names_the_case_study_only_when_one_is_given()
    {
        // A 204 with an empty body, so the client must not try to parse an answer from it.
        using var api = new LoopbackApi(204, "");
        using var client = new Client(api.BaseUrl, ApiKey);

        await client.SendMagicLink(Org, User);
        await client.SendMagicLink(Org, User, Study);

        // With a case study, the id goes in the query as caseStudyId; without one, no query string
        // is sent at all.
        Assert.Equal(new[] { $"POST /v1/organizations/{Org}/users/{User}/magic-link", $"POST /v1/organizations/{Org}/users/{User}/magic-link?caseStudyId={Study}" },
            api.Requests.Select(r => $"{r.Method} {r.PathAndQuery}"));
    }

    [Fact]
    public void Case_studies_are_created_on_the_path_of_their_kind()
    {
        // The double-dollar raw string keeps single braces as literal JSON, and the doubled braces
        // insert the study id.
        using var api = new LoopbackApi(201, $$"""{"case_study_id":"{{Study}}","case_study_name":"Trial"}""");
        using var client = new Client(api.BaseUrl, ApiKey);
        var mill = new MillRequest([new FeedCompositionValueRequest("starter", [new IngredientRequest("MAIZE", "NL", 0.6)])]);
        var farm = new BroilerFarmRequest([new BroilerPhasePerformanceRequest("starter", new BroilerParameterRequest(0.04, 0.9, 1.3, 10, 21.5, 0.7))],
            new OffspringRequest(0.95), "poultry_manure_with_litter");

        // These creation calls return directly, unlike the awaited user calls above.
        var broiler = client.CreateBroilerCaseStudy(Org, User, new CreateBroilerCaseStudyRequest("Trial", "d", 1, 1000, mill, farm, new SlaughterhouseRequest()));
        var feedOnly = client.CreateFeedOnlyCaseStudy(Org, User, new CreateFeedOnlyCaseStudyRequest("Feed", "d", 1000, mill));

        var requests = api.Requests.ToArray();
        Assert.Equal(new[]
        {
            $"POST /v1/organizations/{Org}/users/{User}/case-studies/case-studies-broiler",
            $"POST /v1/organizations/{Org}/users/{User}/case-studies/case-studies-feedonly",
        }, requests.Select(r => $"{r.Method} {r.PathAndQuery}"));
        var body = Json(requests[0]);
        // The service's own field spelling, such as FU and P_content_phase, must survive
        // serialisation unchanged. The 0.7 checked is the last argument given to the broiler
        // parameter request.
        Assert.Equal(1000, body.GetProperty("FU").GetDouble());
        Assert.Equal(0.7, body.GetProperty("farm").GetProperty("phases_performance")[0].GetProperty("parameters").GetProperty("P_content_phase").GetDouble());
        Assert.Equal("MAIZE", Json(requests[1]).GetProperty("mill").GetProperty("feed_composition")[0].GetProperty("ingredients")[0].GetProperty("ingredient_cd").GetString());
        // Both creations read the same canned answer, so both ids equal Study.
        Assert.Equal((Study, Study), (broiler.CaseStudyId, feedOnly.CaseStudyId));
    }

    [Fact]
    public void Results_are_calculated_by_post_and_read_by_get()
    {
        // The POST to calculate gets only the id back. The GET gets a full results document with
        // one impact category of 2.5.
        using var api = new LoopbackApi(r => (200, r.Method == "POST"
            ? $$"""{"case_study_id":"{{Study}}"}"""
            : $$"""{"timestamp":"2026-03-01T00:00:00Z","case_study_id":"{{Study}}","case_study_name":"Trial","module":"broiler","organisation_id":"{{Org}}","user_id":"{{User}}","lcia_results":[{"impact_category":"climate_change","value":2.5,"unit":"kg CO2 eq"}]}"""));
        using var client = new Client(api.BaseUrl, ApiKey);

        var started = client.CalculateCaseStudyResults(Org, User, Study);
        var results = client.GetCaseStudyResults(Org, User, Study);

        Assert.Equal(new[]
        {
            $"POST /v1/organizations/{Org}/users/{User}/case-studies/{Study}/calculate",
            $"GET /v1/organizations/{Org}/users/{User}/case-studies/{Study}/case-study-results",
        }, api.Requests.Select(r => $"{r.Method} {r.PathAndQuery}"));
        Assert.Equal(Study, started.CaseStudyId);
        Assert.Equal((Org, User, "broiler"), (results.OrganizationId, results.UserId, results.Module));
        Assert.Equal(2.5, Assert.Single(results.LciaResults).Value);
    }

    [Fact]
    public async Task Locations_are_read_with_code_and_name()
    {
        using var api = new LoopbackApi(200, """[{"location_cd":"NL","location_name":"Netherlands"},{"location_cd":"BR","location_name":"Brazil"}]""");
        using var client = new Client(api.BaseUrl, ApiKey);

        var locations = (await client.GetAllLocations()).ToArray();

        Assert.Equal("GET /v1/locations", api.Requests.Select(r => $"{r.Method} {r.PathAndQuery}").Single());
        Assert.Equal(new[] { "NL:Netherlands", "BR:Brazil" }, locations.Select(l => $"{l.LocationCode}:{l.LocationName}"));
    }

    /// <summary>
    /// Both statuses take the same async path: the exception carries the raw response with its
    /// status code and body.
    /// </summary>
    [Theory]
    [InlineData(429)]
    [InlineData(500)]
    public async Task An_error_status_throws_CalveTixApiException_with_the_response(int status)
    {
        using var api = new LoopbackApi(status, """{"detail":"no"}""");
        using var client = new Client(api.BaseUrl, ApiKey);

        var error = await Assert.ThrowsAsync<CalveTixApiException>(async () => await client.GetAllLocations());

        Assert.Equal((HttpStatusCode)status, error.Response.StatusCode);
        Assert.Equal("""{"detail":"no"}""", error.Response.Content);
    }

    [Fact]
    public void Not_found_throws_CalveTixApiException_with_the_body_as_message()
    {
        using var api = new LoopbackApi(404, """{"detail":"case study not found"}""");
        using var client = new Client(api.BaseUrl, ApiKey);

        // On 404 the synchronous results call throws with the body as its message. The inner
        // HttpRequestException still carries the NotFound status.
        var error = Assert.Throws<CalveTixApiException>(() => client.GetCaseStudyResults(Org, User, Study));

        Assert.Equal("""{"detail":"case study not found"}""", error.Message);
        Assert.Equal(HttpStatusCode.NotFound, Assert.IsType<HttpRequestException>(error.InnerException).StatusCode);
    }

    [Fact]
    public async Task No_answer_throws_CalveTixApiException()
    {
        // A free port with nothing listening, so the connection fails. The exception's response
        // then reports the transport-level Error status instead of an HTTP code.
        using var client = new Client($"http://127.0.0.1:{LoopbackApi.FreePort()}/", ApiKey);

        var error = await Assert.ThrowsAsync<CalveTixApiException>(async () => await client.DeactivateUser(User));

        Assert.Equal(ResponseStatus.Error, error.Response.ResponseStatus);
    }

    [Fact]
    public async Task Past_17_calls_in_a_second_with_no_queue_throws_TooManyRequestsException()
    {
        using var api = new LoopbackApi(200, "[]");
        // This separate client's single call is the 1 in the final count of 1 + 17.
        using (var warmUp = new Client(api.BaseUrl, ApiKey))
        {
            await warmUp.GetAllLocations();
        }
        // A timeout under one second leaves the limiter no queue.
        using var client = new Client(api.BaseUrl, ApiKey, TimeSpan.FromMilliseconds(999));

        // Eighteen calls are started at once without awaiting; the eighteenth is the one expected
        // to be refused.
        var calls = Enumerable.Range(0, 18).Select(_ => client.GetAllLocations().AsTask()).ToArray();

        // A further synchronous call in the same second is refused too, and it throws directly
        // rather than through a task.
        Assert.Throws<TooManyRequestsException>(() => client.CalculateCaseStudyResults(Org, User, Study));
        await Assert.ThrowsAsync<TooManyRequestsException>(() => calls[17]);
        await Task.WhenAll(calls.Take(17));
        // Only the first client's request and the 17 admitted calls reach the listener; refused
        // calls send nothing.
        Assert.Equal(1 + 17, api.Requests.Count);
    }
}
