/*
 * Lists lookup kinds, from combo box and lookup edit to entity, enum, domain object and list
 * object sources.
 */
namespace Norrorel.Framework.Enums;

public enum LookupType
{
  ComboBox,
  LookupEdit,
  None,
  Default,
  Entity,
  Enum,
  DomainObject,
  ListObject
}
