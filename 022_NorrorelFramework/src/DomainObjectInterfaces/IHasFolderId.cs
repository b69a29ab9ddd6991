/*
 * Gives an object a settable integer folder id.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasFolderId
  {
    int FolderId { get; set;
    }
  }
}
