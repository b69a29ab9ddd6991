/*
 * Collects the string names of telemetry properties so that code writing or reading them shares
 * one spelling. Each is a const, so its value is copied into calling assemblies at compile time,
 * and changing a value only takes effect in callers once they are rebuilt.
 */
namespace Norrorel.Framework.Tracking;

public static class TelemetryConstants
{
    public const string Category = "Category";   
    /// <summary>
    /// Values mix spaced forms such as "Request uri" with CamelCase forms such as "CallerMember",
    /// so a key cannot be derived from its field name.
    /// </summary>
    public const string SQLDatabase = "SQL Database";
    public const string LINQMetadata = "LINQ Metadata";
    public const string ResourceFilter = "Resource filter";
    public const string ResourceId = "Resource id";
    public const string RequestUri = "Request uri";
    public const string Method = "Method";
    public const string ResponseSize = "Response size";
    public const string ResponseCode = "Response code";
    public const string DependencyType = "Dependency type";
    public const string CallerMember = "CallerMember";
    public const string Reason = "Reason";
    public const string ExtraInfo = "ExtraInfo";
    public const string IntermediateTimings = "IntermediateTimings";
    public const string NorrorelExceptionCode = "NorrorelExceptionCode";
    public const string Message = "Message";
    public const string StartTime = "StartTime";
    public const string Duration = "Duration";

    /// <summary>
    /// These four field names carry a prefix that their values drop, so the emitted keys are just
    /// "Tenant", "UserName", "SessionToken" and "IsOnPremise".
    /// </summary>
    public const string BestmixTenant = "Tenant";

    public const string BestmixUserName = "UserName";

    public const string BestmixSessionToken = "SessionToken";

    public const string BestmixIsOnPremise = "IsOnPremise";

    public const string SpanId = "SpanId";
    public const string OperationId = "OperationId";

    public const string FunctionExecutor = "FunctionExecutor";
    public const string EntityId = "EntityId";
    public const string EntityDomainTypeName = "EntityDomainTypeName";

    public const string RefireCount = "RefireCount";
    public const string Recovering = "Recovering";
    public const string JobKey = "JobKey";
    public const string TriggerKey = "TriggerKey";

    public const string JobId = "JobId";
}
