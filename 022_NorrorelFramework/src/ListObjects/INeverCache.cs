namespace Norrorel.Framework.ListObjects
{
    /// <summary>
    /// A list object type that is never cached: the client gets no list of it and no entity
    /// notifications are sent for it.
    /// </summary>
    public interface INeverCache
    {
    }
}
