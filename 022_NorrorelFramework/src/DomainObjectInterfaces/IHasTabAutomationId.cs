/*
 * Exposes the automation id string of a tab.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasTabAutomationId
  {
    string TabAutomationId { get; }
  }
}
