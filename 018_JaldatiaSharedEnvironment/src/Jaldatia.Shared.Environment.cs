/*
 * Reads a deployment environment description from IConfiguration, stamps it onto Application
 * Insights telemetry, and builds SQL connection strings. CreateFromConfiguration reads five
 * new-style keys and two legacy keys. If all five new-style values are non-empty it returns a
 * non-legacy configuration, if none are set it returns a legacy one whose Environment is null, and
 * a partial set throws. JaldatiaTelemetryInitializer takes that configuration and copies the role
 * name and environment values onto each telemetry item it is given. TenantConnectionStringFactory
 * works on its own, and the two constant classes hold role names and configuration keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;

namespace Jaldatia.Shared.Environment
{
	/// <summary>
	/// The five parts of a new-style environment identity; the factory builds one only when every
	/// part is a non-empty string.
	/// </summary>
	public class JaldatiaEnvironment {
	    public required string Code { get; init; }
	    public required string Location { get; init; }
	    public required string Purpose { get; init; }
	    public required string Scope { get; init; }
	    public required string Variant { get; init; }
	}
	
	public record JaldatiaEnvironmentConfiguration
	{
	    public required JaldatiaEnvironment Environment { get; init; }
	    public required bool IsLegacyEnvironment { get; init; }
	    public required string LegacyEnvironmentName { get; init; }
	    public required string LegacyEnvironmentLocation { get; init; }
	
	    /// <summary>
	    /// In legacy mode the name is compared case-insensitively against five names, so "tst"
	    /// counts as internal. Otherwise Scope must equal "INT" ignoring case, so "int" gives true
	    /// and "EXT" gives false. The null-conditional chain matters because legacy configurations
	    /// carry a null Environment.
	    /// </summary>
	    public bool IsInternalScope =>
	        IsLegacyEnvironment
	            ? string.Equals(LegacyEnvironmentName, "Dev", StringComparison.OrdinalIgnoreCase) ||
	              string.Equals(LegacyEnvironmentName, "DevTst", StringComparison.OrdinalIgnoreCase) ||
	              string.Equals(LegacyEnvironmentName, "Perf", StringComparison.OrdinalIgnoreCase) ||
	              string.Equals(LegacyEnvironmentName, "DevOps", StringComparison.OrdinalIgnoreCase) ||
	              string.Equals(LegacyEnvironmentName, "Tst", StringComparison.OrdinalIgnoreCase)
	            : Environment?.Scope?.Equals("INT", StringComparison.OrdinalIgnoreCase) == true;
	
	    /// <summary>
	    /// New-style fields are printed only for a non-legacy configuration with an Environment.
	    /// The legacy name and location lines are always printed, and a null value interpolates as
	    /// an empty string.
	    /// </summary>
	    public string GetDiagnosticsString()
	    {
	        var sb = new StringBuilder();
	        sb.AppendLine("Environment:");
	        
	        if (!IsLegacyEnvironment && Environment != null)
	        {
	            sb.AppendLine($"  Code: {Environment.Code}");
	            sb.AppendLine($"  Location: {Environment.Location}");
	            sb.AppendLine($"  Purpose: {Environment.Purpose}");
	            sb.AppendLine($"  Scope: {Environment.Scope}");
	            sb.AppendLine($"  Variant: {Environment.Variant}");
	        }
	        
	        sb.AppendLine($"  IsLegacyEnvironment: {IsLegacyEnvironment}");
	        sb.AppendLine($"  LegacyEnvironmentName: {LegacyEnvironmentName}");
	        sb.AppendLine($"  LegacyEnvironmentLocation: {LegacyEnvironmentLocation}");
	        
	        return sb.ToString();
	    }
	}
	
	/// <summary>
	/// Factory for creating JaldatiaEnvironmentConfiguration instances from IConfiguration.
	/// Handles both legacy Environment and new JaldatiaEnvironment configuration approaches.
	/// </summary>
	public static class JaldatiaEnvironmentConfigurationFactory
	{
	    /// <summary>
	    /// Holds the raw values exactly as read, each null when its key is absent, before any
	    /// completeness check.
	    /// </summary>
	    private class EnvironmentProperties
	    {
	        public string? Code { get; set; }
	        public string? Location { get; set; }
	        public string? Purpose { get; set; }
	        public string? Scope { get; set; }
	        public string? Variant { get; set; }
	    }
	
	    /// <summary>
	    /// The order of checks matters: the all-present test runs first, so the any-present test
	    /// can only be true for a partial set. For example, if only Code and Scope are set, this
	    /// throws with "Missing properties: Location, Purpose, Variant". An empty value counts as
	    /// missing. The legacy keys are read on both paths and carried into the new-style result
	    /// too.
	    /// </summary>
	    public static JaldatiaEnvironmentConfiguration CreateFromConfiguration(IConfiguration configuration)
	    {
	        var properties = ReadEnvironmentProperties(configuration);
	        var legacyEnvironment = configuration["Environment"];
	        var legacyEnvironmentLocation = configuration["EnvironmentLocation"];
	
	        if (HasAllNewEnvironmentProperties(properties))
	        {
	            return CreateNewEnvironmentConfiguration(properties, legacyEnvironment, legacyEnvironmentLocation);
	        }
	        
	        if (HasAnyNewEnvironmentProperty(properties))
	        {
	            var missingProperties = GetMissingProperties(properties);
	            var errorMessage = $"Invalid environment configuration. All JaldatiaEnvironment properties (Code, Location, Purpose, Scope, Variant) must be configured together or none at all. " +
	                              $"Missing properties: {string.Join(", ", missingProperties)}";
	            throw new InvalidOperationException(errorMessage);
	        }
	
	        return CreateLegacyEnvironmentConfiguration(legacyEnvironment, legacyEnvironmentLocation);
	    }
	
	    /// <summary>
	    /// These literal keys are the same strings as the constants in
	    /// JaldatiaEnvironmentConfigurationKeys.
	    /// </summary>
	    private static EnvironmentProperties ReadEnvironmentProperties(IConfiguration configuration)
	    {
	        return new EnvironmentProperties
	        {
	            Code = configuration["JaldatiaEnvironmentCode"],
	            Location = configuration["JaldatiaEnvironmentLocation"],
	            Purpose = configuration["JaldatiaEnvironmentPurpose"],
	            Scope = configuration["JaldatiaEnvironmentScope"],
	            Variant = configuration["JaldatiaEnvironmentVariant"]
	        };
	    }
	
	    private static bool HasAllNewEnvironmentProperties(EnvironmentProperties properties)
	    {
	        return !string.IsNullOrEmpty(properties.Code) && 
	               !string.IsNullOrEmpty(properties.Location) && 
	               !string.IsNullOrEmpty(properties.Purpose) && 
	               !string.IsNullOrEmpty(properties.Scope) && 
	               !string.IsNullOrEmpty(properties.Variant);
	    }
	
	    private static bool HasAnyNewEnvironmentProperty(EnvironmentProperties properties)
	    {
	        return !string.IsNullOrEmpty(properties.Code) || 
	               !string.IsNullOrEmpty(properties.Location) || 
	               !string.IsNullOrEmpty(properties.Purpose) || 
	               !string.IsNullOrEmpty(properties.Scope) || 
	               !string.IsNullOrEmpty(properties.Variant);
	    }
	
	    /// <summary>
	    /// Names are added in the fixed order Code, Location, Purpose, Scope, Variant, and that is
	    /// the order they appear in the exception message.
	    /// </summary>
	    private static List<string> GetMissingProperties(EnvironmentProperties properties)
	    {
	        var missingProperties = new List<string>();
	        
	        if (string.IsNullOrEmpty(properties.Code)) missingProperties.Add("Code");
	        if (string.IsNullOrEmpty(properties.Location)) missingProperties.Add("Location");
	        if (string.IsNullOrEmpty(properties.Purpose)) missingProperties.Add("Purpose");
	        if (string.IsNullOrEmpty(properties.Scope)) missingProperties.Add("Scope");
	        if (string.IsNullOrEmpty(properties.Variant)) missingProperties.Add("Variant");
	        
	        return missingProperties;
	    }
	
	    /// <summary>
	    /// The null-forgiving operators only silence compiler warnings. The five properties are
	    /// non-empty because the caller checked them, but the legacy name and location can still be
	    /// null at run time when their keys are absent.
	    /// </summary>
	    private static JaldatiaEnvironmentConfiguration CreateNewEnvironmentConfiguration(
	        EnvironmentProperties properties, 
	        string? legacyEnvironmentName, 
	        string? legacyEnvironmentLocation)
	    {
	        return new JaldatiaEnvironmentConfiguration
	        {
	            Environment = new JaldatiaEnvironment
	            {
	                Code = properties.Code!,
	                Location = properties.Location!,
	                Purpose = properties.Purpose!,
	                Scope = properties.Scope!,
	                Variant = properties.Variant!
	            },
	            IsLegacyEnvironment = false,
	            LegacyEnvironmentName = legacyEnvironmentName!,
	            LegacyEnvironmentLocation = legacyEnvironmentLocation!
	        };
	    }
	
	    /// <summary>
	    /// Environment is set to null despite its non-nullable declaration. IsInternalScope,
	    /// GetDiagnosticsString and the telemetry initializer each check for null or for legacy
	    /// mode before using it.
	    /// </summary>
	    private static JaldatiaEnvironmentConfiguration CreateLegacyEnvironmentConfiguration(
	        string? legacyEnvironmentName, 
	        string? legacyEnvironmentLocation)
	    {
	        return new JaldatiaEnvironmentConfiguration
	        {
	            Environment = null!,
	            IsLegacyEnvironment = true,
	            LegacyEnvironmentName = legacyEnvironmentName!,
	            LegacyEnvironmentLocation = legacyEnvironmentLocation!
	        };
	    }
	}
	
	/// <summary>
	/// Application Insights calls Initialize for each telemetry item. The role name is always set,
	/// and custom properties are added only to items that implement ISupportProperties.
	/// </summary>
	public class JaldatiaTelemetryInitializer : ITelemetryInitializer
	{
	    private readonly string _cloudRoleName;
	    private readonly JaldatiaEnvironmentConfiguration _environmentConfiguration;
	
	    public JaldatiaTelemetryInitializer(string cloudRoleName, JaldatiaEnvironmentConfiguration environmentConfiguration)
	    {
	        _cloudRoleName = cloudRoleName;
	        _environmentConfiguration = environmentConfiguration;
	    }
	
	    public void Initialize(ITelemetry telemetry)
	    {
	        telemetry.Context.Cloud.RoleName = _cloudRoleName;
	        
	        if (telemetry is ISupportProperties supportProperties)
	        {
	            // bool.ToString writes "True" or "False". The legacy name and location are written
	            // even for new-style configurations, and they may be null when their keys were
	            // absent.
	            supportProperties.Properties["IsLegacyEnv"] = _environmentConfiguration.IsLegacyEnvironment.ToString();
	            supportProperties.Properties["LegacyEnvironment"] = _environmentConfiguration.LegacyEnvironmentName;
	            supportProperties.Properties["LegacyLocation"] = _environmentConfiguration.LegacyEnvironmentLocation;
	            
	            // The five Env* properties are added only for new-style configurations, so legacy
	            // items carry just the three properties above.
	            if (!_environmentConfiguration.IsLegacyEnvironment && _environmentConfiguration.Environment != null)
	            {
	                var env = _environmentConfiguration.Environment;
	                supportProperties.Properties["EnvCode"] = env.Code;
	                supportProperties.Properties["EnvLocation"] = env.Location;
	                supportProperties.Properties["EnvPurpose"] = env.Purpose;
	                supportProperties.Properties["EnvScope"] = env.Scope;
	                supportProperties.Properties["EnvVariant"] = env.Variant;
	            }
	        }
	    }
	}
	
	
	public static class TenantConnectionStringFactory
	{
	    /// <summary>
	    /// The discrete path needs all four parts to be non-null. Empty strings still pass here,
	    /// unlike the factory's IsNullOrEmpty checks. If server, database and user are set but the
	    /// password is null, the method falls back to connectionString. If that is null too, it
	    /// throws.
	    /// </summary>
	    public static string Create(string? sqlServer, string? sqlDatabase, string? sqlUserId, string? sqlPassword, string? connectionString)
	    {
	        if (sqlServer != null && sqlDatabase != null && sqlUserId != null && sqlPassword != null)
	        {
	            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
	            {
	                DataSource = sqlServer,
	                InitialCatalog = sqlDatabase,
	                UserID = sqlUserId,
	                Password = sqlPassword,
	                MultipleActiveResultSets = true
	            };
	
	            return sqlConnectionStringBuilder.ConnectionString;
	        }
	
	        if (connectionString != null)
	        {
	            // The supplied string is parsed by the builder, which throws on a malformed
	            // string. MultipleActiveResultSets is forced to true whatever the original string
	            // said, matching the discrete path.
	            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString)
	            {
	                MultipleActiveResultSets = true
	            };
	
	            return sqlConnectionStringBuilder.ConnectionString;
	        }
	
	        throw new InvalidOperationException("No SQL connection details and no connection string configured.");
	    }
	}
	
	/// <summary>
	/// Each value equals its own identifier through nameof, so Etl is "Etl". Renaming a constant
	/// therefore changes the emitted role name.
	/// </summary>
	public static class JaldatiaCloudRoleNames
	{
	    public const string Backend = nameof(Backend);
	    public const string QueuedBackend = nameof(QueuedBackend);
	    public const string Frontend = nameof(Frontend);
	    public const string Etl = nameof(Etl);
	    public const string Translation = nameof(Translation);
	    public const string Notification = nameof(Notification);
	    public const string PublicApi = nameof(PublicApi);
	}
	
	public static class JaldatiaEnvironmentConfigurationKeys
	{
	    /// <summary>
	    /// These mirror the literal keys read in JaldatiaEnvironmentConfigurationFactory, so any
	    /// change here must be made there too.
	    /// </summary>
	    public const string LegacyEnvironment = "Environment";
	    public const string LegacyEnvironmentLocation = "EnvironmentLocation";
	    public const string Code = "JaldatiaEnvironmentCode";
	    public const string Location = "JaldatiaEnvironmentLocation";
	    public const string Purpose = "JaldatiaEnvironmentPurpose";
	    public const string Scope = "JaldatiaEnvironmentScope";
	    public const string Variant = "JaldatiaEnvironmentVariant";
	}
}
