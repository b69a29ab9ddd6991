using Norrorel.Framework.Core;

namespace Bestmix.Business.Framework;

/// <summary>
/// Precondition checks that report a violation as a failed response instead of throwing.
/// </summary>
public static class Check
{
    /// <summary>
    /// A violated precondition gives a failed response carrying the message; otherwise the
    /// response is Ok.
    /// </summary>
    public static FunctionResponse PreCondition(bool violated, string message)
    {
        return violated ? FunctionResponse.Fail(new TokenWithParameters(message)) : FunctionResponse.Ok();
    }
}
