using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.RateLimiting;
using System.Threading.Tasks;
using CalveTix.ApiClient.Auth;
using CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Broiler;
using CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.FeedOnly;
using CalveTix.ApiClient.Contracts.V1.Requests.CaseStudies.Pig;
using CalveTix.ApiClient.Contracts.V1.Requests.Users;
using CalveTix.ApiClient.Contracts.V1.Responses.CaseStudies;
using CalveTix.ApiClient.Contracts.V1.Responses.Locations;
using CalveTix.ApiClient.Contracts.V1.Responses.Users;
using CalveTix.ApiClient.Extensions;
using RestSharp;
using RestSharp.Serializers.Json;

namespace CalveTix.ApiClient;

/// <summary>
///     API client for the CalveTix LCA platform, covering users, organisations, case studies, and locations.
///     Implements <see cref="IDisposable" /> and reuses a single underlying <see cref="RestSharp.RestClient" />.
/// </summary>
[SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Disposed")]
[SuppressMessage("Minor Code Smell", "S1144:Unused private types or members should be removed", Justification = "For consistency")]
public sealed class CalveTixApiClient : IDisposable
{
    // ReSharper disable once ArrangeObjectCreationWhenTypeEvident
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);
    /// <summary>
    /// Shared by every call on this instance, so concurrent callers together stay under 17 requests
    /// per second.
    /// </summary>
    private const int MaxRequestsPerSecond = 17;

    private readonly RestClient _client;
    private readonly RateLimiter _rateLimiter;

    /// <summary>
    ///     Creates a new instance of <see cref="CalveTixApiClient" />.
    /// </summary>
    /// <param name="baseUrl">The base URL of the CalveTix API.</param>
    /// <param name="apiKey">The API key used for authenticating requests to the CalveTix API.</param>
    /// <param name="timeout">
    ///     An optional maximum time to wait for a request.
    ///     Defaults to 1 minute if not provided.
    /// </param>
    public CalveTixApiClient(string baseUrl, string apiKey, TimeSpan? timeout = null)
    {
        // Resolved before building the limiter, because the queue length below is derived from the
        // same timeout.
        timeout ??= DefaultTimeout;

        RestClientOptions options = new(baseUrl)
        {
            Authenticator = new CalveTixApiAuthenticator(apiKey),
            Timeout = timeout,
        };

        // Snake-case naming covers request bodies; response classes that carry explicit
        // JsonPropertyName attributes keep those names.
        var serializerOptions = new System.Text.Json.JsonSerializerOptions
        {
            PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.SnakeCaseLower
        };

        // One RestClient lives for the life of this instance and is disposed only in Dispose.
        _client = new RestClient(options, configureSerialization: config => config.UseSystemTextJson(serializerOptions));

        // Sliding window of 1 second in 10 segments of 100 ms, so the 17 permits free up gradually
        // rather than all at once.
        SlidingWindowRateLimiterOptions rateLimiterOptions = new()
        {
            AutoReplenishment = true,
            PermitLimit = MaxRequestsPerSecond,
            QueueLimit = MaxRequestsPerSecond * (int)timeout.Value.TotalSeconds,
            QueueProcessingOrder = QueueProcessingOrder.OldestFirst,
            SegmentsPerWindow = 10,
            Window = TimeSpan.FromSeconds(1)
        };

        // Rate limiter options are validated on construction, so a timeout shorter than one second
        // gives a queue limit of zero; asynchronous calls then get no queue and fail as soon as
        // the window is full.
        _rateLimiter = new SlidingWindowRateLimiter(rateLimiterOptions);
    }

    /// <summary>
    ///     Gets all users in the organisation.
    /// </summary>
    public async ValueTask<GetUserResponse[]> GetUsers(
        bool includeInactive,
        CancellationToken cancellationToken = default)
    {
        // The flag is sent as the literal lowercase string rather than through bool formatting,
        // which would give "True" or "False".
        RestRequest request = new RestRequest("/v1/users", Method.Get)
            .AddQueryParameter("includeInactive", includeInactive ? "true" : "false");

        // A permit must be held before the request is sent; when the queue is full this throws
        // TooManyRequestsException instead of waiting.
        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse<GetUserResponse[]> response = await _client.ExecuteGetAsync<GetUserResponse[]>(request, cancellationToken).ConfigureAwait(false);
        // Throws for transport errors, error statuses and 404, so Data is only read after a
        // response that passed these checks.
        response.ThrowOnAnyError();

        // The null-forgiving operator does not check anything; an empty or undeserializable body
        // still yields null here.
        return response.Data!;
    }

    /// <summary>
    ///     Gets users for an organsation.
    /// </summary>
    public async ValueTask<GetUserResponse[]> GetUsersForOrganization(
        Guid organizationId,
        bool includeInactive,
        CancellationToken cancellationToken = default)
    {
        RestRequest request = new RestRequest("/v1/organizations/{organizationId}/users", Method.Get)
            .AddUrlSegment("organizationId", organizationId)
            .AddQueryParameter("includeInactive", includeInactive ? "true" : "false");

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse<GetUserResponse[]> response = await _client.ExecuteGetAsync<GetUserResponse[]>(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Gets a user.
    /// </summary>
    public async ValueTask<CreateUserResponse> GetUser(
        Guid userId,
        bool includeInactive,
        CancellationToken cancellationToken = default)
    {
        RestRequest request = new RestRequest("/v1/users/{userId}", Method.Get)
            .AddUrlSegment(nameof(userId), userId)
            .AddQueryParameter("includeInactive", includeInactive ? "true" : "false");

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse<CreateUserResponse> response = await _client.ExecuteGetAsync<CreateUserResponse>(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Creates a new user in the organization.
    /// </summary>
    public async ValueTask<CreateUserResponse> CreateUser(
        CreateUserRequest body,
        CancellationToken cancellationToken = default)
    {
        // The verb actually sent is decided by ExecutePostAsync below, not by the Method given to
        // this constructor.
        RestRequest request = new RestRequest("/v1/users", Method.Get)
            .AddJsonBody(body);

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse<CreateUserResponse> response = await _client.ExecutePostAsync<CreateUserResponse>(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Activates a user.
    /// </summary>
    public async ValueTask<CreateUserResponse> ActivateUser(
        Guid userId,
        CancellationToken cancellationToken = default)
    {
        // Posting to the user resource activates it; deleting the same resource in DeactivateUser
        // deactivates it.
        RestRequest request = new RestRequest("/v1/users/{userId}", Method.Get)
            .AddUrlSegment(nameof(userId), userId);

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse<CreateUserResponse> response = await _client.ExecutePostAsync<CreateUserResponse>(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Assigns a user to an organsation.
    /// </summary>
    public async ValueTask<CreateUserResponse> AssignUser(
        Guid organizationId,
        Guid userId,
        AssignUserRequest body,
        CancellationToken cancellationToken = default)
    {
        RestRequest request = new RestRequest("/v1/organizations/{organizationId}/users/{userId}/assignments", Method.Get)
            .AddUrlSegment("organizationId", organizationId)
            .AddUrlSegment(nameof(userId), userId)
            .AddJsonBody(body);

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse<CreateUserResponse> response = await _client.ExecutePostAsync<CreateUserResponse>(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Updates roles for a user in an organsation.
    /// </summary>
    public async ValueTask<CreateUserResponse> SetRoles(
        Guid organizationId,
        Guid userId,
        SetRolesRequest body,
        CancellationToken cancellationToken = default)
    {
        RestRequest request = new RestRequest("/v1/organizations/{organizationId}/users/{userId}/roles", Method.Get)
            .AddUrlSegment("organizationId", organizationId)
            .AddUrlSegment(nameof(userId), userId)
            .AddJsonBody(body);

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse<CreateUserResponse> response = await _client.ExecutePostAsync<CreateUserResponse>(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Deactivates a user.
    /// </summary>
    public async ValueTask DeactivateUser(
        Guid userId,
        CancellationToken cancellationToken = default)
    {
        RestRequest request = new RestRequest("/v1/users/{userId}", Method.Get)
            .AddUrlSegment(nameof(userId), userId);

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        // Only the status is checked; the response body is ignored.
        RestResponse response = await _client.ExecuteDeleteAsync(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();
    }

    /// <summary>
    ///     Sends a magic link email to the specified user.
    /// </summary>
    /// <remarks>
    ///     Passing a value of <c>null</c> as <paramref name="caseStudyId" /> sends a link that does not refer to a case study.
    /// </remarks>
    public async ValueTask SendMagicLink(
        Guid organizationId,
        Guid userId,
        Guid? caseStudyId = null,
        CancellationToken cancellationToken = default)
    {
        RestRequest request = new RestRequest("/v1/organizations/{organizationId}/users/{userId}/magic-link", Method.Get)
            .AddUrlSegment("organizationId", organizationId)
            .AddUrlSegment(nameof(userId), userId);

        // With a null caseStudyId the query parameter is left out entirely, which gives a link
        // that refers to no case study.
        if (caseStudyId is not null)
            request.AddQueryParameter(nameof(caseStudyId), caseStudyId.ToString()!);

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse response = await _client.ExecutePostAsync(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();
    }

    /// <summary>
    ///     Create a new pig case study on CalveTix.
    /// </summary>
    /// <param name="organizationId">The organization that the case study will be created under</param>
    /// <param name="userId">The user that will own the case study</param>
    /// <param name="body">The case study to create</param>
    public CreateCaseStudyResponse
        CreatePigCaseStudy(Guid organizationId, Guid userId, CreatePigCaseStudyRequest body) =>
        CreateCaseStudy("/v1/organizations/{organizationId}/users/{userId}/case-studies/case-studies-pig", organizationId, userId, body);

    /// <summary>
    ///     Create a new broiler case study on CalveTix.
    /// </summary>
    /// <param name="organizationId">The organization that the case study will be created under</param>
    /// <param name="userId">The user that will own the case study</param>
    /// <param name="body">The case study to create</param>
    public CreateCaseStudyResponse CreateBroilerCaseStudy(Guid organizationId, Guid userId, CreateBroilerCaseStudyRequest body) =>
        CreateCaseStudy("/v1/organizations/{organizationId}/users/{userId}/case-studies/case-studies-broiler", organizationId, userId, body);

    /// <summary>
    ///     Create a new feed only case study on CalveTix.
    /// </summary>
    /// <param name="organizationId">The organization that the case study will be created under</param>
    /// <param name="userId">The user that will own the case study</param>
    /// <param name="body">The case study to create</param>
    public CreateCaseStudyResponse CreateFeedOnlyCaseStudy(Guid organizationId, Guid userId, CreateFeedOnlyCaseStudyRequest body) =>
        CreateCaseStudy("/v1/organizations/{organizationId}/users/{userId}/case-studies/case-studies-feedonly", organizationId, userId, body);

    /// <summary>
    /// Shared by the three case-study creators, which differ only in the endpoint path and the
    /// request type.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private CreateCaseStudyResponse CreateCaseStudy<TRequest>(string endpoint, Guid organizationId, Guid userId, TRequest body)
        where TRequest : class
    {
        RestRequest request = new RestRequest(endpoint, Method.Get)
            .AddUrlSegment("organizationId", organizationId)
            .AddUrlSegment(nameof(userId), userId)
            .AddJsonBody(body);

        // Synchronous path: AttemptAcquire never queues, so when the current window is full this
        // throws at once instead of waiting.
        _rateLimiter.ThrottleRequestsSynchronously();
        RestResponse<CreateCaseStudyResponse> response = _client.ExecutePost<CreateCaseStudyResponse>(request);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Calculate results for an existing case study.
    /// </summary>
    public CalculateCaseStudyResultsResponse CalculateCaseStudyResults(Guid organizationId, Guid userId, Guid caseStudyId)
    {
        // Starts the calculation only; results are fetched separately through GetCaseStudyResults.
        RestRequest request = new RestRequest(
            "/v1/organizations/{organizationId}/users/{userId}/case-studies/{caseStudyId}/calculate",
            Method.Get)
            .AddUrlSegment("organizationId", organizationId)
            .AddUrlSegment(nameof(userId), userId)
            .AddUrlSegment(nameof(caseStudyId), caseStudyId);

        // Same non-queuing throttle as the other synchronous calls.
        _rateLimiter.ThrottleRequestsSynchronously();
        RestResponse<CalculateCaseStudyResultsResponse> response = _client.ExecutePost<CalculateCaseStudyResultsResponse>(request);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Gets results for a case study.
    /// </summary>
    public GetCaseStudyResultsResponse GetCaseStudyResults(Guid organizationId, Guid userId, Guid caseStudyId)
    {
        RestRequest request = new RestRequest(
            "/v1/organizations/{organizationId}/users/{userId}/case-studies/{caseStudyId}/case-study-results", Method.Get)
            .AddUrlSegment("organizationId", organizationId)
            .AddUrlSegment(nameof(userId), userId)
            .AddUrlSegment(nameof(caseStudyId), caseStudyId);

        _rateLimiter.ThrottleRequestsSynchronously();
        RestResponse<GetCaseStudyResultsResponse> response = _client.ExecuteGet<GetCaseStudyResultsResponse>(request);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <summary>
    ///     Gets all locations with their identifiers and human readable name.
    /// </summary>
    public async ValueTask<IEnumerable<LocationResponse>> GetAllLocations(CancellationToken cancellationToken = default)
    {
        // No query parameters; every location is returned in a single response.
        RestRequest request = new RestRequest("/v1/locations", Method.Get);

        await _rateLimiter.ThrottleRequests(cancellationToken).ConfigureAwait(false);
        RestResponse<IEnumerable<LocationResponse>> response = await _client.ExecuteGetAsync<IEnumerable<LocationResponse>>(request, cancellationToken).ConfigureAwait(false);
        response.ThrowOnAnyError();

        return response.Data!;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Calls still waiting for a permit when the limiter is disposed fail instead of being
        // sent.
        _client.Dispose();
        _rateLimiter.Dispose();
    }
}
