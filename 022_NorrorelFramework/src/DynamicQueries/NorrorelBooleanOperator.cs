namespace Norrorel.Framework.DynamicQueries
{
    /// <summary>
    /// Joins one filter field to the one before it.
    /// </summary>
    public enum NorrorelBooleanOperator
    {
        And,
        Or
    }
}
