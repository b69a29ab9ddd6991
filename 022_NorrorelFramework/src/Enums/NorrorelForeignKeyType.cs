/*
 * Marks a field as no foreign key, a foreign key id, or a foreign key id of variable type.
 */
namespace Norrorel.Framework.Enums;

public enum NorrorelForeignKeyType
{
  None,
  ForeignKeyId,
  ForeignKeyIdVariableType
}
