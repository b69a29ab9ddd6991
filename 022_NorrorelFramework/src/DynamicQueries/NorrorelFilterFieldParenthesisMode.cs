namespace Norrorel.Framework.DynamicQueries
{
    /// <summary>
    /// Opens or closes a group of filter fields.
    /// </summary>
    public enum NorrorelFilterFieldParenthesisMode
    {
        None,
        OpenParenthesis,
        CloseParenthesis,
        // Modes the callers use that no member above means; they add no parenthesis.
        DisableFilterAndParenthesis = 3, InExcess = 4,
        // Other names the callers use for the members above.
        Neutral = None, ParanthesisNone = None, NoParenthesis = None, OpenedAndClosed = None,
        Open = OpenParenthesis, ParenthesisStart = OpenParenthesis, OpeningParenthesis = OpenParenthesis,
        StartParenthesis = OpenParenthesis, Before = OpenParenthesis, WrapWithBraceBefore = OpenParenthesis,
        Opened = OpenParenthesis,
        Close = CloseParenthesis, ParenthesisEnd = CloseParenthesis, ClosingParenthesis = CloseParenthesis,
        EndParenthesis = CloseParenthesis, After = CloseParenthesis, WrapWithBraceAfter = CloseParenthesis,
        Closed = CloseParenthesis
    }
}
