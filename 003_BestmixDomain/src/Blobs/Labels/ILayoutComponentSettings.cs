namespace Bestmix.Domain.Blobs.Labels
{
    /// <summary>
    /// The layout settings of one label component.
    /// </summary>
    public interface ILayoutComponentSettings
    {
    }
}
