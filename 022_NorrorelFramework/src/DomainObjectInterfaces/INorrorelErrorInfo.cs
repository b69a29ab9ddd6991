/*
 * Extends IDataErrorInfo with a method that sets an entity-level error from a translate token.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  public interface INorrorelErrorInfo : IDataErrorInfo
  {   
    void SetEntityError(NorrorelTranslateToken message);
  }

}
