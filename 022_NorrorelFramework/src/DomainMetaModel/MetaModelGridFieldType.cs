using System;

namespace Norrorel.Framework.DomainMetaModel
{
  /// <summary>
  /// Which grid a meta model field is used in.
  /// </summary>
  [Flags]
  public enum MetaModelGridFieldType
  {
    OverviewField = 0,
    LookupEditField =1,
    ListviewField = 2
  }
}
