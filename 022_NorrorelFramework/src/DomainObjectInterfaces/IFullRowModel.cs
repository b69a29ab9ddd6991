using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainObjectInterfaces
{
  /// <summary>
  /// A row model holding every column of its table (RowModelMappingInitializer scans for it).
  /// </summary>
  public interface IFullRowModel
  {
    NorrorelDomainType DomainType { get; }
  }
}
