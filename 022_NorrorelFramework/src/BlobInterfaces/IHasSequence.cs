/*
 * Exposes one read-write integer Sequence property.
 */
namespace Norrorel.Framework.BlobInterfaces
{
    public interface IHasSequence
    {
        int Sequence { get; set; }
    }
}
