/*
 * Classifies a JSON value as a simple or complex item, a list of either, or an enumerable.
 */
namespace Norrorel.Framework.DomainMetaModel;

public enum MetaModelJsonValueKind
{
  SimpleType,
  ComplextType,
  SimpleListType,
  ComplexListType,
  EnumerableType
}
