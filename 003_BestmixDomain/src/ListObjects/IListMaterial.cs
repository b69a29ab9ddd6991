using Norrorel.Framework.ListObjects;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// A formula or production order that can be used as a material, as it stands in lists.
    /// </summary>
    public interface IListMaterial : IListObject
    {
    }
}
