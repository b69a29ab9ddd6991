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
    ListviewField = 2,
    // Other names the callers use for the members above.
    Overview = OverviewField, CheckField = OverviewField, With_Menu_NoSorting = OverviewField
  }
}
