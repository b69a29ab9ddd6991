/*
 * Returns the working data set keys that an object depends on.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface IDependsOnWorkingDataSet
  {
    NorrorelWorkingDatasetKey[] GetWorkingDataSetKeys();
  }
}
