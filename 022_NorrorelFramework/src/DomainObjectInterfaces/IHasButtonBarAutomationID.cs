/*
 * Exposes the automation id string of a button bar.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasButtonBarAutomationID
  {
    string ButtonBarAutomationID { get;
    }
  }
}
