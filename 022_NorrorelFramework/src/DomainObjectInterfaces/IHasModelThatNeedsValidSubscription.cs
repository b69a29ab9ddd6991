/*
 * Exposes the name of the model that needs a valid subscription.
 */
namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IHasModelThatNeedsValidSubscription
  {
    string ModelName { get; }
  }
}
