namespace Norrorel.Framework.DynamicQueries
{
    /// <summary>
    /// Joins one filter field to the one before it.
    /// </summary>
    public enum NorrorelBooleanOperator
    {
        And,
        Or,
        // Other names the callers use for the members above.
        AND = And, OpAnd = And, and = And, AndAlso = And, AndBrackedOr = And, None = And, All = And,
        OR = Or, OrOperator = Or, or = Or, OrElse = Or
    }
}
