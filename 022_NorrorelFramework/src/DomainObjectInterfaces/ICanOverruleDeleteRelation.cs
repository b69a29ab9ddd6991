/*
 * Exposes whether delete relations are overruled, plus a translate token for a custom delete
 * message.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces;

public interface ICanOverruleDeleteRelation
{
  bool DeleteRelationsAreOverruled { get; }
  NorrorelTranslateToken CustomDeleteMessage { get; }
}
