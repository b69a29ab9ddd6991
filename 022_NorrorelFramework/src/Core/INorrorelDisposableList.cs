namespace Norrorel.Framework.Core
{
    /// <summary>
    /// A list that disposes its items.
    /// </summary>
    public interface INorrorelDisposableList : IDisposable
    {
    }
}
