using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.DomainObjects.Common;

/// <summary>
/// A language in which descriptions can be entered.
/// </summary>
public interface IDataLanguage : IHasId, IHasCode, IHasDescription, IHasDisplayValue
{
}
