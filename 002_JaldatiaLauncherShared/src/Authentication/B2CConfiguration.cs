using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaldatia.Launcher.Shared.Authentication;

/// <summary>
/// Configuration for Azure AD B2C authentication
/// </summary>
public record B2CConfiguration
{
    /// <summary>
    /// Azure AD B2C Client ID (Application ID)
    /// </summary>
    public required string ClientId { get; init; }

    /// <summary>
    /// Azure AD B2C Tenant Name (without .onmicrosoft.com)
    /// </summary>
    public required string TenantName { get; init; }

    /// <summary>
    /// Azure AD B2C Sign-In/Sign-Up User Flow Name (Policy)
    /// </summary>
    public required string SignInPolicy { get; init; }

    /// <summary>
    /// Scopes to request
    /// </summary>
    public required string[] Scopes { get; init; }

    /// <summary>
    /// Query parameters for token requests
    /// </summary>
    public required string QueryParameters { get; init; }

    /// <summary>
    /// Tenant ID in B2C format (e.g., "tenantname.onmicrosoft.com")
    /// </summary>
    public string TenantId => $"{TenantName}.onmicrosoft.com";

    /// <summary>
    /// B2C login host (e.g., "tenantname.b2clogin.com")
    /// </summary>
    public string Host => $"{TenantName}.b2clogin.com";

    /// <summary>
    /// OAuth2 redirect URI for embedded web browser
    /// </summary>
    public string RedirectUri => $"https://{Host}/oauth2/nativeclient";

    /// <summary>
    /// Base authority URL without policy name
    /// </summary>
    public string AuthorityBase => $"https://{Host}/tfp/{TenantId}/";

    /// <summary>
    /// Full authority URL with policy name
    /// </summary>
    public string Authority => $"{AuthorityBase}{SignInPolicy}";

    /// <summary>
    /// Create configuration from IConfiguration
    /// </summary>
    public static B2CConfiguration FromConfiguration(IConfiguration configuration)
    {
        return new B2CConfiguration
        {
            ClientId = configuration["B2C.ClientId"] ?? throw new InvalidOperationException("Missing B2C.ClientId"),
            TenantName = configuration["B2C.TenantName"] ?? throw new InvalidOperationException("Missing B2C.TenantName"),
            SignInPolicy = configuration["B2C.SignInPolicy"] ?? throw new InvalidOperationException("Missing B2C.SignInPolicy"),
            Scopes = configuration["B2C.Scope"]?.Split(';', StringSplitOptions.RemoveEmptyEntries) ?? throw new InvalidOperationException("Missing B2C.Scope"),
            QueryParameters = configuration["B2C.QueryParameters"] ?? string.Empty
        };
    }

    /// <summary>
    /// Returns a dictionary of configuration key-value pairs suitable for passing to child processes.
    /// Keys use the same format as the configuration (e.g., "B2C.ClientId").
    /// </summary>
    public Dictionary<string, string> ToLaunchConfiguration() => new()
    {
        ["B2C.ClientId"] = ClientId,
        ["B2C.TenantName"] = TenantName,
        ["B2C.SignInPolicy"] = SignInPolicy,
        ["B2C.Scope"] = string.Join(";", Scopes),
        ["B2C.QueryParameters"] = QueryParameters
    };
}
