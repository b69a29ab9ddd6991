namespace Norrorel.Framework.DynamicQueries
{
    /// <summary>
    /// Opens or closes a group of filter fields.
    /// </summary>
    public enum NorrorelFilterFieldParenthesisMode
    {
        None,
        OpenParenthesis,
        CloseParenthesis
    }
}
