/*
 * Gives an object a settable integer language id.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasLanguageId
  {
    int LanguageId { get; set;
    }
  }
}
